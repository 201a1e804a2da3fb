/*
 * Models a park visitor on top of Person: it decides whether they get in, what they feel while
 * walking, which plan they start next, and when and why they leave. Initialize and eventStart set
 * up a new or loaded guest and register it with the park when it is IN_PARK. onReachedNewBlock
 * runs once per tile for dirt, scenery, vandalism, the entrance gate and voice sounds, while tick
 * handles timers, umbrellas and vomiting. wantsToLeavePark records a leaveReason that onLeavePark
 * later reads when it reports ratings to ParkInfo.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class Guest : Person
{
    /// <summary>
    /// Why the guest decided to go. wantsToLeavePark and onReachedNewBlock set it, and
    /// getExperiencesRating returns 0 for ANGRY and TRASH. It is saved only when it is not NONE.
    /// </summary>
    private enum LeaveReason
    {
        NONE,
        TIRED,
        TRASH,
        TIME,
        BANNED,
        CLOSING,
        NOTHING_INTERESTING,
        MONEY,
        ANGRY
    }

    /// <summary>
    /// Moves from ENTERING_PARK to IN_PARK in onEnterPark and from IN_PARK to LEFT_PARK in
    /// onLeavePark. A guest turned away at the gate for money or price jumps straight from
    /// ENTERING_PARK to LEFT_PARK.
    /// </summary>
    public enum VisitingState
    {
        ENTERING_PARK,
        IN_PARK,
        LEFT_PARK
    }

    /// <summary>
    /// Window in park time after leaving a scenic ride during which triggerLongTermPlan quadruples
    /// the chance that a guest without a map starts a plan.
    /// </summary>
    private const int scenicRideLongTermPlanStartDurationBoost = 60;
    /// <summary>
    /// Base for the dirt complaint threshold. Lerped by Tidiness, it runs from 3.75 at Tidiness 0
    /// down to 2.5 at Tidiness 1, so tidier guests complain sooner.
    /// </summary>
    private const float tooMuchDirtThreshold = 2.5f;
    /// <summary>
    /// Base for the vandalism complaint threshold, lerped by Tidiness in the same way as the dirt
    /// threshold (3.75 down to 2.5).
    /// </summary>
    private const float tooMuchVandalismThreshold = 2.5f;
    /// <summary>
    /// Both Immersion and the tile's decoScore must exceed this for the random amazing-scenery
    /// thought.
    /// </summary>
    private const float amazingDecorationThreshold = 0.65f;
    /// <summary>
    /// Immersion must drop below this, on a tile with negative decoration, before the ugly-area
    /// thought can fire.
    /// </summary>
    private const float uglyDecorationThreshold = (-0.5f);

    /// <summary>
    /// Together with the max below, bounds the random gap between voice sounds. Initialize draws
    /// the first gap from 0 up to the max so new guests don't all speak at once.
    /// </summary>
    private const float minVoiceTriggerCooldown = 10f;
    private const float maxVoiceTriggerCooldown = 45f;

    [NonSerialized]
    [Serialized] public float dirtEncountered;
    /// <summary>
    /// Not a true average: it grows by each dirty tile's dirt and is multiplied by 0.75 on each
    /// clean tile, so only dirty stretches cross the threshold. For example, three tiles in a row
    /// with 1.0 dirt give 3.0, which is above 2.5.
    /// </summary>
    private float dirtRunningAverage;
    [NonSerialized]
    [Serialized] public float decorationEncountered;
    [NonSerialized]
    public float vandalismRunningAverage;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    private int lastMoneySpentTime;
    /// <summary>
    /// tick resets this to now while Tiredness is below the tired threshold, so now minus this is
    /// how long the guest has been tired without a break.
    /// </summary>
    [Serialized]
    private int tiredStartTime;
    /// <summary>
    /// tick resets this to now while Happiness is above the angry threshold, so now minus this is
    /// how long the guest has been angry without a break.
    /// </summary>
    [Serialized]
    private int angryStartTime;
    /// <summary>
    /// Park time of the last attraction exit. It feeds the NOTHING_INTERESTING check and
    /// getTimeSinceLastRideVisit.
    /// </summary>
    [Serialized]
    private int lastRideLeaveTime;

    [NonSerialized]
    [Serialized]
    public VisitingState visitingState;

    /// <summary>
    /// True while the left hand holds an Umbrella. It is kept in step by onChangeCarriedItem, not
    /// by decideOpenCloseUmbrella.
    /// </summary>
    private bool umbrellaOpened;

    /// <summary>
    /// Countdown until the next vomit check. It shrinks only while roaming and is redrawn by
    /// setPukeCountdown.
    /// </summary>
    private float pukeCountdown;

    [NonSerialized]
    public float lastEntertainedTime;
    [NonSerialized]
    public float entertainerInfluence;
    [NonSerialized]
    public float lastEntertainerInfluenceTime;

    /// <summary>
    /// Raised by setFavoriteAttraction after both favourite fields have been written.
    /// </summary>
    public MainThreadEvent OnFavoriteAttractionChanged = new MainThreadEvent();
    /// <summary>
    /// Subscribed to onEnterAttraction in Initialize, which hides carried items while riding.
    /// </summary>
    public MainThreadEvent<Attraction> OnEnterAttraction = new MainThreadEvent<Attraction>();

    private int lastScenicRideLeaveTime;
    /// <summary>
    /// Absolute time, compared against ThreadTime.time in onReachedNewBlock. After each check it
    /// moves forward by 10 to 45 seconds.
    /// </summary>
    private float nextVoiceTriggerCooldown;

    /// <summary>
    /// Written by decideOpenCloseUmbrella. In tick, a guest without an umbrella standing where this
    /// is false in the rain gets a happiness change.
    /// </summary>
    private bool currentBlockIsCovered;

    [Serialized]
    [DontSerializeIfValue(LeaveReason.NONE)]
    private LeaveReason leaveReason = LeaveReason.NONE;

    [Serialized]
    [DontSerializeIfValue(false)]
    public bool noCashMachineFound;

    [Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	private float parkEntranceFeePaid = -1f;

    [Serialized] 
    public int tilesWalked { get; private set; }
    [Serialized]
    public int guestNumber { get; private set; }

    [SerializedReference]
    public Attraction favoriteAttraction { get; private set; }
    [Serialized]
    public float favoriteAttractionSatisfaction { get; private set; }
    [Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public float moneySpent { get; private set; }

    /// <summary>
    /// Changed only through setIsBanned, which also restarts the long term plan.
    /// </summary>
    public bool isBanned { get; private set; }
    /// <summary>
    /// Set when a ParkMap is attached. Without a map, triggerLongTermPlan starts plans only by
    /// chance.
    /// </summary>
    public bool ownsParkMap { get; private set; }
    /// <summary>
    /// Set when an Umbrella is attached. It makes tick re-check the umbrella every 40 ticks and
    /// spares the guest the rain happiness change.
    /// </summary>
    public bool ownsUmbrella { get; private set; }

    [Serialized]
    [DontSerializeIfValue(false)]
    public bool wantsToLeave { get; private set; }

    [NonSerialized] 
    public static readonly int animationVomit = Animator.StringToHash("Base Layer.Vomit");
    [NonSerialized] 
    public static readonly int animationVomitViolent = Animator.StringToHash("Base Layer.VomitViolent");
    [NonSerialized] 
    public static readonly int animationTakePhoto = Animator.StringToHash("Base Layer.TakePhoto");
    [NonSerialized] 
    public static readonly int animationTagVomitting = Animator.StringToHash("Vomitting");
    [NonSerialized] 
    public static readonly int animationParamOwnsMap = Animator.StringToHash("OwnsMap");
    [NonSerialized] 
    public static readonly int animationSmash = Animator.StringToHash("Base Layer.Smash");
    [NonSerialized] 
    public static readonly int animationActingInnocent = Animator.StringToHash("Base Layer.ActingInnocent");
    [NonSerialized] 
    public static readonly int animationParamIsActingInnocent = Animator.StringToHash("IsActingInnocent");

    /// <summary>
    /// Bone that back-slot items are parented to in setBackItem. Its name is added to
    /// getExposedTransforms.
    /// </summary>
    public Transform spine;

    /// <summary>
    /// Raised from OnVomit and OnSmashEvent, which the animation calls at the matching frame.
    /// </summary>
    public event AnimationEventHandler OnVomitAnimationEvent;
    public event AnimationEventHandler OnSmashAnimationEvent;

    /// <summary>
    /// Runs for both new and loaded guests. The event hookup and voice timer are set every time,
    /// while timers, the backpack and the guest-added event only apply to freshly spawned guests
    /// (isDeserialized false).
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        OnEnterAttraction.mainThreadEvent += onEnterAttraction;

        nextVoiceTriggerCooldown = Time.time + RandomGenerator.Range(0f, Guest.maxVoiceTriggerCooldown);

        if (!isDeserialized)
        {
            // All four leave timers start now, so the "spent nothing lately", "no rides lately",
            // tired and angry checks don't fire on arrival.
            lastMoneySpentTime = ParkInfo.ParkTime;
            lastRideLeaveTime = ParkInfo.ParkTime;
            angryStartTime = ParkInfo.ParkTime;
            tiredStartTime = ParkInfo.ParkTime;

            // A backpack is added with chance 1 in 4. Of those, half get Home, and the other half
            // split 1 in 5 Puglie and 4 in 5 Park, so Home is 12.5%, Park 10% and Puglie 2.5% of
            // all new guests.
            if (RandomGenerator.Range(0, 4) == 0 && !isInInventory<Backpack>())
            {
                Prefabs backpackPrefab = Prefabs.BackpackHome;
                if (RandomGenerator.Range(0, 2) == 0)
                {
                    if (RandomGenerator.Range(0, 5) == 0)
                    {
                        backpackPrefab = Prefabs.BackpackPuglie;
                    }
                    else
                    {
                        backpackPrefab = Prefabs.BackpackPark;
                    }
                }

                Backpack backpack = AssetManager.Instance.instantiatePrefab<Backpack>(backpackPrefab);
                backpack.Initialize();
                addToInventory(backpack);
            }
            
            EventManager.Instance.RaiseOnGuestAdded(this);
        }

        // A guest already inside (for example when loaded) is re-registered with the park and gets
        // a first vomit countdown.
        if (visitingState == VisitingState.IN_PARK)
        {
            gameController.park.addGuest(this);
            setPukeCountdown();
        }
    }

    /// <summary>
    /// Runs after the guest is placed. It repairs positions off the terrain, infers visitingState
    /// for saves below version 15, and lets a new guest spawned on owned land enter directly
    /// through onEnterPark, bypassing the gate's closed, ban, money and price checks.
    /// </summary>
    public override void eventStart()
	{
		base.eventStart ();

	    LandPatch landPatch = gameController.park.getTerrain(cachedTransform.position);
        if (landPatch == null)
	    {
		    // The guest is moved onto valid terrain and the land patch is looked up again, so the
		    // ownership checks below work on a real patch.
		    Debug.LogError("Got a guest outside the terrain bounds for some reason! " + cachedTransform.position + ". Clamping to valid position.", gameObject);

	        cachedTransform.position = gameController.park.clampToValidPosition(cachedTransform.position, 0f);
	        landPatch = gameController.park.getTerrain(cachedTransform.position);
	    }

        if (deserializedFromContext != null && deserializedFromContext.header.savegameVersion < 15) 
		{
			// Some old compatibility code to figure out the visitingState
			if (landPatch != null && landPatch.Ownership == LandPatch.OwnershipState.OWNED)
			{
				// With the rule below, a guest on owned land counts as inside and one elsewhere
				// with parkEnterTime > 0 counts as departed; anyone else keeps the loaded state.
				visitingState = VisitingState.IN_PARK;
			}
            else if (parkEnterTime > 0)
			{
				visitingState = VisitingState.LEFT_PARK;
			}

            if (visitingState == VisitingState.IN_PARK)
			{
				gameController.park.addGuest(this);
            }
        } 

        if (!isDeserialized) 
        {
            if (landPatch != null && landPatch.Ownership == LandPatch.OwnershipState.OWNED)
			{
				onEnterPark();
			}

			if (visitingState == VisitingState.IN_PARK)
			{
				gameController.park.addGuest(this);
			}
        }
	}

    /// <summary>
    /// Favorite guests and those with experience notifications enabled are queued as returning
    /// guests when removed, so they can come back later.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();

        EventManager.Instance.RaiseOnGuestRemoved(this);

        if (isFavorite || triggerExperienceNotifications)
        {
            gameController.park.returningGuests.addReturningGuest(this);
        }
    }

    /// <summary>
    /// Calls getBehaviour once per behaviour type a guest needs. The returned instances are
    /// discarded, so only the effect of the lookup itself is relied on here.
    /// </summary>
    protected override void setupRequiredBehaviours()
    {
        getBehaviour<UseToiletBehaviour>();
        getBehaviour<UseFirstAidRoomBehaviour>();
        getBehaviour<QueueingBehaviour>();
        getBehaviour<BuyProductBehaviour>();
        getBehaviour<ThrowAwayTrashBehaviour>();
        getBehaviour<UseCashMachineBehaviour>();
        getBehaviour<VandalizePathAttachmentBehaviour>();
        getBehaviour<VomitBehaviour>();
    }

    protected override List<string> getExposedTransforms()
    {
        List<string> transforms = base.getExposedTransforms();
        // Exposes the spine so back items can be attached to it by name.
        transforms.Add(spine.name);
        return transforms;
    }

    /// <summary>
    /// Neither flag is cleared here. The map flag also drives the animator's OwnsMap parameter.
    /// </summary>
    public override void attachInventoryItem(Item inventoryItem)
    {
        base.attachInventoryItem(inventoryItem);

        if (inventoryItem is ParkMap)
        {
            ownsParkMap = true;
            animator.SetBool(Guest.animationParamOwnsMap, ownsParkMap);
        }
        else if (inventoryItem is Umbrella)
        {
            ownsUmbrella = true;
        }
    }

    public override void makePurchase(MonthlyTransactions.Transaction transaction, float cost)
    {
        base.makePurchase(transaction, cost);

        // Entrance fees and attraction purchases both go through here, so moneySpent and
        // lastMoneySpentTime cover all spending.
        moneySpent += cost;
        lastMoneySpentTime = ParkInfo.ParkTime;
    }

    /// <summary>
    /// Checks run in order and the first true one wins, setting leaveReason and usually adding a
    /// thought as side effects, so each call that returns true can produce a new thought. LEFT_PARK
    /// always wants out, the leave cooldown blocks everything after it, and canLeavePark gates the
    /// reasons that follow.
    /// </summary>
    public bool wantsToLeavePark()
    {
        if (visitingState == VisitingState.LEFT_PARK)
        {
            return true;
        }

        if (hasCooldownOn(COOLDOWN_LEAVE_PARK))
        {
            return false;
        }

        if (wantsToLeave)
        {
            return true;
        }

        if (!canLeavePark())
        {
            return false;
        }

        if (isBanned)
        {
            leaveReason = LeaveReason.BANNED;
            think(new Thought(I18N.GetString("I'm banned!"), Thought.Emotion.ANGRY));
            return true;
        }

        if (gameController.park.isClosedSendGuestsHome())
        {
            leaveReason = LeaveReason.CLOSING;
            think(new Thought(I18N.GetString("Oh, looks like the park is closing!"), Thought.Emotion.NEUTRAL, gameController.park));
            return true;
        }

        // Every lerp is 1.0 at its midpoint: with Patience, Happiness and Immersion at 0.5, 15
        // attractions and a rating of 1, this gives 5760. A rating of 0 gives 864, which the Max
        // clamps to 900.
        float maxParkTime = Mathf.Max(900f, 
                                      5760f 
                                      * Mathf.Lerp(0.75f, 1.25f, Patience) 
                                      * Mathf.Lerp(0.75f, 1.25f, Happiness) 
                                      * Mathf.Lerp(0.75f, 1.25f, Immersion) 
                                      * Mathf.Lerp(0.75f, 1.25f, Mathf.InverseLerp(5f, 25f, (float)gameController.park.getAttractions().Count))
                                      * Mathf.Lerp(0.15f, 1f, gameController.park.parkInfo.getOverallRating()));

        if (getTimeSpentInPark() > maxParkTime)
        {
            // The Max avoids dividing by zero when maxGuestCount is 0. For example, 300 guests of
            // 600 gives 0.5, cubed to a 0.125 chance per call, so overstayers in a quiet park
            // rarely leave for time.
            float parkCapacity = (float) gameController.park.getGuestCount() / (float) Mathf.Max(1, gameController.park.maxGuestCount);

            if (RandomGenerator.value < Mathf.Pow(parkCapacity, 3))
            {
                leaveReason = LeaveReason.TIME;
                think(new Thought(I18N.GetString("Time to go home!"), Thought.Emotion.NEUTRAL));
                return true;
            }
        }

        int worldTime = ParkInfo.ParkTime;

        // Only guests below half happiness check this. It fires after 600 to 750 park time without
        // spending or 1080 to 1350 without a ride, depending on Patience.
        if (Happiness < 0.5f)
        {
            if (worldTime - lastMoneySpentTime > 600f * Mathf.Lerp(1f, 1.25f, Patience) ||
                worldTime - lastRideLeaveTime > 1080f * Mathf.Lerp(1f, 1.25f, Patience))
            {
                leaveReason = LeaveReason.NOTHING_INTERESTING;
                think(new Thought(I18N.GetString("I guess I've seen everything there is to see? Time to go home!"), Thought.Emotion.NEUTRAL, gameController.park));
                return true;
            }
        }

        // After the guest has needed more money, calculateNeedForMoreMoney returns 0 only when
        // Money plus moneySpent is over the limit, so this also catches guests who can't be topped
        // up further.
        if (moneySpent > getMoneyLimit() || (neededMoreMoneyTimes > 0 && calculateNeedForMoreMoney() == 0f) || noCashMachineFound)
        {
            leaveReason = LeaveReason.MONEY;

            if (!noCashMachineFound)
            {
                think(new Thought(I18N.GetString("I should go home or I'll go broke!"), Thought.Emotion.NEUTRAL));
            }
            return true;
        }

        // Fires after 420 to 525 park time of unbroken tiredness, longer for patient guests.
        if (worldTime - tiredStartTime > 420f * Mathf.Lerp(1f, 1.25f, Patience))
        {
            leaveReason = LeaveReason.TIRED;
	        think(new Thought(I18N.GetString("I'm so tired, I just want to go home..."),
		        Thought.Emotion.SAD, gameController.park));
            return true;
        }

        // Fires after 240 to 300 park time of unbroken anger, so anger ends a visit sooner than
        // tiredness.
        if (worldTime - angryStartTime > 240f * Mathf.Lerp(1f, 1.25f, Patience))
        {
            leaveReason = LeaveReason.ANGRY;
	        think(new Thought(I18N.GetString("Alright, I've really had enough of this park!"), Thought.Emotion.ANGRY, gameController.park));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing unless the guest is IN_PARK, so repeat calls are harmless. Banned guests skip
    /// every rating and average but are still marked LEFT_PARK and removed.
    /// </summary>
    public override void onLeavePark()
    {
        if (visitingState != VisitingState.IN_PARK)
        {
            return;
        }

        if (!isBanned)
        {
            float cleanlinessRating = getCleanlinessRating();
            float priceSatisfactionRating = getPriceSatisfactionRating();
            float experiencesRating = getExperiencesRating();
            float decorationRating = getDecorationRating();

            List<Experience> experiences = experienceLog.getExperiences();

            // ridesVisited counts every attraction entry, transport included. actualRidesVisited
            // leaves out TransportRide, and if it is zero the experience rating is forced to 0
            // even when thoughts were positive.
            int ridesVisited = 0;
            int actualRidesVisited = 0;
            for (int i = 0; i < experiences.Count; i++)
            {
                EnteredAttractionExperience entered = experiences[i] as EnteredAttractionExperience;
                if (entered != null)
                {
                    ridesVisited++;
                    if (!(entered.getAttraction() is TransportRide))
                    {
                        actualRidesVisited++;
                    }
                }
            }

            Thought noInterestingThought = null;

            if (actualRidesVisited <= 0)
            {
                experiencesRating = 0f;
                noInterestingThought = new Thought(I18N.GetString("I haven't been able to find any rides that interest me!"), Thought.Emotion.SAD);
            }

            gameController.park.parkInfo.rateExperiences(experiencesRating);
            gameController.park.parkInfo.ratePriceSatisfaction(priceSatisfactionRating);

            // Reported in park-time units from parkEnterTime to now.
            gameController.park.parkInfo.addTimeInParkToAverage(ParkInfo.ParkTime - parkEnterTime);
            gameController.park.parkInfo.addMoneySpentToAverage(moneySpent);
            gameController.park.parkInfo.addRidesVisitedToAverage(ridesVisited);
            gameController.park.parkInfo.addFoodConsumedToAverage(FoodConsumed);

            EventManager.Instance.RaiseOnParkRatingChanged();
            GameController.Instance.park.parkInfo.addParkRatingThought(this, cleanlinessRating, priceSatisfactionRating, experiencesRating, decorationRating);

            // The combined rating doubles as the chance to return. For example, 0.6 gives a 60%
            // chance to be added to returningGuests.
            float totalFeelingOfWay = ParkInfo.calculateOverallRating(priceSatisfactionRating, experiencesRating, decorationRating, cleanlinessRating,
                Happiness, Tiredness, Hunger, Thirst);

            if (RandomGenerator.value < totalFeelingOfWay)
            {
                gameController.park.returningGuests.addReturningGuest(this);
            }

            // The great-time thought only replaces a missing thought, so a guest who found no
            // rides never says it.
            if (totalFeelingOfWay > 0.75f && noInterestingThought == null)
            {
                noInterestingThought = new Thought(I18N.GetString("I had a great time!"), Thought.Emotion.HAPPY);
            }

            if (noInterestingThought != null)
            {
                think(noInterestingThought);
            }
        }

        visitingState = VisitingState.LEFT_PARK;
        gameController.park.removeGuest(this);
        experienceLog.addExperience(new LeftParkExperience(cachedTransform.position));
    }

    /// <summary>
    /// Counts entries, not distinct attractions, so riding the same attraction three times counts
    /// 3. Transport rides are included.
    /// </summary>
    public int getAttractionsVisitedCount()
    {
        List<Experience> experiences = experienceLog.getExperiences();
        int count = 0;
        for (int i = 0; i < experiences.Count; i++)
        {
            if (experiences[i] is EnteredAttractionExperience)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts each BoughtProductExperience entry, so repeat purchases each add one.
    /// </summary>
    public int getProductsBoughtCount()
    {
        List<Experience> experiences = experienceLog.getExperiences();
        int count = 0;
        for (int i = 0; i < experiences.Count; i++)
        {
            if (experiences[i] is BoughtProductExperience)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Uses the share of positive thoughts. For example, 6 positive and 2 negative give 0.75, and
    /// no thoughts at all give a neutral 0.5.
    /// </summary>
    public float getExperiencesRating()
    {
        if (isBanned || leaveReason == LeaveReason.ANGRY || leaveReason == LeaveReason.TRASH)
        {
            return 0f;
        }

        int totalThoughts = positiveThoughtsCount + negativeThoughtsCount;
        float rating = 0.5f;
        if (totalThoughts > 0)
        {
            rating = (float)positiveThoughtsCount / (float)totalThoughts;
        }

        return rating;
    }

    /// <summary>
    /// Averages dirt per 7 tiles. For example, 21 tiles make 3 blocks, and dirtEncountered 1.5
    /// gives 1 - 0.5 = 0.5. Under 7 tiles the rating stays at 0.5, and heavy dirt clamps at 0.
    /// </summary>
    public float getCleanlinessRating()
    {
        float rating = 0.5f;

        int blocksWalked = this.tilesWalked / 7;
        if (blocksWalked > 0)
        {
            rating = Mathf.Clamp01(1f - (dirtEncountered / blocksWalked));
        }

        return rating;
    }

    /// <summary>
    /// Averages decoration per 8 tiles and maps the result from -1..1 to 0..1. For example, 16
    /// tiles with decorationEncountered 1.0 give an average of 0.5 and a rating of 0.75. Under 8
    /// tiles the rating is 0, not neutral.
    /// </summary>
    public float getDecorationRating()
    {
        float rating = 0f;

        int blocksWalked = tilesWalked / 8;
        if (blocksWalked > 0)
        {
            rating = Mathf.Clamp01((decorationEncountered / blocksWalked + 1f) / 2f);
        }

        return rating;
    }

    /// <summary>
    /// Plain average of the stored satisfaction values, or 0.5 with none recorded.
    /// </summary>
    public float getPriceSatisfactionRating()
    {
        float rating = 0.5f;
        if (priceSatisfactionCount > 0)
        {
            rating = priceSatisfactionSum / priceSatisfactionCount;
        }

        return rating;
    }

    /// <summary>
    /// Numbers the guest as guests currently inside plus guests who have left, plus one.
    /// </summary>
    private void onEnterPark()
    {
        guestNumber = gameController.park.getGuests().Count + 1
        + gameController.park.parkInfo.guestsLeftCount;

        float entranceFee = gameController.park.parkInfo.parkEntranceFee;

        if (this.guestNumber == 1)
        {
            think(new Thought(I18N.GetString("I'm the first guest!"), Thought.Emotion.HAPPY));
        }
        else if (this.guestNumber == 50 || this.guestNumber == 100 || this.guestNumber == 250 || this.guestNumber % 500 == 0)
        {
            think(new Thought(I18N.GetString("I'm guest number {0}!", guestNumber), Thought.Emotion.HAPPY));
            entranceFee = 0;
        }

        // Runs even for a zero fee, so moneySpent and lastMoneySpentTime are updated for every
        // entry.
        makePurchase(MonthlyTransactions.Transaction.PARK_ADMISSION, entranceFee);
		parkEntranceFeePaid = entranceFee;
        
        parkEnterTime = ParkInfo.ParkTime;
        visitingState = VisitingState.IN_PARK;

        visits++;

        if (visits > 1)
        {
            think(new Thought(I18N.GetString("It's great to be here again!"), Thought.Emotion.HAPPY));
        }

        gameController.park.enter(this);
        experienceLog.addExperience(new EnteredParkExperience(cachedTransform.position));

        // Rates the fee actually paid, so a free milestone guest rates zero against the park's
        // value.
        ratePriceStatisfaction(parkEntranceFeePaid, gameController.park.calculateValueFor(this));
        
        // The ticket item is created on the main thread. addParkTicketItem depends on
        // parkEntranceFeePaid, which is set just above.
        ExecuteOnMainThread.add(addParkTicketItem);

        if (longTermPlan is EnterParkPlan)
        {
			// Guests often start a long term plan to go to California Scream, even before they have entered the park.
			// This feels odd for players. So when we enter the park, reset the Guest's longTermPlan
			// and have them first start their typical "First time in Park" behaviour.
			startLongTermPlan(null);
        }

        // A guest returning with a favorite heads straight for it if it can be reached, with
        // interest and distance limits ignored.
        if (favoriteAttraction != null)
        {
			float interest;
			Queue outTargetQueue;
	        bool unused;
	        
	        if (canHeadFor(favoriteAttraction, out interest, out outTargetQueue, out unused, true, true))
	        {
		        startLongTermPlan(new GoOnAttractionPlan(this, favoriteAttraction, true, true));
	        }
        }
    }

    /// <summary>
    /// Balloons and big worn items are hidden and both hands emptied while riding. The happiness at
    /// this point is stored so it can be compared with later changes.
    /// </summary>
    private void onEnterAttraction(Attraction attraction)
    {
        foreach (Balloon balloon in getFromInventory<Balloon>())
        {
            balloon.gameObject.SetActive(false);
        }

        hideBigEquippedItems();
        leftHand.dontCarryAnyItemInHand();
        rightHand.dontCarryAnyItemInHand();

        happinessBeforeEnteringAttraction = Happiness;
    }

    /// <summary>
    /// Undoes onEnterAttraction. A sick guest is not handed a consumable back, and the ride and
    /// money timers are refreshed for the leave checks.
    /// </summary>
    public void onExitAttraction(Attraction attraction)
    {
        foreach (Balloon balloon in getFromInventory<Balloon>())
        {
            balloon.gameObject.SetActive(true);
        }

        restoreBigEquippedItems();

        if (Nausea < nauseaThresholdIsSick)
        {
            // Puts the first ConsumableProduct from the inventory into the right hand.
            rightHand.ItemInHand = getFromInventoryFirst<ConsumableProduct>();
        }

        happinessBeforeEnteringAttraction = 0;
        lastRideLeaveTime = ParkInfo.ParkTime;
        if (attraction.isScenicRide)
        {
            lastScenicRideLeaveTime = ParkInfo.ParkTime;
        }
        if (attraction.entranceFee > 0f)
        {
            lastMoneySpentTime = ParkInfo.ParkTime;
        }
    }

    /// <summary>
    /// A head item hidden for rides would leave the head bare, so the hairstyle is switched on
    /// here. restoreBigEquippedItems sets it back according to dontHideHair.
    /// </summary>
    private void hideBigEquippedItems()
    {
        foreach (KeyValuePair<WearableProduct.BodyLocation, WearableProduct> equippedItemContainer in equippedItems)
        {
            if (equippedItemContainer.Value.hideOnRides)
            {
                equippedItemContainer.Value.hide(!isVisible);

                if (equippedItemContainer.Key == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
                {
                    hairstyleInstance.gameObject.SetActive(true);
                }
            }
        }
    }

    private void restoreBigEquippedItems()
    {
        foreach (KeyValuePair<WearableProduct.BodyLocation, WearableProduct> equippedItemContainer in equippedItems)
        {
            if (equippedItemContainer.Value.hideOnRides)
            {
                equippedItemContainer.Value.show();

                if (equippedItemContainer.Key == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
                {
                    hairstyleInstance.gameObject.SetActive(equippedItemContainer.Value.dontHideHair);
                }
            }
        }
    }

	/// <summary>
	/// Only does anything while a Cellphone is in the left hand. The sound needs the guest to be
	/// visible, but the flash animation plays either way.
	/// </summary>
	public void PhoneFlash()
	{
		if (leftHand.ItemInHand is Cellphone)
		{
			if (isVisible)
			{
				ActionPlaySoundFlat action = ExecuteOnMainThread.add<ActionPlaySoundFlat>();
				action.set(SoundAssetManager.Instance.guestTakePhoto, cachedTransform.linkedTransform);
			}

			((Cellphone) leftHand.ItemInHand).animateFlash();
		}
	}

    /// <summary>
    /// Called once per tile reached. The in-park path tile branch handles dirt, scenery, vandalism
    /// and ride watching, then the entrance gate, voices and umbrella opening follow.
    /// </summary>
    protected override void onReachedNewBlock()
    {
        base.onReachedNewBlock();

        tilesWalked++;

        if (currentBlock is Path && visitingState == VisitingState.IN_PARK)
        {
            Path pathBlock = (Path) currentBlock;

            float dirt = pathBlock.dirtCount;
            dirtEncountered += dirt;
            float decoration = pathBlock.decoScore;
            decorationEncountered += decoration;

            // Tidiness lowers the threshold, so tidier guests react to less dirt.
            float dirtThreshold = Mathf.Lerp(tooMuchDirtThreshold * 1.5f, tooMuchDirtThreshold, Tidiness);

            if (dirt > 0f)
            {
                dirtRunningAverage += dirt;
                // A complaint needs the built-up dirt over the threshold, a dirty tile, a 25% roll
                // and no 180-unit cooldown.
                if (dirtRunningAverage > dirtThreshold && RandomGenerator.value < 0.25f &&
                    pathBlock.isDirty() && !hasCooldownOn(COOLDOWN_TOO_MUCH_DIRT))
                {
                    think(new Thought(I18N.GetString("This path is really disgusting!"), Thought.Emotion.SAD, Thought.Emotion.SICK, gameController.park));

                    // Nausea grows by 5% of its current value, so a guest with zero nausea stays
                    // at zero.
                    Nausea += Nausea * 0.05f;
                    setCooldownOn(COOLDOWN_TOO_MUCH_DIRT, 180);
                }
            }
            else
            {
                dirtRunningAverage *= 0.75f;
            }

            // Leaving over filth needs double the threshold while the dirt complaint cooldown is
            // still running, meaning the guest complained within the last 180 units. It also needs
            // a roaming guest and a 66% roll, and has a 300-unit cooldown.
            if (currentBehaviour is RoamingBehaviour && dirtRunningAverage > dirtThreshold * 2f 
                                                     && RandomGenerator.value < 0.66f && hasCooldownOn(COOLDOWN_TOO_MUCH_DIRT) 
                                                     && !hasCooldownOn(COOLDOWN_TOO_MUCH_DIRT_LEAVE_PARK))
            {
                leaveReason = LeaveReason.TRASH;
                wantsToLeave = true;
                think(new Thought(I18N.GetString("I don't want to stay any longer in this filthy park!"), Thought.Emotion.ANGRY, gameController.park));

                setCooldownOn(COOLDOWN_TOO_MUCH_DIRT_LEAVE_PARK, 300);
            }

            // Immersion is a moving average pulled toward each tile's decoration. With
            // InterestedInScenery 0 the weight is 0.99: Immersion 0.2 on a 0.8 tile becomes 0.206.
            // Full scenery interest uses 0.98, and negative tiles raise the rate to 0.0105, so
            // ugly areas pull faster.
            float decreaseFactor = 0.01f;
            if (decoration < 0f)
            {
                decreaseFactor *= 1.05f;
            }
            float decreaseFactorInterest = Mathf.Lerp(1f - decreaseFactor, (1f - 2 * decreaseFactor), InterestedInScenery);
            Immersion = Immersion * decreaseFactorInterest + (decoration * (1f - decreaseFactorInterest));

            // && binds before ||: either Immersion and decoration are both above 0.65 with a 10%
            // roll, or a photo spot has both above 0.325 with a 30% roll. Both share the 600-unit
            // cooldown.
            if (Immersion > amazingDecorationThreshold && decoration > amazingDecorationThreshold && RandomGenerator.value < 0.1f ||
                pathBlock.getPhotoSpot() != null && Immersion > 0.325f && decoration > 0.325f && RandomGenerator.value < 0.3f)
            {
                if (!hasCooldownOn(COOLDOWN_AMAZING_DECORATION))
                {
                    think(new Thought(I18N.GetString("The scenery here is amazing!"), Thought.Emotion.HAPPY, gameController.park));
                    setCooldownOn(COOLDOWN_AMAZING_DECORATION, 600);

                    // A photo is taken only by a visible roaming guest with both hands empty.
                    if (isVisible && currentBehaviour is RoamingBehaviour && !rightHand.IsCarryingItemInHand && !leftHand.IsCarryingItemInHand)
                    {
                        instantlyChangeBehaviour<TakePhotoBehaviour>();
                    }
                }
            }

            // tickDeltaTimeVisible is used directly as the chance, so the complaint rate grows
            // with the tick step.
            if (Immersion < uglyDecorationThreshold && decoration < 0f && RandomGenerator.value < tickDeltaTimeVisible && !hasCooldownOn(COOLDOWN_UGLY_DECORATION))
            {
                think(new Thought(I18N.GetString("This area doesn't look very nice..."), Thought.Emotion.SAD, gameController.park));
                setCooldownOn(COOLDOWN_UGLY_DECORATION, 600);
            }

            if (pathBlock.vandalizedObjectsCount > 0)
            {
                vandalismRunningAverage += pathBlock.vandalizedObjectsCount;

                float vandalismThreshold = Mathf.Lerp(tooMuchVandalismThreshold * 1.5f, tooMuchVandalismThreshold, Tidiness);

                if (vandalismRunningAverage > vandalismThreshold && RandomGenerator.value < 0.25f &&
                    !hasCooldownOn(COOLDOWN_TOO_MUCH_VANDALISM))
                {
                    think(new Thought(I18N.GetString("The vandalism over here is really bad..."), Thought.Emotion.SAD, gameController.park));
                    setCooldownOn(COOLDOWN_TOO_MUCH_VANDALISM, 180);
                }
            }
            else
            {
                vandalismRunningAverage *= tirednessThresholdIsTooTiredForLongTermPlans;
            }

            // A 1-in-80 roll per tile, with the remaining checks that keep the guest from stopping
            // in queues, crowds of 10 or more, or under cover. The registry must report track
            // segments for this tile with argument 3.
            if (RandomGenerator.Range(0, 80) == 0 && !hasCooldownOn(COOLDOWN_WATCH_ATTRACTION) 
                && currentBehaviour is RoamingBehaviour && currentBlock is Path && !(currentBlock is Queue) 
                && currentBlock.PeopleOnBlock < 10 
                && !currentBlock.isDirectlyCovered() 
                && gameController.park.trackSegmentRegistry.containsObjectsOutline(currentBlockX, currentBlockZ, 3))
            {
                ICollection<TrackSegment4> segments = gameController.park.trackSegmentRegistry.getObjectsOutline(currentBlockX, currentBlockZ, 3);

                TrackSegment4 trackSegment = null;
                // The collection has no indexer, so the random element is found by counting
                // through it.
                int index = RandomGenerator.Range(0, segments.Count);
                int i = 0;
                
                foreach (TrackSegment4 segment in segments)
                {
                    if (i == index)
                    {
                        trackSegment = segment;
                        break;
                    }

                    i++;
                }

                if (trackSegment != null && trackSegment.undergroundLength <= 0f && trackSegment.track.TrackedRide != null)
                {
                    // && binds before ||: an operational ride the guest finds interesting (above
                    // 0.5), or any ride being edited. Underground segments are never watched.
                    if (trackSegment.track.TrackedRide.isOperational() && trackSegment.track.TrackedRide.gaugeInterest(this) > 0.5f || trackSegment.track.TrackedRide.isBeingEdited)
                    {
                        WatchAttractionBehaviour watchAttractionBehaviour = getBehaviour<WatchAttractionBehaviour>();
                        watchAttractionBehaviour.attraction = trackSegment.track.TrackedRide;
                        watchAttractionBehaviour.watchedPosition = trackSegment.cachedTransform.position;
                        watchAttractionBehaviour.watchedTrackSegment = trackSegment;

                        changeBehaviour(watchAttractionBehaviour);
                    }
                }
            }
        }

        // The gate check runs in order. When the park is closed or the enter cooldown is active,
        // the guest turns around but stays ENTERING_PARK so it can retry. A ban adds a thought and
        // a 60-unit cooldown. Lacking the fee or judging it too steep marks the guest LEFT_PARK
        // and counts a rejection.
        if (currentBlock is GuestEntrance)
        {
            if (visitingState == VisitingState.ENTERING_PARK)
            {
                if (gameController.park.isClosed() || hasCooldownOn(COOLDOWN_ENTER_PARK))
                {
                    instantlyChangeBehaviour<TurnAroundBehaviour>();
                    return;
                }

                if (isBanned)
                {
                    instantlyChangeBehaviour<TurnAroundBehaviour>();
                    think(new Thought(I18N.GetString("I'm banned!"), Thought.Emotion.ANGRY, gameController.park));
                    setCooldownOn(COOLDOWN_ENTER_PARK, 60);
                    return;
                }

                float entranceFee = gameController.park.parkInfo.parkEntranceFee;
                
	            if (entranceFee > Money)
	            {
		            instantlyChangeBehaviour<TurnAroundBehaviour>();
		            think(new Thought(I18N.GetString("I can't afford the park entrance fee!"), Thought.Emotion.SAD, gameController.park));
		            visitingState = VisitingState.LEFT_PARK;
					setCooldownOn(COOLDOWN_ENTER_PARK, 60);
                    gameController.park.onGuestReject();
                    return;
	            }
		        
                // A free park skips price judging. Satisfaction between 0.25 and 0.75 lets the
                // guest in without a thought.
                if (entranceFee > 0f)
                {
                    float priceSatisfactionRating = calculatePriceStatisfaction(entranceFee, gameController.park.calculateValueFor(this));
                    if (priceSatisfactionRating > 0.75f)
                    {
                        think(new Thought(I18N.GetString("The park entrance fee is a good deal!"), Thought.Emotion.HAPPY, gameController.park));
                    }
                    else if (priceSatisfactionRating < 0.25f)
                    {
                        think(new Thought(I18N.GetString("I'm not paying that much park entrance fee!"), Thought.Emotion.ANGRY, gameController.park));

                        visitingState = VisitingState.LEFT_PARK;
                        instantlyChangeBehaviour<TurnAroundBehaviour>();
                        setCooldownOn(COOLDOWN_ENTER_PARK, 120);
                        gameController.park.onGuestReject();
                        return;
                    }
                }

                onEnterPark();
            }
            else if (visitingState == VisitingState.IN_PARK)
            {
                if (wantsToLeavePark())
                {
                    onLeavePark();
                }
            }
        }

        if (ThreadTime.time > nextVoiceTriggerCooldown)
        {
            if (isVisible)
            {
                CaldavoEvent sound = null;

                // The first matching case picks the sound. Murmur chance is 0.4 plus up to 0.4 by
                // crowd size: 2 people give 0.56, and 5 or more give 0.8.
                if (currentBlock != null && currentBlock.PeopleOnBlock >= 2 && RandomGenerator.value < 0.4f + Mathf.InverseLerp(0, 5, currentBlock.PeopleOnBlock) * 0.4f)
                {
                    sound = voiceContainer.murmur;
                }
                else if (Nausea > nauseaThresholdIsSick)
                {
                    sound = voiceContainer.feelingSick;
                }
                else if (ToiletUrgency > toiletUrgencyThresholdReallyNeedsToilet)
                {
                    sound = voiceContainer.gottaPee;
                }
                else if ((Happiness < happinessThresholdIsAngry || Tiredness > tirednessThresholdIsTired) && RandomGenerator.value < 0.5f)
                {
                    sound = voiceContainer.disappointed;
                }
                else if (Happiness > 0.75f && RandomGenerator.value < 0.5f)
                {
                    sound = voiceContainer.laugh;
                }
                else if (RandomGenerator.value < 0.15f)
                {
                    sound = voiceContainer.cough;
                }

                if (sound != null && !sound.isUnset())
                {
                    gameController.park.crowdNoiseController.addNoiseRequest(this, sound);
                }
            }

            // The timer moves forward even for invisible guests, so they don't build up a backlog
            // of sounds.
            nextVoiceTriggerCooldown = ThreadTime.time + RandomGenerator.Range(minVoiceTriggerCooldown, maxVoiceTriggerCooldown);
        }

        // Walking only opens umbrellas. Closing is left to the full check in tick.
        decideOpenCloseUmbrella(true);
    }

    /// <summary>
    /// Acts only during roaming, resting, queueing or going to a location. Raining on an uncovered
    /// or missing tile marks the spot uncovered and queues putting the umbrella in the left hand.
    /// Otherwise the spot counts as covered, and the umbrella is put away unless onlyOpen. The
    /// umbrellaOpened flag only changes later in onChangeCarriedItem.
    /// </summary>
    public void decideOpenCloseUmbrella(bool onlyOpen = false)
    {
        if (!(currentBehaviour is RoamingBehaviour) && !(currentBehaviour is RestingBehaviour) &&
            !(currentBehaviour is QueueingBehaviour) && !(currentBehaviour is GoToLocationBehaviour))
        {
            return;
        }

        if (GameController.Instance.park.weatherController.IsRaining && (currentBlock == null || !currentBlock.isDirectlyCovered()))
        {
            currentBlockIsCovered = false;
            if (!umbrellaOpened && ownsUmbrella)
            {
                ExecuteOnMainThread.add<ActionPutItemInHand>().set(leftHand, getFromInventoryFirst<Umbrella>());
            }
        }
        else
        {
            currentBlockIsCovered = true;
            if (!onlyOpen && umbrellaOpened && leftHand.ItemInHand is Umbrella)
            {
                ExecuteOnMainThread.add<ActionPutItemInHand>().set(leftHand, null);
            }
        }
    }

    public override void onChangeCarriedItem(Hand hand)
    {
        base.onChangeCarriedItem(hand);

        if (hand == leftHand)
        {
            // Comparing old and new state makes hide and restore run only on an actual open or
            // close, not on every left-hand change.
            bool umbrellaOpenedOld = umbrellaOpened;
            umbrellaOpened = hand.ItemInHand is Umbrella;

            if (umbrellaOpenedOld && !umbrellaOpened)
            {
                restoreBigEquippedItems();
            }
            else if (!umbrellaOpenedOld && umbrellaOpened)
            {
                hideBigEquippedItems();
            }
        }
    }

    /// <summary>
    /// Checks run in order, and the first station whose entrance passes every check wins, returning
    /// its end Queue. failedDueToFullQueue is true if any station was skipped for a full queue,
    /// even if a later one succeeds. ignoreInterest does not bypass the intensity check.
    /// </summary>
    public bool canHeadFor(Attraction attraction, out float interest, out Queue targetQueue, out bool failedDueToFullQueue, bool ignoreInterest = false, bool ignoreDistance = false)
    {
        interest = 0;
        targetQueue = null;
        failedDueToFullQueue = false;

        if (hasCooldownOn(attraction))
        {
            return false;
        }

        if (!attraction.queueCanBeEntered())
        {
            return false;
        }

        // Interest is only filled in once the cooldown and queue checks pass. Otherwise the caller
        // sees 0.
        interest = attraction.gaugeInterest(this);

        if (((!ignoreInterest) && interest < 0.5f) || attraction.calculateIntensityBracketMatch(this) < 0.4f)
        {
            return false;
        }

        IList<StationController> stationControllers = attraction.getStationControllers();
        for (int i = 0; i < stationControllers.Count; i++)
        {
            Entrance stationEntrance = stationControllers[i].getEntrance();

            if (stationEntrance == null || stationEntrance.pathToAttractionTiles.Count <= 0)
            {
                continue;
            }

            if (!ConnectivityMapper.Instance.canReach(this, cachedTransform.position, stationEntrance.centerPosition))
            {
                continue;
            }

            // The allowed distance grows with interest, from 30 at 0 to 80 at 1, so liked rides
            // are sought from farther away.
            if ((!ignoreDistance) && Vector3.Distance(cachedTransform.position, stationEntrance.centerPosition) > Mathf.Lerp(30f, 80f, interest))
            {
                continue;
            }

            // The last tile of the entrance path must be a Queue that is not full, and that tile
            // is where the guest heads.
            Queue endBlock = stationEntrance.pathToAttractionTiles[stationEntrance.pathToAttractionTiles.Count - 1] as Queue;
            if (endBlock == null || endBlock.isFull())
            {
                failedDueToFullQueue = true;
                continue;
            }
            
            const int maxQueueReservationsPerPathTile = 5;
            
            // Caps queued plus incoming guests at 5 per path tile. For example, 4 tiles allow 20,
            // so a 21st reservation is refused.
            int maxReservations = stationEntrance.pathToAttractionTiles.Count * maxQueueReservationsPerPathTile;
            if (stationControllers[i].guetQueueingGuestsCount() + stationEntrance.getGuestsHeadingForEntranceCount() > maxReservations)
            {
                failedDueToFullQueue = true;
                continue;
            }

            targetQueue = endBlock;
            return true;
        }

        return false;
    }

    protected override void tick()
    {
        base.tick();

        // The increase is taken before clamping, so each tick adds the full rate even if less
        // influence was left.
        if (entertainerInfluence > 0f)
        {
            float happinessIncrease = 0.0016666668f * deltaTime;
            entertainerInfluence = Mathf.Clamp(entertainerInfluence - happinessIncrease, 0f, 0.0016666668f);
            Happiness += happinessIncrease;
        }

        // Keeping these timestamps at now while the guest is fine makes the leave checks measure
        // only unbroken stretches of anger or tiredness.
        if (Happiness > happinessThresholdIsAngry)
        {
            angryStartTime = ParkInfo.ParkTime;
        }
        if (Tiredness < tirednessThresholdIsTired)
        {
            tiredStartTime = ParkInfo.ParkTime;
        }

        if (ownsUmbrella)
        {
            // Runs every 40 ticks. decisionFrameOffset spreads guests across different ticks.
            if ((tickCount + decisionFrameOffset) % 40 == 0)
            {
                decideOpenCloseUmbrella();
            }
        }
        else
        {
            if (!currentBlockIsCovered && GameController.Instance.park.weatherController.IsRaining)
            {
                Happiness += deltaTime * (happinessChangePerSec * 0.2f) * Global.PERSON_HAPPINESS_MULTIPLICATOR * Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.happinessMultiplicator);
            }
        }

        // The countdown runs only while roaming, and a quarter as fast on the way to a first aid
        // room. At zero, the guest must be on a path that neither is nor faces (0.5 ahead) the
        // entrance before it is redrawn, and vomits only if sick and inside.
        if (currentBehaviour is RoamingBehaviour)
        {
            if (pukeCountdown > 0f)
            {
                float countDown = deltaTime;
                if (longTermPlan is GoToToFirstAidRoomPlan)
                {
                    countDown /= 4f;
                }

                pukeCountdown -= countDown;
            }
            else if (currentBlock is Path && !(currentBlock is GuestEntrance) && !(gameController.park.blockData.getBlock(cachedTransform.position + cachedTransform.forward*0.5f) is GuestEntrance))
            {
                setPukeCountdown();
                if (Nausea > nauseaThresholdIsSick && visitingState == VisitingState.IN_PARK)
                {
                    instantlyChangeBehaviour<VomitBehaviour>();
                }
            }
        }
    }

    /// <summary>
    /// sicknessMeasure is 0 at Nausea 0.66 and 1 at Nausea 1.0, moving the expovariate parameter
    /// from 20 down to 6. Below 0.66 it grows past 20. An active sickness spread event divides the
    /// result by its sickness factor.
    /// </summary>
    public void setPukeCountdown()
    {
        float sicknessMeasure = (Nausea - 0.66f) / (1f - 0.66f);
        pukeCountdown = Utility.expovariate(6f + (1f - sicknessMeasure) * 14f);

        if (GameController.Instance.park.randomEventManager.sicknessSpreadEvent.isActive)
        {
            pukeCountdown /= GameController.Instance.park.randomEventManager.sicknessSpreadEvent.sickness;
        }
    }

    public override bool doesCarryTrash()
    {
        // Trash is only counted while inside the park.
        return base.doesCarryTrash() && visitingState == VisitingState.IN_PARK;
    }

    protected override void equipItem(WearableProduct item)
    {
        if (item.bodyLocation == WearableProduct.BodyLocation.BACK)
        {
            setBackItem(item);
        }
        else
        {
            base.equipItem(item);
        }
    }

    protected void setBackItem(WearableProduct item)
    {
        // The slot is cleared first, so the Add below never meets an existing BACK entry.
        unequipItem(WearableProduct.BodyLocation.BACK);

        this.equippedItems.Add(WearableProduct.BodyLocation.BACK, item);
        item.show(!isVisible);
        item.transform.parent = spine.transform;
        item.transform.localPosition = Vector3.zero;
        // Fixed offset and rotation that place the item on the spine bone.
        item.transform.localRotation = Quaternion.Euler(90.0f, 270.0f, 0.0f);
    }

    public override bool canLeavePark()
    {
        // A minimum stay of 900 park time, waived for banned guests and when the park is sending
        // guests home.
        return getTimeSpentInPark() > 900 || isBanned || gameController.park.isClosedSendGuestsHome();
    }

    public override bool canDespawn()
    {
        return !(longTermPlan is EnterParkPlan);
    }

    /// <summary>
    /// Does nothing if the base already started a plan, or while on a queue or employee path. A
    /// leaving guest gets the leave plan, an outside guest occasionally tries to enter, and an
    /// inside guest picks the first need that applies: money, toilet, first aid, food, attractions.
    /// </summary>
    public override void triggerLongTermPlan()
    {
        base.triggerLongTermPlan();

        if (longTermPlan != null)
        {
            return;
        }

        if (currentBlock is Queue || currentBlock is EmployeePath)
        {
            return;
        }

        if (wantsToLeavePark())
        {
            startLeaveParkPlan();
        }
        else if (visitingState != VisitingState.IN_PARK)
        {
            // A 5% chance per call to start heading in, once the enter cooldown has expired.
            if (visitingState == VisitingState.ENTERING_PARK && !hasCooldownOn(COOLDOWN_ENTER_PARK) && RandomGenerator.value < 0.05f)
            {
                startLongTermPlan(new EnterParkPlan(this));
            }
        }
        else
        {
            // The base chance for a guest without a map. After a scenic ride it becomes about
            // 0.67. It is skipped entirely while the pathfinding scheduler has work queued.
            float ownMapBonus = 0.16666668f;
            if (ParkInfo.ParkTime - lastScenicRideLeaveTime < scenicRideLongTermPlanStartDurationBoost)
            {
                ownMapBonus *= 4;
            }

            if (!ownsParkMap)
            {
                if (PathfindingScheduler.Instance.getCurrentJobCount() > 0 || RandomGenerator.value > ownMapBonus)
                {
                    return;
                }
            }

	        if (!hasCooldownOn(COOLDOWN_GET_MONEY) && RandomGenerator.value < calculateNeedForMoreMoney())
	        {
				startLongTermPlan(new GetMoneyPlan(this));
	        }
	        else if (!hasCooldownOn(COOLDOWN_GO_TO_TOILET) && ToiletUrgency > toiletUrgencyThresholdReallyNeedsToilet)
	        {
				startLongTermPlan(new GoToToiletPlan(this));
	        }
            else if (!hasCooldownOn(COOLDOWN_GO_TO_FIRST_AID_ROOM) && Nausea > nauseaThresholdIsSick)
            {
                startLongTermPlan(new GoToToFirstAidRoomPlan(this));
            }
			else if (!hasCooldownOn(COOLDOWN_GET_FOOD) && Nausea < nauseaThresholdIsSick &&
					!IsConsuming && (Hunger > hungerThresholdIsHungry * 0.75f || Thirst > thirstThresholdIsThirsty * 0.75f))
	        {
		        startLongTermPlan(new GetFoodPlan(this));
	        }
	        else if (!hasCooldownOn(COOLDOWN_GO_ON_ATTRACTION) && Happiness < tirednessThresholdIsTooTiredForLongTermPlans && Tiredness < tirednessThresholdIsTired)
	        {
		        startLongTermPlan(new GoOnAttractionPlan(this));
	        }
        }
    }

    protected override void startLeaveParkPlan()
    {
        // Set before the base plan starts, so later wantsToLeavePark calls stay true.
        wantsToLeave = true;
        base.startLeaveParkPlan();
    }
    
	/// <summary>
	/// Runs through the main thread queue and again when the info window opens. It returns early if
	/// no fee is recorded or a ticket already exists, and the ticket is marked dontSerialize.
	/// </summary>
	private void addParkTicketItem()
	{
		if (parkEntranceFeePaid < 0 || isInInventory<ParkTicket>())
        {
			return;
        }

        ParkTicket parkTicket = AssetManager.Instance.instantiatePrefab<ParkTicket>(Prefabs.ParkTicket);
        parkTicket.dontSerialize = true;
        parkTicket.pricePaid = parkEntranceFeePaid;
        addToInventory(parkTicket);


        // Make sure the park ticket is the first item in the inventory, before any balloons, that'll otherwise appear in front, over the park ticket.
        inventory.Remove(parkTicket);
        inventory.Insert(0, parkTicket);
    }
	
	public override bool canWanderOnto(Block fromBlock, Block toBlock)
	{
		// A guest may step onto an attraction path only from another attraction path, unless that
		// tile has no station controller.
		if (toBlock is PathToAttraction)
		{
			return ((PathToAttraction) toBlock).getStationController() == null || fromBlock is PathToAttraction;
        }

		// Through the entrance, an inside guest can't walk from park land onto non-park land, and
		// a departed guest outside can't walk back in. Everything else falls through to Person's
		// rules.
		if (fromBlock is GuestEntrance && toBlock != null)
		{
			LandPatch fromTerrain = gameController.park.getTerrain(fromBlock.centerPosition);
			LandPatch toTerrain = gameController.park.getTerrain(toBlock.centerPosition);

			if (fromTerrain != null && toTerrain != null && 
			    visitingState == VisitingState.IN_PARK && fromTerrain.BelongsToPark && !toTerrain.BelongsToPark)
			{
				return false;
			}
		}
		else if (toBlock is GuestEntrance && fromBlock != null)
		{
			LandPatch fromTerrain = gameController.park.getTerrain(fromBlock.centerPosition);

			if (fromTerrain != null && visitingState == VisitingState.LEFT_PARK && !fromTerrain.BelongsToPark)
			{
				return false;
			}
		}

		return base.canWanderOnto(fromBlock, toBlock);
	}

    /// <summary>
    /// A unique person with its own body parts uses those. Otherwise the body parts follow the
    /// guest's gender.
    /// </summary>
    protected override BodyPartsContainer getBodyPartsContainer()
    {
        if (uniqueID >= 0)
        {
            UniquePerson uniquePerson = UniquePersonManager.Instance.getUniquePerson(this.uniqueID);
            if (uniquePerson.bodyPartsContainer != null)
            {
                return uniquePerson.bodyPartsContainer;
            }
        }

        if (gender == Gender.FEMALE)
        {
            return AssetManager.Instance.femaleGuestBodyparts;
        }
        return AssetManager.Instance.maleGuestBodyparts;
    }

    public void setFavoriteAttraction(Attraction attraction, float satisfaction)
    {
        favoriteAttraction = attraction;
        favoriteAttractionSatisfaction = satisfaction;
        OnFavoriteAttractionChanged.raise();
    }

    /// <summary>
    /// Does nothing if the state is unchanged. The vandal event receives the inverse of byGuard.
    /// Clearing the plan and triggering a new one lets wantsToLeavePark send a newly banned guest
    /// home.
    /// </summary>
    public void setIsBanned(bool isBanned, bool byGuard = false)
    {
        if (this.isBanned == isBanned)
        {
            return;
        }

        this.isBanned = isBanned;

        if (isVandal)
        {
            EventManager.Instance.RaiseOnVandalBanned(this, !byGuard);
        }

        startLongTermPlan(null);
        triggerLongTermPlan();

        if (isBanned && isVisible && voiceContainer.disappointed != null)
        {
            ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(voiceContainer.disappointed, cachedTransform.linkedTransform);
        }
    }

    public void entertain(Entertainer entertainer)
    {
		think(new Thought(I18N.GetString(entertainer.costume.guestThoughtAboutCostume), 
            Thought.Emotion.HAPPY, entertainer));
		
        // Immersion gain grows with the entertainer's experience, from 0.025 at 0 to 0.15 at 1.
        Immersion += Mathf.Lerp(0.025f, 0.15f, entertainer.getNormalizedExperienceLevel());
        lastEntertainedTime = ParkInfo.ParkTime;

        EventManager.Instance.RaiseOnGuestEntertained(this);
    }

    /// <summary>
    /// Returns 0 once Money plus moneySpent is over the limit, 1 when broke, a rising value by
    /// neededMoreMoneyTimes (2 gives 0.5), and otherwise a linear shortfall. For example, if
    /// moneyThresholdNeedsMoney were 20, Money 5 would give 0.75.
    /// </summary>
    public override float calculateNeedForMoreMoney()
    {
        if (Money + moneySpent > getMoneyLimit())
        {
            return 0f;
        }
        if (Money <= 0f)
        {
            return 1f;
        }
        if (neededMoreMoneyTimes > 0)
        {
            return Mathf.Clamp01(neededMoreMoneyTimes / 4f);
        }
        if (Money > moneyThresholdNeedsMoney)
        {
            return 0f;
        }
        return (moneyThresholdNeedsMoney - Money) / moneyThresholdNeedsMoney;

    }

    public int getTimeSpentInPark()
    {
        // Guests still outside count as zero time, so canLeavePark and the time check treat them
        // as just arrived.
        if (visitingState == VisitingState.ENTERING_PARK)
        {
            return 0;
        }

        return ParkInfo.ParkTime - parkEnterTime;
    }

    public override bool isEmployee()
    {
        return false;
    }

    public override Attraction getFavoriteAttraction()
    {
        return favoriteAttraction;
    }

    public void OnVomit()
    {
        if (OnVomitAnimationEvent != null)
        {
            OnVomitAnimationEvent();
        }
    }

    public void OnSmashEvent()
    {
        if (OnSmashAnimationEvent != null)
        {
            OnSmashAnimationEvent();
        }
    }

    /// <summary>
    /// Measured from lastRideLeaveTime, which starts at spawn time, so a guest who has never ridden
    /// reports time since arrival.
    /// </summary>
    public override int getTimeSinceLastRideVisit()
    {
        return ParkInfo.ParkTime - lastRideLeaveTime;
    }

    public override void onOpenInfoWindow()
    {
        // Makes sure the ticket exists before the window lists the inventory.
        addParkTicketItem();

        GuestInfoWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<GuestInfoWindow>(UIAssetManager.Instance.guestInfoWindowGO, this);
        window.setObject(this);
    }

    protected override string getDebugInfo()
    {
        string text = base.getDebugInfo();
        text += "\n" + visitingState;

        return text;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        // For saves below version 32, lastRideLeaveTime is rebuilt from the newest
        // LeftAttractionExperience, falling back to parkEnterTime if there is none.
        if (context.header.savegameVersion < 32)
        {
            List<Experience> experiences = experienceLog.getExperiences();
            lastRideLeaveTime = parkEnterTime;
            for (int i = experiences.Count - 1; i >= 0; i--)
            {
                if (experiences[i] is LeftAttractionExperience)
                {
                    lastRideLeaveTime = experiences[i].timeStamp;
                    break;
                }
            }
        }
    }
}
