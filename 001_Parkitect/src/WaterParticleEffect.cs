using UnityEngine;

public class WaterParticleEffect : MonoBehaviour
{
}
