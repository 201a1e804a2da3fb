using UnityEngine;

/// <summary>
/// A wall stands on an edge of its tile and faces into the tile (as path attachments do).
/// Walls split blocks: guests can't walk through the edge a wall stands on, and paths drop their handrails there.
/// </summary>
public class Wall : Deco
{
    public bool removeAdjacentHandrails = true;

    /// <summary>
    /// This makes onKill unregister only walls that were registered, and only once. Preview walls
    /// never are.
    /// </summary>
    private bool isRegisteredWall;

    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            gameController.park.walls.add(this);
            isRegisteredWall = true;
        }
    }

    protected override void onKill()
    {
        base.onKill();

        if (isRegisteredWall)
        {
            isRegisteredWall = false;
            gameController.park.walls.remove(this);
            updateBlocksAtEdge();
        }
    }

    // a point just inside the tile the wall belongs to
    private Vector3 getPointInsideTile()
    {
        Vector3 forward = transform.forward;
        forward.y = 0;
        // The wall's position lies on the tile edge, where flooring could give either tile. A
        // point 0.25 along the flattened forward lies inside its own tile.
        return transform.position + forward.normalized * 0.25f;
    }

    public int getTileX()
    {
        return Mathf.FloorToInt(getPointInsideTile().x);
    }

    public int getTileZ()
    {
        return Mathf.FloorToInt(getPointInsideTile().z);
    }

    /// <summary>
    /// The side of its tile (0-3 as Block sides) the wall stands on, or -1 if it doesn't stand along an edge.
    /// </summary>
    public int getBuiltOnSide()
    {
        for (int side = 0; side < 4; side++)
        {
            // The first side whose forward closely matches the wall's (dot above 0.8) wins.
            if (Vector3.Dot(transform.forward, Walls.wallSideForwards[side]) > 0.8f)
            {
                return side;
            }
        }

        return -1;
    }

    public bool isSideBlocked(int side)
    {
        return side >= 0 && side == getBuiltOnSide();
    }

    /// <summary>
    /// Whether the wall reaches into the space above a block at the given height.
    /// </summary>
    public bool mightBlockAtHeight(float height)
    {
        float bottom = transform.position.y;
        float top = bottom + getHeight();
        // A block spans height to height + 1. The 0.01 margins keep walls that only touch its
        // bottom or top from counting. A wall from 1 to 2 blocks the block at 1, but not those at
        // 0 or 2.
        return bottom < height + 1f - 0.01f && top > height + 0.01f;
    }

    private float getHeight()
    {
        float height = 0;
        foreach (BoundingBox boundingBox in GetComponentsInChildren<BoundingBox>())
        {
            height = Mathf.Max(height, boundingBox.bounds.max.y * boundingBox.transform.lossyScale.y);
        }

        // Without bounding boxes, or with none above 0, the height counts as 1.
        return height > 0 ? height : 1f;
    }

    /// <summary>
    /// Called (delayed) when a wall on this or a nearby tile was added or removed.
    /// </summary>
    public void onNearbyWallChanged()
    {
        updateBlocksAtEdge();
    }

    // the blocks on both sides of the edge have to check again what they connect to and where they need handrails
    private void updateBlocksAtEdge()
    {
        int side = getBuiltOnSide();
        if (side < 0)
        {
            return;
        }

        int x = getTileX();
        int z = getTileZ();
        recalculateBlocksAt(x, z);
        // The tile across the edge is one step against the side's forward.
        recalculateBlocksAt(x - Walls.wallSideForwards[side].x, z - Walls.wallSideForwards[side].z);
    }

    private void recalculateBlocksAt(int x, int z)
    {
        foreach (Block block in gameController.park.blockRegistry.getObjects(x, z).ToArray())
        {
            if (block != null && mightBlockAtHeight(block.tilePosition.y))
            {
                block.recalculateConnections();
            }
        }
    }
}
