/*
 * Chooses an attraction for a guest and targets the queue that leads to it. A caller can name an
 * attraction through the second constructor; otherwise setupPreconditions searches the park, tests
 * each attraction with Guest.canHeadFor and keeps up to three candidates for a draw weighted by
 * interest. Once an attraction is chosen the guest is registered with its entrance and removed
 * again in onChangeAwayFromThisPlan, so those two calls must stay paired. Failures set cooldowns
 * and a thought that depends on why no ride was found.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GoOnAttractionPlan : GoToPlan {
	private const int attractionsToConsider = 3;

	private Attraction goToAttraction;
	private Entrance goToEntrance;
	private bool interestingAttractionsExistButQueuesAreFull;

	public GoOnAttractionPlan(Person person) : this(person, null, false, false) {
	}

	/// <summary>
	/// If the named attraction is null or fails canHeadFor, nothing is set and setupPreconditions
	/// falls back to a search of the whole park; the two flags are only passed on to canHeadFor.
	/// </summary>
	public GoOnAttractionPlan(Person person, Attraction attraction, bool ignoreInterest = false, bool ignoreDistance = false) : base(person) {
		Queue queueToReachAttraction;
		float interest;
		bool queueIsFull;
		if(attraction != null
			&& (person as Guest).canHeadFor(attraction, out interest, out queueToReachAttraction, out queueIsFull, ignoreInterest, ignoreDistance) ) {
			goToAttraction = attraction;
			goToEntrance = queueToReachAttraction.getStationController().getEntrance();
			target = queueToReachAttraction.centerPosition;
		}
	}

	protected override void setupPreconditions() {
		// The search is skipped when the constructor has already chosen an attraction.
		if(goToAttraction == null) {
			Guest guest = person as Guest;
			
			float[] interests = new float[attractionsToConsider];
			Attraction[] attractions = new Attraction[attractionsToConsider];
			Queue[] queueToReachAttraction = new Queue[attractionsToConsider];
			float interestsSum = 0;
			int foundAttractions = 0;
			IList<Attraction> attractionsList = GameController.Instance.park.getAttractions();
			int startIndex = RandomGenerator.Range(0, attractionsList.Count);
			int indexDelta = Utility.getRandomListTraversalPrime();
			
			for(int i=0;i<attractionsList.Count;i++) {
				startIndex = (startIndex+indexDelta) % attractionsList.Count;
				
				Attraction attraction = attractionsList[startIndex];
				
				Queue queueAtEntrance;
				float interest;
				bool queueIsFull;
				if(guest.canHeadFor(attraction, out interest, out queueAtEntrance, out queueIsFull) ) {
					// These are overwritten for every candidate, so with one candidate they are
					// already final and the weighted draw below only runs for two or more.
					target = queueAtEntrance.centerPosition;
					goToAttraction = attraction;
					goToEntrance = queueAtEntrance.getStationController().getEntrance();

					interests[foundAttractions] = interest;
					attractions[foundAttractions] = attraction;
					queueToReachAttraction[foundAttractions] = queueAtEntrance;
					interestsSum += interest;
					foundAttractions++;
					if(foundAttractions >= attractionsToConsider) {
						break;
					}
				} else if(queueIsFull) {
					interestingAttractionsExistButQueuesAreFull = true;
				}
			}

			if(foundAttractions > 1) {
				// roulette wheel selection to pick randomly one of the found places
				float randomSelector = RandomGenerator.Range(0f,interestsSum);
				// Interests 0.5 and 1.5 give the second attraction three times the chance of the
				// first, since the selector is uniform over 0 to interestsSum.
				float temp = 0;
				for(int i=0;i<foundAttractions;i++) {
					temp += interests[i];
					if(temp >= randomSelector) {
						goToAttraction = attractions[i];
						goToEntrance = queueToReachAttraction[i].getStationController().getEntrance();
						target = queueToReachAttraction[i].centerPosition;
						break;
					}
				}
			}
		}

		if(goToAttraction == null) {
			onPlanFailed();
		} else {
			string msg = I18N.GetString("I want to go on {0}!", goToAttraction.getCustomizedColorizedName());
			string groupMsg = msg;
			int times, days;
			person.getPreviousVisitsInfo(goToAttraction, out times, out days);
			if(times > 0) {
				msg = I18N.GetString("I want to go on {0} again!", goToAttraction.getCustomizedColorizedName());
			}
			Thought t = new Thought(msg, Thought.Emotion.INFO, goToAttraction);
			// groupText keeps the message without the "again" wording.
			t.groupText = groupMsg;
			person.think(t);

			goToEntrance.addGuestHeadingForEntrance(person as Guest);
		}
	}

	protected override void onPlanFailed () {
		base.onPlanFailed();
		person.setCooldownOn(Person.COOLDOWN_GO_ON_ATTRACTION, 120);
		// currentlyNotPossible comes from the base plan; when it is set, only the 120-unit
		// cooldown applies and no thought is posted.
		if(currentlyNotPossible) {
			return;
		}
		
		if(goToAttraction == null) {
			// The midpoint of the person's intensity range picks the message: a range of 0.3 to
			// 0.9 gives 0.6, which is not above 0.6, so the medium-intensity text is used.
			float intensity = person.getMinIntensity() + (person.getMaxIntensity() - person.getMinIntensity()) / 2f;

			if(!interestingAttractionsExistButQueuesAreFull) {
				string msg;
				if(intensity > 0.6f) {
					msg = "There are no high-intensity rides around here that interest me...";
				} else if(intensity > 0.4f) {
					msg = "There are no medium-intensity rides around here that interest me...";
				} else {
					msg = "There are no low-intensity rides around here that interest me...";
				}
				msg = I18N.GetString(msg);
				person.think(new Thought(msg, Thought.Emotion.NEUTRAL, GameController.Instance.park));
			}
		} else {
			// An attraction was chosen but could not be reached, so it is blocked for 300 units on
			// top of the plan's cooldown.
			person.think(new Thought(GlobalStrings.getCantReachString( goToAttraction.getCustomizedColorizedName() ), Thought.Emotion.NEUTRAL, goToAttraction));
			person.setCooldownOn(goToAttraction, 300);
		}
	}

	protected override void onReachedFinalDestination() {
		base.onReachedFinalDestination();
		// A successful arrival blocks the plan for 180 units, longer than the 120 used on failure.
		person.setCooldownOn(Person.COOLDOWN_GO_ON_ATTRACTION, 180);
	}

	public override void onChangeAwayFromThisPlan() {
		base.onChangeAwayFromThisPlan();
		if(goToEntrance != null) {
			goToEntrance.removeGuestHeadingForEntrance(person as Guest);
		}
	}

	public override string getDescription() {
		if(!goToAttraction) {
			return base.getDescription();
		} else {
			return I18N.GetString("Heading for {0}", goToAttraction.getCustomizedColorizedName());
		}
	}
}
