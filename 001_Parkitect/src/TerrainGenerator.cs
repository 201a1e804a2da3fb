using UnityEngine;

public class TerrainGenerator
{
}
