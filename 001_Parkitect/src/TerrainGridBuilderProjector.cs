using UnityEngine;

public class TerrainGridBuilderProjector : MonoBehaviour
{
}
