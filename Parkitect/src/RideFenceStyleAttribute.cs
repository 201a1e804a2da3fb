/*
 * A parameterless Unity PropertyAttribute that a PropertyDrawer can key on.
 */
using UnityEngine;

public class RideFenceStyleAttribute : PropertyAttribute
{
    public RideFenceStyleAttribute() { }
}
