/*
 * A notification row in the bar. Ongoing rows with a progress callback show a slider that Update
 * refreshes, and cancel removes the row and updates the bar's counter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class NotificationBarEntry : NotificationEntry
    {
        [SerializeField]
        private Slider completionSlider;

        public override void setNotification(Notification notification, bool ongoingNotification)
        {
            base.setNotification(notification, ongoingNotification);
            // Rows without a visible slider disable the component, so Update stops polling.
            var isCompletionSliderVisible = ongoingNotification && notification.getCompletionPercent != null;
            completionSlider.gameObject.SetActive(isCompletionSliderVisible);
            if (!isCompletionSliderVisible)
            {
                this.enabled = false;
            }
        }

        public void onClick()
        {
            notification.handleClick();
        }

        /// <summary>
        /// Detaches before notifying the bar, because Destroy is deferred and the row would
        /// otherwise still be counted under ongoingContent.
        /// </summary>
        public void cancel()
        {
            gameObject.SetActive(false);

            gameObject.transform.SetParent(null,false);
            NotificationBar.Instance.onNotificationBarEntryCanceled(this);
            
            UnityEngine.Object.Destroy(gameObject);
        }

        public void Update()
        {
            if(notification.getCompletionPercent != null)
            {
                // The callback's result is taken as a 0 to 1 fraction of the slider's range.
                completionSlider.normalizedValue = notification.getCompletionPercent.Invoke();
            }
        }
    }
}
