using UnityEngine;

public class TerrainCollection
{
}
