/*
 * Spawns a group of guests who share one random intensity range and announces it by the tier of
 * that range's midpoint. It uses the base class trigger rules and group size, and the one-shot
 * flag makes the manager end it on the tick after it fires.
 */
using Parkitect.UI;
using UnityEngine;

public class BusDropoffIntensityEvent : BusDropoffEvent
{
	private int guestCount;

	private float intensityBracketMin;

	private float intensityBracketMax;

	private string message = I18N.GetString("A bus dropped off {0} guests who prefer {1} intensity rides");

	private bool once;

	public override void init()
	{
	}

	public override void stop()
	{
	}

	public override void trigger()
	{
		this.guestCount = this.getDropGuestCount();
		// The lower bound stays at or below 0.66 so there is room for the upper bound, which is
		// drawn between the lower bound and 1.
		this.intensityBracketMin = UnityEngine.Random.Range(0f, 0.66f);
		this.intensityBracketMax = UnityEngine.Random.Range(this.intensityBracketMin, 1f);
		for (int i = 0; i < this.guestCount; i++)
		{
			Guest guest = GameController.Instance.park.spawnGuest();
			guest.MinIntensity = this.intensityBracketMin;
			guest.MaxIntensity = this.intensityBracketMax;
		}
		// Set so mayStop returns true once and the manager ends the event right away.
		this.once = true;
	}

	public override bool mayStop()
	{
		if (this.once)
		{
			this.once = false;
			return true;
		}
		return false;
	}

	public override void end()
	{
	}

	public override void notifyStart()
	{
		// The tier comes from the midpoint, so bounds 0.3 and 0.7 are described by the tier for
		// 0.5.
		string intensityRatingTier = TextUtility.getIntensityRatingTier((this.intensityBracketMin + this.intensityBracketMax) / 2f).ToLower();
		NotificationBar.Instance.addNotification(new Notification(I18N.GetString(this.message, new object[]
		{
			this.guestCount,
			intensityRatingTier
		}), Notification.Type.DEFAULT, default(Vector3?)), false);
	}

	public override void tick()
	{
	}

	public override string getDebugName()
	{
		return "Bus drop off intensity";
	}
}
