using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A block that connects to the blocks next to it and may be a slope (paths, transport systems).
/// A sloped block faces downhill: its top is at its tile height on its forward end and slopeHeight higher on its back end.
/// </summary>
public class ConnectedBlock : Block
{
    [NonSerialized]
    [Serialized(name = "slopeHeight")]
    [DontSerializeIfValue(0f)]
    private float __slopeHeight;

    public float slopeHeight
    {
        get { return __slopeHeight; }
    }

    public void setSlopeHeight(float slopeHeight)
    {
        // Only the size of the slope is kept, rounded to the tile grid, so -1 and 1 store the same
        // slope; which way it falls comes from transform.forward.
        __slopeHeight = MathUtility.roundToTileY(Mathf.Abs(slopeHeight));

        // a registered block covers every height of its slope
        if (isRegistered && blockData != null)
        {
            blockData.addBlock(this);
        }
    }

    /// <summary>
    /// Spawns the tile models again, e.g. after the slope of a preview changed.
    /// </summary>
    public void updateTile()
    {
        spawnDecorators();
    }

    /// <summary>
    /// Animates the block appearing; i is its index in a row of length blocks built together.
    /// </summary>
    public virtual void animateSpawn(int i, int length)
    {
    }

    public override bool isFlat()
    {
        return slopeHeight <= 0;
    }

    public override bool isSideSloped(int side)
    {
        if (isFlat())
        {
            return false;
        }

        // A side counts as sloped when its attachment direction lies across forward (|dot| below
        // 0.5), so its edge rises along its length.
        return Mathf.Abs(Vector3.Dot(attachmentDirections[side], transform.forward)) < 0.5f;
    }

    public override Vector3 getNormal()
    {
        if (isFlat())
        {
            return Vector3.up;
        }

        // The normal leans toward the low forward end; a slopeHeight of 1 gives (up + forward)
        // normalized, a 45 degree tilt.
        return (Vector3.up + transform.forward * slopeHeight).normalized;
    }

    public override float getLocalTopSideY(Vector3 atLocalPosition)
    {
        if (isFlat())
        {
            return 0;
        }

        // Local z runs from -0.5 at the back to 0.5 at the front: z 0.5 gives 0, z -0.5 gives
        // slopeHeight, z 0 gives half.
        return Mathf.Clamp01(0.5f - atLocalPosition.z) * slopeHeight;
    }

    public override float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        return getLocalTopSideY(atLocalPosition);
    }

    public override List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, BlockData blockData,
        bool includeDiagonal = true)
    {
        List<BlockNeighbour> neighbours = base.findAdjacent(relativeToPosition, blockData, includeDiagonal);
        if (blockData == null || isFlat())
        {
            return neighbours;
        }

        // the upper end of a slope touches the blocks at the top height
        for (float dy = MathUtility.TILE_HEIGHT_STEP; dy <= slopeHeight + 0.01f; dy += MathUtility.TILE_HEIGHT_STEP)
        {
            // dy steps up to the top of the slope; the 0.01 margin keeps the last step when summed
            // float steps overshoot slopeHeight slightly.
            foreach (BlockNeighbour neighbour in blockData.findAdjacent(relativeToPosition + Vector3.up * dy, includeDiagonal))
            {
                if (neighbour.block == this || containsBlock(neighbours, neighbour.block))
                {
                    continue;
                }

                neighbours.Add(neighbour);
            }
        }

        return neighbours;
    }

    private static bool containsBlock(List<BlockNeighbour> neighbours, Block block)
    {
        for (int i = 0; i < neighbours.Count; i++)
        {
            if (neighbours[i].block == block)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Blocks only connect over an edge that is not the side of a slope and that both have at the same height.
    /// </summary>
    protected override bool canConnectWith(Block toBlock, Vector3 forward)
    {
        if (!base.canConnectWith(toBlock, forward))
        {
            return false;
        }

        Vector3 delta = toBlock.centerPosition - centerPosition;
        int side;
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.z))
        {
            // Sides are numbered 0 = -z, 1 = +x, 2 = +z, 3 = -x to index attachmentDirections; the
            // neighbour's facing side is (side + 2) % 4.
            side = delta.x > 0 ? 1 : 3;
        }
        else
        {
            side = delta.z > 0 ? 2 : 0;
        }

        if (isSideSloped(side) || toBlock.isSideSloped((side + 2) % 4))
        {
            return false;
        }

        Vector3 edge = centerPosition + attachmentDirections[side] * 0.5f;
        // Both tops are sampled at the midpoint of the shared edge; 0.05 absorbs float error.
        return Mathf.Abs(getTopSideY(edge) - toBlock.getTopSideY(edge)) < 0.05f;
    }
}
