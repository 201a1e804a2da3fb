using UnityEngine;

public class TerrainClipsMaskCamera : MonoBehaviour
{
}
