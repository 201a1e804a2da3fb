/*
 * Runs a single wheel with its own speed and angle bookkeeping instead of a Rotator, boarding one
 * two-seat gondola per ride. Each start moves nextGondola back by one. tick accelerates and
 * accumulates spin until the configured rounds of 360 degrees, then in SLOW_DOWN eases toward the
 * angle matching nextGondola and snaps to it. Guests leave and board at that gondola once the
 * speed reaches 0, and a cycle ends when nextGondola is back at 0.
 */
using UnityEngine;

public class FerrisWheel : FlatRide
{
	public UnityEngine.Transform mainAxis;

	public UnityEngine.Transform[] gondolas;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private FerrisWheel.State currentState = FerrisWheel.State.SLOW_DOWN;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float spinSoFar;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float speed;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int nextGondola;

	[Serialized]
	[DontInstantiateNewWhenDeserializing]
	
	private AttractionSettingRounds roundSettings = new AttractionSettingRounds(1);

	private int accelerationSpeed = 2;

	private float maxSpeed = 10f;

	private const int seatsPerGondola = 2;

	protected override void Awake()
	{
		base.Awake();
		this.addAttractionSetting(this.roundSettings);
	}

	public override void eventStart()
	{
		base.eventStart();
		// With 12 gondolas and nextGondola 3, gondolaAfterNext is 4, and the axis turns (12 - 4) *
		// 30 = 240 degrees plus spinSoFar.
		int gondolaAfterNext = (this.nextGondola + 1) % this.gondolas.Length;
		this.mainAxis.Rotate(Vector3.forward, (this.gondolas.Length - gondolaAfterNext) * 360f / this.gondolas.Length + this.spinSoFar);
		this.updateGondolas();
	}

	public override void onStartRide()
	{
		base.onStartRide();
		this.triggerAccelerateSound(this.mainAxis);
		this.currentState = FerrisWheel.State.SPEED_UP;
		this.spinSoFar = 0f;
		// Wraps below zero: with 12 gondolas, 0 becomes 11.
		this.nextGondola--;
		if (this.nextGondola < 0)
		{
			this.nextGondola = this.gondolas.Length - 1;
		}
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		// Uses the speed from before this tick's acceleration; SLOW_DOWN recomputes it.
		float deltaSpin = this.speed * Time.deltaTime;
		if (this.currentState == FerrisWheel.State.SPEED_UP)
		{
			if (this.speed < this.maxSpeed)
			{
				// Speed climbs by 2 per second until it reaches 10 and may end slightly above it.
				this.speed += Time.deltaTime * this.accelerationSpeed;
			}
			this.spinSoFar += deltaSpin;
			if (this.spinSoFar >= (this.roundSettings.value * 360))
			{
				this.currentState = FerrisWheel.State.SLOW_DOWN;
				this.triggerDecelerateSound();
			}
		}
		else if (this.currentState == FerrisWheel.State.SLOW_DOWN)
		{
			// Stop angle for 12 gondolas and nextGondola 3 is 30 * (12 - 3) = 270 degrees.
			Quaternion stopRotation = Quaternion.Euler(0f, 0f, 360f / this.gondolas.Length * (this.gondolas.Length - this.nextGondola));
			float remainingAngle = Quaternion.Angle(stopRotation, this.mainAxis.localRotation);
			// Speed is limited to the remaining angle but kept at 1 or more: with 5 degrees left
			// and speed 10 it becomes 5, and with 0.5 left it becomes 1.
			this.speed = Mathf.Max(1f, Mathf.Min(this.speed, remainingAngle));
			deltaSpin = this.speed * Time.deltaTime;
			this.spin(this.mainAxis, deltaSpin);
			// If the angle grew after spinning, the target was passed; the axis snaps onto it and
			// speed 0 lets guests out.
			if (Quaternion.Angle(stopRotation, this.mainAxis.localRotation) > remainingAngle)
			{
				this.mainAxis.localRotation = stopRotation;
				this.speed = 0f;
			}
		}
		// SLOW_DOWN has already spun above, so it is excluded here to avoid turning twice.
		if (this.currentState != FerrisWheel.State.SLOW_DOWN)
		{
			this.spin(this.mainAxis, deltaSpin);
		}
		this.updateGondolas();
	}

	private void updateGondolas()
	{
		foreach (Transform gondola in this.gondolas)
		{
			gondola.forward = base.transform.forward;
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		return this.currentState == FerrisWheel.State.SLOW_DOWN && this.speed <= 0f;
	}

	public override bool isCycleFinished()
	{
		return this.nextGondola == 0;
	}

	private void spin(Transform axis, float deltaSpin)
	{
		axis.Rotate(Vector3.forward, deltaSpin);
	}

	public override bool canLetMoreGuestsIn()
	{
		for (int i = 0; i < 2; i++)
		{
			// The gondola at the station owns seats nextGondola * 2 and nextGondola * 2 + 1.
			if (!this.seats[this.nextGondola * 2 + i].isOccupied)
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
			if (!this.seats[this.nextGondola * 2 + i].isOccupied)
			{
				seat = this.seats[this.nextGondola * 2 + i];
				break;
			}
		}
		this.makePersonWalkToSeat(guest, stationController, seat);
	}

	public override bool letGuestsOut(StationController stationController)
	{
		for (int i = 0; i < 2; i++)
		{
			this.makePersonOnSeatWalkToExit(this.seats[this.nextGondola * 2 + i], stationController);
		}
		return true;
	}

	private enum State
	{
		SPEED_UP,
		SLOW_DOWN
	}
}
