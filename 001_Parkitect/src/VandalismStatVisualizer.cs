using UnityEngine;

public class VandalismStatVisualizer : MonoBehaviour
{
}
