using System.Collections;
using UnityEngine;

public class Coaster : TrackedRide {
	protected override void Reset() {
		base.Reset();
		categoryTag = "Attractions/Tracked Rides/Coaster";
	}

	public override void eventStart() {
		base.eventStart();
	}

	public IEnumerator recalculateHeadChoppers() { 
		// Keeps looping while track is null, so the check resumes once a track exists.
		while(true) {
			if(track != null) {
				track.triggerFindHeadChoppers();
			}
			yield return new WaitForSeconds(180); // dont need to be that frequent. takes a bit of time and we can do it in between more timecritical stuff
		}
	}
}
