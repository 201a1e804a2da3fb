/*
 * Popup that briefly shows one notification. setNotification styles it, fires the notification's
 * OnPeek and starts the slide coroutine, which keeps isVisible true for its whole run.
 * NotificationBar.Update hands over the next notification only once isVisible is false again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class NotificationPeekEntry : NotificationEntry, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public bool isVisible { get; private set; }

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;
        private bool hovered;

        /// <summary>
        /// Starts hidden: shifted along x by its own width and fully transparent.
        /// </summary>
        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();

            var anchoredPos = rectTransform.anchoredPosition;
            anchoredPos.x = rectTransform.rect.width;
            rectTransform.anchoredPosition = anchoredPos;
            canvasGroup.alpha = 0;
        }

        public override void setNotification(Notification notification,bool ongoingNotification)
        {
            base.setNotification(notification, ongoingNotification);
            notification.onPeek();
            StartCoroutine(animateSlideOut());
        }



        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            notification.handleClick();
        }

        /// <summary>
        /// isVisible is set before the first yield, so it is already true when StartCoroutine
        /// returns and the bar cannot start a second popup.
        /// </summary>
        IEnumerator animateSlideOut()
        {
            isVisible = true;
            var style = NotificationBar.Instance.getNotificationStyle(notification.type);
            yield return new WaitForEndOfFrame();
            if(style.sound != null)
            {
                style.sound.play2D(-1f);
            }

            var pos = rectTransform.anchoredPosition;

            // Slides in and fades in over half a second of unscaled time.
            float t = 0f;
            while (t < 1f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2f);

                pos.x = Mathfx.QuinticOut(rectTransform.rect.width,0f,t);
                rectTransform.anchoredPosition = pos;

                canvasGroup.alpha =Mathfx.QuinticOut(0,1,t);
                yield return null;
            }

            var textLength = 0;

            if (notification.headerText != null)
            {
                textLength += notification.headerText.Length;
            }

            if (notification.additionalText != null)
            {
                textLength += notification.additionalText.Length;
            }

            // Display time grows by one second per full 35 characters of text. For example, 40 +
            // 65 = 105 characters gives 5 + 3 = 8 real-time seconds, unaffected by time scale.
            yield return new WaitForSecondsRealtime(5+(int)(textLength / 35.0));

            // Stays on screen while the pointer is over it.
            while (hovered)
            {
                yield return null;
            }

            // Slides out over a tenth of a second without fading; alpha is set to 0 only at the
            // end.
            t = 0;
            while (t < 1f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10f);

                pos.x = Mathfx.QuinticIn(0, rectTransform.rect.width, t);
                rectTransform.anchoredPosition = pos;

                yield return null;
            }

            canvasGroup.alpha = 0;
            isVisible = false;
        }
    }
}
