/*
 * Spins a single rotator up to full speed, lets it run until the completed rotations reach the
 * configured rounds (20 by default), and then stops it. Guests may leave once it is in STOPPING
 * and fully stopped.
 */
using UnityEngine;

public class Gravitron : FlatRide
{
	public Transform mainAxis;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Gravitron.State currentState;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(20);

	private int accelerationSpeed = 8;

	private float maxSpeed = 144f;

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void eventStart()
	{
		base.eventStart();
		mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed);
	}

	public override void onStartRide()
	{
		base.onStartRide();
		currentState = Gravitron.State.STARTING;
		mainRotator.start();
		triggerAccelerateSound();
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		mainRotator.tick(Time.deltaTime);
		if (currentState == State.STARTING)
		{
			if (mainRotator.reachedFullSpeed())
			{
				currentState = Gravitron.State.RUNNING;
				// Leaves early, so counting rounds begins on the next tick.
				return;
			}
		}
		else if (currentState == Gravitron.State.RUNNING && mainRotator.getCompletedRotationsCount() >= roundSettings.value)
		{
			// The stop is only requested here; shouldLetGuestsOut waits until the rotator reports
			// it has stopped.
			currentState = Gravitron.State.STOPPING;
			mainRotator.stop();
			triggerDecelerateSound();
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		bool result=currentState == State.STOPPING && mainRotator.isStopped();
		return result;
	}

	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING
	}
}
