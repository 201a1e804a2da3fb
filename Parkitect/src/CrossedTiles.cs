using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Tiles a rail piece crosses, stored in local coordinates and placed in the park through
/// offsetX/offsetZ.
/// </summary>
public class CrossedTiles
{
    public int offsetX, offsetZ; //the tile the rail piece belongs to within the park.
    public float offsetY; //the height the rail piece is off the ground.
    public List<CrossedTileInfo> hiddenCrossedTilesInfo = new List<CrossedTileInfo>();
    public List<CrossedTileInfo> crossedTilesInfo = new List<CrossedTileInfo>();
    public float rotationY; //the y rotation that makes the CrossedTiles appear aligned properly in the park.

    /// <summary>
    /// Maps tile hash to the index in crossedTilesInfo, for visible tiles only. The hidden cache
    /// holds the hash of every added tile.
    /// </summary>
    private Dictionary<int, int> visibleCrossedTilesCache = new Dictionary<int, int>();
    private HashSet<int> hiddenCrossedTilesCache = new HashSet<int>();

    public CrossedTiles()
    {
    }

    public void addCrossedTile(CrossedTileInfo crossedTileInfo)
    {
        // Set first, so the tile can resolve world coordinates and offsetY through its owner.
        crossedTileInfo.crossedTiles = this;

        int crossedTileHash = CrossedTileInfo.getTileHash(crossedTileInfo.getLocalX(), crossedTileInfo.getLocalZ());
        if (!crossedTileInfo.hidden)
        {
            crossedTilesInfo.Add(crossedTileInfo);
            // Add throws if the same local tile is added twice. The value is the index of the
            // entry just appended.
            visibleCrossedTilesCache.Add(crossedTileHash, crossedTilesInfo.Count-1);
        }
        // Receives every tile, hidden or not, so getCrossedSides sees hidden tiles too.
        hiddenCrossedTilesInfo.Add(crossedTileInfo);
        hiddenCrossedTilesCache.Add(crossedTileHash);
    }

    public bool isCrossed(int worldX, int worldZ)
    {
        return visibleCrossedTilesCache.ContainsKey(CrossedTileInfo.getTileHash(worldX-offsetX, worldZ-offsetZ));
    }

    public bool isCrossedLocal(int x, int z)
    {
        return visibleCrossedTilesCache.ContainsKey(CrossedTileInfo.getTileHash(x, z));
    }

    public bool isCrossedLocalIncludingHidden(int localX, int localZ)
    {
        return hiddenCrossedTilesCache.Contains(CrossedTileInfo.getTileHash(localX, localZ));
    }

    public CrossedTileInfo getCrossedTile(int worldX, int worldZ)
    {
        // Throws KeyNotFoundException if the tile is not a visible crossed tile; check isCrossed
        // first.
        return crossedTilesInfo[visibleCrossedTilesCache[CrossedTileInfo.getTileHash(worldX-offsetX, worldZ-offsetZ)]];
    }

    /// <summary>
    /// Returns the sides that are crossed, or'ed (combined, +) together in a bit mask.
    /// Returns 0 if nothing was crossed.
    /// west = 0x1 = 1, east = 0x4 = 4, north = 0x8 = 8, south = 0x2 = 2
    /// </summary>
    public int getCrossedSides(int worldTileX, int worldTileZ)
    {
        // Includes hidden tiles. Example: crossed neighbours to the west and north give 1 + 8 = 9.
        int tileX = worldTileX - offsetX;
        int tileZ = worldTileZ - offsetZ;
        int crossedSides = 0;
        if (isCrossedLocalIncludingHidden(tileX - 1, tileZ))
        {
            crossedSides += 1;
        }
        if (isCrossedLocalIncludingHidden(tileX + 1, tileZ))
        {
            crossedSides += 4;
        }
        if (isCrossedLocalIncludingHidden(tileX, tileZ - 1))
        {
            crossedSides += 2;
        }
        if (isCrossedLocalIncludingHidden(tileX, tileZ + 1))
        {
            crossedSides += 8;
        }
        return crossedSides;
    }
}
