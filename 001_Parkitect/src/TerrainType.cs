using UnityEngine;

public class TerrainType : ScriptableObject
{
}
