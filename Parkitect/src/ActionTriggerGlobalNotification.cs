using Parkitect.UI;

public class ActionTriggerGlobalNotification : IQueuedAction {
	public string identifier;
	public Notification notification;

	public void trigger() {
		// Goes to the global bar under identifier, not to the regular notification list.
		NotificationBar.Instance.global.notify(identifier, notification);
	}

	public void set(string identifier, Notification notification) {
		this.identifier = identifier;
		this.notification = notification;
	}
}
