using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of land patches picked in the scenario editor (e.g. the land a goal rewards), saved by their ids.
/// </summary>
public class TerrainCollection : SerializedRawObject
{
    /// <summary>
    /// Decides whether a land patch may be added.
    /// </summary>
    public delegate bool TerrainAddValidator(LandPatch landPatch);

    public delegate void OnChangedHandler();

    public event OnChangedHandler OnChanged;

    /// <summary>
    /// An id encodes x + z * xSize, using the park's width at the time it is decoded. For example,
    /// with xSize 150, id 302 is tile (2, 2).
    /// </summary>
    [Serialized]
    private List<int> landPatchIDs = new List<int>();

    /// <summary>
    /// Adds the land patches of the rectangle from x, z to toX, toZ (inclusive) that the validator accepts.
    /// </summary>
    public void add(int fromX, int toX, int fromZ, int toZ, TerrainAddValidator validator)
    {
        bool changed = false;
        foreach (LandPatch landPatch in getLandPatches(fromX, toX, fromZ, toZ))
        {
            int id = landPatch.getID();
            if (!landPatchIDs.Contains(id) && (validator == null || validator(landPatch)))
            {
                landPatchIDs.Add(id);
                changed = true;
            }
        }

        // OnChanged only fires when at least one tile was actually added.
        if (changed && OnChanged != null)
        {
            OnChanged();
        }
    }

    public void remove(int fromX, int toX, int fromZ, int toZ)
    {
        bool changed = false;
        foreach (LandPatch landPatch in getLandPatches(fromX, toX, fromZ, toZ))
        {
            // Remove returns false for ids not in the list. Since ids are unique, one call per
            // tile is enough.
            changed |= landPatchIDs.Remove(landPatch.getID());
        }

        if (changed && OnChanged != null)
        {
            OnChanged();
        }
    }

    /// <summary>
    /// Lazy: tiles are looked up while the caller iterates. Tiles outside the park (null) are left
    /// out.
    /// </summary>
    private static IEnumerable<LandPatch> getLandPatches(int fromX, int toX, int fromZ, int toZ)
    {
        Park park = GameController.Instance.park;
        for (int x = Mathf.Min(fromX, toX); x <= Mathf.Max(fromX, toX); x++)
        {
            for (int z = Mathf.Min(fromZ, toZ); z <= Mathf.Max(fromZ, toZ); z++)
            {
                LandPatch landPatch = park.getTerrain(x, z);
                if (landPatch != null)
                {
                    yield return landPatch;
                }
            }
        }
    }

    public List<LandPatch> getLandPatches()
    {
        Park park = GameController.Instance.park;
        List<LandPatch> landPatches = new List<LandPatch>(landPatchIDs.Count);
        foreach (int id in landPatchIDs)
        {
            LandPatch landPatch = park.getTerrain(id % park.xSize, id / park.xSize);
            // Ids that decode to no tile are dropped from the result.
            if (landPatch != null)
            {
                landPatches.Add(landPatch);
            }
        }

        return landPatches;
    }

    /// <summary>
    /// The middle of the land patches, at their height.
    /// </summary>
    public Vector3 center
    {
        get
        {
            List<LandPatch> landPatches = getLandPatches();
            // An empty set returns zero rather than dividing by a count of 0.
            if (landPatches.Count == 0)
            {
                return Vector3.zero;
            }

            Vector3 sum = Vector3.zero;
            foreach (LandPatch landPatch in landPatches)
            {
                sum += landPatch.CenterPosition;
            }

            // For example, two tiles centered at (1, 0, 1) and (3, 2, 1) give (2, 1, 1).
            return sum / landPatches.Count;
        }
    }
}
