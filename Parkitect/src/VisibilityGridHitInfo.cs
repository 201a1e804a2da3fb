/// <summary>
/// Result of a grid hit test; the constructor marks it a hit, and the default value is a miss.
/// </summary>
public struct VisibilityGridHitInfo
{
    public VisibilityGridCell position;
    public bool               hit;

    public VisibilityGridHitInfo( VisibilityGridCell position )
    {
        this.position = position;
        hit           = true;
    }
}
