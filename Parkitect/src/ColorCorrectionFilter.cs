using UnityEngine;

/// <summary>
/// A color correction look the player can choose in the graphics settings, named by its identifier.
/// </summary>
public class ColorCorrectionFilter : ScriptableObject
{
    /// <summary>
    /// The name the filter is chosen by, so each filter needs its own.
    /// </summary>
    public string identifier;
}
