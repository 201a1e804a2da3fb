using UnityEngine;

/// <summary>
/// A piece of land the player picks in the scenario editor with the terrain selection tool, shown in its color.
/// </summary>
public interface IEditableTerrain : IEditable
{
    TerrainCollection terrain { get; }
    /// <summary>
    /// The color the selected land is drawn in, to tell the pieces apart.
    /// </summary>
    Color color { get; }
}
