/*
 * Holds the entries of objects overlapping one unit cell and keeps two bitmasks, opaqueCells and
 * solidCells. Each is the OR of the cells bytes of the entries that carry the OPAQUE or SOLID
 * flag. add merges a new entry's bits in directly, while remove rescans all remaining entries,
 * because OR'd bits cannot be taken back out one entry at a time.
 */
using System.Collections.Generic;

/// <summary>
/// VisibilityGridUnitCell - tracking of dynamic objects
/// </summary>
public class VisibilityGridUnitCell
{
    public List<VisibilityGridCellEntry> contents = new List<VisibilityGridCellEntry>();

    public byte opaqueCells;
    public byte solidCells;
    public bool dirty = true;

    public List<VisibilityGridCellEntry> visibleObjects;

    public VisibilityGridCellTrackingInfo[] trackInfo;

    public int listeners;

    /// <summary>
    /// when height is set generate track info 
    /// </summary>
    public void createTrackInfo()
    {
        dirty        = true;
        // Eight tracking slots are created together with an empty visibleObjects list; both stay
        // null until this is called.
        trackInfo = new VisibilityGridCellTrackingInfo[8];
        visibleObjects = new List<VisibilityGridCellEntry>();

        for ( int i = 0; i < 8; i++ )
        {
            trackInfo[i] = new VisibilityGridCellTrackingInfo();
        }
    }

    private byte collectFlags( VisibilityGridObjectTypeFlag requiredFlag )
    {
        byte collectedCells = 0;

        for ( int i = 0; i < contents.Count; i++ )
        {
            if ( ( contents[i].flags & requiredFlag ) != requiredFlag )
            {
                continue;
            }

            //if cells were changed this would be horribly broken
            collectedCells |= contents[i].cells;

            // All 8 bits are already set, so further entries cannot change the result.
            if ( collectedCells == 0xFF )
            {
                break;
            }
        }

        return collectedCells;
    }

    public void add( VisibilityGridCellEntry entry )
    {
        contents.Add( entry );

        if ( ( entry.flags & VisibilityGridObjectTypeFlag.OPAQUE ) == VisibilityGridObjectTypeFlag.OPAQUE )
        {
            opaqueCells |= entry.cells;
        }

        if ( ( entry.flags & VisibilityGridObjectTypeFlag.SOLID ) == VisibilityGridObjectTypeFlag.SOLID )
        {
            solidCells |= entry.cells;
        }
    }

    public void remove( VisibilityGridCellEntry entry )
    {
        // Removes only the first entry with an equal packed value; a duplicate entry still counts
        // in the rebuilt masks.
        contents.Remove( entry );

        opaqueCells = collectFlags( VisibilityGridObjectTypeFlag.OPAQUE );
        solidCells  = collectFlags( VisibilityGridObjectTypeFlag.SOLID );
    }
}
