using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Shown while all park goals are completed but must still be held for the scenario's time restraint.
    /// </summary>
    public class HoldGoalsMessage : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI messageText;

        [SerializeField]
        private Slider progressSlider;

        /// <summary>
        /// Called while the goals are being held; the first call shows the message. holdProgress
        /// runs 0 to 1 and is mapped onto the slider's range.
        /// </summary>
        public void update(float holdProgress)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            messageText.text = GlobalStrings.getHoldGoalsToWinString();
            progressSlider.normalizedValue = holdProgress;
        }

        public void hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
