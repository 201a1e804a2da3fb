using UnityEngine;

/// <summary>
/// Attribute which displays a selectable ride music option in the editor.
/// </summary>
public class RideMusicAttribute : PropertyAttribute {
}
