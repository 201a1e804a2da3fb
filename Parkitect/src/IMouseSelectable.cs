using UnityEngine;

/// <summary>
/// Something the player can pick with the mouse.
/// </summary>
public interface IMouseSelectable
{
    GameObject gameObject { get; }

    /// <summary>
    /// Lets an object refuse to be picked even when the mouse is on it.
    /// </summary>
    bool canBeSelected();
}
