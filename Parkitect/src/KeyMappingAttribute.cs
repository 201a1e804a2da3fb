/*
 * A marker attribute with no members; deriving from Unity's PropertyAttribute lets it tag
 * serialized fields.
 */
using UnityEngine;

public class KeyMappingAttribute : PropertyAttribute
{
}
