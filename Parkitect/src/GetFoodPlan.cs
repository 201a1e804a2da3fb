/*
 * Picks a food-selling shop for a person and makes it the walk target. setupPreconditions steps
 * through the park's shops from a random start by a random stride and keeps up to three that pass
 * the availability, cooldown, reachability, interest and distance checks, then draws one weighted
 * by interest. onPlanFailed and onReachedFinalDestination both put the chosen shop on a 300-unit
 * cooldown, so the next search skips it.
 */
using System;
using UnityEngine;

public class GetFoodPlan : GoToPlan {

	private const int shopsToConsider = 3;

	private ProductShop goToShop;

	public GetFoodPlan(Person person) : base(person) {

	}

	protected override void setupPreconditions() {

		float[] interests = new float[shopsToConsider];
		ProductShop[] shops = new ProductShop[shopsToConsider];
		float interestsSum = 0;
		int foundShops = 0;
		System.Collections.Generic.IList<Shop> shopsList = GameController.Instance.park.getShops();
		int startIndex = RandomGenerator.Range(0, shopsList.Count);
		int indexDelta = Utility.getRandomListTraversalPrime();

		for(int i=0;i<shopsList.Count;i++) {
			startIndex = (startIndex+indexDelta) % shopsList.Count;

			ProductShop productShop = shopsList[startIndex] as ProductShop;
			if(productShop == null) {
				continue;
			}
			if(!productShop.sellsFood) {
				continue;
			}
			if(!productShop.canBeUsed()) {
				continue;
			}
			if(person.hasCooldownOn(productShop)) {
				continue;
			}
			if(!ConnectivityMapper.Instance.canReach(person, person.cachedTransform.position, productShop.centerPosition)) {
				continue;
			}

			ConsumableProduct consumable = productShop.getMostInterestingProductFor(person) as ConsumableProduct;
			if(consumable == null) {
				continue;
			}
			float interest = consumable.calculateInterestFor(person);
			// The first candidate only needs an interest of 0.25 and later ones need 0.5, so a
			// weak first find can still be picked.
			if( (foundShops == 0 && interest < 0.25f) || (foundShops > 0 && interest < 0.5f) ) {
				continue;
			}

			// The distance allowance grows with interest: 0.25 allows 55 units, 0.5 allows 70 and
			// 1 allows 100.
			if(Vector3.Distance(person.cachedTransform.position, productShop.centerPosition) > Mathf.Lerp(40f, 100f, interest)) {
				continue;
			}
			if(!productShop.canProduce(consumable)) {
				continue;
			}
			// This is set on every find, so with exactly one candidate it is already the result
			// and the weighted draw below is skipped.
			goToShop = productShop;
			interests[foundShops] = interest;
			shops[foundShops] = productShop;
			interestsSum += interest;
			foundShops++;
			if(foundShops >= shopsToConsider) {
				break;
			}
		}

		if(foundShops > 1) {
			// roulette wheel selection to pick randomly one of the found shops
			float randomSelector = RandomGenerator.Range(0f,interestsSum);
			// Example: interests 0.3, 0.6 and 0.9 sum to 1.8; a selector of 1.0 passes the running
			// totals 0.3 and 0.9 and stops at 1.5, picking the third shop.
			float temp = 0;
			for(int i=0;i<foundShops;i++) {
				temp += interests[i];
				if(temp >= randomSelector) {
					goToShop = shops[i];
					break;
				}
			}
		}

		if(goToShop != null) {
			target = goToShop.centerPosition;
			person.think(new Thought(I18N.GetString("I want to get something from {0}!", goToShop.getCustomizedColorizedName()), Thought.Emotion.INFO, goToShop));
		} else {
			onPlanFailed();
		}
	}

	protected override void onPlanFailed () {
		base.onPlanFailed();

		// A chosen shop means the search succeeded and the failure came later, so the thought
		// speaks of urgency; otherwise it asks where food or drink can be found. Either way,
		// Hunger against Thirst picks the wording.
		if(goToShop != null) {
			if(person.Hunger > person.Thirst) {
				person.think(new Thought(I18N.GetString("I really need to get something to eat!"), Thought.Emotion.NEUTRAL, null));
			} else {
				person.think(new Thought(I18N.GetString("So thirsty...I need to get something to drink."), Thought.Emotion.NEUTRAL, null));
			}
		} else {
			if(person.Hunger > person.Thirst) {
				person.think(new Thought(I18N.GetString("Where can I get something to eat around here?"), Thought.Emotion.SAD, GameController.Instance.park));
			} else {
				person.think(new Thought(I18N.GetString("Where can I get something to drink around here?"), Thought.Emotion.SAD, GameController.Instance.park));
			}
		}
		// This blocks retrying the plan for 30 units, while the shop itself gets the longer 300.
		person.setCooldownOn(Person.COOLDOWN_GET_FOOD, 30);
		if(goToShop != null) {
			person.setCooldownOn(goToShop, 300);
		}
	}

	protected override void onReachedFinalDestination() {
		base.onReachedFinalDestination();
		if(goToShop != null) {
			person.setCooldownOn(goToShop, 300);
		}
	}

	public override string getDescription() {
		if(!goToShop) {
			return base.getDescription();
		} else {
			return I18N.GetString("Heading for {0}", goToShop.getCustomizedColorizedName());
		}
	}
}
