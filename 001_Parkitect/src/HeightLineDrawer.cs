using UnityEngine;

public class HeightLineDrawer : MonoBehaviour
{
}
