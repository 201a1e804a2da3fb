/*
 * Simulates one train of cars running on a Track4; each fixed update runs tick once. A tick turns
 * car forces, powered drive, rolling and air loss, segment speed overrides and brakes into a
 * velocity. It then moves currentTrackPosition, whose integer part is the segment index, settles
 * collisions with the train ahead, lays out the cars behind the front and can feed G-force and
 * drop figures into a TrackedRideStats. The state machine goes from DRIVING through
 * ENTERING_STATION to WAITING_FOR_PASSENGERS, and leaveStation starts LEAVING_STATION, which falls
 * back to DRIVING once off the station. After a derail the cars are handed to Rigidbody physics
 * one by one, and the train kills itself once none are left.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Parkitect.UI;

/// <summary>
/// eventFixedUpdate is the entry point for each fixed step and passes Time.deltaTime to tick, which
/// subclasses may override.
/// </summary>
public class Train : SerializedMonoBehaviour, IFixedUpdateEvent, IEventedObject
{
	/// <summary>
	/// A train enters a station from DRIVING, stops in ENTERING_STATION, is held with zero velocity
	/// in WAITING_FOR_PASSENGERS and leaves through LEAVING_STATION; tick returns both station
	/// states to DRIVING once the leading segment is no longer a Station.
	/// </summary>
	public enum State
	{
		ENTERING_STATION,
		WAITING_FOR_PASSENGERS,
		LEAVING_STATION,
		DRIVING
	}
		
	/// <summary>
	/// Set to LEAVING when the train enters a station and back to ENTERING by letGuestsOut, so tick
	/// unloads a train at most once per station arrival.
	/// </summary>
	public enum PassengerState
	{
		LEAVING,
		ENTERING
	}

	/// <summary>
	/// Each value is a bit position in specials; REVERSED is bit 0, so specials == 1 means
	/// reversed.
	/// </summary>
	private enum SpecialFlags
	{
		REVERSED
	}

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	public delegate void OnReachedStationHandler(Station station);

	public delegate void OnChangedStateHandler();

	public delegate void OnDerailedHandler();

	[NonSerialized, Serialized] public Track4 track;
	[NonSerialized] public int trainNumber;

	/// <summary>
	/// Bit set written by setSpecial and read by hasSpecial.
	/// </summary>
	[Serialized]
	private int specials = 0;

	[Serialized]
	public State state { get; protected set; } = State.DRIVING;

	[NonSerialized, Serialized]
	protected PassengerState passengerState = PassengerState.ENTERING;

	/// <summary>
	/// Signed speed along the track; positive travel checks the connection to the next segment.
	/// tick hands velocity / 3 * deltaTime to track.getTForDistance as the distance to move.
	/// </summary>
	[NonSerialized, Serialized]
	public float velocity = 0.0f;

	/// <summary>
	/// Fraction of velocity lost per second to rolling; recomputed from car load at Initialize and
	/// leaveStation.
	/// </summary>
	private float rollingResistanceCoefficient;
	private const float airResistanceLoss = 0.035f;

	/// <summary>
	/// Track position of the back of the last car, copied from that car in repositionCars.
	/// </summary>
	[NonSerialized]
	public float currentBackTrackPosition;

	/// <summary>
	/// Rear bound for collision checks: a further offsetBack behind currentBackTrackPosition.
	/// </summary>
	[NonSerialized]
	public float currentBackFramePosition;

	/// <summary>
	/// Front bound for collision checks: offsetFront ahead of currentTrackPosition.
	/// </summary>
	[NonSerialized]
	public float currentFramePosition;

	/// <summary>
	/// Front of the train; the integer part indexes track.trackSegments and the fraction is
	/// progress through that segment.
	/// </summary>
	[NonSerialized, Serialized]
	public float currentTrackPosition = 0.1f;

	/// <summary>
	/// Ordered front to back; car 0 starts at currentTrackPosition and each later car starts at the
	/// back of the car before it.
	/// </summary>
	[NonSerialized]
	public List<Car> cars = new List<Car>(); 

	/// <summary>
	/// Passed to every position and collision query; trains on different lanes never collide.
	/// </summary>
	[NonSerialized, Serialized]
	[DontSerializeIfValue(0)]
	public int lane = 0;

	/// <summary>
	/// Incremented on each station entry while driving; reset by leaveStation.
	/// </summary>
	[NonSerialized, Serialized]
	[DontSerializeIfValue(0)]
	public int lap = 0;

	/// <summary>
	/// Finishing order in a race, 1 for the winner; 0 while not finished.
	/// </summary>
	[NonSerialized, Serialized]
	[DontSerializeIfValue(0)]
	public int place = 0;

	public event OnReachedStationHandler OnReachedStation;

	public event OnChangedStateHandler OnChangedState;

	public event OnDerailedHandler OnDerailed;

	/// <summary>
	/// Counts occupied seats across all cars on every read.
	/// </summary>
	public int guestCount
	{
		get
		{
			int count = 0;
			foreach (Car car in cars)
			{
				foreach (Seat seat in car.seats)
				{
					if (seat.isOccupied)
						count++;
				}
			}

			return count;
		}
	}

	/// <summary>
	/// Either 1 or -1; turnAround flips it, and it is multiplied into target velocities and powered
	/// acceleration so they point the way the train runs.
	/// </summary>
	[Serialized, DontSerializeIfValue(1)]
	protected int drivingDirection = 1;

	public bool isReversed
	{
		get { return hasSpecial(SpecialFlags.REVERSED); }
		set { setSpecial(SpecialFlags.REVERSED, value); }
	}

	public enum BrakeState
	{
		ENTERING_BRAKE,
		BRAKED
	}

	/// <summary>
	/// Keeps the stop sound from replaying while a train stays stopped on a braking segment.
	/// </summary>
	protected BrakeState brakeState = BrakeState.ENTERING_BRAKE;

	/// <summary>
	/// Segment indices from the previous tick that moved; they start at -1 so the first comparison
	/// always sees a change.
	/// </summary>
	private int lastSegmentIndex = -1;
	private int lastSegmentIndexBackside = -1;

	private long t;

	private bool derailed = false;

	private bool derailedFromCollision = false;

	/// <summary>
	/// Sign of velocity when the derail began; updateDerailing releases the remaining cars once
	/// velocity changes sign.
	/// </summary>
	private float derailDirection;

	/// <summary>
	/// Seconds since the derail; once past 10, every remaining car is released.
	/// </summary>
	private float derailTime;

	public TrackedRideStats statsTracker = null;

	private float previousVelocity;

	/// <summary>
	/// World-space velocity from the previous stats tick, used to differentiate acceleration;
	/// leaveStation clears it so the first sample starts from rest.
	/// </summary>
	private Vector3 previousVelocityVector = Vector3.zero;

	/// <summary>
	/// Set by turnAround so the next tick also skips stats.
	/// </summary>
	private bool changedDrivingDirectionOnPreviousFrame = false;

	/// <summary>
	/// Per-segment target, already multiplied by drivingDirection when assigned; read only when the
	/// ride allows per-segment targets.
	/// </summary>
	[Serialized, DontSerializeIfValue(0)]
	protected float targetVelocity = 0.0f;

	private ScreamController screamController = new ScreamController();

	/// <summary>
	/// Velocity captured on the first tick in a braking segment; the brake curve eases from it down
	/// to the segment's max speed.
	/// </summary>
	private float brakeEnterVelocity;

	/// <summary>
	/// False after setToPosition until one full tick has run, so the first acceleration sample,
	/// differenced against a stale vector, is not recorded.
	/// </summary>
	private bool warmedUp = false;

	/// <summary>
	/// When set, tick still advances currentTrackPosition but leaves the transform and the cars
	/// where they are.
	/// </summary>
	public bool freezePosition { get; set; }

	/// <summary>
	/// True if any car's renderer is visible; recomputed in repositionCars and used to skip sounds
	/// for off-screen trains.
	/// </summary>
	protected bool isVisible;

	protected bool isUnderground = false;

	/// <summary>
	/// Sound volume from 0 to 1, faded by fadeVolumeTo when the train goes under or above ground.
	/// </summary>
	protected float volume = 1f;
	private Coroutine fadeVolumeCoroutine;

	/// <summary>
	/// Set while a stopped train ahead blocks this one; the velocity update is skipped, and tick
	/// clears the flag once no train overlaps the front.
	/// </summary>
	private bool cantMove = false;

	/// <summary>
	/// Values from the previous tick, so the lift sound swap and the launch sound fire only on
	/// transitions.
	/// </summary>
	private bool isOnLift = false;
	private bool isOnLSMLaunch = false;

	/// <summary>
	/// Looping sound handles, null while not playing; stopRunloopSounds stops and clears all three.
	/// </summary>
	protected MHandle runloopSound;
	protected MHandle airSound;
	protected MHandle liftSound;

	/// <summary>
	/// A train with no track or tracked ride is killed before base.Initialize runs. A fresh train
	/// builds its cars and takes the starting position; a loaded train restarts its sounds only if
	/// it was saved while moving. changeState is called with the current state to replay its sound
	/// and event, and setToPosition then places the cars at currentTrackPosition.
	/// </summary>
	public override void Initialize()
	{
		if (track == null || track.TrackedRide == null)
		{
			Debug.LogWarning("Train (" + this.getDebugData() + ") doesn't belong to any track/tracked ride! Killing.");
			Kill();
			return;
		}

		transform.parent = track.transform;

		screamController.transform = transform;

		track.addTrain(this);

		base.Initialize();
		
		if (!isDeserialized) // not deserialized
		{
			instantiateCars(getTrainLength());
			track.setTrainToStartingPosition(this);
			
			// Seeds the per-segment target from the ride's target, signed by the driving
			// direction.
			if (track.TrackedRide.canChangeTargetVelocityPerSegment)
				targetVelocity = track.TrackedRide.targetVelocity * drivingDirection;
		}
		else if (velocity != 0)
		{
			restartRunloopSounds();
		}

		// Outside a station wait, restraints are closed and the scream controller gets the number
		// of riders.
		if (state != State.WAITING_FOR_PASSENGERS)
		{
			this.setRestraintsClosed();

			if (!isPreview)
			{
				screamController.people = guestCount;
			}
		}

		changeState(state);
		
		calculateRollingResistanceCoefficient();
		
		setToPosition(currentTrackPosition);
	}

	/// <summary>
	/// Pushes the same colour array to every car that has customColors; a null array is ignored.
	/// </summary>
	public void applyCustomColors(Color[] colors)
	{
		if (colors == null)
			return;

		for (int i = 0; i < cars.Count; i++)
		{
			var car = cars[i];

			if (car.customColors != null)
				car.customColors.setColors(colors);
		}
	}

	/// <summary>
	/// Parents the car to the train and passes its index, which is cars.Count before the add, so
	/// the first car gets 0.
	/// </summary>
	private void addCar(Car car)
	{
		car.track = track;
		car.transform.parent = transform;
		car.transform.localRotation = Quaternion.identity;
		car.onAddToTrain(this, cars.Count);

		cars.Add(car);
	}

	/// <summary>
	/// Unregisters from the track and kills the cars still in cars; cars already released by a
	/// derail were removed from the list and are not killed here.
	/// </summary>
	protected override void onKill()
	{
		base.onKill();

		if (track != null)
		{
			track.removeTrain(this);
		}

		for (int i = 0; i < cars.Count; i++)
		{
			cars[i].Kill();
		}
	}

	public void eventFixedUpdate()
	{
		tick(Time.deltaTime);
	}

	private bool trackStatsForThisFrame;
	/// <summary>
	/// Advances the train one step in a fixed order. Velocity comes from forces, losses, overrides,
	/// brakes and limits. Station logic may change state and pin velocity. The front moves by
	/// velocity / 3 * deltaTime, collisions may clamp it, the cars are repositioned, and last G
	/// forces feed screaming and stats. Derails return early, so later steps never index a bad
	/// segment or an empty car list.
	/// </summary>
	public virtual void tick(float deltaTime)
	{
		previousVelocity = velocity;
		// Stats are skipped on the tick after a turnaround, because the flipped velocity would
		// read as a huge acceleration.
		trackStatsForThisFrame = !changedDrivingDirectionOnPreviousFrame;

		changedDrivingDirectionOnPreviousFrame = false;
	
		if (derailed)
		{
			updateDerailing(deltaTime);
			// returning bc the velocity updating below requires that we have cars
			if (cars.Count <= 0)
				return;
		}

		// Each end's segment is the integer part of its position; position 12.4 lies in segment
		// 12.
		int segmentIndex = (int) currentTrackPosition;
		int segmentIndexBackside = (int) currentBackTrackPosition;

		// An end outside the segment list means the train has run off the track.
		if (segmentIndex < 0 || segmentIndex >= track.trackSegments.Count ||
		    segmentIndexBackside < 0 || segmentIndexBackside >= track.trackSegments.Count)
		{
			onDerail();
			return;
		}
		TrackSegment4 currentTrackSegment = track.trackSegments[segmentIndex];
		TrackSegment4 backsideOfCurrentTrackSegment = track.trackSegments[segmentIndexBackside];

		TrackSegment4 currentForwardTrackSegment = currentTrackSegment;
		TrackSegment4 currentBackwardTrackSegment = currentTrackSegment;

		// When reversing, the rear leads, so its segment is used for station detection and the
		// derail check.
		if (velocity < 0)
		{
			currentForwardTrackSegment = backsideOfCurrentTrackSegment;
			currentBackwardTrackSegment = backsideOfCurrentTrackSegment;
		}

		currentTrackSegment.onTrainTick(this, deltaTime);

		float acceleration = 0;

		if (state != State.WAITING_FOR_PASSENGERS) // if train waiting dont update velocity or look for stuff
		{
			if (!cantMove)
			{
				float trackForce = 0;
				float trackAcceleration = 0;
				float tForceUpdate = 0;

				// Self-powered rides add car forces only once at or beyond target velocity; below
				// it getPoweredAcceleration drives them. Other rides always sum car forces.
				bool shouldUpdatePoweredAcceleration = !track.TrackedRide.isSelfPowered ||
				                                       !isVelocityBelow(velocity, getTargetVelocity());

				for (int i = 0; i < cars.Count; i++)
				{
					Car car = cars[i];

					if (shouldUpdatePoweredAcceleration)
					{
						trackForce += car.calculateForce(this);
					}

					// A per-car track acceleration is combined through MathUtility.maxByAbs; a
					// non-zero result replaces the averaged forces and skips powered drive for
					// this tick.
					trackAcceleration = MathUtility.maxByAbs(trackAcceleration, car.getTrackAcceleration());
				}

				if (trackAcceleration != 0)
				{
					acceleration = trackAcceleration;
				}
				else
				{
					// Average force per car; three cars giving 3, 3 and 0 yield 2.
					acceleration = trackForce / cars.Count;

					if (shouldAddPoweredAcceleration())
					{
						acceleration += getPoweredAcceleration();
					}
				}

				if (segmentIndex >= track.trackSegments.Count)
				{
					onDerail();
					return;
				} 

				// Euler step, then a rolling loss proportional to velocity.
				velocity += acceleration * deltaTime;

				// apply loss
				velocity -= velocity * rollingResistanceCoefficient * deltaTime;

				// This loss fraction grows with velocity squared, so the speed removed per second
				// grows with the cube of speed.
				float airLoss = velocity * velocity * airResistanceLoss / 771.60504f; // kph to kpm conversion
				velocity -= velocity * airLoss * deltaTime;

				// apply track speed
				if (currentTrackSegment.overrideSpeed(this, segmentIndex))
				{
					float trackSegmentSpeed = currentTrackSegment.getOverrideSpeed(this, segmentIndex);
					velocity = trackSegmentSpeed;
				}

				applyBrakes(deltaTime);

				if (currentTrackSegment.track.TrackedRide.isSpeedLimited)
				{
					velocity = Mathf.Clamp(velocity,
						-currentTrackSegment.track.TrackedRide.maximumVelocity,
						currentTrackSegment.track.TrackedRide.maximumVelocity);
				}
				
				float maxSpeed = currentTrackSegment.getMaxSpeed(this, segmentIndex);

				// Brakes only with a finite max speed that velocity has reached in its direction;
				// isVelocityBelow is false for a max speed of 0, so a zero-speed segment always
				// brakes.
				if (!isVelocityBelow(velocity, maxSpeed) && maxSpeed < Mathf.Infinity)
				{
					// lastSegmentIndex comes from the previous tick that moved, so this fires on
					// the first tick in a new segment.
					if (segmentIndex != lastSegmentIndex)
					{
						brakeEnterVelocity = velocity;
						brakeState = BrakeState.ENTERING_BRAKE;
					}

					// Offset into the segment, mapped from 0..brakedPosition onto 0..1: at 12.3
					// with brakedPosition 0.6 the curve is at 0.5, and past 0.6 it stays at 1.
					float trackSegmentPosOffset = currentTrackPosition - segmentIndex;

					float brakedPosition = currentTrackSegment.getBrakedPositionT(this);

					velocity = currentTrackSegment.getBrakeSpeed(
						brakeEnterVelocity,
						maxSpeed,
						Mathf.InverseLerp(0, brakedPosition, trackSegmentPosOffset)
					);

					// Near a full stop on a stopping brake, the first tick plays the sound once
					// and later ticks hold velocity at maxSpeed.
					if (Mathf.Abs(velocity) < 0.1f && maxSpeed < 0.1f)
					{
						// stop sound
						if (brakeState != BrakeState.BRAKED)
						{
							// only play sound once when first stopping
							if (!isPreview && isVisible)
							{
								track.TrackedRide.stopSound.playFlat(transform);
							}

							brakeState = BrakeState.BRAKED;
						}
						else
						{
							velocity = maxSpeed;
						}
					}
				}

				// Moving between lift and normal track swaps which looping sounds play.
				bool wasOnLift = isOnLift;
				isOnLift = currentTrackSegment.isLifthill;

				if (isOnLift != wasOnLift)
				{
					if (!isPreview)
						restartRunloopSounds();
				}

				bool wasOnLSMLaunch = isOnLSMLaunch;
				isOnLSMLaunch = currentTrackSegment.isLaunch;

				if (isOnLSMLaunch != wasOnLSMLaunch
				    && !isPreview && isVisible && isOnLSMLaunch && acceleration > 0)
				{
					// just started launching!
					SoundAssetManager.Instance.rideLSMLaunch.playFlat(transform);
				}
			} // if train can move

			// Station detection uses the leading segment; each entry counts a lap, and a race
			// finishes once the lap count is reached.
			if (state == State.DRIVING && currentForwardTrackSegment is Station)
			{
				this.changeState(State.ENTERING_STATION);
				this.passengerState = PassengerState.LEAVING;
				lap++;

				if (track.TrackedRide.isRace && lap >= track.TrackedRide.laps)
				{
					Station station = currentTrackSegment as Station;
					onFinishedRace(station);
				}

				if (!isPreview && isVisible)
					playStationEnterSound();
			}

			// Entering or leaving trains fall back to DRIVING once off the station; a train that
			// switched to ENTERING_STATION in this tick stays there because its leading segment is
			// a Station.
			if ((state == State.ENTERING_STATION || state == State.LEAVING_STATION) && !(currentForwardTrackSegment is Station))
			{
				this.changeState(State.DRIVING);
			}
			if (state == State.ENTERING_STATION)
			{
				// The train stops only outside multi-lap mode, after its laps, or once a race has
				// a finisher; otherwise it drives through. A station brake failure also lets it
				// pass.
				if (!track.TrackedRide.isInMultiLapMode()
				    || (lap >= track.TrackedRide.laps)
				    || (track.TrackedRide.isRace && track.TrackedRide.finishedRacers > 0))
				{
					if (!track.TrackedRide.isBroken(Attraction.BreakReason.STATION_BRAKE_FAILURE))
					{
						// Slows by 5% per tick while velocity is not below the leading segment's
						// getAcceleration value.
						if (!isVelocityBelow(velocity, currentForwardTrackSegment.getAcceleration(this)))
						{
							velocity *= 0.95f;
						}

						if (currentTrackSegment is Station)
						{
							var station = currentTrackSegment as Station;
							// Stops only at a station with an entrance or exit, or always in
							// preview.
							if ((station.stationController.hasEntranceOrExit()) || isPreview)
							{
								// Distance before the segment's end where the front stops: a fixed
								// 0.05, plus the ride's offset, plus the first car's front
								// overhang.
								float distanceToEnd = 0.05f + track.TrackedRide.stationStopPositionOffset + cars[0].offsetFront;
								float targetTAdditionForRacers = distanceToEnd;

								// For reverse travel the look-ahead is measured backwards; 0.3
								// becomes -0.7.
								if (velocity < 0)
									targetTAdditionForRacers = -(1.0f - targetTAdditionForRacers);

								// Distance this tick's movement will cover, scaled like the
								// position update below.
								float deltaDistance = (velocity) * 1f / 3f * deltaTime;

								float positionForwardOfTrain = track.getTForDistance(currentTrackPosition, deltaDistance + targetTAdditionForRacers, lane);

								// The modulo wraps a look-ahead past the last segment to the
								// start; 20.2 on 20 segments gives segment 0.
								int segment = (int) (positionForwardOfTrain % track.trackSegments.Count);

								// Arrival is when the look-ahead leaves this segment: going
								// forward, into a non-station segment or past a disconnected end;
								// going backward, any change. A blocked racing train also counts
								// as arrived.
								if ((segment != segmentIndex && ((velocity > 0 &&
								                                  (!(track.trackSegments[segment] is Station) ||
								                                   !currentTrackSegment.isConnectedToNextSegment)) ||
								                                 velocity < 0)
								     ) ||
								    (track.TrackedRide.isRace && cantMove)
								)
								{
									onReachedStation(station);

									if (!track.TrackedRide.isRace)
									{
										// Snaps the front to distanceToEnd before the start of the
										// next segment, so trains stop at the same spot; racers
										// keep their position.
										currentTrackPosition = track.getTForDistance(segmentIndex + 1, -distanceToEnd, lane);
									}
								}
							}
						}
					}
				}
			} // state == State.ENTERING_STATION

			// Unloading needs a stopped train, fully inside one station, with every car ready.
			if (isReadyForLettingGuestsInAndOut())
			{
				// Only velocity 0 passes here, since isReadyForLettingGuestsInAndOut already
				// required it.
				if (this.passengerState == PassengerState.LEAVING && velocity <= 0.0f &&
				    isFullyInStation())
				{
					Station station = currentTrackSegment as Station;
					var exit = station.stationController.getExit();

					if (exit != null && this.restraintsOpened())
					{
						this.letGuestsOut(station.stationController);
					}
				}

				// Holds the train still while any restraint is moving.
				if (this.restraintsOpeningOrClosing())
				{
					this.velocity = 0;
				}
			}
		}

		// if train not driving, make sure these things dont happen
		if (state == State.WAITING_FOR_PASSENGERS)
		{
			velocity = 0;
			trackStatsForThisFrame = false;
		}

		// Treats creeping as standing: speed under 0.01 with almost no acceleration becomes 0.
		if (Mathf.Abs(acceleration) < 0.001f && Mathf.Abs(velocity) < 0.01f)
		{
			velocity = 0;
		}

		if (!isPreview)
		{
			// Looping sounds follow transitions between standing and moving.
			if (previousVelocity == 0f && velocity != 0f)
			{
				// starting to move
				restartRunloopSounds();
			}
			else if (velocity == 0f && previousVelocity != 0f)
			{
				// ending move
				stopRunloopSounds();
			}
			
			updateRunloopSounds();
		}
		
		// Track distance for this tick; velocity is divided by 3 before travel.
		float deltaPos = (velocity) * 1f / 3f * deltaTime;



		bool hasCrashed = false;

		// A blocked train stays blocked only while a train still overlaps its front.
		if (cantMove)
		{
			cantMove = getCollidingTrainFrontCheckOnly(lane) != null;
		}

		if (deltaPos != 0)
		{
			float previousTrackPosition = currentTrackPosition;
			currentTrackPosition = track.getTForDistance(currentTrackPosition, deltaPos, lane);

			// Collision checks need at least one other train on the track.
			if (track.trains.Count > 1)
			{
				Train collidingTrain = null;
				collidingTrain = getCollidingTrainFrontCheckOnly(lane);

				if (collidingTrain != null)
				{
					hasCrashed = true;

					// if following train, put it behind the train
					if (velocity > 0)
					{
						// Moves the front back so this train's front frame lands on the other
						// train's rear frame.
						currentTrackPosition = track.getTForDistance(collidingTrain.currentBackFramePosition, -cars[0].offsetFront, lane);
					}

					// be careful, these both run
					// when trains colliding
					float relVel = Mathf.Abs(velocity - collidingTrain.velocity);

					// Both trains derail above this relative speed when the ride allows crashes;
					// the impact sound below picks its tier from the same value.
					if (track.TrackedRide.canCrashFromCollisions && relVel > 8.333334f) // > 30 kph
					{
						derailedFromCollision = true;
						collidingTrain.derailedFromCollision = true;
						onDerail();
						collidingTrain.onDerail();
					}

					if (derailed)
					{
						SoundAssetManager.Instance.rideImpactHard.playFlat(transform);
					}
					else
					{
						if (relVel > 4.166667f) // > 15 kph
						{
							SoundAssetManager.Instance.rideImpactMed.playFlat(transform);
						}
						else if (relVel > 1.388889f) // > 5 kph
						{
							SoundAssetManager.Instance.rideImpactLight.playFlat(transform);
						}
					}

					// A stopped train that is not driving, or is already blocked, stops a train
					// backing into it and becomes blocked itself.
					if (velocity == 0 && collidingTrain.velocity < 0)
					{
						if (this.state != State.DRIVING || this.cantMove)
						{
							collidingTrain.velocity = 0;
							this.cantMove = true;
						}
					}

					// Running into a stopped train that is not driving or is blocked stops this
					// train and blocks it.
					if (collidingTrain.velocity == 0)
					{
						if (collidingTrain.state != State.DRIVING || collidingTrain.cantMove)
						{
							velocity = 0;
							cantMove = true;
						}
					}

					// Otherwise both share the average velocity, so 10 and 4 give 7; the other
					// train then takes this train's velocity in every case.
					if (!cantMove)
					{
						velocity = (velocity + collidingTrain.velocity) / 2;
					}

					collidingTrain.velocity = velocity;

					if (derailed)
						return;
				}
			}

			// Previous indices are recorded only on ticks that move, and the brake and
			// segment-change checks rely on that.
			lastSegmentIndex = segmentIndex;
			lastSegmentIndexBackside = segmentIndexBackside;
			segmentIndex = (int) currentTrackPosition;
			
			// On entering a new segment forward, the segment just left must connect onward; if it
			// does not, the move is undone and the train derails.
			if (velocity > 0 && lastSegmentIndex != segmentIndex)
			{
				if (checkIsDerailed(currentBackwardTrackSegment))
				{
					currentTrackPosition = previousTrackPosition;
					onDerail();
					return;
				}
			}

			if (!freezePosition)
			{
				Vector3 newPos = track.getPoint(currentTrackPosition, lane);
				transform.position = newPos;
			}
		}
		
		// if we are freezing position, we still dont want to terminate updating (objectively dont want to be doing the next part when at freeze frame)
		if (!freezePosition)
		{
			// Updates the back positions that the segment-change check below reads.
			repositionCars(deltaTime);

			if (deltaPos != 0)
			{
				if (derailed)
					return;

				// Refreshed after repositioning, because the rear has only now moved.
				segmentIndexBackside = (int) currentBackTrackPosition;

				int compareSegment = lastSegmentIndex;
				int currentSegment = segmentIndex;

				// Reversing trains detect segment changes at the rear.
				if (velocity < 0)
				{
					compareSegment = lastSegmentIndexBackside;
					currentSegment = segmentIndexBackside;
				}

				if (compareSegment != currentSegment)
				{
					if (currentSegment < 0 || currentSegment >= track.trackSegments.Count)
					{
						onDerail();
						return;
					}

					currentTrackSegment = track.trackSegments[segmentIndex];
					backsideOfCurrentTrackSegment = track.trackSegments[segmentIndexBackside];
					TrackSegment4 currentTrackSegmentNew = track.trackSegments[currentSegment];

					// The leading segment from the start of the tick is passed as the old segment.
					onReachedNewTrackSegment(currentForwardTrackSegment, currentTrackSegmentNew);
				}
			}

			// Counts as underground only when both the front and the last car are below terrain
			// height.
			bool currentIsUnderground = gameController.park.getHeightAt(transform.position) > transform.position.y
			                            && gameController.park.getHeightAt(cars[cars.Count - 1].transform.position) >
			                            cars[cars.Count - 1].transform.position.y;

			if (currentIsUnderground != this.isUnderground)
			{
				this.isUnderground = currentIsUnderground;
				onUndergroundChanged();

				if (fadeVolumeCoroutine != null)
					StopCoroutine(fadeVolumeCoroutine);

				// Any running fade is stopped first so only one coroutine changes volume;
				// underground trains fade to silence unless the park is in underground mode.
				fadeVolumeCoroutine =
					StartCoroutine(fadeVolumeTo(this.isUnderground && !gameController.park.isInUndergroundMode() ? 0 : 1));
			}
		}

		// Stats need a tracker, a tick not flagged by a turnaround, and a warmed-up train.
		bool hasStats = (trackStatsForThisFrame && statsTracker != null && warmedUp);

		bool canScream = (this.isVisible && track.TrackedRide.guestsCanScream);
		bool updateRealWorldVariables = (statsTracker != null || canScream) && !derailed;

		if (updateRealWorldVariables)
		{
			// Builds a world velocity along the track tangent and differences it against last
			// tick's to get acceleration.
			Vector3 tangentNormal = track.getTangentPoint(currentTrackPosition);
			Vector3 yNormal = track.getNormalPoint(currentTrackPosition);
			float dT = deltaTime;

			Vector3 velocityVector =
				Quaternion.LookRotation(tangentNormal, -yNormal) * Vector3.forward * velocity;
			Vector3 acceleration2 = (velocityVector - this.previousVelocityVector) / dT;
			this.previousVelocityVector = velocityVector;

			Vector3 realWorldAcceleration = acceleration2;
			realWorldAcceleration /= 3f; // from feet to meters

			// With 9.8 added upward, a train at rest on level upright track reads 1 along
			// -yNormal.
			realWorldAcceleration.y += 9.8f;

			// latG is the component along -yNormal, vertG the sideways one along yNormal × tangent
			// and longG the one along the tangent, each divided by 9.8.
			float latG = Vector3.Dot(realWorldAcceleration, -yNormal) / 9.8f;
			float vertG = Vector3.Dot(realWorldAcceleration, Vector3.Cross(yNormal, tangentNormal)) / 9.8f;
			float longG = Vector3.Dot(realWorldAcceleration, tangentNormal) / 9.8f;

			if (hasCrashed)
				longG = 0;

			float realWorldVelocity = Mathf.Abs(velocity);
			// Zero-G needs latG and longG both between -1 and 0.5 while faster than the speed
			// threshold.
			bool isZeroG = latG < 0.5f && latG > -1 && longG < 0.5f && longG > -1 && realWorldVelocity > 5.555556f; // > 20 kph

			if (canScream)
			{
				// Guests scream when fast or weightless, or above 25 kph off the lift with strong
				// sideways G, a steep dive above 45 kph, or track banked so yNormal barely points
				// down or is inverted.
				screamController.shouldBeScreaming = (
				   realWorldVelocity > 22.222223f || // > 80 kph
                   isZeroG ||
				   (realWorldVelocity > 6.9444447f && // > 25 kph
				    (!currentTrackSegment.isLifthill) &&
				    (Mathf.Abs(vertG) > 1.5f ||
				     ((Vector3.Dot(tangentNormal, Vector3.down) > 0.5f) && realWorldVelocity > 12.500001f) || // > 45 kph
				     Vector3.Dot(yNormal, Vector3.down) < 0.15f))
				);

				screamController.update(deltaTime);
			}

			if (hasStats)
			{
				// Time before this tick's increment, so airtime can be credited from the previous
				// tick onward.
				float previousAirtime = statsTracker.time;

				statsTracker.time += deltaTime;

				// Station segments and crash ticks record no longitudinal G.
				if (currentTrackSegment is Station || hasCrashed)
					longG = 0;


				// An inversion is counted on the tick yNormal turns upward.
				bool currentInverted = yNormal.y > 0;
				if (currentInverted && !statsTracker.isInverted)
				{
					statsTracker.inversions++;
				}

				statsTracker.isInverted = currentInverted;

				// A drop starts when the tangent points even slightly downward and is recorded
				// when it levels out.
				bool currentIsDrop = tangentNormal.y < -0.01f;
				if (currentIsDrop && !statsTracker.isDropping)
				{
					statsTracker.currentDropStartT = currentTrackPosition;
					statsTracker.currentDropStartHeight = transform.localPosition.y;
				}

				if (!currentIsDrop && statsTracker.isDropping)
				{
					// Height lost over the drop, times 3; going from 10 to 4 records 18.
					float drop = (statsTracker.currentDropStartHeight - transform.localPosition.y) * 3f;

					if (drop > statsTracker.biggestDrop)
					{
						statsTracker.biggestDrop = drop;
						statsTracker.biggestDropStartT = statsTracker.currentDropStartT;
					}

					statsTracker.totalDropHeight += drop;
					statsTracker.drops++;
				}

				statsTracker.isDropping = currentIsDrop;

				bool isHeadChopper = currentTrackSegment.isHeadChopper;
				if (isHeadChopper && !statsTracker.isInHeadChopper)
				{
					statsTracker.headChoppers++;
				}

				statsTracker.isInHeadChopper = isHeadChopper;

				// The first zero-G tick credits nothing, because pastStatsAirtime equals time;
				// each later tick credits deltaTime.
				if (isZeroG)
				{
					float pastStatsAirtime = previousAirtime;
					if (!statsTracker.isZeroG)
					{
						pastStatsAirtime = statsTracker.time;
					}

					statsTracker.isZeroG = true;

					float newAirtimeTime = statsTracker.time - pastStatsAirtime;

					statsTracker.airTime += newAirtimeTime;
					statsTracker.currentSegmentAirtime += newAirtimeTime;
				}
				else
				{
					statsTracker.isZeroG = false;
				}

				// minVertG and maxVertG track the latG local, while minLatG and maxLatG below
				// track vertG.
				if (latG < statsTracker.minVertG)
					statsTracker.minVertG = latG;

				if (latG > statsTracker.maxVertG)
					statsTracker.maxVertG = latG;

				if (Mathf.Abs(latG) > Mathf.Abs(statsTracker.currentSegmentMaxG))
				{
					statsTracker.currentSegmentMaxG = latG;
				}

				if (Mathf.Abs(velocity) > statsTracker.currentSegmentMaxVelocity)
				{
					statsTracker.currentSegmentMaxVelocity = Mathf.Abs(velocity);
				}

				// On a new segment the per-segment figures restart, including those just updated
				// this tick, and the segment's old data points are cleared.
				if (segmentIndex != statsTracker.currentTrackSegmentIndex)
				{
					statsTracker.currentSegmentMaxG = 0;
					statsTracker.currentSegmentAirtime = 0;
					statsTracker.currentSegmentMaxVelocity = 0;

					currentTrackSegment.statsDataPoints.Clear();
				}
				else
				{
					currentTrackSegment.airtime = statsTracker.currentSegmentAirtime;

					if (statsTracker.currentSegmentAirtime > statsTracker.maxSegmentAirtime)
					{
						statsTracker.maxSegmentAirtime = statsTracker.currentSegmentAirtime;
					}
				}

				// A direction change counts when vertG exceeds 0.1 in magnitude with a sign
				// different from the last counted one.
				if (Mathf.Abs(vertG) > 0.1f && Mathf.Sign(vertG) != Mathf.Sign(statsTracker.previousDirectionLatG))
				{
					statsTracker.previousDirectionLatG = vertG;
					statsTracker.directionChanges++;
					statsTracker.previousDirectionChangeTime = statsTracker.time;
				}

				// Counts each switch between segments with and without underground length.
				bool currentTrackUnderground = (currentTrackSegment.undergroundLength != 0);

				if (currentTrackUnderground != statsTracker.isUnderground)
				{
					statsTracker.undergroundOvergroundChanges++;
				}

				statsTracker.isUnderground = currentTrackUnderground;

				if (Mathf.Abs(vertG) > 0.1f)
				{
					statsTracker.isInNauseatingDirectionChange = true;
					statsTracker.latGTime += dT;
				}
				else
				{
					statsTracker.isInNauseatingDirectionChange = false;
				}

				if (Mathf.Abs(vertG) > 0.01f)
				{
					statsTracker.latGMeasurementsSum += Mathf.Abs(vertG);
					statsTracker.latGMeasurementsCount++;
				}

				if (vertG < statsTracker.minLatG)
					statsTracker.minLatG = vertG;

				if (vertG > statsTracker.maxLatG)
					statsTracker.maxLatG = vertG;

				if (longG < statsTracker.minLongG)
					statsTracker.minLongG = longG;

				if (longG > statsTracker.maxLongG)
					statsTracker.maxLongG = longG;

				if (Mathf.Abs(velocity) > statsTracker.maxVelocity)
				{
					statsTracker.maxVelocity = Mathf.Abs(velocity);
					statsTracker.maxVelocityT = currentTrackPosition;
				}

				statsTracker.velocitySum += velocityVector.magnitude;

				statsTracker.measurementsCount++;

				statsTracker.currentTrackSegmentIndex = segmentIndex;

				TrackedRide.DataPoint dataPoint;
				dataPoint = new TrackedRide.DataPoint();

				dataPoint.time = statsTracker.time;
				dataPoint.t = currentTrackPosition;
				dataPoint.velocity = velocity;
				dataPoint.vertG = latG;
				dataPoint.latG = vertG;
				dataPoint.longG = longG;
				dataPoint.sumAirtime = statsTracker.airTime;
				dataPoint.hasAirtime = statsTracker.isZeroG;
				dataPoint.isNauseating = statsTracker.isInNauseatingDirectionChange;

				dataPoint.trackSegment = currentTrackSegment;

				// The ride gets a sampled point at most every third of a second, while the segment
				// gets a point every tick.
				if (statsTracker.time - statsTracker.lastRecordedStatsDataPointTime > 1.0f / 3.0f)
				{
					statsTracker.lastRecordedStatsDataPointTime = statsTracker.time;
					track.TrackedRide.statsDataPoints.Add(dataPoint);
				}

				currentTrackSegment.statsDataPoints.Add(dataPoint);
			}
		}

		// From here on, stats may be recorded.
		warmedUp = true;
	}

	/// <summary>
	/// Mean of the cars' fill fractions.
	/// </summary>
	private float getFillAmountPercentage()
	{
		float sum = 0;
		
		for (int i = 0; i < cars.Count; i++)
		{
			sum += cars[i].getFillAmountPercentage();
		}

		return sum / cars.Count;
	}

	/// <summary>
	/// Lays the cars out from the front, each car starting where the previous one ends, and ORs
	/// their visibility. Then it refreshes the back and frame bounds used by collisions; with no
	/// cars those bounds keep their old values.
	/// </summary>
	public virtual void repositionCars(float deltaTime)
	{
		isVisible = false;

		Car prevCar = null;
		float nextT = currentTrackPosition;

		for (int i = 0; i < cars.Count; i++)
		{
			Car car = cars[i];
			car.reposition(deltaTime, nextT, lane, prevCar);
			nextT = car.currentBackTrackPosition;
			prevCar = car;

			isVisible |= car.meshRenderer.isVisible;
		}

		if (cars.Count > 0)
		{
			Car lastCar = cars[cars.Count - 1];
			currentBackTrackPosition = lastCar.currentBackTrackPosition;
			currentBackFramePosition = track.getTForDistance(currentBackTrackPosition, -lastCar.offsetBack, lane);
			currentFramePosition = track.getTForDistance(currentTrackPosition, cars[0].offsetFront, lane);
		}
	}

	/// <summary>
	/// Requires a station state, zero velocity, every car ready and the whole train inside one
	/// station.
	/// </summary>
	public virtual bool isReadyForLettingGuestsInAndOut()
	{
		if ((state != State.WAITING_FOR_PASSENGERS && state != State.ENTERING_STATION) || velocity != 0)
			return false;

		for (int i = 0; i < cars.Count; i++)
		{
			if (!cars[i].isReadyForLettingGuestsInAndOut())
			{
				return false;
			}
		}

		return isFullyInStation();
	}

	/// <summary>
	/// Both ends must be on Station segments with the same stationController, so a train straddling
	/// two adjacent stations is not inside; a waiting train always counts as inside.
	/// </summary>
	private bool isFullyInStation()
	{
		if (state == State.WAITING_FOR_PASSENGERS)
			return true;

		int frontTrackSegment = (int)currentTrackPosition;

		TrackSegment4 forwardTrackSegment = null;
		if (frontTrackSegment >= 0 && frontTrackSegment < track.trackSegments.Count)
			forwardTrackSegment = track.trackSegments[frontTrackSegment];
		else
			return false;

		int backTrackSegment = (int) currentBackTrackPosition;

		TrackSegment4 backTrackSegment2 = null;
		if (backTrackSegment >= 0 && backTrackSegment < track.trackSegments.Count)
			backTrackSegment2 = track.trackSegments[backTrackSegment];
		else
			return false;
		
		return forwardTrackSegment is Station
		       && backTrackSegment2 is Station
		       && ((Station)forwardTrackSegment).stationController == ((Station)backTrackSegment2).stationController;
	}

	/// <summary>
	/// In races the winner's guests each get a happy thought and a medal, and the last-place check
	/// compares against trains.Count - 1. Guests leave only through an existing exit, yet
	/// passengerState resets either way and the result is always true.
	/// </summary>
	public virtual bool letGuestsOut(StationController stationController)
	{
		if (track.TrackedRide.isRace)
		{
			if (place == 1)
			{
				Guest[] guests = this.GetComponentsInChildren<Guest>();

				for (int i = 0; i < guests.Length; i++)
				{
					var guest = guests[i];

					guest.think(new Thought(I18N.GetString("First place!"), Thought.Emotion.HAPPY, null));

					// give reward
					var medal = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Item>(Prefabs.KartMedal);
					medal.Initialize();

					guest.addToInventory(medal);
				}
			}
			else if (place == track.trains.Count - 1) // take into account derailed train.
			{
				Guest[] guests = this.GetComponentsInChildren<Guest>();

				for (int i = 0; i < guests.Length; i++)
				{
					var guest = guests[i];

					guest.think(new Thought(I18N.GetString("Aww, last place..."), Thought.Emotion.SAD, null));
				}
			}
		}

		if (stationController.getExit() != null)
		{
			for (int i = 0; i < cars.Count; i++)
				cars[i].removePassengers(stationController);

			stationController.getExit().attractionGate.openWhileGuestsAreLeaving(stationController);
		}

		this.passengerState = PassengerState.ENTERING;
		return true;
	}

	/// <summary>
	/// True while the average fill across cars is below the ride's wait threshold.
	/// </summary>
	public virtual bool needsToWaitForMoreGuests()
	{
		return getFillAmountPercentage() < track.TrackedRide.getFillAmountWaitPercentage();
	}

	public void setRestraintsClosed()
	{
		foreach (var car in cars)
		{
			car.setRestraintsClosed();
		}
	}

	/// <summary>
	/// Checks every car and is true only if all report closed; an empty train returns true.
	/// </summary>
	public virtual bool restraintsClosed()
	{
		bool allDone = true;

		for (int i = 0; i < cars.Count; i++)
		{
			var car = cars[i];
			
			if (!car.restraintsClosed())
			{
				allDone = false;
			}
		}

		return allDone;
	}

	/// <summary>
	/// Same rule as restraintsClosed, for opened restraints.
	/// </summary>
	public virtual bool restraintsOpened()
	{
		bool allDone = true;

		for (int i = 0; i < cars.Count; i++)
		{
			var car = cars[i];
			
			if (!car.restraintsOpened())
			{
				allDone = false;
			}
		}

		return allDone;
	}


	/// <summary>
	/// True as soon as any car's restraints are moving.
	/// </summary>
	public virtual bool restraintsOpeningOrClosing()
	{
		for (int i = 0; i < cars.Count; i++)
		{
			var car = cars[i];
			
			if (car.restraintsOpeningOrClosing())
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Every call, even one that repeats the current state, plays that state's sound and raises
	/// OnChangedState.
	/// </summary>
	protected virtual void changeState(State newState)
	{
		state = newState;

		this.setRunningSound();

		if (OnChangedState != null)
			OnChangedState();
	}

	/// <summary>
	/// Segments flagged for it set a new target velocity, signed by the driving direction, when
	/// per-segment targets are allowed.
	/// </summary>
	protected virtual void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment)
	{
		if (track.TrackedRide.canChangeTargetVelocityPerSegment)
		{
			if (newSegment.isChangeTrainTargetVelocity)
			{
				targetVelocity = newSegment.specialValueTrainTargetVelocity * drivingDirection;
			}
		}
	}

	/// <summary>
	/// Hook for subclasses, called when the underground flag flips and before the volume fade
	/// starts.
	/// </summary>
	protected virtual void onUndergroundChanged()
	{
		
	}

	/// <summary>
	/// Coroutine that eases volume to targetVolume over about half a second, since t rises by 2 ×
	/// deltaTime per frame, and applies it to every active handle; the air sound keeps the ride's
	/// scale.
	/// </summary>
	private IEnumerator fadeVolumeTo(float targetVolume)
	{
		float startVolume = this.volume;
		float t = 0;

		while (t < 1)
		{
			t = Mathf.Clamp01(t + Time.deltaTime * 2);
			volume = Mathfx.Hermite(startVolume, targetVolume, t);

			if (runloopSound != null)
			{
				runloopSound.SetVolume(volume);
			}

			if (airSound != null)
			{
				airSound.SetVolume(volume * track.TrackedRide.airSoundVolume);
			}

			if (liftSound != null)
			{
				liftSound.SetVolume(volume);
			}

			screamController.setVolume(volume);
			
			yield return null;
		}
	}

	/// <summary>
	/// Leaving a station plays the start sound, and waiting plays the stop sound; other states stay
	/// silent.
	/// </summary>
	protected virtual void setRunningSound()
	{
		if (isPreview)
			return;
		
		switch (state)
		{
			case (State.LEAVING_STATION):
			{
				track.TrackedRide.startSound.playFlat(transform);
				break;
			}
			case (State.WAITING_FOR_PASSENGERS):
			{
				track.TrackedRide.stopSound.playFlat(transform);
				break;
			}
		}
	}
	
	// should only use for trains going forward, if the train behind is going backwards then use the regular getCollidingTrain
	private Train getCollidingTrainFrontCheckOnly(int lane = 0)
	{
		// In races every train on the track is checked; otherwise only
		// track.getTrainAhead(trainNumber).
		if (track.TrackedRide.isRace)
		{
			for (int i = 0; i < track.trains.Count; i++)
			{
				Train train = track.trains[i];

				if (collidesWithFrontCheckOnly(train, lane))
				{
					return train;
				}
			}
		}
		else
		{
			Train frontTrain = track.getTrainAhead(trainNumber);
			if (collidesWithFrontCheckOnly(frontTrain, lane))
			{
				return frontTrain;
			}
		}

		return null;
	}

	/// <summary>
	/// True when this train's front frame lies within the other train's frame bounds, widened by
	/// 0.0001. When otherFront &lt; otherBack the other train wraps past the track's end: on 10
	/// segments with front 0.5 and back 9.5, fronts in 9.5..10.5 or -0.5..0.5 count as hits.
	/// </summary>
	private bool collidesWithFrontCheckOnly(Train otherTrain, int lane)
	{
		if (otherTrain == this || otherTrain.lane != lane || cars.Count <= 0)
		{
			return false;
		}
		float ourFront = currentFramePosition;
		float otherFront = otherTrain.currentFramePosition + 0.0001f;
		float otherBack = otherTrain.currentBackFramePosition - 0.0001f;

		if (otherFront < otherBack)
		{
			// frames of references changes from 0 -> 90 to 90 -> 0, so we shift this around quite a bit to make it work
			float nextPositionToFrontOfTrain = otherFront + track.trackSegments.Count; 
			float nextPositionToBackOfTrain = otherBack - track.trackSegments.Count; 
			// On the other cars position, check if we are ahead of the back and before the front.

			// if we are inside either of these, OR if in the else if within  frame, return true
			return ((ourFront <= nextPositionToFrontOfTrain && ourFront >= otherBack) || (ourFront <= otherFront && ourFront >= nextPositionToBackOfTrain));
		}
		else if (ourFront <= otherFront && ourFront >= otherBack)
		{
			// if we are within the frame, return true
			return true;
		}

		// else return false
		return false;
	}

	/// <summary>
	/// Same lookup as getCollidingTrainFrontCheckOnly but uses collidesWith, which also tests this
	/// train's back and can add a safety margin.
	/// </summary>
	protected Train getCollidingTrain(int lane = 0, float safetyDistance = 0)
	{
		if (track.TrackedRide.isRace)
		{
			for (int i = 0; i < track.trains.Count; i++)
			{
				Train train = track.trains[i];
				
				if (collidesWith(train, lane, safetyDistance))
				{
					return train;
				}
			}
		}
		else
		{
			Train frontTrain = track.getTrainAhead(trainNumber);

			if (collidesWith(frontTrain, lane, safetyDistance))
			{
				return frontTrain;
			}
		}

		return null;
	}

	/// <summary>
	/// Tests both this train's front and back against the other train's bounds, grown by
	/// safetyDistance in each direction when positive. A wrap is handled by extending the widened
	/// bounds by the segment count, and each test pairs one widened bound with one plain bound.
	/// </summary>
	private bool collidesWith(Train otherTrain, int lane, float safetyDistance = 0)
	{	
		if (otherTrain == this || otherTrain.lane != lane || cars.Count <= 0)
		{
			return false;
		}
		
		

		float otherFront = otherTrain.currentFramePosition;
		float otherBack = otherTrain.currentBackFramePosition;

		if (safetyDistance > 0)
		{
			otherFront = track.getTForDistance(otherFront, safetyDistance, lane);
			otherBack = track.getTForDistance(otherBack, -safetyDistance, lane);
		}

		float extendedFront = otherFront + 0.0001f;
		float extendedBack = otherBack - 0.0001f;

		float ourFront = currentFramePosition;
		float ourBack = currentBackFramePosition;

		if (extendedFront < extendedBack)
		{
			extendedFront += track.trackSegments.Count;
			extendedBack -= track.trackSegments.Count;
		}

		return (ourFront <= extendedFront && ourFront >= otherBack) || (ourBack <= extendedFront && ourBack >= otherBack)
		       || (ourFront <= otherFront && ourFront >= extendedBack) || (ourBack <= otherFront && ourBack >= extendedBack);
	}

	/// <summary>
	/// Places are handed out in finishing order; only the winner closes the stats run.
	/// </summary>
	protected virtual void onFinishedRace(Station station)
	{
		track.TrackedRide.finishedRacers++;
		this.place = track.TrackedRide.finishedRacers;

		if (place == 1)
		{
			updateRideStats(station);
		}
	}

	protected virtual void onReachedStation(Station station)
	{
		updateRideStats(station);

		TrackedRideStationController stationController = station.stationController as TrackedRideStationController;

		// A station without a TrackedRideStationController sends the train straight out, without
		// WAITING_FOR_PASSENGERS or OnReachedStation.
		if (stationController != null)
		{
			stationController.onTrainEnteredStation(this);
		}
		else
		{
			// this shouldn't really ever happen
			leaveStation(null);
			return;
		}

		changeState(State.WAITING_FOR_PASSENGERS);

		if (OnReachedStation != null)
			OnReachedStation(station);
	}

	/// <summary>
	/// Ratings are finalised only at the ride's first station controller once the ride has started
	/// running, and the tracker is dropped so each run is rated once.
	/// </summary>
	private void updateRideStats(Station station)
	{
		if (track.TrackedRide.startedRunningAtTime > 0 && statsTracker != null && track.TrackedRide.getStationControllers().IndexOf(station.stationController) == 0)
		{
			statsTracker.calculateRatings(track.TrackedRide);
			statsTracker = null;
		}
	}

	/// <summary>
	/// Checks the connection in the direction of travel; zero velocity counts as backward.
	/// </summary>
	public bool checkIsDerailed(TrackSegment4 currentTrackSegment)
	{
		if (velocity > 0.0f)
		{
			if (!currentTrackSegment.isConnectedToNextSegment)
			{
				return true;
			}
		}
		else
		{
			if (!currentTrackSegment.isConnectedToPreviousSegment)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Shuttle rides reverse instead. Otherwise the first call marks the train derailed and removes
	/// it from the track and from saving. It gives each car a kinematic Rigidbody if it has none,
	/// kills every seated guest and posts a notice; an open ride is then broken and closed. Later
	/// calls do nothing.
	/// </summary>
	public virtual void onDerail()
	{
		if (track.TrackedRide.canRunInShuttleMode)
		{
			turnAround();
		}
		else
		{
			if (!derailed)
			{
				derailed = true;
				derailDirection = Mathf.Sign(this.velocity);

				dontSerialize = true;

				track.removeTrain(this);

				// Counted before the occupants are killed.
				int peopleOnTrain = guestCount;

				foreach (Car car in cars)
				{
					Rigidbody rb = car.GetComponent<Rigidbody>();

					if (rb == null)
					{
						rb = car.gameObject.AddComponent<Rigidbody>();
						rb.isKinematic = true;
					}

					car.dontSerialize = true;

					foreach (Seat seat in car.seats)
					{
						if(seat.occupiedByPerson == null)
							continue;

						seat.occupiedByPerson.die(DeathReason.COASTER_CRASHED, true);
					}
				}

				if (peopleOnTrain > 0)
				{
					NotificationBar.Instance.addNotification(new Notification(
							I18N.GetPluralString("1 person died in a crash on {1}!", "{0} people died in a crash on {1}!", peopleOnTrain, peopleOnTrain, this.track.TrackedRide.getCustomizedColorizedName()),
							Notification.Type.PERSON_DEATH,
							this.transform.position
						), false);
				}
				else if (track.TrackedRide.state == Attraction.State.OPENED && track.TrackedRide.getCondition() != Attraction.Condition.CRASHED)
				{
					NotificationBar.Instance.addNotification(new Notification(
							I18N.GetString("{0} crashed!", this.track.TrackedRide.getCustomizedColorizedName()),
							Notification.Type.PERSON_DEATH,
							this.transform.position
						), false);
				}
				
				if (track.TrackedRide.state == Attraction.State.OPENED)
				{
					// The camera recentres only when no mouse button is held.
					if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
					{
						gameController.cameraController.centerOnIfOutsideScreenBounds(transform.position);
					}

					track.TrackedRide.setBroken(Attraction.BreakReason.CRASHED);
					track.TrackedRide.setState(Attraction.State.CLOSED);
				}

				if (OnDerailed != null)
					OnDerailed();
			}
		}
	}
	
	/// <summary>
	/// Flips velocity and drivingDirection together and suppresses stats for this tick and the
	/// next.
	/// </summary>
	private void turnAround()
	{
		trackStatsForThisFrame = false;

		changedDrivingDirectionOnPreviousFrame = true;

		// reverse the velocity
		velocity *= -1;

		// reverse the driving direction
		drivingDirection *= -1;
	}

	/// <summary>
	/// Estimated mass is 55 per car plus 65 times its fill fraction, and the coefficient is its
	/// inverse: two half-full cars weigh 175, giving about 0.0057. Coasters lose 10% of it in rain.
	/// </summary>
	private void calculateRollingResistanceCoefficient()
	{
		float mass = 0;

		// using estimated weights
		for (int i = 0; i < cars.Count; i++)
		{
			mass += 55 + (65 * cars[i].getFillAmountPercentage());
		}

		rollingResistanceCoefficient = 1 / mass;

		if (track.TrackedRide is Coaster)
		{
			if (GameController.Instance.park.weatherController.IsRaining)
			{
				rollingResistanceCoefficient -= rollingResistanceCoefficient * 0.1f;
			}
		}
	}

	/// <summary>
	/// Resets race counters, recomputes load-based friction and scream size, and enters
	/// LEAVING_STATION. Train 0, or any racer, starts a new stats tracker when leaving the first
	/// station controller, and only train 0 also starts a new tracking run on the ride.
	/// </summary>
	public virtual void leaveStation(StationController stationController)
	{
		lap = 0;
		place = 0;

		calculateRollingResistanceCoefficient();
		
		screamController.people = guestCount;
		previousVelocityVector = Vector3.zero;

		changeState(State.LEAVING_STATION);

		if (!isPreview && isVisible)
			track.TrackedRide.brakeReleaseSound.playFlat(transform);
		
		if (trainNumber == 0 || track.TrackedRide.isRace)
		{
			if (track.TrackedRide.getStationControllers().IndexOf(stationController) == 0)
			{
				statsTracker = new TrackedRideStats();
				statsTracker.startTracking(track.TrackedRide);

				if (trainNumber == 0)
					track.TrackedRide.startNewTrackingRun();
			}
		}

		if (track.TrackedRide.canChangeTargetVelocityPerSegment)
			targetVelocity = track.TrackedRide.targetVelocity * drivingDirection;
	}

	/// <summary>
	/// Walks cars from back to front. A car is released to physics if the train derailed from a
	/// collision, more than 10 seconds have passed or velocity changed sign. It is also released if
	/// its segment index is past the list, or if its segment lacks a connection and it is about to
	/// cross into another index.
	/// </summary>
	private void updateDerailing(float deltaTime)
	{
		Car previousCar = null;
		derailTime += deltaTime;

		for (int i = cars.Count - 1; i >= 0; i--)
		{
			Car car = cars[i];

			if (car.derailed)
				continue;

			int trackSegment = (int)car.currentTrackPosition;
			TrackSegment4 currentTrackSegment = null;

			if (trackSegment < track.trackSegments.Count)
			{
				currentTrackSegment = track.trackSegments[trackSegment];
			}

			// Projected position, used only to tell whether the car is about to leave its segment.
			float newPosition = car.currentTrackPosition + velocity * 1.0f * deltaTime;

			if (derailedFromCollision || derailTime > 10 || Mathf.Sign(velocity) != derailDirection || currentTrackSegment == null ||
			    (((!currentTrackSegment.isConnectedToNextSegment || !currentTrackSegment.isConnectedToPreviousSegment) && (int)newPosition != trackSegment)))
			{
				Rigidbody rb = car.GetComponent<Rigidbody>();
				rb.isKinematic = false;

				if (currentTrackSegment != null)
				{
					// A released car keeps moving along its segment's end tangent at velocity / 3.
					rb.velocity = currentTrackSegment.getTangentPoint(1f) * velocity * 1f / 3f; // add derail velocity in the direction it was going
				}

				// A spring joint ties the car to previousCar, the car behind it visited earlier,
				// with maxDistance set to their current gap.
				if (previousCar != null)
				{
					SpringJoint sj = car.gameObject.AddComponent<SpringJoint>();

					// link cars
					sj.connectedBody = previousCar.GetComponent<Rigidbody>();
					sj.anchor = -car.lengthAxis * Vector3.forward;
					sj.autoConfigureConnectedAnchor = false;
					sj.connectedAnchor = Vector3.zero;
					sj.maxDistance = Vector3.Distance(car.transform.TransformPoint(sj.anchor), previousCar.transform.position);
					sj.enableCollision = true;
					sj.spring = 80;
				}

				car.onDerail();

				// Walking backwards lets RemoveAt(i) drop the car without skipping any other.
				cars.RemoveAt(i);
			}

			previousCar = car;
		}

		// The train follows its front car, and kills itself once no car is left.
		if (cars.Count > 0)
		{
			Car lastCar = cars[cars.Count - 1];
			currentTrackPosition = cars[0].currentTrackPosition;
		}
		else
		{
			Kill();
		}
	}

	/// <summary>
	/// Kills and drops the existing cars, then builds trainLength new ones through the ride's
	/// vehicle instantiator. Each car is added before Initialize, so it already has its track and
	/// train.
	/// </summary>
	protected virtual void instantiateCars(int trainLength)
	{
		for (int i = 0; i < cars.Count; i++)
			cars[i].Kill();
		cars.Clear();

		CoasterCarInstantiator carInstantiator = track.TrackedRide.getVehicleInstantiator();

		for (int i = 0; i < trainLength; i++)
		{
			Car car = carInstantiator.instantiateVehicle(i, trainLength) as Car;
			
			addCar(car);
			car.Initialize();
		}
	}

	protected virtual int getTrainLength()
	{
		return track.TrackedRide.trainLength;
	}

	/// <summary>
	/// Rebuilds all cars only when the count differs.
	/// </summary>
	public void setTrainLength(int length)
	{
		if (length != cars.Count)
			instantiateCars(length);
	}

	/// <summary>
	/// Takes the per-segment target when allowed, else the ride's, and multiplies it by
	/// drivingDirection.
	/// </summary>
	protected virtual float getTargetVelocity()
	{
		float targetVelocity = track.TrackedRide.targetVelocity;

		if (track.TrackedRide.canChangeTargetVelocityPerSegment)
			targetVelocity = this.targetVelocity;

		return targetVelocity * drivingDirection;
	}

	protected virtual bool shouldAddPoweredAcceleration()
	{
		return track.TrackedRide.isPowered;
	}

	/// <summary>
	/// Below target it accelerates toward the target. At or beyond it, it slows either by a share
	/// of velocity (velocity 10 with 0.1 gives -1) or by the fixed rate against the driving
	/// direction.
	/// </summary>
	protected virtual float getPoweredAcceleration()
	{
		float targetVelocity = getTargetVelocity();

		if (isVelocityBelow(velocity, targetVelocity))
		{
			return track.TrackedRide.accelerationVelocity * drivingDirection;
		}
		else
		{
			if (track.TrackedRide.decelerateBasedOnVelocityPercentage)
			{
				return -velocity * track.TrackedRide.decelerationPercentageOfVelocity;
			}
			else
			{
				return -track.TrackedRide.accelerationVelocity * drivingDirection;
			}
		}
	}

	public bool isVelocityBelow(float targetVelocity)
	{
		return isVelocityBelow(velocity, targetVelocity);
	}

	/// <summary>
	/// Below means short of the target in the target's direction: target 5 with velocity 3 is
	/// below, and target -5 with velocity -3 is below, but -6 is not. A target of 0 is never below.
	/// </summary>
	public bool isVelocityBelow(float velocity, float targetVelocity)
	{
		if (targetVelocity == 0)
			return false;

		if (targetVelocity < 0)
		{
			return velocity > targetVelocity;
		}
		else
		{
			return velocity < targetVelocity;
		}
	}

	/// <summary>
	/// Returns the first free seat in car order, or null when the train is full.
	/// </summary>
	public Seat getFreeSeat()
	{
		for (int i = 0; i < cars.Count; i++)
		{
			Car car = cars[i];
			Seat seat = car.getFreeSeat();

			if (seat != null)
			{
				return seat;
			}
		}

		return null;
	}

	/// <summary>
	/// Hook for subclasses, run each tick after segment overrides and before the speed limit and
	/// max-speed curve.
	/// </summary>
	protected virtual void applyBrakes(float deltaTime)
	{
	}

	/// <summary>
	/// Teleports the front, clears the derail and warm-up flags and lays out the cars, setting the
	/// back equal to the front until repositionCars recomputes it. Volume jumps straight to 0 or 1
	/// from the segment's undergroundLength, with no fade.
	/// </summary>
	public void setToPosition(float position)
	{
		derailed = false;
		warmedUp = false;

		currentTrackPosition = position;
		currentBackTrackPosition = currentTrackPosition;
		this.transform.position = track.getPoint(currentTrackPosition, lane);

		repositionCars(0.02f);

		int trackSegment = (int)currentTrackPosition;

		if (trackSegment >= 0 && trackSegment < track.trackSegments.Count)
		{
			TrackSegment4 currentTrackSegment = track.trackSegments[trackSegment];

			this.isUnderground = currentTrackSegment.undergroundLength > 0;
			this.volume = isUnderground ? 0 : 1;
		}
	}

	public int getDrivingDirection()
	{
		return drivingDirection;
	}

	/// <summary>
	/// Tests the flag's bit; REVERSED checks bit 0.
	/// </summary>
	private bool hasSpecial(SpecialFlags specialFlag)
	{
		return ((specials & (1 << (int) specialFlag)) > 0);
	}

	private void setSpecial(SpecialFlags specialFlag, bool value)
	{
		if(value)
			specials |= 1 << (int)specialFlag;
		else
			specials &= ~(1 << (int)specialFlag);
	}

	/// <summary>
	/// Subclasses can return false to keep startRunloopSounds silent.
	/// </summary>
	protected virtual bool shouldBePlayingRunloopSounds()
	{
		return true;
	}

	/// <summary>
	/// Stops old handles before starting new ones, so handles are never lost while playing.
	/// </summary>
	protected void restartRunloopSounds()
	{
		stopRunloopSounds();
		startRunloopSounds();
	}
	
	/// <summary>
	/// On a lift only the lift loop plays. Elsewhere the running loop plays, plus the air loop when
	/// the ride's airSoundVolume is positive, and each starts at the current volume.
	/// </summary>
	protected virtual void startRunloopSounds()
	{
		if (!shouldBePlayingRunloopSounds())
		{
			return;
		}
		
		if (isOnLift)
		{
			liftSound = track.TrackedRide.liftSound.playFlat(transform, true);
			
			if (liftSound != null)
				liftSound.SetVolume(volume);
		}
		else
		{
			runloopSound = track.TrackedRide.runloopSound.playFlat(transform, true);
			
			if (runloopSound != null)
				runloopSound.SetVolume(volume);

			if (track.TrackedRide.airSoundVolume > 0)
			{
				airSound = SoundAssetManager.Instance.trackedRideAir.playFlat(transform, true);

				if (airSound != null)
					airSound.SetVolume(volume * track.TrackedRide.airSoundVolume);
			}
		}
	}
	
	/// <summary>
	/// Passes speed as a fraction of 38.88889, so velocity 19.44 gives 0.5; the value is not
	/// clamped and can exceed 1.
	/// </summary>
	protected virtual void updateRunloopSounds()
	{
		float maxRealMeterSpeed = 38.88889f; // 140 kph
		float speedPercentage = Mathf.Abs(velocity) / maxRealMeterSpeed;
		
		if (runloopSound != null)
			runloopSound.SetInputParameter(speedPercentage);
		
		if (airSound != null)
			airSound.SetInputParameter(speedPercentage);
	}

	protected void stopRunloopSounds()
	{
		if (liftSound != null)
		{
			liftSound.Stop();
			liftSound = null;
		}

		if (runloopSound != null)
		{
			runloopSound.Stop();
			runloopSound = null;
		}

		if (airSound != null)
		{
			airSound.Stop();
			airSound = null;
		}
	}

	protected virtual void playStationEnterSound()
	{
		track.TrackedRide.stationEnterSound.playFlat(transform);
	}

	/// <summary>
	/// Saves the cars as ids in front-to-back order.
	/// </summary>
	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);

		values.Add("cars", cars.Select(car => car.getId()).ToArray());
	}

	/// <summary>
	/// Car ids are resolved in an after-deserialization handler and ids that fail to resolve are
	/// skipped. Repositioning errors are logged instead of thrown, so loading continues.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		Deserializer.Instance.addAfterDeserializationHandler(() =>
		{
			List<object> cars = (List<object>) values["cars"];

			foreach (object carID in cars)
			{
				Car car = Deserializer.Instance.resolveReference<Car>((string)carID);

				if (car != null)
				{
					addCar(car);
				}
			}

			try
			{
				repositionCars(0.02f);
			}
			catch (Exception e)
			{
				Debug.LogError("Problem repositioning train after deserialization (" + getDebugData() + "): " + e);
			}
		});
	}
}
