/*
 * Edits a launch segment's target speed through one input field. Every text change reads the value
 * back and applies settings to the segment. Min and max setters take m/s and store display-unit
 * validator bounds.
 */
using System;
using UnityEngine;
using Parkitect.UI;

public class LaunchSpeedSettingsUI : SegmentSettingsUI
{

    [SerializeField]
    private UIVelocityInputField targetSpeedInput;

    [SerializeField]
    private InputFieldValidatorFloat inputValidator;


    [NonSerialized]
    public float targetSpeed;


    public virtual void Start()
    {
        targetSpeedInput.setValue(targetSpeed);
        targetSpeedInput.inputField.onValueChanged.AddListener((string value) =>
        {
            targetSpeed = targetSpeedInput.getValue();
            trackSegment.applySettingsFromUI(this);
        });
    }

    public void setMinSpeed(float valueMS)
    {
        // The validator compares typed display values, so m/s bounds are converted first.
        inputValidator.minValue = TextUtility.convertToDisplayVelocity(valueMS);
    }

    public void setMaxSpeed(float valueMS)
    {
        inputValidator.maxValue = TextUtility.convertToDisplayVelocity(valueMS);
    }

}
