/*
 * Schedules and drives the park's random events. start registers a fixed set of serialized event
 * objects, calls init on each so events restored from a save re-show their state, and schedules
 * the first event check. Each tick lets every event update itself and ends the ones whose mayStop
 * is true; when park time passes nextEventTime, one event is chosen by weighted random among those
 * whose canTrigger holds. activeEventCount is raised by trigger and lowered by end, and it
 * stretches the wait before the next check.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class RandomEventManager : SerializedRawObject
{
	[Serialized]
	private int activeEventCount;

	[Serialized]
	private int nextEventTime;

	[Serialized]
	public FoodPoisoningEvent foodPoisoningEvent = new FoodPoisoningEvent();

	[Serialized]
	public SupplyShortageEvent supplyShortageEvent = new SupplyShortageEvent();

	[Serialized]
	public SupplySurplusEvent supplySurplusEvent = new SupplySurplusEvent();

	[Serialized]
	public ParkDeclineEvent parkDeclineEvent = new ParkDeclineEvent();

	[Serialized]
	public ParkBoostEvent parkBoostEvent = new ParkBoostEvent();

	[Serialized]
	public BusDropoffIntensityEvent busDropoffIntensityEvent = new BusDropoffIntensityEvent();

	[Serialized]
	public BusDropoffAttractionEvent busDropoffAttractionEvent = new BusDropoffAttractionEvent();

	[Serialized]
	public AttractionBoostEvent attractionBoostEvent = new AttractionBoostEvent();

	[Serialized]
	public RidePartShortageEvent ridePartShortageEvent = new RidePartShortageEvent();

	[Serialized]
	public VandalismWaveEvent vandalismWaveEvent = new VandalismWaveEvent();

	[Serialized]
	public SicknessSpreadEvent sicknessSpreadEvent = new SicknessSpreadEvent();

	private List<IRandomEvent> randomEvents = new List<IRandomEvent>();

	/// <summary>
	/// Read-only view over randomEvents, exposed by getRandomEvents.
	/// </summary>
	private ReadOnlyCollection<IRandomEvent> randomEventsReadOnly;

	public void start()
	{
		// The view wraps the live list, so the events added below appear in it.
		this.randomEventsReadOnly = this.randomEvents.AsReadOnly();
		// The order here is the order of ticking and of the weighted walk in triggerNewEvent.
		this.randomEvents.Add(this.foodPoisoningEvent);
		this.randomEvents.Add(this.supplyShortageEvent);
		this.randomEvents.Add(this.supplySurplusEvent);
		this.randomEvents.Add(this.parkDeclineEvent);
		this.randomEvents.Add(this.parkBoostEvent);
		this.randomEvents.Add(this.busDropoffIntensityEvent);
		this.randomEvents.Add(this.busDropoffAttractionEvent);
		this.randomEvents.Add(this.attractionBoostEvent);
		this.randomEvents.Add(this.ridePartShortageEvent);
		this.randomEvents.Add(this.vandalismWaveEvent);
		this.randomEvents.Add(this.sicknessSpreadEvent);
		foreach (IRandomEvent randomEvent in this.randomEvents)
		{
			randomEvent.init();
		}
		if (this.nextEventTime == 0)
		{
			this.nextEventTime = this.getNextEventTime();
		}
	}

	private int getNextEventTime()
	{
		// Base delay of 150 to 1199 units times the active count, at least 1; two active events
		// and a roll of 500 give 1000.
		int delay = UnityEngine.Random.Range(150, 1200);
		delay *= Mathf.Max(this.activeEventCount, 1);
		return ParkInfo.ParkTime + delay;
	}

	public void stop()
	{
		foreach (IRandomEvent randomEvent in this.randomEvents)
		{
			randomEvent.stop();
		}
	}

	public void tick()
	{
		for (int i = 0; i < this.randomEvents.Count; i++)
		{
			IRandomEvent randomEvent = this.randomEvents[i];
			randomEvent.tick();
			// Events report mayStop true once per run, since end resets their state, so the count
			// falls once per ended event.
			if (randomEvent.mayStop())
			{
				this.end(randomEvent);
			}
		}
		if (ParkInfo.ParkTime > this.nextEventTime)
		{
			this.triggerNewEvent();
		}
	}

	public void triggerNewEvent()
	{
		// Returns without rescheduling, so in the scenario editor this check runs again on each
		// tick.
		if (GameController.Instance.isInScenarioEditor)
		{
			return;
		}
		float chanceSum = 0f;
		// First pass sums the weights of the events able to trigger.
		foreach (IRandomEvent randomEvent in this.randomEvents)
		{
			if (randomEvent.canTrigger())
			{
				chanceSum += randomEvent.triggerChance();
			}
		}
		float roll = UnityEngine.Random.Range(0f, chanceSum);
		chanceSum = 0f;
		// Second pass walks the same events and fires the first whose running total exceeds the
		// roll; with weights 0.75, 1.25 and 1.5 the sum is 3.5, and a roll of 1.0 picks the
		// second, where the total reaches 2.0. If no event can trigger, the sum and roll are 0 and
		// nothing fires.
		foreach (IRandomEvent candidateEvent in this.randomEvents)
		{
			if (candidateEvent.canTrigger())
			{
				chanceSum += candidateEvent.triggerChance();
				if (chanceSum > roll)
				{
					this.trigger(candidateEvent);
					break;
				}
			}
		}
		// Rescheduled whether or not an event fired.
		this.nextEventTime = this.getNextEventTime();
	}

	/// <summary>
	/// notifyStart runs after trigger because the notifications use the values trigger chose.
	/// </summary>
	public void trigger(IRandomEvent randomEvent)
	{
		randomEvent.trigger();
		randomEvent.notifyStart();
		this.activeEventCount++;
	}

	public void end(IRandomEvent randomEvent)
	{
		randomEvent.end();
		this.activeEventCount--;
	}

	/// <summary>
	/// Supply events check this so that only one of shortage or surplus runs at a time.
	/// </summary>
	public bool isSupplyEventActive()
	{
		return this.supplyShortageEvent.isActive || this.supplySurplusEvent.isActive;
	}

	/// <summary>
	/// The park boost and decline events check this to stay exclusive.
	/// </summary>
	public bool isParkEventActive()
	{
		return this.parkBoostEvent.isActive || this.parkDeclineEvent.isActive;
	}

	public ReadOnlyCollection<IRandomEvent> getRandomEvents()
	{
		return this.randomEventsReadOnly;
	}
}
