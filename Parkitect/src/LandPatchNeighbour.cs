/// <summary>
/// A land patch next to another one, on side 0-3 (back, right, forward, left).
/// </summary>
public struct LandPatchNeighbour
{
    public LandPatch landPatch;
    /// <summary>
    /// Only 0 to 3 are meant; nothing here checks the value.
    /// </summary>
    public int side;
}
