/*
 * Binds a slider and number label to an AttractionSettingNumberSlider. setAttractionSettingRounds
 * must be called first. After that, slider movement goes through onValueChanged to the setting's
 * setValue. The label always reads back the setting's own value, so it shows whatever setValue
 * kept.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{

    public class AttractionSettingNumberSliderUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI labelText;

        [SerializeField] private TextMeshProUGUI numberText;
        [SerializeField] private Slider numberSlider;

        private AttractionSettingNumberSlider attractionSettingNumberSlider;

        public void setAttractionSettingRounds(AttractionSettingNumberSlider attractionSettingNumberSlider)
        {
            this.attractionSettingNumberSlider = attractionSettingNumberSlider;

            int cachedValue = attractionSettingNumberSlider.value;

            //remove event before updating the slider purely for aesthetic reasons.
            //we're displaying the current value of the attraction and we don't want it to be changed since it was just opened
            Slider.SliderEvent e = numberSlider.onValueChanged;
            // Listeners are detached while the range and value are set, so initialising the slider
            // cannot call setValue.
            numberSlider.onValueChanged = new Slider.SliderEvent();

            numberSlider.minValue = attractionSettingNumberSlider.minimumValue;
            numberSlider.maxValue = attractionSettingNumberSlider.maximumValue;
            numberSlider.value = cachedValue;

            numberSlider.onValueChanged = e;

            updateValueLabel();
        }

        public void setLabelText(string labelTextString)
        {
            labelText.text = labelTextString;
        }

        public void onValueChanged(float value)
        {
            // The slider reports a float, which is rounded first, e.g. 2.6 becomes 3.
            attractionSettingNumberSlider.setValue(Mathf.RoundToInt(value));
            updateValueLabel();
        }

        private void updateValueLabel()
        {
            numberText.text = attractionSettingNumberSlider.value.ToString();
        }
    }
}
