using UnityEngine;

/// <summary>
/// Switches the lights (and glowing parts) below it on and off: on when enabled (by its object being in use) or forced
/// on (e.g. a submarine under water), but never while broken (e.g. a vandalized lamp).
/// </summary>
public class LightController : MonoBehaviour, ILightEffect
{
    [Tooltip("Whether the lights are on as long as nothing switches them off")]
    public bool enabledByDefault = true;

    [Tooltip("Objects that are only shown while the lights are on (e.g. glowing bulbs)")]
    public GameObject[] lightObjects = new GameObject[0];

    private Light[] lights;

    private bool isEnabled;

    private bool isForceEnabled;

    private bool isBroken;

    private void Awake()
    {
        // true includes inactive children, so lights on hidden objects are switched too.
        lights = GetComponentsInChildren<Light>(true);
        isEnabled = enabledByDefault;
        apply();
    }

    public void setEnabled(bool enabled)
    {
        isEnabled = enabled;
        apply();
    }

    public void setForceEnabled(bool forceEnabled)
    {
        isForceEnabled = forceEnabled;
        apply();
    }

    public void setIsBroken(bool isBroken)
    {
        this.isBroken = isBroken;
        apply();
    }

    private bool isOn()
    {
        // Broken overrides both enabled and forced.
        return !isBroken && (isEnabled || isForceEnabled);
    }

    private void apply()
    {
        // Before Awake only the state is stored, and Awake then resets isEnabled to
        // enabledByDefault before applying it.
        if (lights == null)
        {
            return;
        }

        bool on = isOn();
        foreach (Light light in lights)
        {
            if (light != null)
            {
                light.enabled = on;
            }
        }

        foreach (GameObject lightObject in lightObjects)
        {
            if (lightObject != null)
            {
                lightObject.SetActive(on);
            }
        }
    }
}
