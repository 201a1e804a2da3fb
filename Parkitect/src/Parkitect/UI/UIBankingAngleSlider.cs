/*
 * Player drags reach onSliderValueChanged, which snaps the value to angleStep and writes it to
 * angle. The angle setter clamps the value, redraws the slider and text, and announces the delta
 * only when it changed. updateDisplay raises a guard flag while it writes slider.value, so the
 * slider's own change event doesn't feed back into angle. Setting startAngle only moves the slider
 * range.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Picks a banking (or rotation) angle in whole degrees. angle is the absolute angle; the slider reports the change
    /// from startAngle (the angle the segment starts with) through OnDeltaAngleChanged whenever angle changes, be it by
    /// the player or by code. The angle stays within +-angleLimit (unless that allows full turns) and, if
    /// limitDeltaAngle is set, within +-deltaAngleLimit of startAngle.
    /// </summary>
    public class UIBankingAngleSlider : MonoBehaviour
    {
        public delegate void OnDeltaAngleChangedHandler(int deltaAngle);

        public event OnDeltaAngleChangedHandler OnDeltaAngleChanged;

        [SerializeField]
        private Slider slider;

        [SerializeField]
        private TextMeshProUGUI angleText;

        [Tooltip("Degrees the angle snaps to")]
        [SerializeField]
        private int angleStep = 5;

        public int angleLimit = 180;

        public int deltaAngleLimit = 90;

        public bool limitDeltaAngle = true;

        private int currentAngle;

        private int currentStartAngle;

        private bool interactableValue = true;

        private bool isUpdatingSlider;

        public int angle
        {
            get { return currentAngle; }
            set
            {
                // The delta before the change, so setting a value that clamps back to the same
                // delta raises nothing.
                int previousDelta = currentAngle - currentStartAngle;
                currentAngle = clamp(value);
                updateDisplay();
                int delta = currentAngle - currentStartAngle;
                if (delta != previousDelta && OnDeltaAngleChanged != null)
                {
                    OnDeltaAngleChanged(delta);
                }
            }
        }

        public int startAngle
        {
            get { return currentStartAngle; }
            set
            {
                // currentAngle isn't clamped again and no event is raised, even though the delta
                // changes; the next angle set compares against this new delta.
                currentStartAngle = value;
                updateDisplay();
            }
        }

        public bool interactable
        {
            get { return interactableValue; }
            set
            {
                interactableValue = value;
                if (slider != null)
                {
                    slider.interactable = value;
                }
            }
        }

        private void Awake()
        {
            if (slider != null)
            {
                // Whole numbers keep the slider on integer degrees; the listener is the only way
                // player drags reach angle.
                slider.wholeNumbers = true;
                slider.onValueChanged.AddListener(onSliderValueChanged);
            }

            updateDisplay();
        }

        private void onSliderValueChanged(float value)
        {
            // Skips the slider.value write made by updateDisplay. When not interactable, slider
            // moves change nothing.
            if (isUpdatingSlider || !interactableValue)
            {
                return;
            }

            int step = Mathf.Max(1, angleStep);
            // With a step of 5, 12 gives 2.4, which rounds to 2, so 10; 13 gives 2.6, which rounds
            // to 3, so 15. A step below 1 counts as 1.
            angle = Mathf.RoundToInt(value / step) * step;
        }

        private int clamp(int value)
        {
            // An angleLimit of 180 or more leaves the absolute angle free. The delta limit comes
            // second, so it wins on conflict: start 170, deltaAngleLimit 90, value 300 gives 260.
            if (angleLimit < 180)
            {
                value = Mathf.Clamp(value, -angleLimit, angleLimit);
            }

            if (limitDeltaAngle)
            {
                value = Mathf.Clamp(value, currentStartAngle - deltaAngleLimit, currentStartAngle + deltaAngleLimit);
            }

            return value;
        }

        private void updateDisplay()
        {
            if (slider != null)
            {
                isUpdatingSlider = true;
                // The slider range follows the same limit that clamp applies last.
                int range = limitDeltaAngle ? deltaAngleLimit : angleLimit;
                slider.minValue = limitDeltaAngle ? currentStartAngle - range : -range;
                slider.maxValue = limitDeltaAngle ? currentStartAngle + range : range;
                slider.value = currentAngle;
                isUpdatingSlider = false;
            }

            if (angleText != null)
            {
                angleText.text = currentAngle + "°";
            }
        }
    }
}
