/*
 * Base for bar rows and the peek popup. setNotification stores the notification, applies the style
 * that NotificationBar.Instance returns for its type, then fills in the texts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class NotificationEntry : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI headerText;

        [SerializeField]
        private TextMeshProUGUI additionalText;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Image icon;

        /// <summary>
        /// Kept for subclasses, which use it for clicks, progress and display timing.
        /// </summary>
        protected Notification notification;

        public virtual void setNotification(Notification notification, bool ongoingNotification)
        {
            this.notification = notification;
            var style = NotificationBar.Instance.getNotificationStyle(notification.type);

            // Types whose style has no icon hide the icon image.
            if (style.icon!=null)
            {
                icon.gameObject.SetActive(true);
                icon.sprite = style.icon;
                icon.color = style.iconColor;
            }
            else
            {
                icon.gameObject.SetActive(false);
            }
            
            // Takes only the style's RGB; the alpha already on the background image is kept.
            var backgroundAlpha = background.color.a;
            var backgroundColor = style.backgroundColor;
            backgroundColor.a = backgroundAlpha;
            background.color = backgroundColor;

            headerText.color = style.textColor;
            additionalText.color = style.textColor;

            headerText.text = notification.headerText;
            setAdditionalText(notification.additionalText);
        }

        /// <summary>
        /// Null or empty text hides the field instead of showing an empty line.
        /// </summary>
        public void setAdditionalText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                additionalText.gameObject.SetActive(false);
            }
            else
            {
                additionalText.gameObject.SetActive(true);
                additionalText.text = text;
            }
        }
    }
}
