using System.Collections.Generic;

/// <summary>
/// A list of land patches, e.g. the patches a flood would cover.
/// </summary>
public class LandPatchesList
{
    public readonly List<LandPatch> landPatches = new List<LandPatch>();

    /// <summary>
    /// Always the list's current count; the readonly list's contents can still change.
    /// </summary>
    public int count
    {
        get { return landPatches.Count; }
    }
}
