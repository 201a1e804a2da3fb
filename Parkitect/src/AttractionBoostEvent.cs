/*
 * Runs a timed popularity boost for one randomly chosen open, operational attraction. trigger
 * picks the attraction and stores a boost factor and a time window, and notifyStart picks one of
 * the message texts and posts an ongoing notification whose progress bar follows
 * getCompletionPercent. mayStop reports when park time passes endTime, and end clears the
 * attraction and factor so the event can be picked again. The message index, times, factor and
 * attraction reference are serialized, so init can show the same notification silently after a
 * load.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Parkitect.UI;
using UnityEngine;

public class AttractionBoostEvent : SerializedRawObject, IRandomEvent
{
	/// <summary>
	/// Index into messages, saved so a reloaded game shows the text first picked by notifyStart.
	/// </summary>
	[Serialized]
	private int message = 0;

	[Serialized]
	private int startTime = int.MaxValue;

	/// <summary>
	/// int.MaxValue means no boost is running, so mayStop stays false.
	/// </summary>
	[Serialized]
	private int endTime = int.MaxValue;

	private List<string> messages = new List<string>() {
		I18N.GetString("A post about {0} on social media went viral"),
		I18N.GetString("A TV program had a segment about {0}"),
		I18N.GetString("Someone on the radio mentioned {0}"),
		I18N.GetString("A popular vlogger made a video riding {0}"),
	};

	private string secondary = I18N.GetString("The ride will have an increase in customers for a time");

	[SerializedReference]
	private Attraction attraction;

	[Serialized]
	public float interestIncrease;

	private NotificationBarEntry entry;

	/// <summary>
	/// Called on start-up for every event; showNotification does nothing when no attraction was
	/// restored, so only a running boost reappears, silently.
	/// </summary>
	public void init()
	{
		showNotification(this.messages[this.message], true);
	}

	public void stop()
	{
	}

	/// <summary>
	/// Only one boost at a time: a stored attraction blocks a new trigger.
	/// </summary>
	public bool canTrigger()
	{
		return this.attraction == null && this.getRandomOpenAttraction() != null;
	}

	public float triggerChance()
	{
		return 1.5f;
	}

	/// <summary>
	/// The attraction is picked again here, so it can differ from the one canTrigger found, though
	/// it passes the same open and operational test.
	/// </summary>
	public void trigger()
	{
		this.attraction = this.getRandomOpenAttraction();
		if (this.attraction != null)
		{
			// Factor lies between 1.2 and 2.
			this.interestIncrease = UnityEngine.Random.Range(1.2f, 2f);
			this.startTime = ParkInfo.ParkTime;
			// Integer Range excludes its upper bound, so the length is 300 to 1500 park time units
			// in steps of 300.
			this.endTime = ParkInfo.ParkTime + 300 * UnityEngine.Random.Range(1, 6);
		}
	}

	public bool mayStop()
	{
		return ParkInfo.ParkTime > this.endTime;
	}

	/// <summary>
	/// Fraction of the window elapsed, clamped to 0..1; for start 1000, end 1600 and now 1300 this
	/// gives 0.5.
	/// </summary>
	private float getCompletionPercent()
	{
		return Mathf.InverseLerp(this.startTime, this.endTime, ParkInfo.ParkTime);
	}

	public void end()
	{
		this.attraction = null;
		this.interestIncrease = 0f;
		// Resetting endTime makes mayStop false again, so the manager ends the event only once.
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

	public bool isAttraction(Attraction attraction)
	{
		return this.attraction == attraction;
	}

	private void showNotification(string message, bool silent = false)
	{
		if (this.attraction != null)
		{
			Notification notification = new Notification(I18N.GetString(message, new object[]
			{
				this.attraction.getCustomizedColorizedName()
			}), this.secondary, Notification.Type.DEFAULT, default(Vector3?));
			notification.getCompletionPercent = new Notification.GetCompletionPercent(this.getCompletionPercent);
			this.entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
		}
	}

	/// <summary>
	/// Starts at a random index and wraps around with the modulo, so each open attraction can be
	/// chosen; with an empty list the loop never runs and null is returned.
	/// </summary>
	private Attraction getRandomOpenAttraction()
	{
		ReadOnlyCollection<Attraction> attractions = GameController.Instance.park.getAttractions();
		int startOffset = UnityEngine.Random.Range(0, attractions.Count);
		for (int i = 0; i < attractions.Count; i++)
		{
			Attraction attraction = attractions[(i + startOffset) % attractions.Count];
			if (attraction.isOpened() && attraction.isOperational())
			{
				return attraction;
			}
		}
		return null;
	}

	public void tick()
	{
	}

	public string getDebugName()
	{
		return "Attraction boost";
	}
}
