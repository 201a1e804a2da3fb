using UnityEngine;

public class ShockwaveController : MonoBehaviour
{
}
