/*
 * Queues notifications and stacks them top-down inside its own rect, placing at most one per frame
 * and only when it fits below the lowest visible one. spawnNotification builds a notification
 * inactive, forces its layout so its height is known, queues it and enables this component. Update
 * then places queued items and disables itself once the queue is empty. Notifications destroy
 * themselves, and Update drops those entries from the visible list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SystemNotificationManager : MonoBehaviour
	{
		public static SystemNotificationManager Instance {get; private set;}

		private const float notificationPadding = 4;
		private RectTransform rectTransform;
		private Queue<SystemNotification> notificationQueue = new Queue<SystemNotification>();
		private List<SystemNotification> visibleNotifications = new List<SystemNotification>();
		
		private void Awake()
		{
			// A second instance only logs an error and then replaces the first as Instance.
			if(SystemNotificationManager.Instance != null)
				Debug.LogError("There already is an existing SystemNotificationManager instance!");
			
			SystemNotificationManager.Instance = this;
			this.rectTransform = this.GetComponent<RectTransform>();
		}

		private void Update()
		{
			// With nothing queued the component turns itself off, so Update stops running until
			// spawnNotification enables it again.
			if (this.notificationQueue.Count <= 0)
			{
				this.enabled = false;
				return;
			}
			
			for (int i = this.visibleNotifications.Count-1; i >= 0; --i)
			{
				// Destroyed Unity objects compare equal to null, so this prunes notifications that
				// have finished fading out.
				if (this.visibleNotifications[i] == null)
					this.visibleNotifications.RemoveAt(i);
			}
			
			float y = 0;
			if (this.visibleNotifications.Count > 0)
			{
				var notification = this.visibleNotifications[this.visibleNotifications.Count - 1];
				// The next free y is the bottom of the last placed notification: last at anchored
				// y -20 with height 50 gives y = 70, and after padding the new one goes to -74.
				y = Mathf.Abs(notification.rectTransform.anchoredPosition.y) + notification.rectTransform.rect.height;
			}

			float acutalY = y + notificationPadding;
			var newNotification = this.notificationQueue.Peek();
			float height = newNotification.rectTransform.rect.height;
			// A notification that would reach past the container's bottom stays queued and is
			// retried each frame; the queue is first-in first-out, so it also holds back those
			// behind it.
			if (acutalY + height < this.rectTransform.rect.height)
			{
				this.notificationQueue.Dequeue();
				
				newNotification.transform.SetParent(this.rectTransform, false);
				// A negative y places it below the top edge; x is inset by 4.
				newNotification.rectTransform.anchoredPosition = new Vector3(-4, -acutalY);
				newNotification.gameObject.SetActive(true);
				
				this.visibleNotifications.Add(newNotification);
			}
		}

		public void spawnNotification(string header, string content)
		{
			SystemNotification notification = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.systemNotificationGO);

			notification.setValues(header, content);
			// The layout is rebuilt before the object is deactivated, so rect.height reflects the
			// new text when Update measures it.
			LayoutRebuilder.ForceRebuildLayoutImmediate(notification.rectTransform);
			notification.gameObject.SetActive(false);
			this.notificationQueue.Enqueue(notification);
			
			this.enabled = true;
		}
	}
}
