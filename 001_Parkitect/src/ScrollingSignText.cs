using UnityEngine;

public class ScrollingSignText : MonoBehaviour
{
}
