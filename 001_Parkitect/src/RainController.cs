using UnityEngine;

public class RainController : MonoBehaviour
{
}
