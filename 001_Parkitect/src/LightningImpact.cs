using UnityEngine;

public class LightningImpact : MonoBehaviour
{
}
