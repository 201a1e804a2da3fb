/*
 * Shared base for the bus drop-off events: it supplies their guest-count limits for triggering, a
 * fixed trigger weight of 0.75, and the group size to spawn.
 */
using UnityEngine;

public abstract class BusDropoffEvent : SerializedRawObject, IRandomEvent
{
	public abstract void init();

	public abstract void stop();

	public abstract void trigger();

	public abstract bool mayStop();

	public abstract void end();

	public abstract void notifyStart();

	public abstract void tick();

	public abstract string getDebugName();

	public virtual bool canTrigger()
	{
		int guestCount = GameController.Instance.park.getGuestCount();
		// Requires more than 10 guests and fewer than the park maximum plus 100.
		return guestCount > 10 && guestCount < GameController.Instance.park.maxGuestCount + 100;
	}

	public virtual float triggerChance()
	{
		return 0.75f;
	}

	/// <summary>
	/// Integer Range excludes the top: 100 guests give Range(10, 25), 10 to 24 new guests; 1000
	/// guests give Range(20, 50), 20 to 49; 11 guests give exactly 1.
	/// </summary>
	protected int getDropGuestCount()
	{
		int guestCount = GameController.Instance.park.getGuestCount();
		return UnityEngine.Random.Range(Mathf.Min(20, guestCount / 10), Mathf.Min(50, guestCount / 4));
	}
}
