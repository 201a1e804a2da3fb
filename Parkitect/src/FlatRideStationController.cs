/*
 * Station controller for flat rides. It hands each lifecycle decision and action of the
 * StationController base to the FlatRide given to initialize, and passes itself to the ride
 * methods that take a station. initialize must run before the overrides are used. tick tolerates a
 * missing ride, but the other overrides use flatRide without a check. getPosition reads waypoints,
 * so that field has to be set from outside first.
 */
using UnityEngine;
using System;

public class FlatRideStationController : StationController {

	[NonSerialized]
	public Waypoint entranceWaypoint;

	[NonSerialized]
	public Waypoint exitWaypoint;

	[NonSerialized]
	public Waypoints waypoints;

	private FlatRide flatRide;

	public override void initialize(Attraction attraction) {
		// Throws InvalidCastException if the attraction is not a FlatRide.
		flatRide = (FlatRide) attraction;

		base.initialize(attraction);
	}

	public override void tick() {
		base.tick();

		// base.tick always runs. The ride is not ticked while the station waits for guests and the
		// ride is CLOSED.
		if (flatRide == null || (state == State.WAITING_FOR_ENTERING_GUESTS && flatRide.state == FlatRide.State.CLOSED)) {
			return;
		}

		flatRide.tick(this);
	}

	protected override bool canLetMoreGuestsIn() {
		return flatRide.canLetMoreGuestsIn();
	}

	protected override bool shouldLetGuestsOut() {
		return flatRide.shouldLetGuestsOut(this);
	}

	protected override void onStartRide() {
		flatRide.onStartRide();
	}

	protected override void onStopRide() {
		flatRide.onStopRide();
	}

	protected override void letGuestIn(Guest guest) {
		flatRide.letGuestIn(this, guest);
	}

	protected override bool letGuestsOut() {
		return flatRide.letGuestsOut(this);
	}

	protected override bool rideIsReadyForNewGuests() {
		return flatRide.rideIsReadyForNewGuests();
	}

	protected override bool isReadyToStart() {
		return flatRide.isReadyToStart();
	}

	protected override bool restraintsOpened() {
		return flatRide.restraintsOpened();
	}

	protected override bool restraintsClosed() {
		return flatRide.restraintsClosed();
	}

	protected override bool needsToWaitForMoreGuests() {
		// Keeps waiting while the fill is below the wait percentage. For example, fill 40 with a
		// wait percentage of 50 returns true.
		return flatRide.getFillAmountPercentage() < flatRide.getFillAmountWaitPercentage();
	}

	public override bool guestsAreOut() {
		return flatRide.guestsAreOut(this);
	}

	protected override bool shouldLetGuestsIn() {
		return flatRide.shouldLetGuestsIn(this);
	}

	public override Vector3 getPosition() {
		return waypoints.transform.position;
	}

}
