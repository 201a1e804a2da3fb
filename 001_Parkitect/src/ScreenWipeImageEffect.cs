using UnityEngine;

public class ScreenWipeImageEffect : MonoBehaviour
{
}
