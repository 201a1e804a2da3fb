using UnityEngine;

public class DestructManager : MonoBehaviour
{
}
