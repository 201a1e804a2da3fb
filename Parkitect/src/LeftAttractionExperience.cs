/*
 * Records a guest leaving an attraction, identified through its station controller, and turns it
 * into a localized line naming the ride.
 */
using UnityEngine;

/** an experience that stores a station controller of which the guest left the attraction */
public class LeftAttractionExperience : Experience {

	[SerializedReference]
	public StationController stationController {
		get;
		private set;
	}

	public LeftAttractionExperience() : base() {}

	public LeftAttractionExperience(Vector3 position, StationController stationController) : base(position) {
		this.stationController = stationController;
	}

	public override bool isEqualTo(Experience other) {
		// Two entries match only when the base comparison holds and both refer to the same station
		// controller.
		return base.isEqualTo(other) && stationController == (other as LeftAttractionExperience).stationController;
	}

	public override string getDescription () {
		string ride = "?";
		// Both the controller and its attraction are checked, so a missing one gives "Left ?"
		// instead of a null dereference.
		if(this.stationController != null && this.stationController.getAttraction() != null) {
			ride = this.stationController.getAttraction().getCustomizedColorizedName();
		}
		return I18N.GetString("Left {0}", ride);
	}
}
