/// <summary>
/// Flags of objects in the visibility grid that the visibility score looks at.
/// </summary>
public static class ObjectFlags
{
    /// <summary>
    /// Objects that can be seen into. Seeing into an object needs no flag bit (an object is see-through unless it
    /// is OPAQUE), so this mask holds none.
    /// </summary>
    public const VisibilityGridObjectTypeFlag GRID_HAS_INNERVIEW = VisibilityGridObjectTypeFlag.TRANSPARENT;
}
