/*
 * Animates a ride whose wheel spins on an arm that tilts up while the wheel turns. tick walks a
 * state machine: STARTING until the rotator is at full speed, then RAISING the arm to 80 degrees
 * and counting the configured rounds. LOWERING brings the arm back to level, and STOPPING lasts
 * while the rotator winds down, after which guests may leave. Two doors slide open above half
 * speed and close again below it. Every gondola is tilted each tick from the current wheel speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class Enterprise : FlatRide
{
	public Transform armAxis;
	public Transform wheelAxis;
	public CaldavoEvent raiseArmSound;
	public CaldavoEvent lowerArmSound;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Enterprise.State currentState;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(2);

	/// <summary>
	/// Raised arm pose, 80 degrees about z; LOWERING returns the arm to identity.
	/// </summary>
	private Quaternion armTargetRotation = Quaternion.Euler(0f, 0f, 80f);

	private int accelerationSpeed = 10;

	private float maxSpeed = 90f;

	/// <summary>
	/// Degrees per second the arm moves through RotateTowards.
	/// </summary>
	private float liftSpeed = 5f;

	private float radius = 3f;

	private Transform door1;

	private Transform door2;

	private UnityEngine.Vector3 door1NeutralPosition;

	private UnityEngine.Vector3 door2NeutralPosition;

	private List<Transform> gondolaTransforms = new List<Transform>();

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
		// Gondolas are found by name prefix and doors by name; the neutral positions saved here
		// are the closed positions that opening and closing measure from.
		Utility.recursiveFindTransformsStartingWith("Car_Chassis", transform, this.gondolaTransforms);
		this.door1 = ExtensionMethods.FindRecursive(transform, "door1");
		this.door1NeutralPosition = this.door1.localPosition;
		this.door2 = ExtensionMethods.FindRecursive(transform, "door2");
		this.door2NeutralPosition = this.door2.localPosition;
	}

	public override void eventStart()
	{
		base.eventStart();
		mainRotator.Initialize(wheelAxis, accelerationSpeed, maxSpeed);
	}

	public override void onStartRide()
	{
		base.onStartRide();
		currentState = Enterprise.State.STARTING;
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
		if (currentState == State.STARTING || currentState == State.RAISING)
		{
			// While starting or raising, the doors open once above half the maximum speed, moving
			// 0.16 along local z in opposite directions at 0.15 per second.
			if (mainRotator.getCurrentSpeed() > mainRotator.getMaxSpeed() / 2f)
			{
				door1.localPosition = UnityEngine.Vector3.MoveTowards(door1.localPosition, door1NeutralPosition + new UnityEngine.Vector3(0f, 0f, 0.16f), 0.15f * Time.deltaTime);
				door2.localPosition = UnityEngine.Vector3.MoveTowards(door2.localPosition, door2NeutralPosition + new UnityEngine.Vector3(0f, 0f, -0.16f), 0.15f * Time.deltaTime);
			}
		}
		else if (currentState == State.STOPPING && mainRotator.getCurrentSpeed() < mainRotator.getMaxSpeed() / 2f)
		{
			door1.localPosition = UnityEngine.Vector3.MoveTowards(door1.localPosition, door1NeutralPosition, 0.15f * Time.deltaTime);
			door2.localPosition = UnityEngine.Vector3.MoveTowards(door2.localPosition, door2NeutralPosition, 0.15f * Time.deltaTime);
		}
		if (currentState == State.STARTING)
		{
			if (mainRotator.reachedFullSpeed())
			{
				currentState = Enterprise.State.RAISING;
				if (!isPreview)
				{
					raiseArmSound.playFlat(transform, false);
				}
			}
		}
		else if (currentState == State.RAISING)
		{
			float armAngleToRaised = Quaternion.Angle(armAxis.localRotation, armTargetRotation);
			if (armAngleToRaised > 1f)
			{
				armAxis.localRotation = Quaternion.RotateTowards(armAxis.localRotation, armTargetRotation, liftSpeed * Time.deltaTime);
				// The rotation count is reset every tick while the arm is still moving, so rounds
				// count only from when it is within 1 degree of raised.
				mainRotator.resetRotations();
			}
			else if (mainRotator.getCompletedRotationsCount() >= roundSettings.value)
			{
				currentState = Enterprise.State.LOWERING;
				if (!isPreview)
				{
					lowerArmSound.playFlat(transform, false);
				}
			}
		}
		else if (currentState == State.LOWERING)
		{
			float armAngleToLowered = Quaternion.Angle(armAxis.localRotation, Quaternion.identity);
			if (armAngleToLowered > 1f)
			{
				armAxis.localRotation = Quaternion.RotateTowards(armAxis.localRotation, Quaternion.identity, liftSpeed * Time.deltaTime);
			}
			else
			{
				mainRotator.stop();
				triggerDecelerateSound();
				// The arm is snapped exactly level before STOPPING.
				armAxis.localRotation = Quaternion.identity;
				currentState = Enterprise.State.STOPPING;
			}
		}
		// Speed is converted from degrees to radians, squared, then multiplied by radius and 9 and
		// capped at 90: at a speed of 90 this gives 1.5708² * 3 * 9 ≈ 66.6 degrees.
		float gondolaTilt = Mathf.Min(90f, radius * Mathf.Pow(mainRotator.getCurrentSpeed() * 0.017453292f, 2f) * 9f);
		using (List<Transform>.Enumerator enumerator = this.gondolaTransforms.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Transform gondolaTransform = enumerator.Current;
				Vector3 localEulerAngles = gondolaTransform.localEulerAngles;
				// Only the z angle is overwritten, set to the negative tilt.
				localEulerAngles.z = -gondolaTilt;
				gondolaTransform.localEulerAngles = localEulerAngles;
			}
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		bool result = currentState == State.STOPPING && mainRotator.isStopped();
		return result;
	}

	private enum State
	{
		STARTING,
		RAISING,
		LOWERING,
		STOPPING
	}
}
