using UnityEngine;

/// <summary>
/// Marks a field holding a velocity in m/s, which the inspector shows in km/h, with a tooltip.
/// </summary>
public class VelocityAttribute : PropertyAttribute
{
    /// <summary>
    /// Stored as given; nothing here checks it for null or empty.
    /// </summary>
    public readonly string tooltip;

    public VelocityAttribute(string tooltip)
    {
        this.tooltip = tooltip;
    }
}
