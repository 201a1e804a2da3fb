/*
 * Binds a toggle and label to an AttractionSettingToggle. setAttractionSettingToggle shows the
 * stored value, and onValueChanged, wired to the toggle, passes each change to setValue.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AttractionSettingToggleUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI labelText;
        [SerializeField] private Toggle toggle;

        private AttractionSettingToggle attractionSettingToggle;

        public void setAttractionSettingToggle(AttractionSettingToggle attractionSettingToggle)
        {
            this.attractionSettingToggle = attractionSettingToggle;

            //we don't care about changing the UI
            toggle.isOn = attractionSettingToggle.value;
        }

        public void setLabelText(string labelTextString)
        {
            labelText.text = labelTextString;
        }

        public void onValueChanged(bool value)
        {
            attractionSettingToggle.setValue(value);
        }
    }
}
