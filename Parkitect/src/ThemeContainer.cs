using UnityEngine;

/// <summary>
/// A scenery theme: objects name it in their themeTag; the builder can filter by it.
/// </summary>
public class ThemeContainer : ScriptableObject
{
    /// <summary>
    /// The value objects put in their themeTag to belong to this theme.
    /// </summary>
    public string themeTag;
    public string displayName;
    public Sprite sprite;
}
