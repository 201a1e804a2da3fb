using UnityEngine;

/// <summary>
/// The position of a tile: whole x and z, and the height y, which lies at full or half units.
/// </summary>
public struct TileVector3
{
    /// <summary>
    /// Level neighbours: y is 0, so adding one moves a tile without changing height.
    /// </summary>
    public static readonly TileVector3 forward = new TileVector3(0, 0f, 1);
    public static readonly TileVector3 back = new TileVector3(0, 0f, -1);
    public static readonly TileVector3 left = new TileVector3(-1, 0f, 0);
    public static readonly TileVector3 right = new TileVector3(1, 0f, 0);

    public int x;
    public float y;
    public int z;

    public TileVector3(int x, float y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Float because y may be a half height.
    /// </summary>
    public static float Dot(TileVector3 a, TileVector3 b)
    {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    /// <summary>
    /// Tile coordinates map one to one onto world units.
    /// </summary>
    public static implicit operator Vector3(TileVector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public static TileVector3 operator +(TileVector3 a, TileVector3 b)
    {
        return new TileVector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static TileVector3 operator -(TileVector3 a, TileVector3 b)
    {
        return new TileVector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }
}
