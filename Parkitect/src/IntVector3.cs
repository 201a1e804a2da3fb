/*
 * A value type of three int coordinates that converts to and from Unity's Vector3 and compares by
 * value, with Equals and GetHashCode kept consistent.
 */
using System;
using UnityEngine;

/// <summary>
/// A position of whole units, as the cells of the visibility grid are addressed.
/// </summary>
public struct IntVector3 : IEquatable<IntVector3>
{
    public int x;
    public int y;
    public int z;

    public IntVector3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// The unit cell the position lies in.
    /// </summary>
    public static explicit operator IntVector3(Vector3 v)
    {
        // Flooring keeps negative coordinates in the right cell: (-0.5, 1.9, 2.0) becomes (-1, 1,
        // 2), where a cast to int would give 0 for x.
        return new IntVector3(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y), Mathf.FloorToInt(v.z));
    }

    public static implicit operator Vector3(IntVector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public static bool operator ==(IntVector3 a, IntVector3 b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(IntVector3 a, IntVector3 b)
    {
        return !(a == b);
    }

    public bool Equals(IntVector3 other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is IntVector3 && this == (IntVector3)obj;
    }

    public override int GetHashCode()
    {
        // Each coordinate is multiplied by its own large constant and the products are XORed; int
        // multiplication wraps in an unchecked context, so large coordinates still hash.
        return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ", " + z + ")";
    }
}
