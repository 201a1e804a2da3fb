/*
 * Runs a person's purchase at a product shop: calculateInterest scores a block as a walking
 * target, and onReachNewBlock checks the shop, product, price, money and stock once the person
 * stands on a shop block. Each failed check ends the same way: an optional thought, a switch to
 * TurnAroundBehaviour and a cooldown. When all checks pass, the purchase is queued on the main
 * thread and the person switches into this behaviour. Its tick then holds them still for half a
 * second before turning them around. The shop field is set on arrival and read by getDescription.
 */
using UnityEngine;

public class BuyProductBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
    private ProductShop shop;
    /// <summary>
    /// Seconds left to stand at the counter. Initialize sets it to 0.5 and tick counts it down.
    /// </summary>
    private float shoppingCountdown;

    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);

        shoppingCountdown = 0.5f;
        // Velocity and animation speed are zeroed so the person stands still for the whole
        // countdown.
        person.velocity = Vector3.zero;
        person.setAnimationSpeedFromWalkingSpeed(0f);
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        shoppingCountdown -= deltaTime;
        // Strictly greater, so a countdown of exactly zero also ends shopping. At about 0.0167 s
        // per tick, this takes roughly 30 ticks.
        if (shoppingCountdown > 0f) {
            return;
        }

        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
    }

    /// <summary>
    /// Each disqualifying check returns 0 before the shop's own gauge runs, so a zero score keeps
    /// the walker from choosing this block.
    /// </summary>
    public float calculateInterest(Block block, Person person) {
        if (!(block is ProductShop)) {
            return 0f;
        }
        // Per-shop cooldowns come from the rejection paths in onReachNewBlock, which set 60, 90,
        // 120 or 180.
        if (person.hasCooldownOn(block)) {
            return 0f;
        }
        // This food cooldown is set only by the consumable checks below. It is not tied to one
        // shop, so it blocks every shop here.
        if (person.hasCooldownOn(Person.COOLDOWN_GET_FOOD)) {
            return 0f;
        }
        if (!(block as ProductShop).canBeUsed()) {
            return 0f;
        }
        if (person is Guest && (person as Guest).wantsToLeave) {
            return 0f;
        }

        return (block as ProductShop).gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person) {
        return person.currentBlock is ProductShop;
    }

    public void onReachNewBlock(Person person) {
        // This gate is the same test the walker uses to decide whether to fire this callback.
        if (!enforceTriggerOnReachNewBlock(person)) {
            return;
        }
        shop = person.currentBlock as ProductShop;
        // With no products selected, the person keeps walking: there is no turn-around and no
        // cooldown.
        if (shop.selectedProducts.Length <= 0) {
            return;
        }
        if (!shop.canBeUsed()) {
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 60);
            return;
        }

        person.velocity = Vector3.zero;
        // Interest is computed once. It decides both whether the price complaint is voiced and
        // whether anything is bought.
        Product product = shop.getMostInterestingProductFor(person);
        float interest = product.calculateInterestFor(person);
        // These two checks apply only to consumables. They set the shared food cooldown rather
        // than a shop cooldown.
        if (product is ConsumableProduct) {
            if (person.IsConsuming) {
                person.think(new Thought(I18N.GetString("I should finish my {0} first.", new object[] {
                    person.ConsumedItem.getColorizedName()
                }), Thought.Emotion.NEUTRAL, null));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(Person.COOLDOWN_GET_FOOD, 60);
                return;
            }
            if (person.Nausea > Person.nauseaThresholdIsSick) {
                person.think(new Thought(GlobalStrings.PERSON_THOUGHT_FEELING_SICK, Thought.Emotion.SICK, null));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(Person.COOLDOWN_GET_FOOD, 120);
                return;
            }
        }

        ProductSettings productSettings = (shop.getSettings() as ProductShopSettings).getProductSettings(product);
        float priceSatisfaction = person.calculatePriceStatisfaction(productSettings.price, product.calculateValueFor(person));
        // A price satisfaction below 0.2 rejects the sale. Only guests with interest above 0.33
        // say so aloud, and this rejection carries the longest cooldown, 180.
        if (priceSatisfaction < 0.2f) {
            if (interest > 0.33f) {
                person.think(new Thought(I18N.GetString("I'm not paying that much for a {0} from {1}!", new object[] {
                    product.getColorizedName(),
                    shop.getCustomizedColorizedName()
                }), Thought.Emotion.ANGRY, shop));
            }
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 180);
            shop.onGuestReject();
            return;
        }

        if (!shop.canSellTo(person, product)) {
            person.think(new Thought(I18N.GetString("I can't afford this {0} from {1}!", new object[] {
                product.getColorizedName(),
                shop.getCustomizedColorizedName()
            }), Thought.Emotion.NEUTRAL, shop));
            // This counts how many times the person was turned away for lack of money.
            person.neededMoreMoneyTimes++;
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 90);
            shop.onGuestReject();
            return;
        }

        if (!shop.canProduce(product)) {
            person.think(new Thought(I18N.GetString("I'd love to get a {0}, but {1} is out of stock.", new object[] {
                product.getColorizedName(),
                shop.getCustomizedColorizedName()
            }), Thought.Emotion.SAD, shop));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(shop, 120);
            shop.onGuestReject();
            return;
        }

        // With zero interest nothing is bought, yet the person still faces the shop and enters the
        // buying pause.
        if(interest > 0f) {
            ExecuteOnMainThread.add<ActionBuyProduct>().set(person, shop, product);
        }

        // The person is rotated to face the shop centre while they stand.
        person.currentRotation = Quaternion.LookRotation(shop.centerPosition - person.currentPosition);
        person.instantlyChangeBehaviour<BuyProductBehaviour>();
    }

    public override string getDescription() {
        if(shop != null) {
            return I18N.GetString("Buying something from {0}", shop.getCustomizedColorizedName());
        }

        return base.getDescription();
    }
}
