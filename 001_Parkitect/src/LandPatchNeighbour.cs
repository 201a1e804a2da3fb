using UnityEngine;

public struct LandPatchNeighbour
{
}
