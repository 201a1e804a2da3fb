/*
 * Names Unity layer numbers for lookups by index and, separately, the matching single-bit masks
 * used where Unity expects a layer mask, such as raycast filters.
 */
using UnityEngine;

/// <summary>
/// Abstract so it cannot be instantiated; every member is a compile-time constant.
/// </summary>
public abstract class LayerMasks
{
    public const int ID_DEFAULT = 0;

    public const int ID_TRANSPARENTFX = 1;

    public const int ID_WATER = 4;

    public const int ID_COASTER_CARS = 8;

    public const int ID_PATHS = 9;

    public const int ID_PEOPLE = 10;

    public const int ID_TERRAIN = 12;

    public const int ID_COASTER_TRACKS = 13;

    public const int ID_SHOPS = 14;

    public const int ID_SUPPORTS = 15;

    public const int ID_FLAT_RIDES = 16;

    public const int ID_BUILDVOLUMES = 17;

    public const int ID_BLUEPRINT = 19;

    public const int ID_MOUSECOLLIDERS = 21;

    public const int ID_PREVIEWRENDERER = 22;

    public const int ID_TERRAINCLIPS = 25;

    public const int ID_DECO = 26;

    /// <summary>
    /// Each mask is 1 shifted left by the matching ID, so WATER = 1 &lt;&lt; 4 = 16 and PATHS =
    /// 512. Masks combine with |, so PATHS | TERRAIN hits both layers.
    /// </summary>
    public const int WATER = 1 << 4;
    
    public const int PATHS = 1 << 9;
    
    public const int PEOPLE = 1 << 10;
    
    public const int TERRAIN = 1 << 12;

    public const int COASTER_TRACKS = 1 << 13;

    public const int SHOPS = 1 << 14;
    
    public const int SUPPORTS = 1 << 15;
    
    public const int FLAT_RIDES = 1 << 16;
    
    public const int BUILDVOLUMES = 1 << 17;
    
    public const int BLUEPRINT = 1 << 19;
    
    public const int MOUSECOLLIDERS = 1 << 21;

    public const int DECO = 1 << 26;
}
