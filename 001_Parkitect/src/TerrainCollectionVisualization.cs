using UnityEngine;

public class TerrainCollectionVisualization : MonoBehaviour
{
}
