using UnityEngine;

public class RainProtectionVisualizer : MonoBehaviour
{
}
