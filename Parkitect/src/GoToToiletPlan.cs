/*
 * Picks a reachable toilet and hands its position to GoToPlan as the target. It searches the
 * park's shops from a random start with a random prime step and takes the first usable toilet with
 * no cooldown within 30 units. On failure the person gets a plan cooldown plus one of two
 * outcomes. If a toilet was chosen, they get a can't-reach thought and a cooldown on that toilet;
 * if none was, they get a sad thought aimed at the park.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoToToiletPlan : GoToPlan {
	private Toilet goToToilet;

	public GoToToiletPlan(Person person) : base(person) {
	}

	protected override void setupPreconditions() {
		IList<Shop> shops = GameController.Instance.park.getShops();
		int shopIndex = RandomGenerator.Range(0, shops.Count);
		int primeStepSize = Utility.getRandomListTraversalPrime();
		for (int i=0; i<shops.Count; i++) {
			// With 4 shops, start 1 and step 3, the visits run 0, 3, 2, 1.
			shopIndex = (shopIndex+primeStepSize) % shops.Count;

			Toilet toilet = shops[shopIndex] as Toilet;
			if (toilet == null) {
				continue;
			}

			if (!toilet.canBeUsed()) {
				continue;
			}

			if (person.hasCooldownOn(toilet)) {
				continue;
			}

			if (!ConnectivityMapper.Instance.canReach(person, person.cachedTransform.position, toilet.centerPosition)) {
				continue;
			}

			if (Vector3.Distance(person.cachedTransform.position, toilet.centerPosition) > 30) {
				continue;
			}

			goToToilet = toilet;
			break;
		}

		if (goToToilet != null) {
			target = goToToilet.centerPosition;
		} else {
			onPlanFailed();
		}
	}

	protected override void onPlanFailed() {
		base.onPlanFailed();

		person.setCooldownOn(Person.COOLDOWN_GO_TO_TOILET, 30);

		if (goToToilet != null) {
			person.think(new Thought(GlobalStrings.getCantReachString(goToToilet.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, goToToilet));
			person.setCooldownOn(goToToilet, 300);
		} else {
			person.think(new Thought(I18N.GetString("Where's the next toilet?!"), Thought.Emotion.SAD, GameController.Instance.park)); //i18n
		}
	}

	public override string getDescription() {
		// The bool conversion is false for null, which gives the generic heading text.
		if (!goToToilet) {
			return base.getDescription();
		}
		return I18N.GetString("Heading for {0}", goToToilet.getCustomizedColorizedName()); //i18n
	}
}
