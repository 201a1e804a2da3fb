/*
 * Drives a ride whose main axis presents one of two wheels to the station, the wheels sitting 180
 * degrees apart, and boards one two-seat gondola at a time. While loading, each start of the ride
 * only advances the wheel being filled by one gondola step. tick eases that step, and
 * shouldLetGuestsOut ends it once the progress reaches 1. When every gondola of that wheel has had
 * its turn, the wheel starts spinning and the other wheel becomes the one being loaded. The main
 * axis then turns for the configured rounds and stops, and that wheel is halted for the next
 * loading pass. Seat lookups all use the shared wheel and gondola counters.
 */
using UnityEngine;

public class DoubleFerrisWheel : FlatRide
{
	public CaldavoEvent wheelsRunloopSound;
	public Transform mainAxis;
	public Transform[] gondolas;
	public Transform[] wheels;

	private const int seatsPerGondola = 2;

	/// <summary>
	/// Runtime fields marked like this are saved with the park but left out of blueprints.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private DoubleFerrisWheel.State currentState = DoubleFerrisWheel.State.SLOW_DOWN;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator mainRotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator wheel0Rotator = new Rotator();

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private Rotator wheel1Rotator = new Rotator();

	/// <summary>
	/// Built in eventStart from the two serialized wheel rotators so that nextUnloadedWheel can
	/// index them; this array itself is not saved.
	/// </summary>
	private Rotator[] wheelRotators;

	/// <summary>
	/// One runloop sound handle per wheel, indexed like wheelRotators, and cleared to null once
	/// that wheel's sound is stopped.
	/// </summary>
	private MHandle[] wheelRunloopSoundInstances;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private bool loading = true;

	/// <summary>
	/// Index of the wheel being loaded at the station, 0 or 1; it also sets the main axis rest
	/// angle to 180 degrees times this value.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int nextUnloadedWheel;

	/// <summary>
	/// Progress of the current one-gondola loading step, growing from 0; shouldLetGuestsOut resets
	/// it to 0 once it reaches 1.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float loadingProgress;

	/// <summary>
	/// Gondola of the loading wheel that sits at the station; onStartRide returns it to 0 after the
	/// wheel's last gondola.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int nextGondola;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(2);

	private int accelerationSpeed = 2;

	private float maxSpeed = 15f;

	/// <summary>
	/// Seconds each loading step takes; tick divides deltaTime by this.
	/// </summary>
	private float lerpTimeBetweenGondolas = 5f;

	/// <summary>
	/// Computed in eventStart by integer division, so 16 gondolas over 2 wheels gives 8.
	/// </summary>
	private int gondolasPerWheel;

	protected override void Awake()
	{
		base.Awake();
		addAttractionSetting(roundSettings);
	}

	public override void eventStart()
	{
		base.eventStart();
		// Rest angle is 0 degrees for wheel 0 and 180 for wheel 1; the main axis and both wheels
		// all turn with direction -1.
		mainRotator.Initialize(mainAxis, accelerationSpeed, maxSpeed, Vector3.forward);
		mainRotator.setInitialRotation(Quaternion.Euler(0f, 0f, (180 * nextUnloadedWheel)));
		mainRotator.setDirection(-1);
		// Integer division halves the acceleration for each wheel, so 2 / 2 gives 1.
		wheel0Rotator.Initialize(wheels[0], (accelerationSpeed / 2), maxSpeed, Vector3.forward);
		wheel0Rotator.setDirection(-1);
		wheel0Rotator.setMinRotationSpeedPercent(0.8f);
		wheel1Rotator.Initialize(wheels[1], (accelerationSpeed / 2), maxSpeed, Vector3.forward);
		// The second wheel starts turned half a revolution relative to the first.
		wheel1Rotator.setInitialRotation(Quaternion.Euler(0f, 0f, 180f));
		wheel1Rotator.setDirection(-1);
		wheel1Rotator.setMinRotationSpeedPercent(0.8f);
		this.wheelRotators = new Rotator[]
		{
			this.wheel0Rotator,
			this.wheel1Rotator
		};
		this.wheelRunloopSoundInstances = new MHandle[2];
		this.gondolasPerWheel = this.gondolas.Length / this.wheels.Length;
	}

	public override void onStartRide()
	{
		base.onStartRide();
		currentState = DoubleFerrisWheel.State.SPEED_UP;
		// Each start moves loading on by one gondola; while the counter stays below
		// gondolasPerWheel, loading remains true and tick only rotates the wheel by one step.
		nextGondola++;
		// With 8 gondolas per wheel, the eighth increment makes this 8: the filled wheel starts
		// spinning with its sound and the counter returns to 0.
		if (nextGondola >= gondolasPerWheel)
		{
			this.wheelRunloopSoundInstances[this.nextUnloadedWheel] = this.wheelsRunloopSound.playFlat(this.wheelRotators[this.nextUnloadedWheel].axis, false);
			wheelRotators[nextUnloadedWheel].start();
			nextGondola = 0;
			// With two wheels, 0 becomes 1 and 1 becomes 0; if the newly chosen wheel was stopped,
			// it is started too, so both wheels spin while the main axis turns.
			nextUnloadedWheel = (nextUnloadedWheel + 1) % wheels.Length;
			if (this.wheelRotators[this.nextUnloadedWheel].isStopped())
			{
				this.wheelRunloopSoundInstances[this.nextUnloadedWheel] = this.wheelsRunloopSound.playFlat(this.wheelRotators[this.nextUnloadedWheel].axis, false);
				this.wheelRotators[this.nextUnloadedWheel].start();
			}
			loading = false;
			triggerAccelerateSound();
			// The rest angle is recomputed for the wheel that will be loaded next, and the main
			// rotator's rotation count is measured from there.
			mainRotator.resetInitialRotation(Quaternion.Euler(0f, 0f, (180 * nextUnloadedWheel)));
			mainRotator.start();
		}
	}

	public override void tick(StationController stationController)
	{
		// Gondolas are levelled and wheel rotators advanced before the station check, so wheels
		// keep turning even when the station is not active.
		this.updateGondolas();
		Rotator[] rotators = this.wheelRotators;
		for (int i = 0; i < rotators.Length; i++)
		{
			Rotator rotator = rotators[i];
			rotator.tick(Time.deltaTime);
		}
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		if (loading)
		{
			// With 8 gondolas per wheel, nextGondola 3 and wheel 1, from is 45 * 2 + 180 = 270 and
			// to is 45 * 3 + 180 = 315 degrees; both are negated before use.
			float fromAngle = 360f / gondolasPerWheel * (nextGondola - 1) + (180 * nextUnloadedWheel);
			float toAngle = 360f / gondolasPerWheel * nextGondola + (180 * nextUnloadedWheel);
			Quaternion from = Quaternion.Euler(0f, 0f, -fromAngle);
			Quaternion to = Quaternion.Euler(0f, 0f, -toAngle);
			// Progress grows by deltaTime / 5 per tick, so a step lasts 5 seconds, and Hermite
			// eases its start and end.
			loadingProgress += Time.deltaTime / lerpTimeBetweenGondolas;
			wheels[nextUnloadedWheel].localRotation = Quaternion.Lerp(from, to, Mathfx.Hermite(0f, 1f, loadingProgress));
			return;
		}
		mainRotator.tick(Time.deltaTime);
		if (currentState == State.SPEED_UP)
		{
			// With the default of 2 rounds, the stop is requested once the main rotator has
			// counted 1.35 rotations.
			if (mainRotator.getRotationsCount() >= roundSettings.value - 0.5f - 0.15f)
			{
				currentState = DoubleFerrisWheel.State.SLOW_DOWN;
				triggerDecelerateSound();
				mainRotator.stop();
				return;
			}
		}
		else if (currentState == DoubleFerrisWheel.State.SLOW_DOWN && mainRotator.isStopped())
		{
			// Only after the main axis has stopped is the loading wheel's sound ended and its
			// rotator told to stop; shouldLetGuestsOut then waits for that wheel to halt.
			currentState = DoubleFerrisWheel.State.STOPPING_WHEEL;
			if (this.wheelRunloopSoundInstances[this.nextUnloadedWheel] != null)
			{
				this.wheelRunloopSoundInstances[this.nextUnloadedWheel].Stop(-1f);
				this.wheelRunloopSoundInstances[this.nextUnloadedWheel] = null;
			}
			this.wheelRotators[this.nextUnloadedWheel].stop();
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// While loading, guests leave as soon as the current step has finished, and resetting the
		// progress readies the next step.
		if (this.loading)
		{
			bool loadingFinished = this.loadingProgress >= 1f;
			if (loadingFinished)
			{
				this.loadingProgress = 0f;
			}
			return loadingFinished;
		}
		// After a full ride, the wheel at the station must have stopped; setting loading back to
		// true makes tick resume step-by-step rotation.
		bool wheelStopped = this.currentState == DoubleFerrisWheel.State.STOPPING_WHEEL && this.wheelRotators[this.nextUnloadedWheel].isStopped();
		if (wheelStopped)
		{
			this.loading = true;
		}
		return wheelStopped;
	}

	public override bool isCycleFinished()
	{
		// A cycle ends when loading has wrapped back to the first gondola of wheel 0.
		return nextUnloadedWheel == 0 && nextGondola == 0;
	}

	private void updateGondolas()
	{
		foreach (Transform gondola in this.gondolas)
		{
			// Pointing each gondola along the ride's forward axis every tick keeps it from turning
			// with its wheel.
			gondola.forward = base.transform.forward;
		}
	}

	public override bool canLetMoreGuestsIn()
	{
		for (int i = 0; i < 2; i++)
		{
			// Gondolas are numbered across both wheels with two seats each: wheel 1, 8 per wheel
			// and gondola 2 give (8 + 2) * 2 = seats 20 and 21.
			if (!this.seats[((this.nextUnloadedWheel * this.gondolasPerWheel) + this.nextGondola) * 2 + i].isOccupied)
			{
				return true;
			}
		}
		return false;
	}

	public override void letGuestIn(StationController stationController, Guest guest)
	{
		// If both seats are taken, seat stays null; canLetMoreGuestsIn is the check for a free
		// one.
		Seat seat = null;
		for (int i = 0; i < 2; i++)
		{
			if (!this.seats[((this.nextUnloadedWheel * this.gondolasPerWheel) + this.nextGondola) * 2 + i].isOccupied)
			{
				seat = this.seats[((this.nextUnloadedWheel * this.gondolasPerWheel) + this.nextGondola) * 2 + i];
				break;
			}
		}
		this.makePersonWalkToSeat(guest, stationController, seat);
	}

	public override bool letGuestsOut(StationController stationController)
	{
		for (int i = 0; i < 2; i++)
		{
			// Both seats of the gondola at the station are emptied, and the result is true
			// regardless.
			this.makePersonOnSeatWalkToExit(this.seats[((this.nextUnloadedWheel * this.gondolasPerWheel) + this.nextGondola) * 2 + i], stationController);
		}
		return true;
	}

	private enum State
	{
		SPEED_UP,
		SLOW_DOWN,
		STOPPING_WHEEL
	}
}
