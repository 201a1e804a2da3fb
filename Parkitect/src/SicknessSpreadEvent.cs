/*
 * Runs a timed country-wide sickness with a random strength in the sickness field, which is
 * serialized along with endTime and read through isActive while active. Its trigger weight depends
 * on the weather temperature, and its notification has no progress bar.
 */
using Parkitect.UI;
using UnityEngine;

public class SicknessSpreadEvent : SerializedRawObject, IRandomEvent
{
	/// <summary>
	/// Active whenever endTime is set, the reverse of canTrigger.
	/// </summary>
	public bool isActive
	{
		get
		{
			return !this.canTrigger();
		}
	}

	[Serialized]
	public float sickness;

	private NotificationBarEntry entry;

	private string message = I18N.GetString("A sickness is spreading through the country");

	[Serialized]
	private int endTime = int.MaxValue;

	public void init()
	{
		if (this.isActive)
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
		// Lerp clamps the temperature to 0..1, so value runs from -5 to 30; the square keeps the
		// weight positive, and a temperature of 0.5 gives 12.5 and a weight of about 0.0064, while
		// 0 gives -5 and 0.04.
		float value = Mathf.Lerp(-5f, 30f, GameController.Instance.park.weatherController.Temperature);
		return Mathf.Pow(1f / value, 2f);
	}

	public void trigger()
	{
		// Multiplier 2 to 5, so the window is 600 to 1500 units.
		this.endTime = ParkInfo.ParkTime + 300 * UnityEngine.Random.Range(2, 6);
		this.sickness = UnityEngine.Random.Range(3f, 5f);
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > this.endTime;
	}

	public void end()
	{
		this.endTime = int.MaxValue;
		if (this.entry != null)
		{
			this.entry.cancel();
		}
	}

	public void notifyStart()
	{
		this.showNotification(false);
	}

	private void showNotification(bool silent = false)
	{
		this.entry = NotificationBar.Instance.addOngoingNotification(new Notification(this.message, Notification.Type.DEFAULT, default(Vector3?)), silent);
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Sickness spread";
	}
}
