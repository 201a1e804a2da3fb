/*
 * Indexes walls by tile in a grid of lists and lets walls react to changes around them. add and
 * remove ignore tiles the park rejects. After a change, they queue onNearbyWallChanged through
 * DelayedExecution for every wall in the 3×3 block around the tile. getWallsForSide also looks one
 * tile back to catch walls in the neighboring tile that face the given side.
 */
using System.Collections.Generic;
using UnityEngine;

public class Walls
{
    /// <summary>
    /// Indexed by side 0–3; side and (side + 2) mod 4 are opposite, for example 1 and 3.
    /// </summary>
    public static TileVector3[] wallSideForwards = new TileVector3[]
    {
        TileVector3.forward, TileVector3.left, TileVector3.back, TileVector3.right
    };

    private List<Wall>[,] walls;

    private List<Wall> results = new List<Wall>();
    private readonly List<Wall> emptyWalls = new List<Wall>();

    /// <summary>
    /// The sizes must cover every position isValidPosition accepts, because that check is the only
    /// guard before indexing.
    /// </summary>
    public Walls(int xSize, int zSize)
    {
        walls = new List<Wall>[xSize, zSize];

        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                walls[x, z] = new List<Wall>();
            }
        }
    }

    public void add(Wall wall)
    {
        int x = wall.getTileX();
        int z = wall.getTileZ();

        if (!GameController.Instance.park.isValidPosition(x, 0, z))
        {
            return;
        }

        walls[x, z].Add(wall);
        notifyNearbyWalls(x, z);
    }

    public void remove(Wall wall)
    {
        int x = wall.getTileX();
        int z = wall.getTileZ();

        if (!GameController.Instance.park.isValidPosition(x, 0, z))
        {
            return;
        }

        // Neighbors are notified only if the wall was actually in the tile's list.
        if (walls[x, z].Remove(wall))
        {
            notifyNearbyWalls(x, z);
        }
    }

    public List<Wall> getWalls(int x, int z)
    {
        if (!GameController.Instance.park.isValidPosition(x, 0, z))
        {
            // Out-of-park tiles share one empty list, while valid tiles return the live internal
            // list, so callers must change neither.
            return emptyWalls;
        }

        return walls[x, z];
    }

    /// <summary>
    /// Returns a list with walls which are using this specific location and side. 
    /// </summary>
    /// <param name="x">The X coordinate</param>
    /// <param name="z">The Z coordinate</param>
    /// <param name="side">Side of this location to find walls for</param>
    public List<Wall> getWallsForSide( int x, int z, int side )
    {
        // Every call reuses results, so a caller must copy it before calling again.
        results.Clear();
        
        List<Wall> wallsAtPosition = getWalls( x, z );

        for ( int i = 0; i < wallsAtPosition.Count; i++  )
        {
            Wall wall = wallsAtPosition[i];
            if ( wall.isSideBlocked( side ) )
            {
                results.Add( wall );
            }
        }
        
        
        // The neighbor is the tile one step back against the side's forward vector. A wall there
        // counts when it blocks the opposite side, so side 0 checks side 2.
        int oppositeSide = ( side + 2 ) % 4;
        
        //previous position
        wallsAtPosition = getWalls( x - wallSideForwards[side].x, z - wallSideForwards[side].z );

        if ( wallsAtPosition != null )
        {
            for ( int i = 0; i < wallsAtPosition.Count; i++  )
            {
                Wall wall = wallsAtPosition[i];
                if ( wall.isSideBlocked( oppositeSide ) )
                {
                    results.Add( wall );
                }
            }
        }

        return results;
    }

    public List<Wall> getNearbyWalls(int x, int z)
    {
        // Allocates a new list on each call, holding the walls of the tile and its eight
        // neighbors.
        List<Wall> wallList = new List<Wall>();

        for (int _x = x - 1; _x <= x + 1; _x++)
        {
            for (int _z = z - 1; _z <= z + 1; _z++)
            {
                List<Wall> walls = getWalls(_x, _z);

                if (walls != null)
                {
                    wallList.AddRange(walls);
                }
            }
        }

        return wallList;
    }

    private void notifyNearbyWalls(int x, int z)
    {
        for (int _x = x - 1; _x <= x + 1; _x++)
        {
            for (int _z = z - 1; _z <= z + 1; _z++)
            {
                notifyWalls(_x, _z);
            }
        }
    }

    private void notifyWalls(int x, int z)
    {
        if (!GameController.Instance.park.isValidPosition(x, 0, z))
        {
            return;
        }

        foreach (Wall wall in walls[x, z])
        {
            DelayedExecution.add( wall.gameObject, new DelayedExecution.DelayedMethod(wall.onNearbyWallChanged));
        }
    }
}
