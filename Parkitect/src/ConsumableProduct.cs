/*
 * Food or drink a person holds and eats in a set number of bites. Once it is in hand, tick counts
 * down a random 6–10 second cooldown. Each expiry runs onConsume, which plays an animation and
 * applies one portion of every ingredient effect, scaled by the shop's resource percentage. After
 * the last portion the person may fall sick, receives any trash, and the product is removed and
 * killed. Temperature preference weights interest only when the person is neither thirsty nor
 * hungry.
 */
using UnityEngine;

public class ConsumableProduct : Product , CarriedItem {
    public enum ConsumeAnimation {
        GENERIC, DRINK_STRAW, LICK, WITH_HANDS
    }

    public TemperaturePreference temperaturePreference;

    public ConsumeAnimation consumeAnimation;

    public Trash trash;

    [TooltipAttribute("How many \"bites\" it takes to consume this")]
    public int portions = 5;
    
    /// <summary>
    /// Bites taken so far; serialized so a half-eaten item resumes where it stopped.
    /// </summary>
    [Serialized]
    private int amountsConsumed;

    const float minConsumptionCooldown = 6f;
    const float maxConsumptionCooldown = 10f;
    private float consumptionCooldown;

	public override void Initialize() {
		base.Initialize();

        // A shop serving poisoned food attaches the gross-food visual as a child.
        if( boughtFrom != null && boughtFrom.servesPoisonedFood ) {
            Instantiate(ScriptableSingleton<AssetManager>.Instance.grossFoodGO, transform);
        }
	}

    private void resetConsumptionCooldown() {
        consumptionCooldown = RandomGenerator.Range(minConsumptionCooldown, maxConsumptionCooldown);
    }

	public override void onPutInHand(Hand hand) {
		base.onPutInHand(hand);
        // The countdown starts when the item is put in hand, so the first bite comes 6–10 seconds
        // later.
        resetConsumptionCooldown();
	}

    public void tick(Person person, float deltaTime) {
        consumptionCooldown -= deltaTime;
        // At most one bite per tick, even if deltaTime spans several cooldowns.
        if (consumptionCooldown < 0f) {
            onConsume(person);
        }
    }

    void onConsume(Person person) {
        amountsConsumed++;
        resetConsumptionCooldown();

        switch (consumeAnimation) {
            case ConsumeAnimation.GENERIC:
                person.animator.Play(Person.animationConsumeGeneric);
                break;
            case ConsumeAnimation.DRINK_STRAW:
                person.animator.Play(Person.animationConsumeDrinkStraw);
                break;
            case ConsumeAnimation.LICK:
                person.animator.Play(Person.animationConsumeLick);
                break;
            case ConsumeAnimation.WITH_HANDS:
                person.animator.SetTrigger(Person.animationTriggerConsumeWithHands);
                break;
        }

        // Without a shop every ingredient applies at percentage 1.
        ProductSettings settings = null;
        if( boughtFrom != null ){
		    settings = (boughtFrom.getSettings() as ProductShopSettings).getProductSettings(this);
        }
        
        if (ingredients != null) {
            foreach (Ingredient ingredient in ingredients) {
                float percentage = 1;
                if( settings != null ){
                    percentage = settings.getResourceSetting(ingredient.resource).percentage;
                }

                foreach (ConsumableEffect consumableEffect in ingredient.resource.effects) {
                    // Each bite applies 1/portions of the full amount; defaultAmount 1, percentage
                    // 0.8 and 5 portions give 0.16 of each effect per bite.
                    consumableEffect.applyTo(person, percentage * ingredient.defaultAmount / portions);
                }
            }
        }

		if( amountsConsumed >= portions ){
            if( boughtFrom != null ){
                // Always sickens for a poisoned-food shop, otherwise with chance 0.05 × dirtiness;
                // dirtiness 0.6 gives 3%.
                if (boughtFrom.servesPoisonedFood || RandomGenerator.value < 0.05f * boughtFrom.dirtiness) {
                    person.Nausea = 1;
                    person.think(new Thought(I18N.GetString("This {0} from {1} made me really sick...", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.SICK));
                }
            }

			// The trash is created and given to the person before this item leaves the inventory.
			if( trash != null ){
				Trash thrash = Instantiate(trash);
				thrash.Initialize();
                person.addToInventory(thrash);
			}
            animatedKill();

            person.FoodConsumed++;
            person.removeFromInventory(this);
            // Clears a hands trigger that may still be pending after the item is gone.
            person.animator.ResetTrigger(Person.animationTriggerConsumeWithHands);
        }
    }

	public override float calculateInterestFor(Person person) {
        float interest = base.calculateInterestFor(person);

        // Cubing the fit penalises poor fits: fit 0.5 gives Lerp(0.25, 1.75, 0.125) = 0.4375 and
        // fit 1 gives 1.75, before the final clamp to 0–1.
        if (person.Thirst < Person.thirstThresholdIsThirsty && person.Hunger < Person.hungerThresholdIsHungry) {
    		float needTemperaturePreference = Utility.getTemperaturePreferenceFit(temperaturePreference);
	    	interest *= Mathf.Lerp(0.25f, 1.75f, needTemperaturePreference * needTemperaturePreference * needTemperaturePreference);
        }

        return Mathf.Clamp01(interest);
	}

    public bool isDrink() {
        return !isFood();
    }

    public bool isFood() {
        // Sums HUNGER and THIRST effect amounts over all ingredients. The item counts as food when
        // its hunger sum is lower than its thirst sum: hunger -0.6 against thirst -0.2 gives 0.6 >
        // 0.2, so it is food. Ties count as drink.
        float hunger = 0;
        float thirst = 0;
        foreach (Ingredient ingredient in ingredients) {
            foreach (ConsumableEffect consumableEffect in ingredient.resource.effects) {
                if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.HUNGER) {
                    hunger += consumableEffect.amount;
                }

                if (consumableEffect.affectedStat == ConsumableEffect.AffectedStat.THIRST) {
                    thirst += consumableEffect.amount;
                }
            }
        }

        return -hunger > -thirst; //yep, it's correct
    }
}
