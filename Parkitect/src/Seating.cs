using UnityEngine;

public class Seating : PathAttachment
{
	public bool hasBackRest = true;
	
	/// <summary>
	/// Filled from the transforms in Awake, so loading reads into that instance rather than making
	/// a new one. Blueprints don't carry who sits where.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	[DontInstantiateNewWhenDeserializing]
	private Seats seats = new Seats();

	protected override void Awake()
	{
		base.Awake();
		// Not kept in sync: a bench doesn't move, so eventStart reads the cached transforms once.
		seats.initialize(transform, false);
	}

	public override void eventStart()
	{
		base.eventStart();

		foreach (var seat in seats)
		{
			seat.cachedTransform.syncRead(false);
		}
	}

	public Seat getFreeSeat()
	{
		return seats.getFreeSeat();
	}
	
	public override bool canBeVandalized()
	{
		if (!base.canBeVandalized())
			return false;

		foreach (var seat in seats)
		{
			// A bench with an occupied or reserved seat can't be vandalized.
			if (seat.isOccupied)
				return false;
		}

		return true;
	}
	
	protected override void updateVandalizedState()
	{
		base.updateVandalizedState();

		if (this.hasBeenVandalized)
		{
			// People are sent off without unparenting, since the bench itself stays.
			this.freeAllSeats(false);
		}
	}

	protected override void onKill()
	{
		base.onKill();
		this.freeAllSeats(true);
		foreach (var seat in seats)
		{
			seat.kill();
		}
	}

	private void freeAllSeats(bool unparentImmediately = false)
	{
		foreach (var seat in seats)
		{
			if (seat.occupiedByPerson != null)
			{
				// if kill() or break() is called in the same frame, freeing the seat causes the person
				// to start walking back and the RoamingBehaviour update() method updates the person position to the seat. Because
				// the seat is the parent of the person this happens multiple frames instead of just one, because in Unity
				// setting the parent of a transform only takes effect the next frame.
				if (unparentImmediately)
				{
					seat.occupiedByPerson.transform.parent = null;
				}
				seat.occupiedByPerson.instantlyChangeBehaviour<RoamingBehaviour>();
			}

			// Called for every seat, so reservations are cleared as well as seated people.
			seat.beFreed();
		}
	}

	private void OnDrawGizmosSelected()
	{
		Utility.drawSeatsGizmo(transform);
	}
}
