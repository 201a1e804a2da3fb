using UnityEngine;

public class LightController : MonoBehaviour
{
}
