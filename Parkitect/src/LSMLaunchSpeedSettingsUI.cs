/*
 * Edits a linear-motor launch's target speed and acceleration through two input fields. Start
 * shows both stored values, then applies settings to the segment on every text change of either
 * field, with no check for an unchanged value. The setters set each validator's bounds. Speed
 * bounds arrive in m/s and are converted to display units. Acceleration bounds are stored as
 * given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Parkitect.UI;

public class LSMLaunchSpeedSettingsUI : SegmentSettingsUI
{

    [SerializeField]
    private UIVelocityInputField targetSpeedInput;

    [SerializeField]
    private InputFieldValidatorFloat speedInputValidator;

    [SerializeField]
    private UIVelocityInputField targetAccelerationInput;

    [SerializeField]
    private InputFieldValidatorFloat accelerationInputValidator;


    [NonSerialized]
    public float targetSpeed;

    [NonSerialized]
    public float targetAcceleration;


    public virtual void Start()
    {
        targetSpeedInput.setValue(targetSpeed);
        // Every edit re-reads the field and re-applies the whole settings, even if the number is
        // unchanged.
        targetSpeedInput.inputField.onValueChanged.AddListener((string value) =>
        {
            targetSpeed = targetSpeedInput.getValue();
            trackSegment.applySettingsFromUI(this);
        });

        targetAccelerationInput.setValue(targetAcceleration);
        targetAccelerationInput.inputField.onValueChanged.AddListener((string value) =>
        {
            targetAcceleration = targetAccelerationInput.getValue();
            trackSegment.applySettingsFromUI(this);
        });

      }

    public void setMinSpeed(float valueMS)
    {
        // Bounds arrive in m/s, but the validator checks the text the player types, so they are
        // converted to display units.
        speedInputValidator.minValue = TextUtility.convertToDisplayVelocity(valueMS);
    }

    public void setMaxSpeed(float valueMS)
    {
        speedInputValidator.maxValue = TextUtility.convertToDisplayVelocity(valueMS);
    }

    public void setMinAcceleration(float valueMS)
    {
        // Acceleration bounds are passed through without any display conversion.
        accelerationInputValidator.minValue = valueMS;
    }

    public void setMaxAcceleration(float valueMS)
    {
        accelerationInputValidator.maxValue = valueMS;
    }

}
