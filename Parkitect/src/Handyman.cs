/*
 * An employee that carries resource crates. While it holds a crate during
 * DeliverResourcesBehaviour it tires twice as fast, annoys guests on the blocks it passes, and
 * holds the crate on crateAttachment instead of in a hand. Its experience level grows with crates
 * delivered and with training, and each training unit counts as 20 crates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Handyman : Employee {

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int cratesDelivered { get; private set; }

	public Transform crateAttachment;

	protected override void setupRequiredBehaviours() {
		// Nothing to do.
	}

	protected override void onReachedNewBlock() {
		base.onReachedNewBlock();

		// This applies only while carrying a crate on a block that is neither an employee path nor
		// a shop.
		if (currentBehaviour is DeliverResourcesBehaviour && rightHand.ItemInHand is ResourceDelivery
			&& !(currentBlock is EmployeePath) && !(currentBlock is Shop)) {

			// also notice nearby guests
			List<Person> nearbyPersons = GameController.Instance.park.getPersonsFromBin( Mathf.FloorToInt(currentPosition.x), Mathf.FloorToInt(currentPosition.z) );
			for(int i=nearbyPersons.Count-1;i>=0;i--) {
				Guest guest = nearbyPersons[i] as Guest;

				// A guest must be in the same bin and within half a terrain step vertically, so
				// guests on levels above or below are ignored; the 300-unit cooldown limits each
				// guest to one complaint per interval.
				if(guest != null && Mathf.Abs(guest.currentPosition.y - currentPosition.y) < LandPatch.TERRAIN_STEP_HEIGHT/2
					&& !guest.hasCooldownOn(COOLDOWN_ANNOYED_BY_HANDYMAN)) {

					guest.think( new Thought( I18N.GetString("Can't they carry around these resource crates somewhere else?"), Thought.Emotion.SAD, gameController.park ) );
					// This removes 35% of the current immersion, so 0.8 drops to 0.52.
					guest.Immersion -= guest.Immersion * 0.35f;

					guest.setCooldownOn( COOLDOWN_ANNOYED_BY_HANDYMAN, 300 );
				}
			}
		}
	}
	
	public override int getUnitsToWalkUntilTired() {
		if(currentBehaviour is DeliverResourcesBehaviour && rightHand.ItemInHand is ResourceDelivery ) {
			return base.getUnitsToWalkUntilTired()/2;
		}
		return base.getUnitsToWalkUntilTired();
	}

	// Override that attaches carried crates to the crate attachment point.
	public override void onChangeCarriedItem(Hand hand) {
		// A crate is shown, snapped to the attachment point and both hand-carry flags are cleared
		// so the delivery pose takes over; any other item clears the delivery flag and is then
		// handled by the base class.
		if(hand.ItemInHand is ResourceDelivery) {
			hand.ItemInHand.gameObject.SetActive(true);
			hand.ItemInHand.transform.parent = crateAttachment;
			hand.ItemInHand.transform.localPosition = Vector3.zero;
			hand.ItemInHand.transform.localRotation = Quaternion.identity;
			animator.SetBool(Person.animationParamIsCarryingDelivery, true);
			animator.SetBool(Person.animationParamIsCarryingItemInRightHand, false);
			animator.SetBool(Person.animationParamIsCarryingItemInLeftHand, false);
		} else {
			animator.SetBool(Person.animationParamIsCarryingDelivery, false);
			base.onChangeCarriedItem(hand);
		}
	}

	protected override List<string> getExposedTransforms() {
		List<string> exposedOnes = base.getExposedTransforms();
		// The attachment point is added to the transforms exposed by the base class.
		exposedOnes.Add(crateAttachment.name);
		return exposedOnes;
	}

	public void raiseCratesDelivered() {
		cratesDelivered++;
		raiseOnCompletedTasksStatChanged();
	}

	public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock) {
		// avoid queue blocks when possible to avoid getting in the way of all the rides
		if(toBlock is Queue && !(fromBlock is Queue)) {
			return true;
		}
		return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
	}

	protected override Dictionary<Block, float> getLastVisitedBlockTimes() {
		return GameController.Instance.park.lastVisitedBlockTimesHandyman;
	}

	public override string getCompletedTasksString () {
		string msg = I18N.GetString("Crates delivered: {0}", TextUtility.formatNumber(cratesDelivered));
		return msg;
	}
	
	public override float calculateExperienceLevel() {
		// Example: 100 crates and no training give 100^0.65 ≈ 19.95, times 0.25 ≈ 4.99.
		return Mathf.Pow(cratesDelivered + trainingUnitsReceived * 20f, 0.65f) * 0.25f;
	}
	
	public override float calculateTrainingUnitsRequiredForNextLevel() {
		// This inverts the level formula. It finds the crate equivalent needed for experienceLevel
		// + 1, subtracts what is already counted and divides by 20 per training unit. At level
		// 4.99 with 100 crates: (23.96^(1/0.65) ≈ 132.4 − 100) / 20 ≈ 1.6 units.
		return (Mathf.Pow((experienceLevel+1) / 0.25f, 1f/0.65f) - cratesDelivered - trainingUnitsReceived*20f) / 20f;
	}

	public override string getJobName() {
		return I18N.GetString("Hauler");
	}
	
}
