/*
 * An entrance with three path tiles on each side: one centered, and one each one unit to the right
 * and left. All of them are marked DIRECTIONAL. Platform tiles fill two columns at each end of the
 * footprint.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkEntranceBuildingBig : ParkEntranceBuilding
{
    public override void Initialize()
    {
        base.Initialize();

        // Runs after base.Initialize, so both freshly spawned and loaded tiles are marked,
        // previews included.
        foreach (var pathTile in pathTiles)
        {
            pathTile.walkableFlag = Block.WalkableFlagType.DIRECTIONAL;
        }
    }

    protected override IEnumerable<Vector3> getInsideParkPathOffets()
    {
        yield return towardsPark * 0.5f;
        yield return towardsPark * 0.5f + transform.right;
        yield return towardsPark * 0.5f - transform.right;
    }

    protected override IEnumerable<Vector3> getOutsideParkPathOffets()
    {
        yield return -towardsPark * 0.5f;
        yield return -towardsPark * 0.5f + transform.right;
        yield return -towardsPark * 0.5f - transform.right;
    }

    /// <summary>
    /// Existing platform tiles are killed and cleared first, so repeated calls do not stack. Then
    /// 2×2 blocks are spawned at x 0–1 and x xSize-2 to xSize-1, in rows 0–1.
    /// </summary>
    protected override void spawnPlatformTiles()
    {
        foreach (var tile in platformTiles)
        {
            tile.Kill();
        }

        platformTiles.Clear();

        spawnPlatformTile(0, 0);
        spawnPlatformTile(0, 1);
        spawnPlatformTile(1, 0);
        spawnPlatformTile(1, 1);
        spawnPlatformTile(xSize - 1, 0);
        spawnPlatformTile(xSize - 1, 1);
        spawnPlatformTile(xSize - 2, 0);
        spawnPlatformTile(xSize - 2, 1);
    }
}
