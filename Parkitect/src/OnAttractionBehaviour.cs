/*
 * Handles a guest riding an attraction. Initialize registers the guest as a rider and turns the
 * ride's ratings and duration into per-second happiness and nausea rates. Each tick measures the
 * seat's speed from its change in position, applies those rates only while moving, plays cheers
 * and screams on fast or downward stretches, and raises complaint thoughts once the ride runs
 * longer than acceptable. lastPos is shared by tick, isExciting and the speed helper, and is
 * refreshed at the end of every tick. Leaving the behaviour stands the guest up and resets arms,
 * mouth, head look and driving speed.
 */
using UnityEngine;

public class OnAttractionBehaviour : PersonBehaviour  {
    
    [System.NonSerialized]
    [SerializedReference]
    public Attraction attraction;
    
    /// <summary>
    /// Seconds. 180 is the floor for the complaint countdown. 480 is the acceptable ride time when
    /// the duration is unknown or outdated, and the cap for rides that are neither flat rides nor
    /// boat rides.
    /// </summary>
    private const float minAcceptableTimeOnAttraction = 180f;
    private const float maxAcceptableTimeOnAttraction = 8f * 60f;

    /// <summary>
    /// Park time at boarding. It is written only on a fresh start, so a loaded game keeps the
    /// original boarding time for the overtime check.
    /// </summary>
    [Serialized]
    private int enteredAttractionTime;
    
    /// <summary>
    /// Seconds left of the current cheer. While above zero, arms are up and the mouth is locked to
    /// shouting.
    /// </summary>
    private float cheeringCountdown;
    /// <summary>
    /// Pause before another cheer may start. It only counts down while no cheer is active.
    /// </summary>
    private float cheeringCooldown;
    /// <summary>
    /// Seat position at the end of the previous tick, which getCurrentVelocityInKMH measures
    /// against.
    /// </summary>
    private Vector3 lastPos;
    /// <summary>
    /// Per-second rates fixed in Initialize, so changes to the ride's ratings during the ride have
    /// no effect on them.
    /// </summary>
    private float deltaHappiness;
    private float deltaNausea;
    
    [Serialized]
    private float negativeDurationThoughtCountdown;
    [Serialized]
    private int negativeDurationThoughtCount;
    
    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        // Without an attraction or a seat, the guest is moved to a valid spot and the base
        // onChangeToThisBehaviour is not called.
        if (attraction == null)
        {
            UnityEngine.Debug.LogWarning("No Attraction assigned!");
            person.teleportToValidPosition();
            return;
        }

        if (person.SittingOn == null)
        {
            UnityEngine.Debug.LogWarning("Person is on Attraction, but has no Seat!");
            person.teleportToValidPosition();
            return;
        }
        
        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized) {
        base.Initialize(isDeserialized);
        
        if (!isDeserialized) {
            enteredAttractionTime = ParkInfo.ParkTime;
        }
        
        attraction.addGuestOnRide((Guest) person);
        
        var attractionDuration = attraction.duration;
        // A duration of zero or less means the ride has no fixed length. 90 s is used instead so
        // the per-second rates stay finite.
        if (attractionDuration <= 0f)
        {
            attractionDuration = 90f;
        }
        
        // Total happiness over the ride equals the excitement rating, scaled from half to full by
        // the intensity match. Example: excitement 6, match 0.5 gives Lerp 0.75, and over a
        // duration of 90 that is 6 × 0.75 / 90 = 0.05 per second.
        deltaHappiness = attraction.getExcitementRating() * Mathf.Lerp(0.5f, 1f, attraction.calculateIntensityBracketMatch(person)) / attractionDuration;
        deltaNausea = person.getNauseaProducedFromNauseaRating(attraction.getNauseaRating()) / attractionDuration;

        // Seeds lastPos so the first tick's speed is not measured against a stale position.
        lastPos = person.SittingOn.cachedTransform.position;
        
        (person as Guest).OnEnterAttraction.raise(attraction);
        
        if (attraction.isScenicRide) {
            ExecuteOnMainThread.add<ActionStartHeadLook>().set(person);
        }

        cheeringCountdown = 0;
        
        negativeDurationThoughtCountdown = 0f;
        negativeDurationThoughtCount = 0;
    }

    public override void tick(float deltaTime) {
        base.tick(deltaTime);

        // Cheering happens only on non-scenic rides that allow raised arms or screams, and only
        // while the guest is visible.
        if ((attraction.guestsCanRaiseArms || attraction.guestsCanScream) && !attraction.isScenicRide && person.isVisible) 
        {
            if (cheeringCountdown <= 0f) 
            {
                cheeringCooldown -= deltaTime;
                
                // Checked on one frame in 60, staggered per person by decisionFrameOffset, and
                // only once the cooldown has run out and the ride is exciting.
                if (cheeringCooldown <= 0f && (ThreadTime.frameCount + person.decisionFrameOffset) % 60 == 0 && isExciting(deltaTime)) {
                    
                    float bracketMatch = attraction.calculateIntensityBracketMatch(person);
                    
                    if (RandomGenerator.value < bracketMatch) {
                        // A better intensity match makes a cheer likelier and allows it to last
                        // longer. With a match of 0.8 there is an 80% chance, and the cheer lasts
                        // 0.5 to 8 s.
                        cheeringCountdown = RandomGenerator.Range(0.05f, bracketMatch) * 10;

                        if (attraction.guestsCanRaiseArms) {
                            ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, true);
                        }
                        person.lockMouthTo(PeopleFaceMaterialManager.MouthType.SHOUTING);

                        // A quarter of cheers also request a scream from the park's scream
                        // controller.
                        if (RandomGenerator.value < 0.25f) {
                            gameController.park.rideScreamsController.addNoiseRequest(person, person.voiceContainer.scream);
                        }
                    }
                }
            } 
            else 
            {
                cheeringCountdown -= deltaTime;
                
                // When the cheer runs out, arms drop, the mouth unlocks and a 2 to 10 s cooldown
                // starts.
                if (cheeringCountdown <= 0f) {
                    ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, false);
                    person.unlockMouth();
                    cheeringCooldown = RandomGenerator.Range(2f, 10f);
                }   
            }
        }

        // Above 0.5 km/h counts as moving. A stationary ride adds no nausea and does not change
        // happiness or immersion.
        var isMoving = getCurrentVelocityInKMH(deltaTime) > 0.5f;
        
        // Flat rides allow 1.2× their duration and boat rides 2×. Other rides allow 1.2×, capped
        // at 480. Example: a 500 s coaster gives min(600, 480) = 480. With an unknown duration or
        // outdated stats, 480 is used.
        var acceptableTimeOnAttraction = maxAcceptableTimeOnAttraction;
        if (attraction.duration > 0f && !attraction.statsAreOutdated) {
            if (attraction is FlatRide) {
                acceptableTimeOnAttraction = attraction.duration * 1.2f;
            } else if (attraction is BoatRide) {
                acceptableTimeOnAttraction = attraction.duration * 2f;
            } else {
                acceptableTimeOnAttraction = Mathf.Min(attraction.duration * 1.2f, acceptableTimeOnAttraction);
            }
        }

        // Nausea builds while moving, unless the ride is broken for some reason other than a
        // control failure.
        if (isMoving && (!attraction.isBroken() || attraction.isBroken(Attraction.BreakReason.CONTROL_FAILURE))) {
            person.Nausea += deltaNausea * deltaTime;
        }
        
        if (isMoving && !attraction.isBroken()) {
            var attractionDuration = attraction.duration;
            if (attractionDuration <= 0f) {
                // can go as fast or slow as it wants -> override is necessary
                attractionDuration = 90f; // which is when it should roughly happen
            }
            
            var timeSpentOnAttraction = acceptableTimeOnAttraction * person.getPatienceMultiplicator();
            
            // The full happiness rate applies until the ride time reaches the patience-scaled
            // limit. Between 1× and 1.2× that limit, the rate blends toward −1/300 per second.
            // Example: with a limit of 100 s, at 110 s the rate is halfway between the two.
            var happinessModifier = Mathf.Lerp(deltaHappiness, -1f / (5 * 60), Mathf.InverseLerp(timeSpentOnAttraction, timeSpentOnAttraction * 1.2f, ParkInfo.ParkTime - enteredAttractionTime));

            person.Happiness += happinessModifier * deltaTime;

            // Immersion drifts toward the ride's decoration score, faster for guests more
            // interested in scenery and on shorter rides.
            person.Immersion = Mathf.Lerp(person.Immersion, attraction.getDecoResultScore(), deltaTime / attractionDuration * person.InterestedInScenery);
        }

        if (attraction is TransportRide) {
            // Riding a transport ride lowers tiredness by 1/180 per second.
            person.Tiredness += deltaTime * (-1f / 90f) * 0.5f;
        }
        
        
        // The countdown re-arms after each expiry at max(180, acceptable time) × 1 to 1.25,
        // depending on Patience. Example: acceptable 216 and Patience 1 give 270 s. The first
        // expiry produces a neutral thought and every later one an angry thought.
        if (negativeDurationThoughtCountdown <= 0f) {
            negativeDurationThoughtCountdown = Mathf.Max(minAcceptableTimeOnAttraction, acceptableTimeOnAttraction) * Mathf.Lerp(1f, 1.25f, person.Patience);
        }
        negativeDurationThoughtCountdown -= deltaTime;
        if (negativeDurationThoughtCountdown < 0) {
            if (negativeDurationThoughtCount == 0) {
                person.think(new Thought(I18N.GetString("{0} is taking forever...", attraction.getCustomizedColorizedName()), Thought.Emotion.NEUTRAL, attraction));
            } else {
                person.think(new Thought(I18N.GetString("I want to get off {0}!", attraction.getCustomizedColorizedName()), Thought.Emotion.ANGRY, attraction));
            }
            
            ++negativeDurationThoughtCount;
        }
        
        // Must come after every speed reading in this tick, so that the next tick measures one
        // tick's movement.
        lastPos = person.SittingOn.cachedTransform.position;
    }


    // Regenerate last pos when visible to avoid some big headlooks happening when rotating
    private void OnBecameVisible() {
        lastPos = person.SittingOn.cachedTransform.position;
    }

    public override void onChangeAwayFromThisBehaviour() {
        base.onChangeAwayFromThisBehaviour();

        person.standUp();

        // The exit hook runs only when an attraction is set. Head look is stopped for scenic rides
        // and also whenever the attraction is null.
        if(attraction != null)
        (person as Guest).onExitAttraction(attraction);

        if (attraction == null || attraction.isScenicRide) {
            ExecuteOnMainThread.add<ActionStopHeadLook>().set(person);
        }
        
        person.cullOffscreenAnimation = true;  
        
        // Restores the animator defaults that riding may have changed, so the guest does not walk
        // off with arms raised or a shouting mouth.
        ExecuteOnMainThread.add<ActionSetAnimatorFloat>().set(person.animator, Person.animationParamDrivingSpeed, 1f); // default driving speed
        ExecuteOnMainThread.add<ActionSetAnimatorBool>().set(person.animator, Person.animationParamIsArmsRaised, false);
        person.unlockMouth();
    }

    private bool isExciting(float deltaTime) {
        if (attraction.isBroken()) {
            return false;
        }
        
        float currentVelocityInKMH = getCurrentVelocityInKMH(deltaTime);

        // A seat whose forward vector points below the horizon counts as exciting above 15 km/h.
        // Any direction counts above 30 km/h. A broken ride never does.
        if (UnityEngine.Vector3.Dot(person.SittingOn.cachedTransform.forward, UnityEngine.Vector3.down) > 0f && currentVelocityInKMH > 15f) {
            return true;
        }

        return currentVelocityInKMH > 30f;
    }

    private float getCurrentVelocityInKMH(float deltaTime) {
        // Seat displacement since lastPos, divided by deltaTime, then multiplied by 3 and 3.6.
        // Example: 1 unit in 0.1 s gives 10 × 3 × 3.6 = 108 km/h.
        return (person.SittingOn.cachedTransform.position - lastPos).magnitude / deltaTime * 3f /*units per meter*/ * 3.6f /*meter per second to km per hour*/;
    }

    public override bool canPoseArms() {
        return attraction.guestsCanRaiseArms;
    }

    public override string getDescription()
    {
        return I18N.GetString("On {0}", attraction.getCustomizedColorizedName());
    }
}
