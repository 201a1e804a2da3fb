/// <summary>
/// A block next to another block. Sides 0-3 are the edges (back, right, forward, left, as Block.attachmentDirections),
/// sides 4-7 the corners (back left, back right, forward right, forward left), matching the bits of the tile mapping bitmask.
/// </summary>
public class BlockNeighbour
{
    public readonly Block block;
    public readonly int side;
    public readonly int sideBit;

    public BlockNeighbour(Block block, int side)
    {
        this.block = block;
        this.side = side;
        // One bit per side, e.g. side 5 gives 32, so a block's neighbours can be OR-ed into one
        // mask.
        this.sideBit = 1 << side;
    }
}
