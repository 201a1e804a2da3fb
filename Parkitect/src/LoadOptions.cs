/*
 * Flags that choose which categories loading skips: deco, paths, rides, shops and utility.
 */
using UnityEngine;

public struct LoadOptions
{
    public bool skipDeco;
    public bool skipPaths;
    public bool skipRides;
    public bool skipShops;
    public bool skipUtility;
}
