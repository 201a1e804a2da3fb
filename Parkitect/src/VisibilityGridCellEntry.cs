/*
 * Packs an object id, two flag bits and a cells byte into one uint: cells in the top 8 bits, flags
 * in bits 22–23 and the id in the low 22 bits. Each setter masks its value and keeps the other
 * bits, so the fields can be set in any order.
 */
using System.Runtime.InteropServices;

[StructLayout( LayoutKind.Explicit )]
public struct VisibilityGridCellEntry
{
    private const uint CELL_MASK      = 0xFF000000;
    private const uint FLAGS_MASK     = 0x00C00000;
    /// <summary>
    /// For example id 5, flags value 1 and cells 3 pack to 0x03400005; any bits outside a field's
    /// mask are dropped.
    /// </summary>
    private const uint OBJECT_ID_MASK = 0x003FFFFF;

    [FieldOffset( 0 )]
    private uint data;

    public VisibilityGridCellEntry( uint objectId, VisibilityGridObjectTypeFlag flags, byte cells )
    {
        // A struct's fields must be assigned before the property setters, which read data, can
        // run.
        data          = 0;
        this.objectId = objectId;
        this.flags    = flags;
        this.cells    = cells;
    }

    public byte cells
    {
        get { return (byte)( ( data & CELL_MASK ) >> 24 ); }
        set { data = ( ( (uint)value << 24 ) & CELL_MASK ) | ( data & ~CELL_MASK ); }
    }

    public uint objectId
    {
        get { return data & OBJECT_ID_MASK; }
        set { data = ( value & OBJECT_ID_MASK ) | ( data & ~OBJECT_ID_MASK ); }
    }

    public VisibilityGridObjectTypeFlag flags
    {
        get { return (VisibilityGridObjectTypeFlag)(byte)( ( data & FLAGS_MASK ) >> 22 ); }
        set { data = ( ( (uint)(byte)value << 22 ) & FLAGS_MASK ) | ( data & ~FLAGS_MASK ); }
    }
}
