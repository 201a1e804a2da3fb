/*
 * Keeps a guest in an attraction's queue, and also decides whether a guest arriving at a queue
 * entrance joins it. The tree repeatedly picks the next block and walks toward it, falling back to
 * idling whenever the queue is blocked. Each tick first aborts the behaviour if the guest is off
 * the station's path, the attraction is closed, or the guest has moved away from the entrance. It
 * then refreshes the patience limit; past 75% of that limit the guest idles and complains, and
 * past 100% gives up. As a block listener, onReachNewBlock runs a chain of refusal checks before
 * storing the station and switching the person into this behaviour.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BehaviourTree;

public class QueueingBehaviour : TreeBehaviour, OnReachNewBlockListener, WalkToInterestCalculator {
    
    /// <summary>
    /// Park time when queueing began. It is set only on a fresh start and feeds the patience check,
    /// the waiting-time statistic and the description.
    /// </summary>
    [Serialized]
    private int startedQueueingAt;

    /// <summary>
    /// Seconds until the next idle animation and patience check. It only counts down once 75% of
    /// the patience limit has passed.
    /// </summary>
    private float idleCooldown;
    
    [SerializedReference] 
    public StationController StationController;

    /// <summary>
    /// Limits the "worth the long queue" thought to once per Initialize.
    /// </summary>
    private bool hasComplainedAboutWaitingTime;
    
    /// <summary>
    /// Cached patience limit. A value of −1 forces a recompute on the next tick. The ID records
    /// which queue-removal state the limit was computed for.
    /// </summary>
    private float maxQueueingTime;
    private uint maxQueueingTimeLastQueueRemovalModificationID;

    /// <summary>
    /// A value of −1 means no distance is known yet, so the first tick cannot count as moving away.
    /// </summary>
    private int previousDistanceToEntrance = -1;

    protected override Node setupTree()
    {
        // Loops forever. Each pass picks the next block (failing if there is none) and turns it
        // into a position. The Parallel walks there but fails as soon as the queue is blocked, and
        // the Selector then runs IdleAction instead.
        return new Loop(

            new Sequence(
                
                // find next block
                new DecideNextWalkToBlockAction("block")
                    .setFailIfNoBlockFound(true),
                    
                // turn into walk to target and exclude own queue
                new TurnBlockIntoWalkToPositionAction("block","position"),
                
                new Selector(

                    // try to walk further
                    new Parallel(Parallel.Fail.IfOneNodeFails, Parallel.Succeed.IfAllNodesSucceed,

                        // fail if queue is blocked
                        new Inverter(
                            new IsQueueBlockedCondition("stationController")
                        ),
                        new WalkToPositionAction("position", 1f / 3f, false)
                            .setAvoidPeople(false)
                    ),
                    
                    // wait for queue to advance
                    new IdleAction()
                )
            )
            
        );
    }
    
    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);
        
        // Without a station the behaviour fails at once and registers nothing with any station.
        if (StationController == null) {
            onFailed();
            return;
        }

        // Paired with removeQueueingGuest in onChangeAwayFromThisBehaviour, which also reports the
        // total wait.
        StationController.addQueueingGuest((Guest) person);
        maxQueueingTime = -1f;

        if (!isDeserialized) {
            startedQueueingAt = ParkInfo.ParkTime;
        }
        
        // IsQueueBlockedCondition in the tree reads the station from this key.
        dataContext.set("stationController", StationController);

        hasComplainedAboutWaitingTime = false;

        if (person.currentBlock is PathToAttraction)
        {
            previousDistanceToEntrance = (person.currentBlock as PathToAttraction).distanceToEntrance;
        }
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();
        
        if (StationController != null) {
            StationController.removeQueueingGuest((Guest) person);
            StationController.addWaitingTime(ParkInfo.ParkTime - startedQueueingAt);
        }
        
        // Clears a pending idle trigger so it does not fire after leaving the queue.
        ExecuteOnMainThread.add<ActionResetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerIdleAnimation); 
    }

    public override void tick(float deltaTime)
    {
        // Any of these ends queueing: not on a path to an attraction, no station or attraction,
        // attraction closed, or a path belonging to another station.
        if (
            !(person.currentBlock is PathToAttraction) ||
            StationController == null ||
            StationController.getAttraction() == null ||
            !StationController.getAttraction().isOpened() ||
            (person.currentBlock as PathToAttraction).getStationController() != StationController
        ) {
            onFailed();
            return;
        }

        var distanceToEntrance = (person.currentBlock as PathToAttraction).distanceToEntrance;

        // A growing distance means walking backward, e.g. 5 then 6. An equal or smaller distance
        // is accepted.
        if (previousDistanceToEntrance >= 0 && distanceToEntrance > previousDistanceToEntrance)
        {
            // moving away from attraction entrance
            onFailed();
            return;
        }

        previousDistanceToEntrance = distanceToEntrance;

        // Recomputed when the station's queue-removal ID has changed, but only on one tick in ten
        // per person. It is recomputed at once while the cache is −1.
        if ((StationController.queueRemovalModificationID != this.maxQueueingTimeLastQueueRemovalModificationID &&
             (person.tickCount + person.decisionFrameOffset) % 10 == 0) || maxQueueingTime < 0f) {
            maxQueueingTime = StationController.getAttraction().calculateMaxQueueingTime(person as Guest, StationController);
            maxQueueingTimeLastQueueRemovalModificationID = StationController.queueRemovalModificationID;
        }

        var timeWaitingOnEntrance = ParkInfo.ParkTime - startedQueueingAt;
        // Example: with a limit of 400, idling starts after 300 s with an animation every 8 to 20
        // s. Giving up is checked only when that timer expires, so it can come some seconds after
        // 400.
        if (timeWaitingOnEntrance > maxQueueingTime * 0.75f) {
            idleCooldown -= deltaTime;
            if (idleCooldown <= 0) {
                if (person.isVisible) {
                    ExecuteOnMainThread.add<ActionSetAnimatorTrigger>().set(person.animator, Person.animationParamTriggerIdleAnimation); 
                }
                
                idleCooldown = RandomGenerator.Range(8, 20);
                
                if (timeWaitingOnEntrance > maxQueueingTime) {
                    person.think(new Thought(I18N.GetString("I'm not going to wait any longer to get on {0}!", StationController.getAttraction().getCustomizedColorizedName()), Thought.Emotion.ANGRY, StationController.getAttraction()));

                    // Giving up switches to turning around, rates the attraction 0, logs the
                    // abandoned wait and counts a rejection.
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();

                    StationController.getAttraction().receiveRating(0f);
                    person.experienceLog.addExperience(new LeftQueueExperience(person.cachedTransform.position, StationController, timeWaitingOnEntrance));
                    StationController.getAttraction().onGuestReject();
                }
                else if (!hasComplainedAboutWaitingTime){
                    person.think(new Thought(I18N.GetString("I hope {0} will be worth the long queue time!", StationController.getAttraction().getCustomizedColorizedName()), Thought.Emotion.SAD, StationController.getAttraction()));
                    hasComplainedAboutWaitingTime = true;
                }
            }
        }

        // The tree advances only after the checks above; any early return skips it for this tick.
        base.tick(deltaTime);
    }

    public float calculateInterest(Block block, Person person) {

        if (!(block is PathToAttraction)) {
            return 0f;
        }

        if (block is Queue) {
            var queue = block as Queue;
            // Only the last queue tile, and only while it has room, draws interest. Other queue
            // tiles score 0.
            if (!queue.isEndOfQueue || queue.isFull()) {
                return 0f;
            }
        }
        
        // if guest is already on a queue don't queue for other attractions
        if (person.currentBehaviour is QueueingBehaviour) {
            // This return comes before the station, cooldown and leave checks, so none of them
            // apply to a guest who is already queueing.
            return 1f;
        }
        
        var stationController = (block as PathToAttraction).getStationController();
        if (stationController == null) {
            return 0;
        }

        var attraction = stationController.getAttraction();
        if (attraction == null) {
            return 0;
        }

        if (!attraction.queueCanBeEntered()) {
            return 0;
        }
        
        if (person.hasCooldownOn(attraction)) {
            return 0;
        }
        
        if (person is Guest guest && guest.wantsToLeave) {
            return 0;
        }

        // Example: interest 0.8 from a hungry, thirsty guest becomes 0.8 × 0.75 × 0.75 = 0.45.
        var interest = attraction.gaugeInterest(person);

        if (person.Hunger > Person.hungerThresholdIsHungry) {
            interest *= 0.75f;
        }
        
        if (person.Thirst > Person.thirstThresholdIsThirsty) {
            interest *= 0.75f;
        }
        
        return interest;
    }

    public bool enforceTriggerOnReachNewBlock(Person person) {
        // The checks fire once, when a non-queueing person steps onto a path to an attraction from
        // a block that is not one. If that block is a queue, it must be the queue's end.
        if (person.currentBehaviour is QueueingBehaviour) {
            return false;
        }
        
        if (person.currentBlock is PathToAttraction) {
            
            if (person.previousBlock is PathToAttraction) {
                return false;
            }
            
            if (person.currentBlock is Queue && !(person.currentBlock as Queue).isEndOfQueue) {
                return false;
            }

            return true;
        }
        
        return false;
    }
    
    public void onReachNewBlock(Person person) {
        if (enforceTriggerOnReachNewBlock(person)) {
            
            var stationController = (person.currentBlock as PathToAttraction).getStationController();
            if (stationController == null) {
                return;
            }

            var attraction = stationController.getAttraction();
            if (attraction == null) {
                return;
            }

            Queue queue = person.currentBlock as Queue;
            // A queue counts as full when its end tile is full, or when a non-queue path tile
            // holds more than one person.
            if ((queue != null && queue.isFull()) || (queue == null && person.currentBlock.PeopleOnBlock > 1)) {
                // line is full
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 60);
                attraction.onGuestReject();
                return;
            }

            // Intensity is checked only when the match is below 0.4. Too mild is always refused.
            // Too intense is refused unless the guest's MaxIntensity exceeds 0.75 and Range(0, 6)
            // returns 0.
            if (attraction.calculateIntensityBracketMatch(person) < 0.4f) {
                if (attraction.getIntensityRating() < person.MinIntensity) {
                    person.think(new Thought(I18N.GetString("I want to go on something a bit more intense than {0}...", attraction.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, attraction));
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                    person.setCooldownOn(attraction, 600);
                    return;
                }

                if (attraction.getIntensityRating() > person.MaxIntensity) {
                    var doThought = true;
                    
                    if (person.MaxIntensity > 0.75f && RandomGenerator.Range(0, 6) == 0) {
                        // albeit only rarely
                        doThought = false;
                    }
                    
                    if (doThought) {
                        person.think(new Thought(I18N.GetString("{0} looks too intense for me!", attraction.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, attraction));
                        person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                        person.setCooldownOn(attraction, 600);
                        return;
                    }
                }
            }

            if (attraction.isBroken()) {
                person.think(new Thought(I18N.GetString("Too bad {0} is broken...", attraction.getCustomizedColorizedName()), Thought.Emotion.SAD, attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 180);
                attraction.onGuestReject();
                return;
            }

            // Safety below 0.2 is always refused. Otherwise the refusal chance is 0.85 right after
            // a crash, falling linearly to 0 at 1800 of park time. Example: at 900 the chance is
            // 0.425.
            if (attraction.getSafety() < 0.2f || RandomGenerator.value < Mathf.Lerp(0.85f, 0f, (ParkInfo.ParkTime - attraction.lastCrashTime) / (30f * 60f))) {
                person.think(new Thought(I18N.GetString("I'm not going to risk my life on {0}!", attraction.getCustomizedColorizedName()), Thought.Emotion.ANGRY, attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 300);
                attraction.onGuestReject();
                return;
            }

            // Only a guest already sick is turned away, and only from rides producing more than
            // 0.17 nausea.
            if (person.Nausea > Person.nauseaThresholdIsSick && person.getNauseaProducedFromNauseaRating(attraction.getNauseaRating()) > 0.17f) {
                person.think(new Thought(I18N.GetString("I'm not going on {0} now, I'm sick already!", attraction.getCustomizedColorizedName()), Thought.Emotion.SICK, attraction));
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 120);
                return;
            }
            
            var guest = person as Guest;
            if (GameController.Instance.park.weatherController.IsRaining)
            {
                // In rain the guest refuses when a random value exceeds max(0.125, +0.075 with an
                // umbrella, rain protection). Example: no cover and no umbrella means refusal
                // 87.5% of the time; full protection of 1 is never refused.
                if (RandomGenerator.value > Mathf.Max(0.125f + (guest.ownsUmbrella ? 0.075f : 0f), attraction.getRainProtection()))
                {
                    person.think(new Thought(I18N.GetString("I'm not going on {0} while it's raining!", attraction.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, attraction));
                    person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                    person.setCooldownOn(attraction, 120);
                    return;
                }
            }

            var priceStatisfaction = person.calculatePriceStatisfaction(attraction.entranceFee, attraction.calculateValueFor(person));
            // Price and money failures only add a thought; this method sets no turn-around and no
            // cooldown for them.
            if (priceStatisfaction < 0.2f) {
                person.addNotPayingThatMuchThought(attraction);
                return;
            }
            
            if (attraction.entranceFee > person.Money) {
                person.addCantAffordThought(attraction);
                return;
            }
            
            // Re-checked last, after all the guest-side checks.
            if (!attraction.queueCanBeEntered()) {
                // after queue was full or had errors
                person.instantlyChangeBehaviour<TurnAroundBehaviour>();
                person.setCooldownOn(attraction, 60);
                return;
            }

            // build new queue
            this.StationController = stationController;
            // The station is stored on this instance before the switch.
            person.instantlyChangeBehaviour<QueueingBehaviour>();
        }
    }    

    public override float getMinWalkingSpeed()
    {
        // Queueing guests walk at least 1.75× the base minimum speed.
        return base.getMinWalkingSpeed() * 1.75f;
    }

    public override string getDescription()
    {
        // Requires StationController and its attraction to be set.
        return I18N.GetString("Queueing for {0} since {1}", StationController.getAttraction().getCustomizedColorizedName(), TextUtility.formatTime(ParkInfo.ParkTime - startedQueueingAt));
    }
    
    public override string getGeneralBehaviourDescription()
    {
        return I18N.GetString("Queueing for {0}", StationController.getAttraction().getCustomizedColorizedName());
    }

    public override float getTickDelta()
    {
        // The behaviour ticks every 1/8 of a second.
        return 1f / 8f;
    }
}
