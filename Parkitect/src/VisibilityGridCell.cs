using System;
using UnityEngine;

/// <summary>
/// One or more of the eight half-size sub-cells of a unit cell of the visibility grid.
/// Sub-cell i has its x half in bit 0 of i, its y half in bit 1 and its z half in bit 2; cell holds the bits 1 &lt;&lt; i.
/// </summary>
public struct VisibilityGridCell : IEquatable<VisibilityGridCell>
{
    public IntVector3 position;
    public byte cell;

    /// <summary>
    /// The sub-cell the world position lies in.
    /// </summary>
    public VisibilityGridCell(Vector3 worldPosition)
    {
        position = (IntVector3)worldPosition;
        int index = 0;
        // Each offset is compared against the half-size CELL_SIZE, so an offset of at least one
        // half selects the upper sub-cell on that axis.
        if (worldPosition.x - position.x >= VisibilityGrid.CELL_SIZE) index |= 1;
        if (worldPosition.y - position.y >= VisibilityGrid.CELL_SIZE) index |= 2;
        if (worldPosition.z - position.z >= VisibilityGrid.CELL_SIZE) index |= 4;
        cell = (byte)(1 << index);
    }

    public VisibilityGridCell(IntVector3 position, byte cell)
    {
        this.position = position;
        this.cell = cell;
    }

    /// <summary>
    /// The index (0-7) of the (lowest) sub-cell held.
    /// </summary>
    public int cellIndex
    {
        get
        {
            for (int i = 0; i < 8; i++)
            {
                if ((cell & (1 << i)) != 0)
                {
                    return i;
                }
            }

            // An empty mask reports sub-cell 0, so origin then gives sub-cell 0's center.
            return 0;
        }
    }

    /// <summary>
    /// The center of the (lowest) sub-cell held, in world space.
    /// </summary>
    public Vector3 origin
    {
        get
        {
            int index = cellIndex;
            float half = VisibilityGrid.CELL_SIZE;
            // With h = CELL_SIZE, index 5 sets the x and z bits, giving position + (1.5h, 0.5h,
            // 1.5h).
            return new Vector3(
                position.x + half / 2 + ((index & 1) != 0 ? half : 0),
                position.y + half / 2 + ((index & 2) != 0 ? half : 0),
                position.z + half / 2 + ((index & 4) != 0 ? half : 0));
        }
    }

    public static bool operator ==(VisibilityGridCell a, VisibilityGridCell b)
    {
        // Masks must match exactly, so one position holding different sub-cell sets compares
        // unequal.
        return a.position == b.position && a.cell == b.cell;
    }

    public static bool operator !=(VisibilityGridCell a, VisibilityGridCell b)
    {
        return !(a == b);
    }

    public bool Equals(VisibilityGridCell other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is VisibilityGridCell && this == (VisibilityGridCell)obj;
    }

    public override int GetHashCode()
    {
        // Equal values always hash equally.
        return position.GetHashCode() * 257 + cell;
    }
}
