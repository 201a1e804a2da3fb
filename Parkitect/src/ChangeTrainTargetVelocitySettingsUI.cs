/*
 * Edits a track segment's target train velocity through a unit input field. Start limits the
 * validator to the ride's per-segment minimum and maximum, converted to display units and rounded
 * to the field's step, then shows the current value. Each change that alters the number is pushed
 * to the segment.
 */
using System;
using UnityEngine;
using Parkitect.UI;

public class ChangeTrainTargetVelocitySettingsUI : SegmentSettingsUI
{

    [SerializeField]
    private UIUnitInputField speedInput;

    [SerializeField]
    private InputFieldValidatorFloat inputValidator;

    [NonSerialized]
    public float targetVelocity;


    public virtual void Start()
    {
        inputValidator.minValue = MathUtility.roundToNearest(TextUtility.convertToDisplayVelocity(trackSegment.track.TrackedRide.minPerSegmentVelocity), speedInput.changeAmount);
        inputValidator.maxValue = MathUtility.roundToNearest(TextUtility.convertToDisplayVelocity(trackSegment.track.TrackedRide.maxPerSegmentVelocity), speedInput.changeAmount);
        speedInput.setValue(targetVelocity); 
    }

    public void onValueChanged(string value)
    {
        float newValue = speedInput.getValue();

        // Text edits that leave the parsed number unchanged do not re-apply settings to the
        // segment.
        if (newValue != this.targetVelocity)
        {
            this.targetVelocity = newValue;
            trackSegment.applySettingsFromUI(this);
        }
    }

}
