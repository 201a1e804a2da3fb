/*
 * Shows the bankruptcy countdown. update receives the time bankruptcy started and fills in the
 * deadline text the first time it finds the object inactive. Every call moves the slider across a
 * window of 600 park-time units.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class BankruptcyWarning : MonoBehaviour {

        [SerializeField]
        private TextMeshProUGUI warningText;

        [SerializeField]
        private Slider countdownSlider;

        public void update(int bankruptStartTime)
        {
            if (!gameObject.activeSelf)
            {
                // The date shown is 75 units before the end of the window.
                warningText.text = I18N.GetString("Make a profit by the end of {0} or your park will be closed permanently.", TextUtility.formatDate(bankruptStartTime + 600 - 75));
                gameObject.SetActive(true);
            }

            // InverseLerp clamps to 0–1. Example: start 1000 and ParkTime 1300 give 0.5.
            countdownSlider.normalizedValue = Mathf.InverseLerp(bankruptStartTime, bankruptStartTime + 600, ParkInfo.ParkTime);
        }
    }
}
