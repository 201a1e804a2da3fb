/*
 * Binds a slider and label to an AttractionSettingDuration. The slider counts in steps, and the
 * setting stores steps times durationStepSize. setAttractionSettingDuration must run first to
 * supply the setting. After that, onDurationChanged, wired to the slider, writes each new duration
 * back and refreshes the formatted label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionSettingDurationUI : MonoBehaviour
    {
        private const int durationStepSize = 15;

        [SerializeField] private TextMeshProUGUI labelText;

        [SerializeField] private TextMeshProUGUI durationText;
        [SerializeField] private Slider durationSlider;

        private AttractionSettingDuration attractionSettingDuration;

        public void setAttractionSettingDuration(AttractionSettingDuration attractionSettingDuration)
        {
            this.attractionSettingDuration = attractionSettingDuration;

            int cachedDuration = attractionSettingDuration.duration;

            //remove event before updating the slider purely for aesthetic reasons.
            //we're displaying the current value of the attraction and we don't want the duration to be changed since it was just opened
            Slider.SliderEvent e = durationSlider.onValueChanged;
            // The empty event keeps the min, max and value assignments below from calling
            // onDurationChanged and overwriting the setting. The original listeners are put back
            // afterwards.
            durationSlider.onValueChanged = new Slider.SliderEvent();

            durationSlider.minValue = attractionSettingDuration.minimumDurationSteps;
            durationSlider.maxValue = attractionSettingDuration.maximumDurationSteps;
            durationSlider.wholeNumbers = true;
            // Integer division turns stored units into steps, e.g. 47 becomes 3. The stored
            // duration itself is left as it was until the slider moves.
            durationSlider.value = cachedDuration / durationStepSize;

            durationSlider.onValueChanged = e;

            updateDurationLabel();
        }

        public void setLabelText(string labelTextString)
        {
            labelText.text = labelTextString;
        }

        public void onDurationChanged(float value)
        {
            // Example: slider value 4 stores a duration of 60.
            attractionSettingDuration.duration = Mathf.RoundToInt(value)*durationStepSize;
            updateDurationLabel();
        }

        private void updateDurationLabel()
        {
            durationText.text = TextUtility.formatTimeMinutes(attractionSettingDuration.duration);
        }
    }
}
