using UnityEngine;

public class WaterChunk : MonoBehaviour
{
}
