/*
 * Anchor object whose hookPosition gives the lower end of the buoy string.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Deco/Buoy Anchor")]
public class BuoyAnchor : MonoBehaviour
{
    public Transform hookPosition;
}
