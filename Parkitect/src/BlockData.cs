using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the blocks of a park by tile position. A block is registered on its tile at its height and, when it is a
/// sloped ConnectedBlock, at every height step up to the top of its slope, so it is found from both of its ends.
/// </summary>
public class BlockData
{
    /// <summary>
    /// Added to the height step index of every key. Keys stay unique for any height because x and z
    /// are range-checked before getKey is used.
    /// </summary>
    private const int heightOffset = 1024;

    private readonly int xSize;
    private readonly int zSize;

    private readonly Dictionary<long, Block> blocks = new Dictionary<long, Block>();
    private readonly Dictionary<Block, List<long>> registeredKeys = new Dictionary<Block, List<long>>();
    private readonly List<Block> allBlocks = new List<Block>();

    private static readonly int[] neighbourOffsetsX = { 0, 1, 0, -1, -1, 1, 1, -1 };
    private static readonly int[] neighbourOffsetsZ = { -1, 0, 1, 0, -1, -1, 1, 1 };

    public BlockData(int xSize, int ySize, int zSize)
    {
        this.xSize = xSize;
        this.zSize = zSize;
    }

    /// <summary>
    /// Packs tile x, z and height step into one key. With xSize = zSize = 100, height index 1030, z
    /// = 5 and x = 7, the key is (1030 * 100 + 5) * 100 + 7 = 10300507.
    /// </summary>
    private long getKey(int x, float y, int z)
    {
        long heightIndex = Mathf.RoundToInt(MathUtility.roundToTileY(y) / MathUtility.TILE_HEIGHT_STEP) + heightOffset;
        return (heightIndex * zSize + z) * xSize + x;
    }

    private bool isInside(int x, int z)
    {
        return x >= 0 && x < xSize && z >= 0 && z < zSize;
    }

    public void addBlock(Block block)
    {
        // Drops any keys from an earlier add, so a moved block is not found at its old place. It
        // also keeps registeredKeys.Add from throwing on a block that is already registered.
        removeBlock(block);

        TileVector3 tilePosition = block.tilePosition;
        // Blocks off the map are neither keyed nor listed in allBlocks.
        if (!isInside(tilePosition.x, tilePosition.z))
        {
            return;
        }

        float height = 0;
        ConnectedBlock connectedBlock = block as ConnectedBlock;
        if (connectedBlock != null)
        {
            height = connectedBlock.slopeHeight;
        }

        List<long> keys = new List<long>();
        // The 0.01 tolerance keeps float error from dropping the top step of a slope. A block that
        // is not a ConnectedBlock gets exactly one key.
        for (float dy = 0; dy <= height + 0.01f; dy += MathUtility.TILE_HEIGHT_STEP)
        {
            long key = getKey(tilePosition.x, tilePosition.y + dy, tilePosition.z);
            // Overwrites whatever block held this key. That block still lists the key, which is
            // why removeBlock checks ownership.
            blocks[key] = block;
            keys.Add(key);
        }

        registeredKeys.Add(block, keys);
        allBlocks.Add(block);
    }

    public void removeBlock(Block block)
    {
        List<long> keys;
        if (!registeredKeys.TryGetValue(block, out keys))
        {
            return;
        }

        foreach (long key in keys)
        {
            Block registeredBlock;
            // Removes the key only while it still points to this block, because a later addBlock
            // may have taken it over.
            if (blocks.TryGetValue(key, out registeredBlock) && ReferenceEquals(registeredBlock, block))
            {
                blocks.Remove(key);
            }
        }

        registeredKeys.Remove(block);
        allBlocks.Remove(block);
    }

    public Block getBlock(int x, float y, int z)
    {
        if (!isInside(x, z))
        {
            return null;
        }

        Block block;
        if (blocks.TryGetValue(getKey(x, y, z), out block))
        {
            return block;
        }

        return null;
    }

    public Block getBlock(Vector3 position)
    {
        // Floors so that fractional negative coordinates map to the tile below rather than
        // rounding toward zero.
        return getBlock(Mathf.FloorToInt(position.x), position.y, Mathf.FloorToInt(position.z));
    }

    public Block getBlock(Vector3 position, float dx, float dy, float dz)
    {
        return getBlock(position + new Vector3(dx, dy, dz));
    }

    /// <summary>
    /// Returns a copy of the list of all registered blocks.
    /// </summary>
    public IList<Block> getAllBlocks()
    {
        return allBlocks.ToArray();
    }

    /// <summary>
    /// The blocks on the tiles next to the given position at its height: the four edge neighbours and,
    /// if wanted, the four corner neighbours.
    /// </summary>
    public List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, bool includeDiagonal = true)
    {
        List<BlockNeighbour> neighbours = new List<BlockNeighbour>();

        int x = Mathf.FloorToInt(relativeToPosition.x);
        int z = Mathf.FloorToInt(relativeToPosition.z);
        int sides = includeDiagonal ? 8 : 4;
        for (int side = 0; side < sides; side++)
        {
            // Neighbours are looked up at the same height only.
            Block block = getBlock(x + neighbourOffsetsX[side], relativeToPosition.y, z + neighbourOffsetsZ[side]);
            if (block != null)
            {
                neighbours.Add(new BlockNeighbour(block, side));
            }
        }

        return neighbours;
    }
}
