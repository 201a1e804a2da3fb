/*
 * Drives the side notification panel as a scene singleton. addNotification puts a new entry at the
 * top of the recent list and queues the notification for the peek popup. addOngoingNotification
 * puts an entry in the ongoing list and, unless silent, also sends it through addNotification.
 * Update feeds queued notifications to the peek popup one at a time, and styles are looked up per
 * type from the serialized array. The ongoing list's child count drives a counter and the toggle
 * button's alert animation, while onToggleVisibility slides the panel in and out with coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class NotificationBar : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; entries and GlobalNotifications reach the bar through it.
        /// </summary>
        public static NotificationBar Instance { get; private set; }

        [SerializeField]
        private CaldavoEvent soundSlideIn;

        [SerializeField]
        private CaldavoEvent soundSlideOut;

        [SerializeField]
        private NotificationPeekEntry peekNotification;

        [SerializeField]
        private RectTransform recentContent;

        [SerializeField]
        private RectTransform ongoingContent;

        [SerializeField]
        private Image contentBackground;

        [SerializeField]
        private NotificationBarToggleButton notificationBarToggleButton;

        [SerializeField]
        private GameObject ongoingNotificationsCounter;

        [SerializeField]
        private TextMeshProUGUI ongoingNotificationsCounterText;

        /// <summary>
        /// Per-type styles. Awake indexes them by type, so each type may appear only once, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        [SerializeField]
        private NotificationStyle[] notificationStyles;

        private Canvas canvas;

        private Color contentColor;
        private Color contentColorHovered;

        private Coroutine animatePositionCoroutine;

        private NotificationStyle defaultNotificationStyle;
        /// <summary>
        /// Keyed with NotificationTypeComparer, which compares and hashes the enum as its integer
        /// value.
        /// </summary>
        private Dictionary<Notification.Type, NotificationStyle> notificationTypeStyleAssoc = new Dictionary<Notification.Type, NotificationStyle>(NotificationTypeComparer.Instance);

        public RectTransform rectTransform { get; private set; }

        public GlobalNotifications global { get; private set; }

        /// <summary>
        /// First-in, first-out list of notifications still waiting to be shown in the peek popup.
        /// </summary>
        private List<Notification> peekAtNotificationsQueue = new List<Notification>();

        private bool visible;


        /// <summary>
        /// Must run before anything adds notifications, since it creates global and builds the
        /// style table; a second instance logs an error but still replaces Instance.
        /// </summary>
        void Awake() {
            if (Instance != null)
                Debug.LogError("There already is an existing NotificationBar instance!");

            Instance = this;
            global = new GlobalNotifications();

            this.rectTransform = GetComponent<RectTransform>();
            this.contentColor = contentBackground.color;
            this.contentColorHovered = contentColor;
            contentColorHovered.a = 0.95f;

            // The style typed DEFAULT also becomes the fallback for types without a style; if no
            // style is DEFAULT, the fallback stays null.
            foreach (var notificationStyle in notificationStyles)
            {
                notificationTypeStyleAssoc.Add(notificationStyle.notificationType, notificationStyle);
                if(notificationStyle.notificationType== Notification.Type.DEFAULT)
                {
                    defaultNotificationStyle = notificationStyle;
                }
            }

            // Starts the panel shifted along x by its own width, the same hidden position
            // animateOut returns to.
            var rectTransformAnchoredPos = rectTransform.anchoredPosition;
            rectTransformAnchoredPos.x = rectTransform.rect.width;
            rectTransform.anchoredPosition = rectTransformAnchoredPos;

            updateOngoingNotificationsCounter();
        }

        /// <summary>
        /// Removes only recent entries; ongoing entries and their counter stay. Destroy takes
        /// effect at frame end, so the loop still visits every child.
        /// </summary>
        public void clearNotifications()
        {
            foreach(Transform entry in recentContent)
            {
                Destroy(entry.gameObject);
            }
            peekAtNotificationsQueue.Clear();
        }

        /// <summary>
        /// Returns the ongoing entry, whose cancel removes it again. When not silent, a second
        /// entry is added to the recent list and the notification is queued for the peek popup.
        /// </summary>
        public NotificationBarEntry addOngoingNotification(Notification notification, bool silent = false)
        {
            var entry = instantiateNotificationBarEntry(notification, true);
            addOngoingEntry(entry);

            if (!silent)
            {
                addNotification(notification,false);
            }

            return entry;
        }

        /// <summary>
        /// With silent set, the recent entry is still added, but the peek popup and the toggle
        /// button pulse are skipped.
        /// </summary>
        public NotificationBarEntry addNotification(Notification notification, bool silent = false)
        {
            var entry = instantiateNotificationBarEntry(notification);
            addEntry(entry);

            if(!silent)
             peekAtNotificationsQueue.Add(notification);

            return entry;
        }

        private NotificationBarEntry instantiateNotificationBarEntry(Notification notification,bool ongoingNotification= false)
        {
            var entry = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.notificationBarEntryGO);
            entry.setNotification(notification,ongoingNotification);
            return entry;
        }

        private void addEntry(NotificationBarEntry entry)
        {
            entry.transform.SetParent(recentContent, false);
            // Newest entries go first in the list.
            entry.transform.SetAsFirstSibling();
        }

        private void addOngoingEntry(NotificationBarEntry entry)
        {
            entry.transform.SetParent(ongoingContent, false);
            entry.transform.SetAsFirstSibling();

            updateOngoingNotificationsCounter();
        }

        /// <summary>
        /// Called by a canceling entry after it has left ongoingContent, so the recount no longer
        /// includes it.
        /// </summary>
        public void onNotificationBarEntryCanceled(NotificationBarEntry entry)
        {
            updateOngoingNotificationsCounter();
        }

        /// <summary>
        /// Compares the counter's active state before and after the recount. The alert animation
        /// therefore starts only when the count goes from zero to positive, and stops only when it
        /// drops back to zero.
        /// </summary>
        private void updateOngoingNotificationsCounter()
        {
            var visible = ongoingNotificationsCounter.activeSelf;
            ongoingNotificationsCounterText.text = ongoingContent.childCount.ToString();
            ongoingNotificationsCounter.SetActive(ongoingContent.childCount > 0);

            if(ongoingNotificationsCounter.activeSelf != visible)
            {
                if(ongoingNotificationsCounter.activeSelf)
                {
                    notificationBarToggleButton.startAnimateAlertBackground();
                }
                else
                {
                    notificationBarToggleButton.stopAnimateAlertBackground();
                }
            }
        }

        /// <summary>
        /// Shows at most one peek at a time: the next notification is taken only once the popup
        /// reports it is no longer visible, which its coroutine sets at the very end.
        /// </summary>
        void Update()
        {
            if(peekAtNotificationsQueue.Count>0 && !peekNotification.isVisible)
            {
                var notification = peekAtNotificationsQueue[0];
                peekAtNotificationsQueue.RemoveAt(0);
                peekNotification.setNotification(notification, false);
                notificationBarToggleButton.animateNewNotification();
            }
        }


        /// <summary>
        /// Falls back to the DEFAULT style, which is null if no DEFAULT style was configured.
        /// </summary>
        public NotificationStyle getNotificationStyle(Notification.Type notificationType)
        {
            NotificationStyle style;
            if(!notificationTypeStyleAssoc.TryGetValue(notificationType, out style))
            {
                style = defaultNotificationStyle;
            }

            return style;
        }

        /// <summary>
        /// Stops any running slide first, so a toggle reversed mid-animation continues from the
        /// current x instead of two coroutines writing the position.
        /// </summary>
        public void onToggleVisibility(bool visible)
        {
            this.visible = visible;

            if (animatePositionCoroutine != null)
            {
                StopCoroutine(animatePositionCoroutine);
            }

            if (visible)
            {
                animatePositionCoroutine =  StartCoroutine(animateIn());
            }
            else
            {
                animatePositionCoroutine =  StartCoroutine(animateOut());
            }
        }

        /// <summary>
        /// Moves x from its current value to 0 in about a quarter second. It uses unscaled time, so
        /// it still moves when Time.timeScale is zero.
        /// </summary>
        IEnumerator animateIn()
        {
            this.soundSlideIn.play2D(-1f);

            var pos = rectTransform.anchoredPosition;
            float startX = pos.x;

            float t = 0;
            while( t < 1f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
                pos.x = Mathfx.Sinerp(startX, 0, t);
                rectTransform.anchoredPosition = pos;
                yield return null;
            }

        }

        /// <summary>
        /// Mirror of animateIn, easing back to the panel's width, the hidden position set in Awake.
        /// </summary>
        IEnumerator animateOut()
        {
            this.soundSlideOut.play2D(-1f);

            var pos = rectTransform.anchoredPosition;
            float startX = pos.x;

            float t = 0;
            while (t < 1f)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
                pos.x = Mathfx.Coserp(startX, rectTransform.rect.width,t);
                rectTransform.anchoredPosition = pos;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Supplies equality and hashing for the enum as plain integer operations.
    /// </summary>
    internal class NotificationTypeComparer : IEqualityComparer<Notification.Type>
    {
        public static readonly NotificationTypeComparer Instance = new NotificationTypeComparer();

        public bool Equals(Notification.Type x, Notification.Type y)
        {
            return x == y;
        }

        public int GetHashCode(Notification.Type obj)
        {
            return (int)obj;
        }
    } 
}
