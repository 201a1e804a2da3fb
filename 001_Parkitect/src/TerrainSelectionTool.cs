using UnityEngine;

public class TerrainSelectionTool : MonoBehaviour
{
}
