using Parkitect.UI;

public class ActionTriggerNotification : IQueuedAction {
	public Notification notification;

	public void trigger() {
		// Adds to the regular bar, with the second argument fixed at false for every call.
		NotificationBar.Instance.addNotification(notification, false);
	}

	public void set(Notification notification) {
		this.notification = notification;
	}
}
