using UnityEngine;

public class TrashStatVisualizer : MonoBehaviour
{
}
