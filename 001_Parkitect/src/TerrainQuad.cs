using UnityEngine;

public class TerrainQuad : MonoBehaviour
{
}
