/*
 * Edits a holding brake's duration through a unit input field. Each text change is read back,
 * rounded to an int and applied to the segment only if it differs from the stored duration.
 */
using System;
using UnityEngine;
using Parkitect.UI;

public class HoldingBrakeSettingsUI : SegmentSettingsUI
{

    public UIUnitInputField holdingDurationInput;

    [NonSerialized]
    public int holdingDuration;


    public virtual void Start()
    {
        holdingDurationInput.setValue(holdingDuration);
        // The listener is registered after the initial setValue, so showing the stored value does
        // not trigger an apply.
        holdingDurationInput.inputField.onValueChanged.AddListener(onValueChanged);
    }

    private void onValueChanged(string value)
    {
        onValueChanged(Mathf.RoundToInt(holdingDurationInput.getValue()));
    }

    public void onValueChanged(int newHoldingTime)
    { 
        if (newHoldingTime != this.holdingDuration)
        {
            this.holdingDuration = newHoldingTime;
            trackSegment.applySettingsFromUI(this);
        }
    }

}
