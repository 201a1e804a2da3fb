using UnityEngine;

public class TerrainGridProjector : MonoBehaviour
{
}
