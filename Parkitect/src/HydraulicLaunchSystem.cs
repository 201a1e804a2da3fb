/*
 * Catches the first train to arrive on a block track segment, brings it to rest at a brake point,
 * holds it until the block ahead is clear, then accelerates it towards a configured launch speed.
 * A four-state machine runs this. getOverrideSpeed is queried for the caught train, moves the
 * state forward and returns that train's speed. eventUpdate slides the catch car back towards the
 * brake point and resets to PREPARING once no train is held. onCarEnters and onCarLeaves set and
 * clear the caught train from its front car, and the animateDistance coroutine moves the brakes;
 * after lowering them it advances the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HydraulicLaunchSystem : Straight4, IUpdateEvent, IEventedObject
{
	private enum State
	{
		PREPARING,
		LOWERING_BRAKES,
		WAITING_FOR_CLEAR_BLOCK,
		LAUNCHING
	}

	/// <summary>
	/// The local height the brakes are lowered to; the call in getOverrideSpeed passes the same
	/// value as a literal.
	/// </summary>
	private const float loweredBrakesDistance = -0.04f;

	[NonSerialized]
	public GameObject brakes;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private State state;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float catchCarPosition;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Train caughtTrain;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float enterVelocity;

	/// <summary>
	/// This field is not serialized; Initialize recomputes it as the curve-0 t that lies 0.95
	/// length units along the segment.
	/// </summary>
	private float brakePositionT;

	[Serialized]
	private float targetVelocity = -1f;

	[SerializeField]
	private GameObject catchCar;

	[SerializeField]
	private LaunchSpeedSettingsUI segmentSettingsUIGO;

	/// <summary>
	/// eventUpdate scales this by a third per second while it returns the catch car.
	/// </summary>
	private float catchCarSpeed = 2.2222223f;

	public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	public override void Initialize()
	{
		base.Initialize();
		catchCar.transform.forward = getTangentPoint(0f);
		brakePositionT = getTForDistance(0.95f, 0);
		// Only animateDistance moves LOWERING_BRAKES on, so a restored state would stay stuck
		// there; it skips straight to waiting instead.
		if (state == State.LOWERING_BRAKES)
		{
			state = State.WAITING_FOR_CLEAR_BLOCK;
		}
	}

	public void eventUpdate()
	{
		if (state == State.PREPARING)
		{
			// Converts the car's t to a distance, steps back by catchCarSpeed/3·deltaTime (about
			// 0.74 per second), clamps at zero and converts back; the next line stops it at the
			// brake point.
			float distance = Mathf.Max(0f, getDistanceForT(catchCarPosition, 0) - catchCarSpeed * 0.33333334f * Time.deltaTime);
			catchCarPosition = Mathf.Max(brakePositionT, getTForDistance(distance, 0));
		}
		else if ((state == State.LAUNCHING || state == State.WAITING_FOR_CLEAR_BLOCK) && caughtTrain == null)
		{
			state = State.PREPARING;
		}
		// The car is placed every frame in every state, lifted by the ride's track offset.
		catchCar.transform.position = getPoint(catchCarPosition, 0) + Vector3.up * track.TrackedRide.meshGenerator.trackOffsetY();
	}

	public override bool overrideSpeed(Train train, int trackSegmentIndex)
	{
		if (train != caughtTrain)
		{
			return base.overrideSpeed(train, trackSegmentIndex);
		}
		return true;
	}

	public override float getOverrideSpeed(Train train, int trackSegmentIndex)
	{
		if (train == caughtTrain)
		{
			// currentTrackPosition counts whole segments plus a fraction, so subtracting the index
			// gives t within this segment.
			float trainPositionT = train.currentTrackPosition - trackSegmentIndex;
			if (state == State.PREPARING)
			{
				// Progress runs 0 at the entry end (t 0 when entering forwards, t 1 when entering
				// backwards) to 1 at the brake point.
				float brakeApproachProgress = Mathf.InverseLerp((enterVelocity > 0f) ? 0f : 1f, brakePositionT, trainPositionT);
				// A floor of 0.5 in the travel direction, shrinking with progress, keeps a slow
				// entering train creeping up to the brakes.
				float minApproachSpeed = (1f - brakeApproachProgress) * 0.5f * Mathf.Sign(enterVelocity);
				float approachSpeed = (1f - brakeApproachProgress) * enterVelocity;
				if (Mathf.Abs(minApproachSpeed) > Mathf.Abs(approachSpeed))
				{
					approachSpeed = minApproachSpeed;
				}
				// With enterVelocity 3, |speed| = (1-p)·3 drops under 0.1 once p exceeds about
				// 0.967, so the train is stopped.
				if (brakeApproachProgress > 0.9f && Mathf.Abs(approachSpeed) < 0.1f)
				{
					approachSpeed = 0f;
					// The brakes only lower once the catch car is back at the brake point; until
					// then the train is held at zero speed.
					if (catchCarPosition <= brakePositionT)
					{
						state = State.LOWERING_BRAKES;
						// Cancels a brake-raising animation that may still be running so the two
						// don't fight over the brakes' position.
						StopAllCoroutines();
						StartCoroutine(animateDistance(-0.04f));
					}
				}
				return approachSpeed;
			}
			if (state == State.WAITING_FOR_CLEAR_BLOCK)
			{
				// Launches when the block ahead is clear, when the train is already moving above
				// the threshold, or when the ride has the hydraulic-launch breakdown, which then
				// launches at reduced speed.
				if (!track.TrackedRide.isBlocked(train, trackSegmentIndex) || Mathf.Abs(train.velocity) > 0.1388889f || track.TrackedRide.isBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE))
				{
					Debug.Log(Mathf.Abs(train.velocity));
					state = State.LAUNCHING;
					ScriptableSingleton<SoundAssetManager>.Instance.rideHydraulicLaunch.playFlat(base.transform);
				}
				return 0f;
			}
			if (state == State.LAUNCHING)
			{
				// The catch car rides with the train and never goes behind the brake point.
				catchCarPosition = Mathf.Max(trainPositionT, brakePositionT);
				// The square root of progress from the brake point to t 0.8 makes speed climb fast
				// at first.
				float launchProgress = Mathf.Sqrt(Mathf.InverseLerp(brakePositionT, 0.8f, trainPositionT));
				float launchTargetVelocity = targetVelocity;
				if (track.TrackedRide.isBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE))
				{
					launchTargetVelocity *= 0.7f;
				}
				// 0.5p²+0.5p runs 0 to 1, so p=0.5 gives 0.375 of the target speed.
				float launchSpeed = Mathf.Clamp01(0.5f * launchProgress * launchProgress + 0.5f * launchProgress) * launchTargetVelocity;
				// The floor keeps the train moving at the very start of the launch, where
				// launchSpeed is zero.
				return Mathf.Max(0.2777778f, launchSpeed);
			}
		}
		return base.getOverrideSpeed(train, trackSegmentIndex);
	}

	public override void onCarEnters(Train train, int carNumber)
	{
		base.onCarEnters(train, carNumber);
		// Only a front car is caught, and only while no train is held; its entry velocity's sign
		// sets the approach direction.
		if (carNumber == 0 && caughtTrain == null)
		{
			caughtTrain = train;
			enterVelocity = train.velocity;
		}
	}

	public override void onCarLeaves(Train train, int carNumber)
	{
		base.onCarLeaves(train, carNumber);
		if (carNumber == 0)
		{
			// The catch car jumps to the far end and the brakes are raised; caughtTrain is cleared
			// whenever any train's front car leaves.
			if (train == caughtTrain)
			{
				state = State.PREPARING;
				catchCarPosition = 1f;
				StopAllCoroutines();
				StartCoroutine(animateDistance(0f));
			}
			caughtTrain = null;
		}
	}

	public override float getBrakedPositionT(Train train)
	{
		return brakePositionT;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI)
	{
		base.applySettingsFromUI(settingsUI);
		if (settingsUI is LaunchSpeedSettingsUI)
		{
			LaunchSpeedSettingsUI launchSpeedSettingsUI = (LaunchSpeedSettingsUI)settingsUI;
			targetVelocity = launchSpeedSettingsUI.targetSpeed;
		}
	}

	public override IEnumerable<SegmentSettingsUI> loadSettingsToUI()
	{
		foreach (SegmentSettingsUI item in base.loadSettingsToUI())
		{
			yield return item;
		}
		LaunchSpeedSettingsUI settingsUIInstance = UnityEngine.Object.Instantiate(segmentSettingsUIGO);
		settingsUIInstance.setMinSpeed(getMinLaunchSpeed());
		settingsUIInstance.setMaxSpeed(getMaxLaunchSpeed());
		if (targetVelocity < 0f)
		{
			// Example: max 20 → 20·0.75·3.6 = 54, rounded to 55, times 0.2777778 gives about
			// 15.28.
			targetVelocity = 0.2777778f * MathUtility.roundToNearest(getMaxLaunchSpeed() * 0.75f * 3.6f, 5f);
		}
		settingsUIInstance.targetSpeed = Mathf.Clamp(targetVelocity, getMinLaunchSpeed(), getMaxLaunchSpeed());
		yield return settingsUIInstance;
	}

	private float getMinLaunchSpeed()
	{
		return 1.388889f;
	}

	private float getMaxLaunchSpeed()
	{
		float acceleration = 20f;
		// Example: length 10 → √(2·20·10·3) ≈ 34.64; the next line rounds 34.64·3.6 ≈ 124.7 to 125
		// and multiplies back, giving about 34.72.
		float maxSpeed = Mathf.Sqrt(2f * acceleration * getLength(0) * 3f);
		return Mathf.Round(maxSpeed * 3.6f) * 0.2777778f;
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
		// The previous segment must be nearly flat and unbanked to within 1 degree, since this
		// segment cannot be banked itself.
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.75f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
		}
		if (Mathf.Abs(Mathf.DeltaAngle(previousSegment.totalRotation, 0f)) > 1f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}

	protected override int getMinimumSize()
	{
		return 6;
	}

	public override int getMaximumSize()
	{
		return 45;
	}

	public override float getPriceMultiplier()
	{
		return base.getPriceMultiplier() * 2.5f;
	}

	public override float calculateMaintenanceCost()
	{
		return base.calculateMaintenanceCost() * 3f;
	}

	public override bool isBlockSegment()
	{
		return true;
	}

	protected override float getBlockSpeedLimit()
	{
		// No block limit applies, so speed here comes only from the override logic.
		return float.PositiveInfinity;
	}

	private IEnumerator animateDistance(float distance)
	{
		Vector3 brakePosition = brakes.transform.localPosition;
		float t = 0f;
		while (t < 1f)
		{
			// t gains deltaTime each frame, so the move takes about one second.
			t = Mathf.Clamp01(t + Time.deltaTime);
			// The start is re-read from the current height each frame, so the Hermite step eases
			// from wherever the brakes are.
			brakePosition.y = Mathfx.Hermite(brakePosition.y, distance, t);
			brakes.transform.localPosition = brakePosition;
			yield return null;
		}
		if (state == State.LOWERING_BRAKES)
		{
			// After lowering, it waits one second and then for any current launch breakdown to end
			// before calling triggerIsBroken and moving to waiting.
			yield return new WaitForSeconds(1f);
			while (track.TrackedRide.isBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE))
			{
				yield return null;
			}
			track.TrackedRide.triggerIsBroken(Attraction.BreakReason.HYDRAULIC_LAUNCH_FAILURE);
			state = State.WAITING_FOR_CLEAR_BLOCK;
		}
	}
}
