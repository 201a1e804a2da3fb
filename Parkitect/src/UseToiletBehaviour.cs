/*
 * Drives a person using a toilet block. onReachNewBlock screens an arriving person and either
 * turns them around with a cooldown or buys admission and switches to this behaviour.
 * onChangeToThisBehaviour then rates the toilet and logs the visit. Each tick walks the person to
 * the block centre and drains ToiletUrgency and some Nausea while soiling the toilet, until
 * urgency runs out and the person goes back to roaming. calculateInterest scores toilet blocks as
 * walking targets.
 */
using UnityEngine;

public class UseToiletBehaviour : PersonBehaviour, OnReachNewBlockListener, WalkToInterestCalculator
{
    private Toilet toilet;

    #region Behaviour Stuff

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // The toilet is whatever block the person stands on; any other block type sends them
        // straight back to roaming.
        toilet = person.currentBlock as Toilet;
        if (toilet == null)
        {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
        }
    }

    public override void tick(float deltaTime)
    {
        base.tick(deltaTime);

        if (toilet == null)
        {
            person.instantlyChangeBehaviour<RoamingBehaviour>();
            return;
        }

        // Nothing drains until the person stands at the block centre, so this returns on every
        // tick spent walking.
        if (!person.walkedToOnCurrentBlock(person.currentBlock.centerPosition)) return;

        if (person.ToiletUrgency > 0)
        {
            float totalUrgencyChange = 0;

            // Urgency falls by 0.02/0.78 per unit of deltaTime, about 0.0032 on a 0.125 tick, and
            // Nausea falls a tenth as fast; their summed drop, about 0.0035, is how much the
            // toilet gets soiled.
            float urgencyChange = deltaTime * -0.02f / 0.78f;
            person.ToiletUrgency += urgencyChange;
            totalUrgencyChange += urgencyChange;
            if (person.Nausea > 0)
            {
                urgencyChange = deltaTime * -0.02f * 0.1f / 0.78f;
                person.Nausea += urgencyChange;
                totalUrgencyChange += urgencyChange;
            }

            toilet.soil(Mathf.Abs(totalUrgencyChange));
        }
        else
        {
            // Once urgency is no longer positive the visit ends: the event fires, a guest adds
            // five times the toilet's dirtiness to dirtEncountered, and the person roams again.
            EventManager.Instance.RaiseOnToiletUsed(person);
            var guest = person as Guest;
            if (guest != null)
            {
                guest.dirtEncountered += 5f * toilet.dirtiness;
            }
            person.instantlyChangeBehaviour<RoamingBehaviour>();
        }
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);

        // toilet was set by Initialize, which the base call above has just run.
        var pricesTolerance = person.ratePriceStatisfaction(toilet.getPrice(), toilet.calculateRealisticValueFor(person));

        // Cubing dirtiness keeps mild dirt harmless: 0.5 gives 0.875, while 0.7 gives about 0.657,
        // which is at most 0.75 and triggers the disgusted thought plus a 5% rise in Nausea (0.4
        // becomes 0.42).
        var cleannessTolerance = 1f - Mathf.Pow(toilet.dirtiness, 3);

        if (cleannessTolerance <= 0.75f)
        {
            person.think(new Thought(I18N.GetString("{0} is disgusting!", toilet.getCustomizedColorizedName()),
                Thought.Emotion.ANGRY, Thought.Emotion.SICK, toilet));
            person.Nausea += person.Nausea * 0.05f;
        }

        if (pricesTolerance < 0.1f)
        {
            person.think(new Thought(I18N.GetString("{0} is ridiculously expensive!", toilet.getCustomizedColorizedName()),
                Thought.Emotion.ANGRY, toilet));
        }
        else if (pricesTolerance < 0.25f)
        {
            person.think(new Thought(I18N.GetString("{0} is a bit overpriced.", toilet.getCustomizedColorizedName()),
                Thought.Emotion.SAD, toilet));
        }

        // The rating is the plain average of both tolerances, e.g. cleanness 0.9 and price 0.5
        // give 0.7.
        var rating = (cleannessTolerance + pricesTolerance) / 2;
        toilet.receiveRating(rating);

        person.experienceLog.addExperience(new UsedToiletExperience(person.cachedTransform.position, person.currentBlock as Toilet));
    }

    /// Calculate the interest on the toilet block
    public float calculateInterest(Block block, Person person)
    {
        // Non-toilets, unusable toilets and toilets under a cooldown from an earlier turn-away
        // score zero and are never chosen.
        var theToilet = block as Toilet;
        if (theToilet == null) return 0.0f;
        if (!theToilet.canBeUsed()) return 0.0f;
        if (person.hasCooldownOn(theToilet)) return 0.0f;
        return theToilet.gaugeInterest(person);
    }

    #endregion

    #region OnReachNewBlockListener implements
    public bool enforceTriggerOnReachNewBlock(Person person)
    {
        return person.ToiletUrgency > 0 && person.currentBlock is Toilet;
    }

    public void onReachNewBlock(Person person)
    {
        if (!enforceTriggerOnReachNewBlock(person)) return;

        var toilet = (Toilet) person.currentBlock as Toilet;
        // The first failing check turns the person around: unusable or occupied toilets get a 60
        // cooldown, unaffordable or overpriced ones 120, so the person does not retry at once.
        if (!toilet.canBeUsed())
        {
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(toilet, 60);
            return;
        }

        if (!toilet.canSellTo(person))
        {
            person.think(new Thought(I18N.GetString("I can't afford to use {0}!",
                    toilet.getCustomizedColorizedName()),
                Thought.Emotion.NEUTRAL, toilet));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(toilet, 120);
            return;
        }

        if (toilet.getPrice() > toilet.calculatePerceivedValueFor(person))
        {
            person.think(new Thought(I18N.GetString("I'm not paying that much for {0}!",
                    toilet.getCustomizedColorizedName()),
                Thought.Emotion.ANGRY, toilet));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(toilet, 120);
            return;
        }

        if (toilet.isFull())
        {
            person.think(new Thought(I18N.GetString("{0} is occupied!", toilet.getCustomizedColorizedName()),
                Thought.Emotion.SAD, toilet));
            person.instantlyChangeBehaviour<TurnAroundBehaviour>();
            person.setCooldownOn(toilet, 60);
            return;
        }

        toilet.buyAdmission(person);
        person.instantlyChangeBehaviour<UseToiletBehaviour>();
    }

    #endregion

    public override bool canBeInterrupted()
    {
        return true;
    }

    public override string getDescription()
    {
        return I18N.GetString("Using {0}", toilet.getCustomizedColorizedName());
    }
}
