/*
 * Sends a person toward a random path tile just inside one of the park's entrances.
 * setupPreconditions steps through the entrance list from a random start by a random stride and
 * targets the first tile the person can reach; if none qualifies, onPlanFailed posts a thought and
 * puts entering the park on a 30-unit cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnterParkPlan : GoToPlan {

	private Path goToPath;

	public EnterParkPlan(Person person) : base(person) {

	}

	protected override void setupPreconditions() {
		IList<ParkEntranceBuilding> parkEntrances = GameController.Instance.park.parkEntrances;
		int startIndex = RandomGenerator.Range(0, parkEntrances.Count);
		int indexDelta = Utility.getRandomListTraversalPrime();

		// The index is advanced before each use, so the random start is shifted once before the
		// first check; with no entrances the loop never runs and the plan fails.
		for(int i=0;i<parkEntrances.Count;i++) {
			startIndex = (startIndex+indexDelta) % parkEntrances.Count;

			Path parkPath = parkEntrances[startIndex].getRandomPathTileInsidePark();

			if(parkPath == null) {
				continue;
			}
			if(!ConnectivityMapper.Instance.canReach(person, person.cachedTransform.position, parkPath.centerPosition)) {
				continue;
			}
			goToPath = parkPath;
			break;
		}

		if(goToPath != null) {
			target = goToPath.centerPosition;
		} else {
			onPlanFailed();
		}
	}

	protected override void onPlanFailed () {
		base.onPlanFailed();
		person.think(new Thought(I18N.GetString("I can't get to the park entrance!"), Thought.Emotion.NEUTRAL, GameController.Instance.park));
		person.setCooldownOn(Person.COOLDOWN_ENTER_PARK, 30);
	}

	public override string getDescription() {
		return I18N.GetString("Heading for the park entrance");
	}
}
