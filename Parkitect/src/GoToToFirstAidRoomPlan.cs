/*
 * Picks a reachable first aid room for a sick person and hands its position to GoToPlan as the
 * target. The search starts at a random shop and steps by a random prime. It takes the first
 * usable room with no cooldown that lies within 30 units. Failing to find one, or failing later on
 * the way, puts a cooldown on the plan and, when a room was chosen, a longer one on that room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoToToFirstAidRoomPlan : GoToPlan {
	private FirstAidRoom goToFirstAidRoom;

	public GoToToFirstAidRoomPlan(Person person) : base(person) {
	}

	protected override void setupPreconditions() {
		IList<Shop> shops = GameController.Instance.park.getShops();
		int shopIndex = RandomGenerator.Range(0, shops.Count);
		int primeStepSize = Utility.getRandomListTraversalPrime();
		for (int i=0; i<shops.Count; i++) {
			// With 5 shops, start 2 and step 3, the visits run 0, 3, 1, 4, 2.
			shopIndex = (shopIndex+primeStepSize) % shops.Count;

			FirstAidRoom firstAidRoom = shops[shopIndex] as FirstAidRoom;
			if (firstAidRoom == null) {
				continue;
			}

			if (!firstAidRoom.canBeUsed()) {
				continue;
			}

			if (person.hasCooldownOn(firstAidRoom)) {
				continue;
			}

			if (!ConnectivityMapper.Instance.canReach(person, person.cachedTransform.position, firstAidRoom.centerPosition)) {
				continue;
			}

			if (Vector3.Distance(person.cachedTransform.position, firstAidRoom.centerPosition) > 30) {
				continue;
			}

			goToFirstAidRoom = firstAidRoom;
			break;
		}

		// The sick thought is given whether or not a room is found.
		person.think(new Thought(GlobalStrings.PERSON_THOUGHT_FEELING_SICK, Thought.Emotion.SICK));

		if (goToFirstAidRoom != null) {
			target = goToFirstAidRoom.centerPosition;
		} else {
			onPlanFailed();
		}
	}

	protected override void onPlanFailed() {
		base.onPlanFailed();

		person.setCooldownOn(Person.COOLDOWN_GO_TO_FIRST_AID_ROOM, 30);

		if (goToFirstAidRoom != null) {
			person.think(new Thought(GlobalStrings.getCantReachString(goToFirstAidRoom.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, goToFirstAidRoom));
			// The room's cooldown makes hasCooldownOn skip it in the next search.
			person.setCooldownOn(goToFirstAidRoom, 300);
		}
	}

	public override string getDescription() {
		if (!goToFirstAidRoom) {
			return base.getDescription();
		}
		return I18N.GetString("Heading for {0}", goToFirstAidRoom.getCustomizedColorizedName()); //i18n
	}
}
