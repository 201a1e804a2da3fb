/*
 * Randomly varies a child light's intensity and this object's local position around values
 * captured in Awake, re-rolling once every flickerDelay seconds.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    [Range(0, 1f)]
    public float intensityFlickerStrength  = 0f;
    [Range(0, 1f)]
    public float positionFlickerStrength = 0f;
    [Range(0, 1f)]
    public float flickerDelay = 0f;
    
    private Light light; 
    private float defaultIntensity;
    private Vector3 defaultPosition;

    private float flickerCountdown = 0f;

    void Awake()
    {
        // Needs a Light on this object or a child. Intensity and position are captured once here,
        // so later flickers never drift away from these bases.
        this.light = GetComponentInChildren<Light>();
        this.defaultIntensity = light.intensity;
        this.defaultPosition = this.transform.localPosition;
    }
    
    void Update ()
    {
        flickerCountdown -= Time.deltaTime;
        if (flickerCountdown < 0)
        {
            if (this.intensityFlickerStrength > 0)
            {
                // Random.Range over floats is inclusive, so a strength of 0.3 gives between 70%
                // and 100% of the base intensity.
                this.light.intensity = this.defaultIntensity * Random.Range(1 - this.intensityFlickerStrength, 1);
            }

            if (this.positionFlickerStrength > 0)
            {
                this.transform.localPosition = this.defaultPosition + Random.insideUnitSphere * Random.Range(0, this.positionFlickerStrength);
            }

            // A delay of 0 re-rolls on every frame.
            this.flickerCountdown = flickerDelay;
        }
    }
}
