using UnityEngine;

public class DecorationStatVisualizer : MonoBehaviour
{
}
