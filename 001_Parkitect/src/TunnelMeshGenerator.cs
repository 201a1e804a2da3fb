using UnityEngine;

public class TunnelMeshGenerator : ScriptableObject
{
}
