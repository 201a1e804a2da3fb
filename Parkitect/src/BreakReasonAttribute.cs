/*
 * Marker attribute with no members, usable as a Unity PropertyAttribute on fields.
 */
using UnityEngine;

public class BreakReasonAttribute : PropertyAttribute {
}
