using System;
using UnityEngine;
using Parkitect.UI;

/// <summary>
/// The settings of a brake in the track builder: the speed (m/s) it slows trains down to.
/// </summary>
public class BrakeSettingsUI : SegmentSettingsUI
{
    [SerializeField]
    protected UIVelocityInputField maxSpeedInput;

    [NonSerialized]
    public float maxSpeed;

    public virtual void Start()
    {
        // Without an input field, the UI neither shows nor changes the speed.
        if (maxSpeedInput == null)
        {
            return;
        }

        // Set before the listener is added, so showing the current value doesn't apply it back to
        // the segment.
        maxSpeedInput.setValue(maxSpeed);
        maxSpeedInput.inputField.onValueChanged.AddListener(onMaxSpeedChanged);
    }

    private void onMaxSpeedChanged(string value)
    {
        float newMaxSpeed = maxSpeedInput.getValue();
        // Unchanged values aren't applied again.
        if (newMaxSpeed != maxSpeed)
        {
            maxSpeed = newMaxSpeed;
            applySettings();
        }
    }

    protected void applySettings()
    {
        if (trackSegment != null)
        {
            trackSegment.applySettingsFromUI(this);
        }
    }
}
