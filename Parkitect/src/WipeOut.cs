/*
 * Flat ride with a main axis, a raising arm and a spinning arm, run by a state machine in tick.
 * Starting the ride spins up the main rotor. At full speed the arm starts spinning (RUNNING).
 * After the set number of rounds the arm spin stops (LOWERING), then the main rotor stops
 * (STOPPING), and guests may leave once it has stopped. A control-failure breakdown doubles both
 * maximum speeds. Rotator, arm and state data are saved except in blueprints.
 */
using UnityEngine;

public class WipeOut : FlatRide {

	public Transform mainAxis;
	public Transform armRaiseAxis;
	public Transform armSpinAxis;
	public CaldavoEvent raiseArmSound;
	public CaldavoEvent lowerArmSound;

	/// <summary>
	/// The raised arm is 42° about X, measured from the identity rotation.
	/// </summary>
	private readonly Quaternion armTargetRotation = Quaternion.Euler(42, 0, 0);

	private int accelerationSpeed = 12;
	private float maxSpeed = 160;
	private float armSpinAxisMaxSpeed = 64;

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator armSpinRotator = new Rotator();

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private RotateBetween armRaise = new RotateBetween();

	[Serialized, DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(4);

	private enum State {
		STARTING,
		RUNNING,
		LOWERING,
		STOPPING
	}

	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State currentState;

	protected override void Awake() {
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void eventStart() {
		base.eventStart();

		armRaise.Initialize(armRaiseAxis, Quaternion.identity, armTargetRotation, 4);

		mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed);
		armSpinRotator.Initialize(armSpinAxis, accelerationSpeed, armSpinAxisMaxSpeed);

		// The arm spins in direction -1. The main rotor keeps its default direction.
		armSpinRotator.setDirection(-1);
	}

	public override void onStartRide() {
		base.onStartRide();

		currentState = State.STARTING;

		mainRotator.start();

		triggerAccelerateSound();
	}

	public override void tick(StationController stationController) {
		// do stuff when we are in lightweight state as well

		if (stationController != null && (stationController.getState() != StationController.State.ACTIVE)) {
			return;
		}

		// Motion advances only when no station is passed or the station is ACTIVE. With a null
		// station, the rotators are still ticked.
		armRaise.tick(Time.deltaTime);
		mainRotator.tick(Time.deltaTime);
		armSpinRotator.tick(Time.deltaTime);

		/* As the ride is generally noise, we only play the raise arm and lower arm sound when the arm is reaching
		 * full speed (not instantly for the raising, and after slowing down for lowering). */
		if (currentState == State.LOWERING || currentState == State.STOPPING) {
			// Because of short-circuit evaluation, startToFrom is called only once the arm spin is
			// below 20% of its maximum: 12.8 with a maximum of 64.
			if (armSpinRotator.getCurrentSpeed() < armSpinRotator.getMaxSpeed() * 0.2f && armRaise.startToFrom()) {
				lowerArmSound.playFlat(transform);
			}
		} else {
			// The main rotor must be above 80% of its maximum, which is 128 with a maximum of 160.
			if (mainRotator.getCurrentSpeed() > mainRotator.getMaxSpeed() * 0.8f && armRaise.startFromTo()) {
				raiseArmSound.playFlat(transform);
			}
		}

		switch (currentState) {
			case State.STARTING: {
				if (mainRotator.reachedFullSpeed()) {
					armSpinRotator.start();
					currentState = State.RUNNING;
				}

				break;
			}
			case State.RUNNING: {
				// Besides the round count, the arm speed must be at most the normal maximum of 64.
				// A doubled maximum during control failure allows speeds above that.
				if (!triggerIsBroken(BreakReason.CONTROL_FAILURE)
				    && armSpinRotator.getCurrentSpeed() <= armSpinAxisMaxSpeed
				    && armSpinRotator.getCompletedRotationsCount() >= roundSettings.value) {
					armSpinRotator.stop();
					currentState = State.LOWERING;
				}

				break;
			}
			case State.LOWERING: {
				// STOPPING has no case here. shouldLetGuestsOut decides when that phase ends.
				if (armSpinRotator.isStopped()) {
					currentState = State.STOPPING;
					mainRotator.stop();

					triggerDecelerateSound();
				}

				break;
			}
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController) {
		// Guests leave only after STOPPING has begun and the main rotor has come to rest.
		var letGuestsOut = currentState == State.STOPPING && mainRotator.isStopped();
		return letGuestsOut;
	}

	protected override void onConditionChanged(Condition previousCondition) {
		base.onConditionChanged(previousCondition);

		// Only a control-failure breakdown changes the speeds. Breaking doubles them (160 to 320,
		// 64 to 128), and any other condition restores the normal limits.
		if (breakReason == BreakReason.CONTROL_FAILURE) {
			if (condition == Condition.BROKEN) {
				mainRotator.setMaxSpeed(maxSpeed * 2);
				armSpinRotator.setMaxSpeed(armSpinAxisMaxSpeed * 2);
			} else {
				mainRotator.setMaxSpeed(maxSpeed);
				armSpinRotator.setMaxSpeed(armSpinAxisMaxSpeed);
			}
		}
	}

}
