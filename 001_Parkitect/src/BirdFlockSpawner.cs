using UnityEngine;

public class BirdFlockSpawner : MonoBehaviour
{
}
