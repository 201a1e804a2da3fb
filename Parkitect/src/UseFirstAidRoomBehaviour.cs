/*
 * Handles a sick guest visiting a first aid room. onReachNewBlock screens the guest on arrival
 * (usable, affordable, worth the price, not full), buys admission and switches into this
 * behaviour. onChangeToThisBehaviour rates the room from dirtiness and price and logs the visit.
 * tick waits until the guest reaches the block centre, then lowers nausea and tiredness each tick
 * until nausea is gone. Finally it raises the used event, adds dirt exposure and sends the guest
 * back to roaming.
 */
using UnityEngine;

public class UseFirstAidRoomBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
    
    private FirstAidRoom firstAidRoom;

    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);

        // The room comes from the current block; on any other block the guest goes back to
        // roaming.
        firstAidRoom = person.currentBlock as FirstAidRoom;
        if (firstAidRoom == null) {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        if (firstAidRoom == null) {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        // Healing starts only once the guest stands at the block centre.
        if (!person.walkedToOnCurrentBlock(person.currentBlock.centerPosition)) {
            return;
        }

        if (person.Nausea > 0f) {
            var heal = 0f;
            // Nausea falls by 1/45 per second, so recovering from 1 takes 45 s. Tiredness, while
            // positive, falls by 1/90 per second alongside it.
            float neededHeal = deltaTime * (-1f / 45f);
            person.Nausea += neededHeal;
            heal += neededHeal;
            if (person.Tiredness > 0f) {
                person.Tiredness += deltaTime * (-1f / 90f);
            }

            // Each tick returns here while nausea remains, so the exit steps below run once, after
            // nausea reaches zero or less.
            return;
        }

        EventManager.Instance.RaiseOnFirstAidRoomUsed(person);

        if (person is Guest guest) {
            // Dirt exposure grows by the room's dirtiness, once per visit.
            guest.dirtEncountered += 1f * firstAidRoom.dirtiness;
        }

        person.instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized) {
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
        
        // Reads firstAidRoom, which must already have been set by Initialize, or this dereference
        // fails.
        var priceStatisfaction = person.ratePriceStatisfaction (firstAidRoom.getPrice(), firstAidRoom.calculateRealisticValueFor(person));

        // Cleanliness rating 1 − d³. Example: d = 0.5 gives 0.875, with no complaint. Complaints
        // start near d ≈ 0.63, where the rating reaches 0.75, and they also raise nausea by 5%.
        var ratingBasedOnUncleanliness = 1f - Mathf.Pow(firstAidRoom.dirtiness, 3f);
        if (ratingBasedOnUncleanliness <= 0.75f) {
            person.think(new Thought(I18N.GetString("{0} is disgusting!", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.ANGRY, Thought.Emotion.SICK, firstAidRoom));
            person.Nausea += person.Nausea * 0.05f;
        }

        // Below 0.1 price satisfaction the guest is angry; from 0.1 up to 0.25 they are sad.
        if (priceStatisfaction < 0.1f) {
            person.think(new Thought(I18N.GetString("{0} is ridiculously expensive!", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.ANGRY, firstAidRoom));
        }
        else if (priceStatisfaction < 0.25f) {
            person.think(new Thought(I18N.GetString("{0} is a bit overpriced.", firstAidRoom.getCustomizedColorizedName()), Thought.Emotion.SAD, firstAidRoom));
        }

        // Example: cleanliness 0.875 and price satisfaction 0.5 give a rating of 0.6875.
        var rating = (ratingBasedOnUncleanliness + priceStatisfaction) / 2f;

        firstAidRoom.receiveRating(rating);
        person.experienceLog.addExperience(new UsedFirstAidRoomExperience(person.cachedTransform.position, person.currentBlock as FirstAidRoom));
    }

    public float calculateInterest(Block block, Person person) {
        var firstAidRoom1 = block as FirstAidRoom;
        if (firstAidRoom1 == null) {
            return 0f;
        }
        
        if (!firstAidRoom1.canBeUsed()) {
            return 0f;
        }
        
        if (person.hasCooldownOn(firstAidRoom1)) {
            return 0f;
        }
        
        return firstAidRoom1.gaugeInterest(person);
    }

    public bool enforceTriggerOnReachNewBlock(Person person) {
        // Only a guest with some nausea is screened when stepping onto a first aid room.
        return person.Nausea > 0 && person.currentBlock is FirstAidRoom;
    }

    public void onReachNewBlock(Person person) {
        if (enforceTriggerOnReachNewBlock(person)) {
            var firstAidRoom1 = person.currentBlock as FirstAidRoom;
        
            if (!firstAidRoom1.canBeUsed()) {
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom1, 60);
                return;
            }

            if (!firstAidRoom1.canSellTo(person)) {
                person.think(new Thought(I18N.GetString("I can't afford to use {0}!", firstAidRoom1.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, firstAidRoom1));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom1, 120);
                return;
            }

            // Price above perceived value is refused, with a cooldown of 120.
            if (firstAidRoom1.getPrice() > firstAidRoom1.calculatePerceivedValueFor(person)) {
                person.think(new Thought(I18N.GetString("I'm not paying that much for {0}!", firstAidRoom1.getCustomizedColorizedName()), Thought.Emotion.ANGRY, firstAidRoom1));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom1, 120);
                return;
            }

            // should not be full, if this is the full limit
            if (firstAidRoom1.isFull()) {
                person.think(new Thought(I18N.GetString("{0} is occupied!", firstAidRoom1.getCustomizedColorizedName()), Thought.Emotion.SAD, firstAidRoom1));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(firstAidRoom1, 60);
                return;
            }

            // Admission is bought before the behaviour changes, so the rating in
            // onChangeToThisBehaviour follows the payment.
            firstAidRoom1.buyAdmission(person);
            person.instantlyChangeBehaviour<UseFirstAidRoomBehaviour>();
        }
    }

    public override bool canBeInterrupted()
    {
        // This behaviour can always be interrupted.
        return true;
    }

    public override string getDescription()
    {
        return I18N.GetString("Using {0}", firstAidRoom.getCustomizedColorizedName());
    }
}
