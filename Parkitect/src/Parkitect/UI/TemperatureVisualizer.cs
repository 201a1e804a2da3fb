/*
 * Text label that shows the weather controller's temperature, formatted by TextUtility. It
 * refreshes when the temperature changes and when the park starts playing.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class TemperatureVisualizer : MonoBehaviour
    {
        private TextMeshProUGUI temperatureText;

        private void Awake()
        {
            temperatureText = GetComponent<TextMeshProUGUI>();

            EventManager.Instance.OnTemperatureChanged += onTemperatureChanged;
            EventManager.Instance.OnStartPlayingPark += onTemperatureChanged;
        }

        private void onTemperatureChanged()
        {
            temperatureText.text =
                TextUtility.formatTemperature(GameController.Instance.park.weatherController.Temperature);
        }
    }
}
