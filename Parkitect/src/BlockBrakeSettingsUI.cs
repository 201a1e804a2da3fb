using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings of a block brake in the track builder: whether it also acts as a trim brake, and to which speed.
/// </summary>
public class BlockBrakeSettingsUI : BrakeSettingsUI
{
    [SerializeField]
    private Toggle actAsTrimBrakeToggle;

    [NonSerialized]
    public bool actAsTrimBrake;

    /// <summary>
    /// The toggle is synced before the listener is added, so the initial value does not call
    /// applySettings.
    /// </summary>
    public override void Start()
    {
        base.Start();
        updateMaxSpeedInput();
        if (actAsTrimBrakeToggle != null)
        {
            actAsTrimBrakeToggle.isOn = actAsTrimBrake;
            actAsTrimBrakeToggle.onValueChanged.AddListener(onActAsTrimBrakeChanged);
        }
    }

    private void onActAsTrimBrakeChanged(bool value)
    {
        // Only a real change updates the input and applies the settings.
        if (value == actAsTrimBrake)
        {
            return;
        }

        actAsTrimBrake = value;
        updateMaxSpeedInput();
        applySettings();
    }

    // the speed only matters while the block brake acts as a trim brake
    private void updateMaxSpeedInput()
    {
        if (maxSpeedInput != null)
        {
            // The speed input is shown only while the block brake acts as a trim brake.
            maxSpeedInput.gameObject.SetActive(actAsTrimBrake);
        }
    }
}
