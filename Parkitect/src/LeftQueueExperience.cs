/*
 * Records a guest leaving a ride's queue together with how long they waited, and formats both into
 * a localized description.
 */
using UnityEngine;

/** an experience that stores a station controller of which the guest left the queue */
public class LeftQueueExperience : Experience {

	[SerializedReference]
	public StationController stationController {
		get;
		private set;
	}

	[Serialized]
	public int waitingTime {
		get;
		private set;
	}

	public LeftQueueExperience() : base() {}

	public LeftQueueExperience(Vector3 position, StationController stationController, int waitingTime) : base(position) {
		this.stationController = stationController;
		this.waitingTime = waitingTime;
	}

	public override bool isEqualTo(Experience other) {
		// Equality ignores waitingTime, so two departures from the same station's queue match even
		// when the waits differ.
		return base.isEqualTo(other) && stationController == (other as LeftQueueExperience).stationController;
	}

	public override string getDescription () {
		string ride = "?";
		// The controller and its attraction are checked in turn, so "?" is shown if either is
		// missing.
		if(this.stationController != null && this.stationController.getAttraction() != null) {
			ride = this.stationController.getAttraction().getCustomizedColorizedName();
		}
		// The wait is formatted by TextUtility.formatTime before it fills the second placeholder.
		return I18N.GetString("Left queue of {0} after waiting for {1}", ride, TextUtility.formatTime(waitingTime));
	}
}
