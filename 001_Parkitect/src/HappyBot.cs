using UnityEngine;

public class HappyBot : MonoBehaviour
{
}
