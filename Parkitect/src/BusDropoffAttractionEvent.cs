/*
 * Spawns a group of guests who all favour one attraction and want ride intensity close to its
 * rating. trigger sizes the group from the inherited getDropGuestCount, picks an open, operational
 * attraction rated below 1, spawns the guests and sets a one-shot flag. notifyStart reports the
 * count and attraction name, and mayStop returns true once so the manager ends the event on its
 * next tick. No field here is serialized.
 */
using System.Collections.ObjectModel;
using Parkitect.UI;
using UnityEngine;

public class BusDropoffAttractionEvent : BusDropoffEvent
{
	private int guestCount;

	private Attraction attraction;

	private string message = I18N.GetString("A bus dropped off {0} {1} fans");

	private bool once;

	public override void init()
	{
	}

	public override void stop()
	{
	}

	/// <summary>
	/// Both an eligible attraction and the base guest-count limits must hold.
	/// </summary>
	public override bool canTrigger()
	{
		return this.getRandomOpenAttraction() != null && base.canTrigger();
	}

	public override void trigger()
	{
		this.guestCount = this.getDropGuestCount();
		this.attraction = this.getRandomOpenAttraction();
		for (int i = 0; i < this.guestCount; i++)
		{
			Guest guest = GameController.Instance.park.spawnGuest();
			// The favourite weight for each guest lies between 0.7 and 1.
			guest.setFavoriteAttraction(this.attraction, UnityEngine.Random.Range(0.7f, 1f));
			// Each guest gets its own window around the rating, clamped to 0..1; rating 0.5 with
			// offsets 0.3 and 0.25 gives minimum 0.2 and maximum 0.75.
			float minIntensity = Mathf.Clamp01(this.attraction.getIntensityRating() - UnityEngine.Random.Range(0.2f, 0.4f));
			float maxIntensity = Mathf.Clamp01(this.attraction.getIntensityRating() + UnityEngine.Random.Range(0.2f, 0.4f));
			guest.MinIntensity = minIntensity;
			guest.MaxIntensity = maxIntensity;
		}
		// Marks the instant event as finished for the next mayStop call.
		this.once = true;
	}

	private Attraction getRandomOpenAttraction()
	{
		ReadOnlyCollection<Attraction> attractions = GameController.Instance.park.getAttractions();
		int startIndex = UnityEngine.Random.Range(0, attractions.Count);
		for (int i = 0; i < attractions.Count; i++)
		{
			Attraction attraction = attractions[(i + startIndex) % attractions.Count];
			// Attractions rated 1 or more are excluded, unlike the boost event's search.
			if (attraction.isOpened() && attraction.isOperational() && attraction.getIntensityRating() < 1f)
			{
				return attraction;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns true once and clears the flag, so end is not called again on later ticks.
	/// </summary>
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
		// Relies on trigger having set guestCount and attraction, which the manager guarantees by
		// calling trigger first.
		NotificationBar.Instance.addNotification(new Notification(I18N.GetString(this.message, new object[]
		{
			this.guestCount,
			this.attraction.getCustomizedColorizedName()
		}), Notification.Type.DEFAULT, default(Vector3?)), false);
	}

	public override void tick()
	{
	}

	public override string getDebugName()
	{
		return "Bus drop off attraction";
	}
}
