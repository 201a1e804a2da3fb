using UnityEngine;

public class CrossedTileInfo
{
    private int x, z;
    public bool hidden;

    public CrossedTiles crossedTiles;

    /// <summary>
    /// Minimums start at MaxValue and maximums at MinValue, so the first sample sets both.
    /// Unsampled getters return these extremes plus offsetY.
    /// </summary>
    private float minYOnRails = float.MaxValue;
    private float maxYOnRails = float.MinValue;

    private float minY = float.MaxValue;
    private float maxY = float.MinValue;

    public CrossedTileInfo(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public void sampleYOnRails(float ySample)
    {
        minYOnRails = Mathf.Min(minYOnRails, ySample);
        maxYOnRails = Mathf.Max(maxYOnRails, ySample);
    }

    public void sampleY(float ySample)
    {
        minY = Mathf.Min(minY, ySample);
        maxY = Mathf.Max(maxY, ySample);
    }

    /**
     * Copy this to copyTo.
     */
    public void copyTo(CrossedTileInfo copyTo)
    {
        // The crossedTiles reference is not copied; copyTo keeps its own owner.
        copyTo.x = this.x;
        copyTo.z = this.z;
        copyTo.minYOnRails = this.minYOnRails;
        copyTo.maxYOnRails = this.maxYOnRails;
        copyTo.minY = this.minY;
        copyTo.maxY = this.maxY;
        copyTo.hidden = this.hidden;
    }

    /// <summary>
    /// You need to pass local coordinates. Use getLocalX and getLocalZ to get them.
    /// </summary>
    public static int getTileHash(int tileX, int tileZ)
    {
        // Hash = xSize * tileZ + tileX, e.g. xSize 100 and tile (3, 2) give 203. It is unique only
        // while 0 <= tileX < xSize, and it changes if the park's xSize changes.
        return (GameController.Instance.park.xSize * tileZ + tileX);
    }

    /// <summary>
    /// Get the world x. (world must be used instead of local!)
    /// </summary>
    public int getWorldX()
    {
        // World = local + owning offset. This needs crossedTiles, which addCrossedTile sets.
        return x+crossedTiles.offsetX;
    }

    /// <summary>
    /// Get the world z. (world must be used instead of local!)
    /// </summary>
    public int getWorldZ()
    {
        return z+crossedTiles.offsetZ;
    }

    /// <summary>
    /// Get the local x that doesn't depend on the way the track is built or on the offset assigned to CrossedTiles.
    /// (Use world x only to get the tile from the park)
    /// </summary>
    public int getLocalX()
    {
        return x;
    }

    /// <summary>
    /// Get the local z that doesn't depend on the way the track is built or on the offset assigned to CrossedTiles.
    /// (Use world z only to get the tile from the park)
    /// </summary>
    public int getLocalZ()
    {
        return z;
    }

    public float getMaxY()
    {
        // offsetY is added when read, so moving the piece vertically shifts every stored sample
        // without resampling.
        return maxY + crossedTiles.offsetY;
    }

    public float getMinY()
    {
        return minY + crossedTiles.offsetY;
    }

    public float getMinYOnRails()
    {
        return minYOnRails + crossedTiles.offsetY;
    }

    public float getMaxYOnRails()
    {
        return maxYOnRails + crossedTiles.offsetY;
    }
}
