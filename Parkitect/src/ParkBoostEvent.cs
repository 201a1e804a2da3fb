/*
 * Raises visitor numbers for a random span of time after a random news message. trigger sizes the
 * increase from the current guest count and sets a start and end time, notifyStart picks a message
 * and posts an ongoing notification whose bar follows the elapsed fraction, and end resets the
 * fields. endTime doubles as the activity flag through isActive, which the manager uses to keep
 * this event and the decline event from running together.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class ParkBoostEvent : SerializedRawObject, IRandomEvent
{
	/// <summary>
	/// endTime is int.MaxValue only while the event is idle.
	/// </summary>
	public bool isActive
	{
		get
		{
			return this.endTime != int.MaxValue;
		}
	}

	/// <summary>
	/// Extra visitors while active, reset to 0 by end.
	/// </summary>
	[Serialized]
	public int increase;

	[Serialized]
	private int message = 0;

	[Serialized]
	public int startTime = int.MaxValue;

	[Serialized]
	public int endTime = int.MaxValue;

	private NotificationBarEntry entry;

	private List<string> messages = new List<string>() {
		I18N.GetString("A nearby theme park closed, drawing more visitors to you"),
		I18N.GetString("Problems in a nearby theme park attracts more visitors to you"),
		I18N.GetString("Your park was showcased by a popular content creator"),
		I18N.GetString("Your park was remade in a popular video game and went viral"),
	};

	private string secondary = I18N.GetString("Your park will see an increase in visitors for a time");

	/// <summary>
	/// After a load, a saved active window re-shows the notification silently with the saved
	/// message.
	/// </summary>
	public void init()
	{
		if (this.endTime != int.MaxValue)
		{
			this.showNotification(this.messages[this.message], true);
		}
	}

	public void stop()
	{
	}

	public bool canTrigger()
	{
		// Blocked while this or the decline event runs, and when the park is closed.
		return this.endTime == int.MaxValue && GameController.Instance.park.isOpen() && !GameController.Instance.park.randomEventManager.isParkEventActive();
	}

	public float triggerChance()
	{
		return 1.25f;
	}

	public void trigger()
	{
		// Re-checks the conditions; if they no longer hold, endTime stays int.MaxValue and the
		// event stays inactive.
		if (GameController.Instance.park.getGuestCount() > 0 && GameController.Instance.park.isOpen())
		{
			int guestCount = GameController.Instance.park.getGuestCount() / 3;
			// With 900 guests, guestCount is 300 and the increase is 100 to 299, since integer
			// Range excludes its top.
			this.increase = UnityEngine.Random.Range(guestCount / 3, guestCount);
			this.startTime = ParkInfo.ParkTime;
			// Lasts 300, 600 or 900 time units.
			this.endTime = ParkInfo.ParkTime + 300 * UnityEngine.Random.Range(1, 4);
		}
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > this.endTime;
	}

	private float getCompletionPercent()
	{
		return Mathf.InverseLerp(this.startTime, this.endTime, ParkInfo.ParkTime);
	}

	public void end()
	{
		this.increase = 0;
		this.endTime = int.MaxValue;
		if (this.entry != null)
		{
			this.entry.cancel();
		}
	}

	public void notifyStart()
	{
		this.message = UnityEngine.Random.Range(0, this.messages.Count);
		this.showNotification(this.messages[this.message], false);
	}

	private void showNotification(string message, bool silent = false)
	{
		Notification notification = new Notification(message, this.secondary, Notification.Type.DEFAULT, default(Vector3?));
		notification.getCompletionPercent = new Notification.GetCompletionPercent(this.getCompletionPercent);
		this.entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Park boost";
	}
}
