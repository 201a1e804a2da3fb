using UnityEngine;

public class Waypoints : MonoBehaviour
{
}
