using UnityEngine;

public class TowerRideHeightHandle : MonoBehaviour
{
}
