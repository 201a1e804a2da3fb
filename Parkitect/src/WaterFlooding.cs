using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills and empties bodies of water: water poured at a height spreads from the tile it's poured on over every
/// connected tile it can flow to, i.e. over tile edges that dip below the water level.
/// </summary>
public static class WaterFlooding
{
    private const float noWaterHeight = -1f;

    /// <summary>
    /// The tiles water at the height of the position, poured on the tile of the position, would cover.
    /// </summary>
    public static LandPatchesList getFloodedTiles(Vector3 position)
    {
        float waterHeight = position.y;
        return fill(GameController.Instance.park.getTerrain(position),
            (landPatch, side) => landPatch.getSideLowestHeight(side) < waterHeight,
            landPatch => landPatch.getLowestHeight() < waterHeight);
    }

    public static void flood(Vector3 position)
    {
        foreach (LandPatch landPatch in getFloodedTiles(position).landPatches)
        {
            landPatch.WaterHeight = position.y;
        }
    }

    /// <summary>
    /// Removes the body of water on the tile of the position.
    /// </summary>
    public static void unflood(Vector3 position)
    {
        LandPatch start = GameController.Instance.park.getTerrain(position);
        if (start == null || !start.hasWater())
        {
            return;
        }

        float waterHeight = start.WaterHeight;
        LandPatchesList waterBody = fill(start,
            (landPatch, side) => landPatch.getSideLowestHeight(side) < waterHeight,
            landPatch => landPatch.hasWater() && Mathf.Abs(landPatch.WaterHeight - waterHeight) < 0.01f);

        foreach (LandPatch landPatch in waterBody.landPatches)
        {
            landPatch.WaterHeight = noWaterHeight;
        }
    }

    // the tiles reachable from start over the edges water passes that the water covers
    private static LandPatchesList fill(LandPatch start, System.Func<LandPatch, int, bool> passesEdge,
        System.Func<LandPatch, bool> isCovered)
    {
        LandPatchesList result = new LandPatchesList();
        if (start == null || !isCovered(start))
        {
            return result;
        }

        HashSet<LandPatch> visited = new HashSet<LandPatch>();
        Queue<LandPatch> open = new Queue<LandPatch>();
        visited.Add(start);
        open.Enqueue(start);
        while (open.Count > 0)
        {
            LandPatch landPatch = open.Dequeue();
            result.landPatches.Add(landPatch);

            foreach (LandPatchNeighbour neighbour in landPatch.getAdjacent())
            {
                if (visited.Contains(neighbour.landPatch) || !passesEdge(landPatch, neighbour.side) ||
                    !isCovered(neighbour.landPatch))
                {
                    continue;
                }

                visited.Add(neighbour.landPatch);
                open.Enqueue(neighbour.landPatch);
            }
        }

        return result;
    }
}
