using UnityEngine;

/// <summary>
/// The flash and sparks where a lightning bolt hits the ground; it fades out and removes itself.
/// </summary>
public class LightningImpact : MonoBehaviour
{
    public float lifetime = 1.5f;

    private Light flash;
    private float startIntensity;
    private float age;

    private void Awake()
    {
        // Only the first light found fades, from the intensity it starts with.
        flash = GetComponentInChildren<Light>();
        if (flash != null)
        {
            startIntensity = flash.intensity;
        }

        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Play();
        }
    }

    private void Update()
    {
        age += Time.deltaTime;
        if (flash != null)
        {
            // Lerp clamps, so the flash stays at 0 once age reaches lifetime, even with lifetime
            // 0.
            flash.intensity = Mathf.Lerp(startIntensity, 0, age / lifetime);
        }

        if (age >= lifetime)
        {
            // The impact removes itself, so whoever spawns it need not destroy it.
            Destroy(gameObject);
        }
    }
}
