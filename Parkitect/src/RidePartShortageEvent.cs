/*
 * Runs a timed ride-part shortage, shown with a notification whose bar follows the elapsed
 * fraction of a random window. Its trigger weight grows as average attraction safety falls, and
 * endTime, which is serialized, acts as the activity flag.
 */
using Parkitect.UI;
using UnityEngine;

public class RidePartShortageEvent : SerializedRawObject, IRandomEvent
{
	/// <summary>
	/// Active exactly when endTime holds a real time.
	/// </summary>
	public bool isActive
	{
		get
		{
			return !this.canTrigger();
		}
	}

	private NotificationBarEntry entry;

	private string message = I18N.GetString("There is a shortage of ride parts. Safety will suffer");

	[Serialized]
	private int startTime = int.MaxValue;

	[Serialized]
	private int endTime = int.MaxValue;

	/// <summary>
	/// Public value that is not serialized; this class never reads it.
	/// </summary>
	public float maintenanceSafetyChangeReducment = 0.33f;

	public void init()
	{
		if (this.endTime != int.MaxValue)
		{
			this.showNotification(true);
		}
	}

	public void stop()
	{
	}

	public bool canTrigger()
	{
		return this.endTime == int.MaxValue;
	}

	public float triggerChance()
	{
		// No attractions means weight 0, which also avoids dividing by zero below.
		if (GameController.Instance.park.getAttractions().Count <= 0)
		{
			return 0f;
		}
		float totalSafety = 0f;
		foreach (Attraction attraction in GameController.Instance.park.getAttractions())
		{
			totalSafety += attraction.getSafety();
		}
		// Inverse square of the mean safety: a mean of 0.5 gives 4, and a mean of 2 gives 0.25.
		return Mathf.Pow(1f / (totalSafety / GameController.Instance.park.getAttractions().Count), 2f);
	}

	public void trigger()
	{
		this.startTime = ParkInfo.ParkTime;
		// Lasts 600 to 1799 time units.
		this.endTime = ParkInfo.ParkTime + UnityEngine.Random.Range(600, 1800);
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > this.endTime;
	}

	public void end()
	{
		// Resetting endTime makes canTrigger true and isActive false again.
		this.endTime = int.MaxValue;
		if (this.entry != null)
		{
			this.entry.cancel();
		}
	}

	private float getCompletionPercent()
	{
		return Mathf.InverseLerp(this.startTime, this.endTime, ParkInfo.ParkTime);
	}

	public void notifyStart()
	{
		this.showNotification(false);
	}

	private void showNotification(bool silent = false)
	{
		Notification notification = new Notification(this.message, Notification.Type.DEFAULT, default(Vector3?));
		notification.getCompletionPercent = new Notification.GetCompletionPercent(this.getCompletionPercent);
		this.entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Ride part shortage";
	}
}
