using UnityEngine;

public class SpawnBuilder : MonoBehaviour
{
}
