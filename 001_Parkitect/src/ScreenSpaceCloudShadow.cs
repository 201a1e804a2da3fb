using UnityEngine;

public class ScreenSpaceCloudShadow : MonoBehaviour
{
}
