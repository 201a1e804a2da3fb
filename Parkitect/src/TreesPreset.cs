using System;

/// <summary>
/// A kind of tree the land generator can plant: the tree variants it picks from, and whether it's chosen by default.
/// </summary>
[Serializable]
public class TreesPreset
{
    /// <summary>
    /// Empty rather than null when no variants are set.
    /// </summary>
    public TreeEntity[] treeGOs = new TreeEntity[0];
    public bool enabledByDefault = true;
}
