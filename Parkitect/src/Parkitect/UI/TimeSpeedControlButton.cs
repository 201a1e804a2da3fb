/*
 * One of the time speed buttons. A click sets the game speed to its speedLevel, and the button is
 * tinted orange while that speed is active. Clicking level 1 while the BuildingChangeHeight key is
 * held asks for speed 0.2 instead. The level 1 button is also lit for any speed strictly between 0
 * and 1, so that slow speed shows on it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TimeSpeedControlButton : MonoBehaviour, IPointerClickHandler
    {
        public int speedLevel;

        public Image image;
        private Color selectedColor = new Color(1, 0.65f, 0);

        private void Awake()
        {
            EventManager.Instance.OnTimeSpeedChanged += onGameSpeedChanged;
            // Exact comparison of the float time scale with the integer level, for the state at
            // creation.
            if (Time.timeScale == speedLevel)
            {
                image.color = selectedColor;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (speedLevel == 1 && InputManager.getKey("BuildingChangeHeight"))
            {
                GameController.Instance.setGameSpeed(0.2f, true);
            }
            else
            {
                GameController.Instance.setGameSpeed(speedLevel, true);
            }
        }

        private void onGameSpeedChanged(float oldSpeed, float newSpeed)
        {
            if (newSpeed == speedLevel || (speedLevel == 1 && newSpeed < 1f && newSpeed > 0))
            {
                image.color = selectedColor;
            }
            else
            {
                image.color = Color.white;
            }
        }
    }
}
