/*
 * Keeps an ordered queue of the boats docked at a boat ride station and answers the station's
 * questions using the front boat at index 0, which takes the boarding guests and leaves first.
 * Boat.onReachedStation appends boats through onBoatEnteredStation, onStartRide sends the front
 * boat off and removes it, and removeBoat drops any boat. With an empty queue, the checks fall
 * back to values that block boarding, unloading and starting. getBoatInStationBefore lets each
 * boat find the boat ahead of it so it can stop behind it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatRideStationController : StationController {
	
	private BoatRide boatRide;

	[SerializedReference]
	private List<Boat> boatsInStation = new List<Boat>();

	public override void initialize(Attraction attraction) {
		boatRide = (BoatRide)attraction;
		
		updateStationStateDisplay();
		
		base.initialize(attraction);
	}

	protected override bool canLetMoreGuestsIn() {
		// Boarding needs both the ride's permission and a free seat in the front boat.
		if(boatRide.canLetMoreGuestsIn() == false) {
			return false;
		}
		if(boatsInStation.Count > 0) {
			return boatsInStation[0].getFreeSeat() != null;
		}
		return false;
	}

	protected override void onStartRide() {
		if(boatsInStation.Count > 0) {
			boatsInStation[0].leaveStation(this);
			boatsInStation.RemoveAt(0);
		}
	}

	protected override void onStopRide() {
	}

	protected override bool shouldLetGuestsOut() {
		if(boatsInStation.Count > 0) {
			return boatsInStation[0].isReadyForLettingGuestsInAndOut();
		}
		return false;
	}

	protected override void letGuestIn(Guest guest) {
		if(boatsInStation.Count > 0) {
			// Sends the guest to the first empty seat of the front boat; if no seat is free,
			// nothing happens.
			foreach(Seat seat in boatsInStation[0].seats) {
				if(seat.isOccupied == false) {
					WalkToSeatBehaviour behaviour = guest.getBehaviour<WalkToSeatBehaviour>();
					behaviour.Seat = seat;
					behaviour.StationController = this;
					guest.changeBehaviour(behaviour);
					return;
				}
			}
		}
	}

	protected override bool isReadyToStart() {
		if(boatsInStation.Count <= 0) {
			return false;
		}
		return base.isReadyToStart();
	}

	protected override bool letGuestsOut() {
		if(boatsInStation.Count > 0) {
			Boat boat = boatsInStation[0];
			// A boat waiting for passengers has already been unloaded; an empty queue reports
			// true.
			if(boat.isWaitingForPassengers() == false) {
				return boat.letGuestsOut(this);
			}
		}
		return true;
	}

	protected override bool rideIsReadyForNewGuests() {
		if(boatsInStation.Count > 0) {
			return boatsInStation[0].isReadyForLettingGuestsIn();
		}
		return false;
	}

	protected override bool restraintsOpened() {
		if(boatsInStation.Count > 0) {
			return boatsInStation[0].restraintsOpened();
		}
		return false;
	}
	
	protected override bool restraintsClosed() {
		if(boatsInStation.Count > 0) {
			return boatsInStation[0].restraintsClosed();
		}
		return false;
	}

	protected override bool needsToWaitForMoreGuests() {
		if(boatsInStation.Count > 0) {
			return boatsInStation[0].needsToWaitForMoreGuests();
		}
		// With no boat docked, the station keeps waiting.
		return true;
	}

	public override bool guestsAreOut() {
		return boatRide.guestsAreWalkingToExit(getExit()) == false;
	}

	protected override bool shouldLetGuestsIn() {
		return true;
	}

	public void onBoatEnteredStation(Boat boat) {
		boatsInStation.Add(boat);
	}

	public void onBoatReachedFrontOfStation(Boat boat) {
		// The station becomes ACTIVE again once the front boat has docked.
		state = State.ACTIVE;
	}

	public void removeBoat(Boat boat) {
		boatsInStation.Remove(boat);
	}

	#region implemented abstract members of StationController

	public override Vector3 getPosition() {
		// Stays at zero until initialize has set boatRide.
		if(boatRide == null) {
			return Vector3.zero;
		}
		return boatRide.getBoatStoppingPosition();
	}
	
	#endregion

	public Boat getBoatInStationBefore(Boat boat) {
		Boat selectedBoat = null;
		// Returns null for the front boat, and for a boat not in the queue, where IndexOf gives
		// -1.
		int boatIndex = boatsInStation.IndexOf(boat);
		if(boatIndex > 0) {
			selectedBoat = boatsInStation[boatIndex-1];
		}
		return selectedBoat;
	}

	private void updateStationStateDisplay() {
	}

	public override void cleanup() {
		base.cleanup();

		if(stationStateDisplay != null) {
			Object.Destroy(stationStateDisplay.gameObject);
			stationStateDisplay = null;
		}
	}

	public override string getDebugInfo() {
		string debugInfo = base.getDebugInfo();
		debugInfo += "\nBoats in station: " + boatsInStation.Count;
		return debugInfo;
	}
}
