/*
 * Products price themselves against a person's needs, using the effects of their ingredients'
 * resources, score how much a person wants them, and rate the shop they came from. rate looks up
 * this product's settings in the seller's ProductShopSettings and averages the ingredient
 * percentages as a content score. It then asks the person how satisfied they are with the set
 * price against calculateValueFor, may add a thought, and feeds the mean of both scores to the
 * shop and to the product settings. Subclasses override the value and interest formulas.
 */
using UnityEngine;


public abstract class Product : Item {
    [Serialized, HideInInspector]
    public ProductShop boughtFrom;
    public Ingredient[] ingredients;
    public float defaultPrice;
    
	/// <summary>
	/// Sums, over every effect of every ingredient, the effect's size weighted by how much the
	/// person needs it. Only need-relieving effects count (a negative change to hunger, thirst or
	/// tiredness, or a positive change to happiness); all others add zero. Example: one hunger
	/// effect of -0.5 with Hunger 0.8 adds 0.4 to the base 0.1, giving 0.5, which is returned as 5
	/// times the generosity multiplier.
	/// </summary>
	public virtual float calculateValueFor(Person person) {

	    float value = 0.1f; //base value

	    foreach (Ingredient ingredient in ingredients) {
            foreach (ConsumableEffect effect in ingredient.resource.effects) {
	            float effectValue = Mathf.Abs(effect.amount);
                switch (effect.affectedStat) {
                    case ConsumableEffect.AffectedStat.HUNGER:
                        if (effect.amount < 0) {
                            effectValue *= person.Hunger;
                            break;
                        }
                        effectValue *= 0;
                        break;
                    case ConsumableEffect.AffectedStat.THIRST:
                        if (effect.amount < 0) {
                            effectValue *= person.Thirst;
                            break;
                        }
                        effectValue *= 0;
                        break;
                    case ConsumableEffect.AffectedStat.TIREDNESS:
                        if (effect.amount < 0) {
                            effectValue *= person.Tiredness;
                            break;
                        }
                        effectValue *= 0;
                        break;
                    case ConsumableEffect.AffectedStat.HAPPINESS:
                        if (effect.amount > 0) {
                            effectValue *= 1 - person.Happiness;
                            break;
                        }
                        effectValue *= 0;
                        break;
                    default:
                        effectValue *= 0;
                        break;
                }
                value += effectValue;
            }
        }

	    return value * 10 * person.getGenerosityMultiplicator();
    }

    /// <summary>
    /// A person who is already consuming gets zero. Otherwise each ingredient's resource interest
    /// is weighted by its default amount and the sum is clamped into 0..1, so two ingredients at
    /// 0.6 with amount 1 give 1.2, returned as 1.
    /// </summary>
    public virtual float calculateInterestFor(Person person) {

        if (person.IsConsuming) return 0;

	    float interest = 0;

	    foreach (Ingredient ingredient in ingredients) {
	        interest += ingredient.resource.calculateInterestFor(person) * ingredient.defaultAmount;
	    }

        return Mathf.Clamp01(interest);
    }

    public virtual void rate(Person person) {

	    if (boughtFrom == null) { //some products don't have a boughtFrom set
	        return;
	    }

        float avgPercentage = 0f;
	    int ingredientCount = 0;

	    ProductSettings productSettings = ((ProductShopSettings) boughtFrom.getSettings()).getProductSettings(this);

	    foreach (Ingredient ingredient in ingredients) {
	        ResourceSettings resourceSettings = productSettings.getResourceSetting(ingredient.resource);
	        avgPercentage += resourceSettings.percentage;
	        ingredientCount++;
	    }

	    // With no ingredients the content score stays at 1 rather than dividing by zero.
	    float fromContent = 1;
	    if (ingredientCount > 0) {
	        fromContent = avgPercentage / ingredientCount;
	    }
	    
        float fromPrice = person.ratePriceStatisfaction(productSettings.price, calculateValueFor(person));

        // Above 0.75 gives a happy thought, below 0.1 an angry one, and from 0.1 up to 0.25 a sad
        // one; between 0.25 and 0.75 no thought is added.
        if (fromPrice > 0.75f) {
            person.think(new Thought(I18N.GetString("This {0} from {1} is really worth the money!", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.HAPPY, boughtFrom));
        }else if (fromPrice < 0.1f) {
            person.think(new Thought(I18N.GetString("This {0} from {1} is ridiculously expensive!", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.ANGRY, boughtFrom));
        }
        else if (fromPrice < 0.25f) {
            person.think(new Thought(I18N.GetString("This {0} from {1} is a bit overpriced.", getColorizedName(), boughtFrom.getCustomizedColorizedName()), Thought.Emotion.SAD, boughtFrom));
        }

        // Example: content 1 and price score 0.5 give a rating of 0.75.
        float rating = (fromContent + fromPrice) / 2;

	    boughtFrom.receiveRating(rating);
        ((ProductShopSettings) boughtFrom.getSettings()).getProductSettings(this).receiveRating(rating);
    }

    public override string getDescription() {
	    if (boughtFrom != null) {
	        return I18N.GetString("{0}, bought from {1}", getColorizedName(), boughtFrom.getCustomizedColorizedName());
        }
	    return base.getDescription();
    }
}
