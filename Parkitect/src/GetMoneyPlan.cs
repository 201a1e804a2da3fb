/*
 * Sends a person to a cash machine. setupPreconditions steps through the park's shops from a
 * random start by a random stride and takes the first usable, reachable machine without a cooldown
 * that lies within 50 units. On failure the plan gets a 30-unit cooldown, and then either the
 * chosen machine gets a 300-unit cooldown or, when none was found, a guest is flagged with
 * noCashMachineFound.
 */
using System;
using UnityEngine;

public class GetMoneyPlan : GoToPlan {

	private CashMachine goToCashMachine;

	public GetMoneyPlan(Person person) : base(person) {

	}

	protected override void setupPreconditions() {
		System.Collections.Generic.IList<Shop> shopsList = GameController.Instance.park.getShops();
		int startIndex = RandomGenerator.Range(0, shopsList.Count);
		int indexDelta = Utility.getRandomListTraversalPrime();

		for(int i=0; i<shopsList.Count;i++) {
			startIndex = (startIndex+indexDelta) % shopsList.Count;
			CashMachine cashMachine = shopsList[startIndex] as CashMachine;
			if(cashMachine == null) {
				continue;
			}
			if(!cashMachine.canBeUsed()) {
				continue;
			}
			if(person.hasCooldownOn(cashMachine)) {
				continue;
			}
			if(!ConnectivityMapper.Instance.canReach(person, person.cachedTransform.position, cashMachine.centerPosition)) {
				continue;
			}
			if(Vector3.Distance(person.cachedTransform.position, cashMachine.centerPosition) > 50) {
				continue;
			}

			goToCashMachine = cashMachine;
			break;
		}


		if(goToCashMachine != null) {
			target = goToCashMachine.centerPosition;
			person.think(new Thought(I18N.GetString("I'm broke!"), Thought.Emotion.NEUTRAL, null));
		} else {
			onPlanFailed();
		}
	}
	
	protected override void onPlanFailed () {
		base.onPlanFailed();
		person.setCooldownOn(Person.COOLDOWN_GET_MONEY, 30);
		if(goToCashMachine != null) {
			person.setCooldownOn(goToCashMachine, 300);
		} else {
			person.think(new Thought(I18N.GetString("I'm broke!"), Thought.Emotion.NEUTRAL, null));
			// Only guests carry the flag; other person types just get the cooldown and the
			// thought.
			if(person is Guest) {
				((person as Guest)).noCashMachineFound = true;
			}
		}
	}

	public override string getDescription() {
		if(!goToCashMachine) {
			return base.getDescription();
		} else {
			return I18N.GetString("Heading for {0}", goToCashMachine.getCustomizedColorizedName());
		}
	}
}
