/*
 * Spins a carousel for a set number of rounds through a Rotator. Each tick it moves through the
 * STARTING, RUNNING and STOPPING states, and it lets guests out once the rotator halts after
 * braking. Horses roll and bob from the axis angle each tick, with the even and odd groups in
 * opposite phase. A control-failure breakdown makes the axis bounce and raises the speed limit
 * fivefold.
 */
using UnityEngine;

public class Carousel : FlatRide
{
	[Serialized, DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(3);

	public Transform mainAxis;
	public Transform[] evenHorses;
	public Transform[] oddHorses;

	private float defaultHorseLocalPositionY;

	private const float horseSwaysPerRotation = 4f;
	private const float horseSwaysDegrees = 5f;
	private const float horseUpDownTranslation = 0.03f;

	/// <summary>
	/// Saved with the game but not with blueprints.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Carousel.State currentState;

	private int accelerationSpeed = 3;
	private float maxSpeed = 15f;

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void eventStart()
	{
		base.eventStart();
		// The first even horse's height is the rest height for all horses. The array must
		// therefore be non-empty, and this must run before repositionHorses.
		defaultHorseLocalPositionY = evenHorses[0].localPosition.y;
		mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed);
		repositionHorses();
	}

	public override void onStartRide()
	{
		base.onStartRide();
		currentState = Carousel.State.STARTING;
		triggerAccelerateSound();
		mainRotator.start();
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
			return;
		mainRotator.tick(Time.deltaTime);
		if(currentState == Carousel.State.STARTING)
		{
			if(mainRotator.reachedFullSpeed())
				currentState = Carousel.State.RUNNING;
		}
		else if(currentState == Carousel.State.RUNNING && !triggerIsBroken(Attraction.BreakReason.CONTROL_FAILURE) &&
		        mainRotator.getRotationsCount() >= roundSettings.value - 0.25f)
		{
			// Braking begins a quarter round before the set count, for example at 2.75 rotations
			// for 3 rounds. It doesn't begin while triggerIsBroken reports a control failure.
			currentState = Carousel.State.STOPPING;
			mainRotator.stop();
			triggerDecelerateSound();
		}

		if(isBroken(Attraction.BreakReason.CONTROL_FAILURE))
		{
			// The axis bounces up to 0.06 units, scaled by the fraction of max speed, so a halted
			// axis stays still.
			mainAxis.transform.localPosition = new Vector3(0.0f,
				Random.Range(0.0f, 0.06f * mainRotator.getCurrentSpeed() / mainRotator.getMaxSpeed()),
				0.0f);
		}
		else
		{
			mainAxis.transform.localPosition = Vector3.zero;
		}

		repositionHorses();
	}

	private void repositionHorses()
	{
		float y = mainAxis.localEulerAngles.y;
		// Roll swings ±5° four times per rotation. At an axis angle of 22.5°, the sine argument is
		// 90° and the roll is 5°.
		float z = Mathf.Sin(y * horseSwaysPerRotation * (Mathf.PI / 180f)) * horseSwaysDegrees;
		
		// Height ranges from the rest height to 0.06 above it. The quarter-turn phase shift makes
		// it a cosine, so at angle 0 the even horses are at the top.
		float localPositionY = defaultHorseLocalPositionY + horseUpDownTranslation +
		                       Mathf.Sin(y * horseSwaysPerRotation * (Mathf.PI / 180f) +
		                                 1.57079637050629f) * horseUpDownTranslation;

		foreach (Transform evenHorse in evenHorses)
		{
			Vector3 euler = evenHorse.localEulerAngles;
			euler.z = z;
			evenHorse.localEulerAngles = euler;

			Vector3 localPosition = evenHorse.localPosition;
			localPosition.y = localPositionY;
			evenHorse.localPosition = localPosition;
		}

		// Odd horses use the negated angle, so their roll is always the negative of the even roll.
		// The three-quarter-turn shift puts them at rest height at angle 0, while even horses are
		// 0.06 higher.
		var z2 = Mathf.Sin(-y * horseSwaysPerRotation * (Mathf.PI / 180f)) * horseSwaysDegrees;
		var localPositionY2 = defaultHorseLocalPositionY + horseUpDownTranslation +
		                      Mathf.Sin(-y * horseSwaysPerRotation * (Mathf.PI / 180f) +
		                                4.71238899230957f) * horseUpDownTranslation;
		foreach (Transform oddHorse in oddHorses)
		{
			Vector3 euler = oddHorse.localEulerAngles;
			euler.z = z2;
			oddHorse.localEulerAngles = euler;

			Vector3 localPosition = oddHorse.localPosition;
			localPosition.y = localPositionY2;
			oddHorse.localPosition = localPosition;
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// Requires both the STOPPING state and a halted rotator, so a ride that is STARTING or
		// RUNNING never lets guests out.
		bool rideFinished = currentState == Carousel.State.STOPPING && mainRotator.isStopped();
		return rideFinished;
	}

	protected override void onConditionChanged(Attraction.Condition previousCondition)
	{
		base.onConditionChanged(previousCondition);
		// Only control failures change the speed limit. When broken it becomes five times 15; when
		// repaired it returns to 15.
		if(breakReason != Attraction.BreakReason.CONTROL_FAILURE)
			return;
		if(condition == Attraction.Condition.BROKEN)
			mainRotator.setMaxSpeed(maxSpeed * 5f);
		else
			mainRotator.setMaxSpeed(maxSpeed);
	}

	private enum State
	{
		STARTING,
		RUNNING,
		STOPPING,
	}
}
