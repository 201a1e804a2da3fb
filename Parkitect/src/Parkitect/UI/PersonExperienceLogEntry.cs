/*
 * One row of a person's experience log. It shows when the experience happened, measured from the
 * person's park entry, and its description. It shows its tooltip in the world while hovered and
 * pans the camera to the experience position when clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Parkitect.UI
{
    public class PersonExperienceLogEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        [SerializeField]
        private TextMeshProUGUI timestampText;
        [SerializeField]
        private TextMeshProUGUI experienceText;

        private PersonExperienceTooltip tooltip;

        /// <summary>
        /// Must run before any pointer event, since the handlers read tooltip. Example: a timeStamp
        /// of 130 with a parkEnterTime of 100 formats an elapsed 30.
        /// </summary>
        public void setPersonExerienceTooltip(PersonExperienceTooltip tooltip)
        {
            this.tooltip = tooltip;

            timestampText.text = TextUtility.formatTime(tooltip.experience.timeStamp - tooltip.person.parkEnterTime);
            experienceText.text = tooltip.experience.getDescription();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            WorldTooltipController.Instance.setActive(tooltip);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            WorldTooltipController.Instance.setActive(null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            GameController.Instance.cameraController.panTo(tooltip.experience.position, false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
