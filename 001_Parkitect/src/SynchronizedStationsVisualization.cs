using UnityEngine;

public class SynchronizedStationsVisualization : MonoBehaviour
{
}
