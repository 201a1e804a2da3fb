using UnityEngine;

public class TVImageController : MonoBehaviour
{
}
