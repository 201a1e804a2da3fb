using UnityEngine;

public class MenuTool : MonoBehaviour
{
}
