/*
 * Drives one simulated park person. Awake and Initialize build a reproducible look, name, voice
 * and set of traits from a seed. Each frame, triggerTick runs fixed-step ticks that run the
 * current PersonBehaviour and drift the needs, and triggerTickMainThread then updates renderer,
 * animator, face, footsteps and items using the flag those ticks set. Movement helpers such as
 * walkedToOnCurrentBlock and fall write currentPosition, which triggerTick smooths into the
 * transform while visible, and onMoved maps the position to a block for listeners, drowning and
 * vomit trails. Behaviours are created lazily per type and switched through changeBehaviour, while
 * thoughts, cooldowns, inventory, worn items and seating feed back into happiness, visuals and
 * pathfinding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

[RequireComponent(typeof(VisuallyInterestingObject))]
[SerializedPosition]
[SerializedRotation]
public abstract class Person : SerializedMonoBehaviour, IPathfindingAgent, IAttractionRider
{
    /// <summary>
    /// tickDeltaTimeInvisible also caps how much of one frame's time triggerTick banks, and
    /// onVisibilityChanged uses it to jitter the tick phase of hidden persons.
    /// </summary>
    public const float tickDeltaTimeVisible = 0.125f;
    public const float tickDeltaTimeInvisible = 0.25f;
    /// <summary>
    /// Hidden animators are advanced in one catch-up step once more than this much time has built
    /// up; tickFramerateInvisibleAnimators turns it into 120 frames (2 × 60) for staggering.
    /// </summary>
    public const float tickDeltaTimeInvisibleAnimators = 2f;

    /// <summary>
    /// Drift per second of tick time before park and global multipliers: 0.00047619047 takes a need
    /// from 0 to 1 in about 2100 s, happiness falls from 1 to 0 in about 1200 s, nausea clears in
    /// about 840 s and a full sugar boost fades in about 480 s.
    /// </summary>
    public const float hungerChangePerSec = 0.00047619047f;
    public const float thirstChangePerSec = 0.00047619047f;
    public const float happinessChangePerSec = -0.00083333335f;
    public const float tirednessChangePerSec = 0.00047619047f;
    public const float nauseaChangePerSec = -0.0011904762f;
    public const float sugarBoostChangePerSec = -0.0020833334f;
    /// <summary>
    /// Recovery rates for sitting, resting, the first aid room and the toilet; e.g. a fully tired
    /// person sitting reaches 0 after about 90 s (1 / 0.011111111).
    /// </summary>
    public const float tirednessChangeWhileSitting = -0.011111111f;
    public const float nauseaChangeWhileResting = -0.0025641026f;
    public const float nauseaChangeWhileOnFirstAidRoom = -0.022222223f;
    public const float toiletUrgencyChangeWhileOnToilet = -0.025641026f;

    /// <summary>
    /// Thresholds on the clamped 0..1 needs; updateMouth, the IsUnwell animator flag and
    /// calculateRestingInterest compare against them with a strict greater-than, while
    /// speedThresholdIsRunning is compared with greater-or-equal.
    /// </summary>
    public const float nauseaThresholdIsSick = 0.66f;
    public const float tirednessThresholdIsTired = 0.7f;
    public const float tirednessThresholdIsTooTiredForLongTermPlans = 0.85f;
    public const float happinessThresholdIsAngry = 0.16f;
    public const float thirstThresholdIsThirsty = 0.75f;
    public const float hungerThresholdIsHungry = 0.75f;
    public const float speedThresholdIsRunning = 0.8f;
    public const float moneyThresholdNeedsMoney = 10f;
    public const float toiletUrgencyThresholdReallyNeedsToilet = 0.75f;
    public const float tidinessThresholdLitterer = 0.25f;
    public const float grumpinessThresholdIsVandal = 0.66f;

    /// <summary>
    /// The NauseaTolerance setter clamps to 0.2..0.8, and minNauseaTolerance is also the lerp floor
    /// in getNauseaProducedFromNauseaRating.
    /// </summary>
    public const float minWalkingSpeed = 0.25f;
    private const float minNauseaTolerance = 0.2f;
    private const float maxNauseaTolerance = 0.8f;

    /// <summary>
    /// Cooldown keys: setCooldownOn and hasCooldownOn accept any object, so these strings share the
    /// cooldowns dictionary with attraction instances used as keys.
    /// </summary>
    public static readonly String COOLDOWN_ENTER_PARK = "EnterParkPlan";
    public static readonly String COOLDOWN_LEAVE_PARK = "LeaveParkPlan";
    public static readonly String COOLDOWN_GET_FOOD = "GetFoodPlan";
    public static readonly String COOLDOWN_GET_MONEY = "GetMoneyPlan";
    public static readonly String COOLDOWN_GO_TO_TOILET = "GoToToiletPlan";
    public static readonly String COOLDOWN_GO_TO_FIRST_AID_ROOM = "GoToFirstAidRoomPlan";
    public static readonly String COOLDOWN_GO_ON_ATTRACTION = "GoOnAttractionPlan";
    public static readonly String COOLDOWN_GO_TO_ZONE = "GoToZone";
    public static readonly String COOLDOWN_GO_TO_STAFFROOM = "GoToStaffRoom";
    public static readonly String COOLDOWN_GO_TO_TRAININGROOM = "GoToTrainingRoom";
    public static readonly String COOLDOWN_TOO_MUCH_DIRT = "TooMuchDirt";
    public static readonly String COOLDOWN_TOO_MUCH_DIRT_LEAVE_PARK = "TooMuchDirtLeavePark";
    public static readonly String COOLDOWN_TOO_MUCH_VANDALISM = "TooMuchVandalism";
    public static readonly String COOLDOWN_AMAZING_DECORATION = "AmazingDecoration";
    public static readonly String COOLDOWN_UGLY_DECORATION = "UglyDecoration";
    public static readonly String COOLDOWN_WATCH_ATTRACTION = "WatchAttraction";
    public static readonly String COOLDOWN_ANNOYED_BY_HANDYMAN = "AnnoyedByHandyman";
    public static readonly String COOLDOWN_ANNOYED_BY_RESTING_EMPLOYEE = "AnnoyedByRestingEmployee";
    public static readonly String COOLDOWN_BLOCKED_BY_ZONE_THOUGHT = "BlockedByZoneThought";

    [NonSerialized, Serialized, DontSerializeIfValue(0.0f)]
    public float happinessBeforeEnteringAttraction = 0.0f;

    [NonSerialized]
    public Block currentBlock;

    [NonSerialized]
    public Block previousBlock;

    [NonSerialized, Serialized]
    public Vector3 walkingDirection;

    [NonSerialized]
    public Animator animator;

    [NonSerialized]
    public PersonBehaviour currentBehaviour;

    [NonSerialized]
    public List<Person> bin;

    /// <summary>
    /// Raised by think() for each new thought, before the global EventManager event.
    /// </summary>
    public MainThreadEvent<Person, Thought> OnNewThought = new MainThreadEvent<Person, Thought>();

    public MainThreadEvent<Person, Item> OnAddToInventory = new MainThreadEvent<Person, Item>();

    public MainThreadEvent<Person, Item> OnRemoveFromInventory = new MainThreadEvent<Person, Item>();

    /// <summary>
    /// Raised on every Money assignment, including purchases made through makePurchase.
    /// </summary>
    public MainThreadEvent<Person> OnMoneyChanged = new MainThreadEvent<Person>();

    [NonSerialized, Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
    public ExperienceLog experienceLog = new ExperienceLog();

    [NonSerialized]
    public Vector3 velocity;

    [NonSerialized, Serialized]
    public string forename = string.Empty;

    [NonSerialized, Serialized]
    public string surname = string.Empty;

    [NonSerialized, Serialized, DontSerializeIfValue("")]
    public string nickname = string.Empty;

    public MeshAnimationCollection meshAnimations;
    public Transform rightHandTransform;
    public Transform leftHandTransform;
    public Transform head;
    public Transform butt;
    public Hand leftHand;
    public Hand rightHand;

    /// <summary>
    /// Returned by the overridable getUnitsToWalkUntilTired; nothing else in this class reads it.
    /// </summary>
    [SerializeField]
    protected int unitsToWalkUntilTired = 400;

    protected GameObject face;
    protected Transform eyes, brows, mouth;
    /// <summary>
    /// Set by lockMouthTo so that updateMouth keeps the forced mouth until unlockMouth.
    /// </summary>
    private bool mouthLocked;

    /// <summary>
    /// Newest last, capped at maxThoughtsCount by think(), which drops the oldest first.
    /// </summary>
    [NonSerialized]
    public List<Thought> thoughts = new List<Thought>();
    /// <summary>
    /// Owned items; addToInventory keeps tickedWhileIdleItems, carriesTrash, worn items and the
    /// visual interest value in step with this list, and removeFromInventory undoes each of these.
    /// </summary>
    protected List<Item> inventory = new List<Item>();

    /// <summary>
    /// Counts of HAPPY thoughts versus SAD or ANGRY ones; NEUTRAL thoughts change neither.
    /// </summary>
    [Serialized, DontSerializeIfValue(0)]
    protected int positiveThoughtsCount, negativeThoughtsCount;

    /// <summary>
    /// Running sum and count from ratePriceStatisfaction, so the average price satisfaction is the
    /// sum divided by the count.
    /// </summary>
    [Serialized, DontSerializeIfValue(0)]
    protected float priceSatisfactionSum;

    [Serialized, DontSerializeIfValue(0)]
    protected int priceSatisfactionCount;
    
    private Renderer bodyRenderer, mouthRenderer;

    /// <summary>
    /// Backing fields for the clamped properties below; onCantReachParkExit is the only place here
    /// that writes happiness directly, and its multiplicative cut keeps it in range.
    /// </summary>
    private float happiness, tiredness, hunger, thirst, toiletUrgency, nausea, nauseaTolerance,
        sugarBoost, immersion, money;

    /// <summary>
    /// Incremented by addCantAffordThought each time an entrance fee was out of reach.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0)]
    public int neededMoreMoneyTimes;

    /// <summary>
    /// True while at least one Trash item is in the inventory; set on attach and recomputed by a
    /// scan on removal.
    /// </summary>
    private bool carriesTrash;

    /// <summary>
    /// Interest value of the bare person, read once in Initialize;
    /// recalculatePersonVisualInterestValue adds item bonuses on top of it.
    /// </summary>
    private float baseVisualInterestValue;

    [NonSerialized]
    public bool needsLerpRotation = false;

    [NonSerialized]
    private Quaternion __targetLerpRotation = Quaternion.identity;

    public Quaternion targetLerpRotation { set { } }

    private HeadLook headLook;

    /// <summary>
    /// Footprints left in the current vomit trail, counted down per step in triggerTickMainThread
    /// and cleared when the person is hidden.
    /// </summary>
    private int vomitOnFeet;

    [NonSerialized, Serialized]
    public int seed;

    /// <summary>
    /// Indices into the body parts container and face material tables, chosen in Initialize and
    /// saved, so a loaded person is rebuilt from the same parts without redrawing.
    /// </summary>
    [Serialized] private int headstyle;
    [Serialized] private int torsostyle;
    [Serialized] private int legsstyle;
    [Serialized] private int hairstyle;
    [Serialized] private int eyesstyle;
    [Serialized] private int browsstyle;

    [NonSerialized, Serialized, DontSerializeIfValue(1)]
    public int visits;

    [Serialized, DontSerializeIfValue(false)]
    public bool isFavorite { get; private set; }

    [Serialized]
    public int parkEnterTime { get; protected set; }

    [Serialized]
    public Gender gender { get; protected set; }

    /// <summary>
    /// Active plan, set only through startLongTermPlan; changeToRoamingBehaviour restarts it
    /// instead of plain roaming while it is set.
    /// </summary>
    public LongTermPlan longTermPlan { get; private set; }

    public VOContainer voiceContainer { get; private set; }

    /// <summary>
    /// Random phase offsets from Awake; decisionFrameOffset spreads the one-in-ten face updates of
    /// different people over different ticks.
    /// </summary>
    public int decisionOffset { get; private set; }

    public int decisionFrameOffset { get; private set; }

    public MaterialPropertyBlock bodyMaterialProperties { get; private set; }

    public CustomColors customColors { get; private set; }

    /// <summary>
    /// Length of the tick being run, set by executeTick; triggerTickMainThread reuses it for
    /// consumption, idle items and the footstep countdown.
    /// </summary>
    public float deltaTime { get; private set; }

    public CachedTransform cachedTransform { get; private set; }

    /// <summary>
    /// Incremented at the end of every tick; together with decisionFrameOffset it picks the one
    /// tick in ten that refreshes face and need animator parameters.
    /// </summary>
    public int tickCount { get; private set; }

    [Serialized, DontSerializeIfValue(false)]
    public bool isVandal { get; private set; }

    /// <summary>
    /// Body renderer state for this frame: visible and not using baked animations.
    /// </summary>
    public bool rendererEnabled { get; private set; }

    /// <summary>
    /// Last speed passed to setAnimationSpeedFromWalkingSpeed; sent to the animator's WalkingSpeed
    /// each main-thread pass and compared with speedThresholdIsRunning for dust particles.
    /// </summary>
    public float walkingSpeed { get; private set; }

    public bool isVisible { get; private set; }

    /// <summary>
    /// Culling distance band reported by the culling listener; with baked animations any band above
    /// 0 hides the face.
    /// </summary>
    public int distanceBandIndex { get; private set; }

    /// <summary>
    /// Each need setter clamps to 0..1, so adding a tick's change never leaves the range; e.g.
    /// Hunger at 0.999 plus 0.01 stays at 1.
    /// </summary>
    [Serialized]
    public float Happiness
    {
        get { return happiness; }
        set { happiness = Mathf.Clamp(value, 0f, 1f); }
    }

    [Serialized]
    public float Tiredness
    {
        get { return tiredness; }
        set { tiredness = Mathf.Clamp(value, 0f, 1f); }
    }

    [Serialized]
    public float Hunger
    {
        get { return hunger; }
        set { hunger = Mathf.Clamp(value, 0f, 1f); }
    }

    [Serialized]
    public int FoodConsumed { get; set; }

    [Serialized]
    public float Thirst
    {
        get { return thirst; }
        set { thirst = Mathf.Clamp(value, 0f, 1f); }
    }

    [Serialized, DontSerializeIfValue(0f)]
    public float ToiletUrgency
    {
        get { return toiletUrgency; }
        set { toiletUrgency = Mathf.Clamp(value, 0f, 1f); }
    }

    [Serialized, DontSerializeIfValue(0f)]
    public float Nausea
    {
        get { return nausea; }
        set { nausea = Mathf.Clamp(value, 0f, 1f); }
    }

    [Serialized]
    public float NauseaTolerance
    {
        get { return nauseaTolerance; }
        set { nauseaTolerance = Mathf.Clamp(value, minNauseaTolerance, maxNauseaTolerance); }
    }

    [Serialized]
    public float SugarBoost
    {
        get { return sugarBoost; }
        set { sugarBoost = Mathf.Clamp(value, 0f, 1f); }
    }

    [Serialized]
    public float Immersion
    {
        get { return immersion; }
        set { immersion = Mathf.Clamp(value, 0f, 1f); }
    }

    /// <summary>
    /// No clamp is applied here; every assignment raises OnMoneyChanged, also when the value stays
    /// the same.
    /// </summary>
    [Serialized]
    public float Money
    {
        get { return money; }
        set
        {
            money = value;
            OnMoneyChanged.raise(this);
        }
    }

    /// <summary>
    /// Accepted ride intensity bracket, built in Initialize, optionally replaced by a unique
    /// person's values and widened by widenIntensityBracket.
    /// </summary>
    [Serialized]
    public float MinIntensity { get; set; }

    [Serialized]
    public float MaxIntensity { get; set; }

    /// <summary>
    /// Personality traits in 0..1 drawn from the seed in Initialize; Patience feeds
    /// getPatienceMultiplicator, Grumpiness speeds happiness loss by up to 20 %, and Generosity
    /// raises getGenerosityMultiplicator and getMoneyLimit.
    /// </summary>
    [Serialized]
    public float Patience { get; set; }

    [Serialized]
    public float Grumpiness { get; set; }

    [Serialized]
    public float Tidiness { get; set; }

    [Serialized]
    public float Generosity { get; set; }

    [Serialized]
    public float InterestedInScenery { get; set; }

    /// <summary>
    /// True only when the right hand holds a ConsumableProduct; items in the left hand never count.
    /// </summary>
    public bool IsConsuming
    {
        get { return rightHand.IsCarryingItemInHand && rightHand.ItemInHand is ConsumableProduct; }
    }

    public ConsumableProduct ConsumedItem
    {
        get { return rightHand.ItemInHand as ConsumableProduct; }
    }

    private int lastFootDown;
    protected GameObject hairstyleInstance;

    protected List<PersonBehaviour> behaviours = new List<PersonBehaviour>();
    private ReadOnlyCollection<PersonBehaviour> behavioursReadOnly;
    private bool shouldUpdateFaceDuringThisFrame;
    private float eyeBlinkState = 1f;
    private bool eyeBlink, eyeMove;
    private float eyeMoveT = 0f;
    private Quaternion eyeFocus = Quaternion.identity;
    /// <summary>
    /// Inventory items that are ticked while the person is idle, kept in sync by addToInventory and
    /// removeFromInventory.
    /// </summary>
    private List<ITickedWhileIdleItem> tickedWhileIdleItems = new List<ITickedWhileIdleItem>();
    /// <summary>
    /// Maps a cooldown key to the park time at which it ends; entries are never removed, so an
    /// expired one simply compares as past.
    /// </summary>
    private Dictionary<object, int> cooldowns = new Dictionary<object, int>();

    [NonSerialized, Serialized, DontSerializeIfValue(false)]
    public bool triggerExperienceNotifications;

    /// <summary>
    /// Cell last seen by onMoved: x and z are floored coordinates and y is rounded to tile height;
    /// a change in any of them triggers the block checks.
    /// </summary>
    protected int currentBlockX;
    protected int currentBlockZ;
    protected float currentBlockY;

    /// <summary>
    /// Index into UniquePersonManager, -1 for ordinary people; reserved in Initialize and returned
    /// in onKill.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(-1)]
    public int uniqueID = -1;

    /// <summary>
    /// At most one worn item per body location; setHeadItem and setFaceItem unequip before adding
    /// because Dictionary.Add throws on a duplicate key.
    /// </summary>
    protected Dictionary<WearableProduct.BodyLocation, WearableProduct> equippedItems =
        new Dictionary<WearableProduct.BodyLocation, WearableProduct>();

    /// <summary>
    /// Alternates between 1 and -1 to pick the right or left foot for dust and footprints, flipped
    /// every 0.2 s of walking ticks.
    /// </summary>
    int footDown = 1;
    float footDownCountdown;

    /// <summary>
    /// When false, the animator stays enabled even off screen.
    /// </summary>
    [NonSerialized]
    public bool cullOffscreenAnimation = true;

    /// <summary>
    /// Lazily built name strings; setName clears all three and setIsFavorite clears the UI one.
    /// </summary>
    protected string __name = null;
    protected string __jobAndName = null;
    protected string __nameForUI = null;

    /// <summary>
    /// Unused simulation time and time since the animator last ran; Awake starts both at a random
    /// value so people do not tick in lockstep.
    /// </summary>
    float accumulatedTickTime = 0f;
    float accumulatedAnimatorTickTime = 0f;
    /// <summary>
    /// Registration with the people culling group; its bounding sphere is moved each main-thread
    /// pass and it is removed in onKill.
    /// </summary>
    private CullingChangeListener cullingChangeListener;

    private const float footSpacing = 0.05f;
    /// <summary>
    /// Longest vomit trail; footprint intensity is the remaining count divided by this, e.g. 3 left
    /// gives 0.75.
    /// </summary>
    private const int vomitFootprintMaxTrailLength = 4;

    public abstract bool canDespawn();

    public abstract bool canLeavePark();

    public List<Pathfinding.PathNode> pathfindingResult = new List<Pathfinding.PathNode>();

    public event OnNameChangedHandler OnNameChanged;

    public event OnIsFavoriteChangedHandler OnIsFavoriteChanged;

    /// <summary>
    /// Cap on stored thoughts; at the cap, the oldest is dropped when a new one arrives.
    /// </summary>
    public const int maxThoughtsCount = 20;

    protected abstract BodyPartsContainer getBodyPartsContainer();

    protected abstract void setupRequiredBehaviours();

    public abstract bool isEmployee();

    /// <summary>
    /// Sets up the per-instance caches, hands and random phase offsets that Initialize and the tick
    /// loops rely on. The animator layer indices go into static fields, so all persons share the
    /// values written by the last one awakened.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        cachedTransform = new CachedTransform(transform);
        visuallyInterestingObject = GetComponent<VisuallyInterestingObject>();
        bodyMaterialProperties = new MaterialPropertyBlock();
        // Random.Range with int bounds excludes the upper bound: 1..3 here and 1..180 on the next
        // line.
        decisionOffset = UnityEngine.Random.Range(1, 4);
        decisionFrameOffset = UnityEngine.Random.Range(1, 181);
        animator = GetComponent<Animator>();
        animationLayerIndexBase = animator.GetLayerIndex("Base Layer");
        animationHeadLayerIndex = animator.GetLayerIndex("Head Layer");
        behavioursReadOnly = behaviours.AsReadOnly();
        leftHand = new Hand(leftHandTransform, this, animationParamIsCarryingItemInLeftHand,
            animationParamIsCarryingToolInLeftHand);
        rightHand = new Hand(rightHandTransform, this, animationParamIsCarryingItemInRightHand,
            animationParamIsCarryingToolInRightHand);
        accumulatedTickTime = UnityEngine.Random.value;
        accumulatedAnimatorTickTime = UnityEngine.Random.value;
    }

    /// <summary>
    /// Builds the person. A fresh person gets names, gender, body and face parts, colors, wearables
    /// and traits; a deserialized one keeps its saved values and only rebuilds voice, face objects,
    /// hair and culling. The draws on randomGenerator happen in a fixed order, so adding, removing
    /// or reordering any of them changes what every existing seed produces.
    /// </summary>
    public override void Initialize()
    {
        currentPosition = transform.position;
        currentRotation = transform.rotation;

        // Creates and caches RestingBehaviour before the subclass registers its own behaviours.
        getBehaviour<RestingBehaviour>();
        setupRequiredBehaviours();

        // if user bought a already named unique person, find named unique person
        UniquePerson uniquePerson = null;
        if (uniqueID >= 0)
        {
            uniquePerson = UniquePersonManager.Instance.getUniquePerson(uniqueID);
            // Reserving the id keeps it from being handed to another person while this one lives;
            // onKill returns it.
            UniquePersonManager.Instance.reserveAvailableUniquePersonId(uniqueID);
        }

        // set names before setting seed, otherwise seed will be different for named uniques
        if (!isDeserialized)
        {
            if (uniquePerson != null && uniquePerson.hasName())
            {
                forename = uniquePerson.forename;
                surname = uniquePerson.surname;
                nickname = uniquePerson.nickname;

                // set seed to name. this will ensure other peoples of the same name will look the same
                seed = getName().GetHashCode();
            }
            else if (seed == 0)
            {
                // Only when no seed was set before Initialize; a nonzero preset seed is kept,
                // while a preset of 0 is replaced.
                seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            }
        }

        // Seeded generator for every appearance and trait draw below.
        System.Random randomGenerator = new System.Random(seed);
        if (!isDeserialized)
        {
            if (uniquePerson == null || !uniquePerson.useGender)
            {
                // gender by random
                if (randomGenerator.Next(0, 2) == 0)
                {
                    // Next(0, 2) returns 0 or 1, so half of all seeds become FEMALE; otherwise
                    // gender keeps its default, MALE, as the first enum member.
                    gender = Gender.FEMALE;
                }
            }
            else
            {
                // set unique person gender
                gender = uniquePerson.gender;
            }

            if (uniquePerson == null || !uniquePerson.hasName())
            {
                TranslationFileManager.TranslationFile translationFile = TranslationFileManager.Instance.getTranslationFile(Settings.Instance.localeIsoCode);
                NameList forenames;
                if (gender == Gender.FEMALE)
                {
                    // Locale name lists take precedence; the asset manager's lists are the
                    // fallback when the translation file has none.
                    forenames = translationFile.forenamesFemale ?? AssetManager.Instance.forenamesFemale;
                }
                else
                {
                    forenames = translationFile.forenamesMale ?? AssetManager.Instance.forenamesMale;
                }

                // The probability is drawn even when a forename is already set, so a preset name
                // leaves the number of later draws unchanged.
                float forenameProbability =
                    (float) randomGenerator.NextFloat(0, forenames.getMaxProbabilityValue());
                if (String.IsNullOrEmpty(forename))
                {
                    forename = forenames.getName(forenameProbability);
                }

                NameList surnames = translationFile.surnames ?? AssetManager.Instance.surnames;
                float surnameProbability = (float) randomGenerator.NextFloat(0, surnames.getMaxProbabilityValue());
                if (String.IsNullOrEmpty(surname))
                {
                    surname = surnames.getName(surnameProbability);
                }
            }
        }

        // get voice container depending on gender
        if (uniquePerson == null || uniquePerson.voiceContainer == null)
        {
            VOContainer[] voContainer = VOAssetManager.Instance.maleVOs;
            if (gender == Gender.FEMALE)
            {
                voContainer = VOAssetManager.Instance.femaleVOs;
            }

            // Next excludes its upper bound, so every index of the voice array can be chosen.
            voiceContainer = voContainer[randomGenerator.Next(0, voContainer.Length)];
        }
        else
        {
            voiceContainer = uniquePerson.voiceContainer;
        }

        // setup visuals
        BodyPartsContainer bodyPartsContainer = getBodyPartsContainer();
        if (!isDeserialized)
        {
            // set body parts
            headstyle = randomGenerator.Next(0, bodyPartsContainer.getHeadsCount(true));
            // Part indices are saved fields, so a loaded person skips this block and keeps them.
            torsostyle = randomGenerator.Next(0, bodyPartsContainer.getTorsosCount(true));
            legsstyle = randomGenerator.Next(0, bodyPartsContainer.getLegsCount(true));
            hairstyle = randomGenerator.Next(0, bodyPartsContainer.getHairstylesCount(true));

            // set face parts
            if (uniquePerson == null)
            {
                eyesstyle = randomGenerator.Next(0, PeopleFaceMaterialManager.Instance.eyeMaterialPropertyBlocks.Length);
            }
            else
            {
                eyesstyle = uniquePerson.eyes.getEyesIndex(randomGenerator);
            }

            if (uniquePerson == null)
            {
                browsstyle =
                    randomGenerator.Next(0, PeopleFaceMaterialManager.Instance.browMaterialPropertyBlocks.Length);
            }
            else
            {
                browsstyle = uniquePerson.brows.getBrowsIndex(randomGenerator);
            }

            // Stitching runs here only for fresh persons; deserialize performs it for loaded ones.
            stitchAndOptimize();
        }

        bodyRenderer = GetComponent<Renderer>();

        base.Initialize();
        customColors = GetComponent<CustomColors>();

        if (!isDeserialized)
        {
            if (customColors != null)
            {
                // Slots as used below: 0 is hair, 1 is skin, and 2 and 3 are further colors; each
                // slot is written only if the array is long enough.
                Color[] colors = customColors.getColors();

                // set hair color
                if (colors.Length > 0)
                {
                    if ((uniquePerson == null || uniquePerson.hairColor == null ||
                         uniquePerson.hairColor.type == ColorPaletteWithDesired.ColorDesire.ColorDesireType.RANDOM))
                    {
                        // set via random gender
                        if (bodyPartsContainer.getHairstylesCount(true) > 0)
                        {
                            GameObject hairstylePrefab =
                                bodyPartsContainer.getHairstyle(hairstyle, true);
                            HairStyleColorPalette hairStyleColorPalette =
                                hairstylePrefab.GetComponent<HairStyleColorPalette>();
                            // A hairstyle prefab without HairStyleColorPalette leaves slot 0 as
                            // getColors returned it.
                            if (hairStyleColorPalette != null)
                            {
                                colors[0] =
                                    hairStyleColorPalette
                                        .getRandomColor(randomGenerator);
                            }
                        }
                    }
                    else
                    {
                        // set via unique person desire
                        colors[0] = uniquePerson.hairColor.getColor(randomGenerator);
                    }
                }

                // set skin color
                if (colors.Length > 1)
                {
                    if (uniquePerson == null || uniquePerson.skinColor == null)
                    {
                        colors[1] = AssetManager.Instance.skinColorPalette.getRandomColor(randomGenerator);
                    }
                    else
                    {
                        // set via unique person desire
                        colors[1] = uniquePerson.skinColor.getColor(randomGenerator);
                    }
                }

                // color overrides for other slots
                if (colors.Length > 0 &&
                    customColors.slot0Initialization == CustomColors.InitializationOption.RANDOMIZE_SATURATED)
                {
                    // Replaces the hair color chosen above with a saturated random color and sets
                    // the slot to IGNORE.
                    customColors.slot0Initialization = CustomColors.InitializationOption.IGNORE;
                    colors[0] = Utility.RandomSaturatedColor(randomGenerator);
                }

                if (colors.Length > 1 &&
                    customColors.slot1Initialization == CustomColors.InitializationOption.RANDOMIZE_SATURATED)
                {
                    customColors.slot1Initialization = CustomColors.InitializationOption.IGNORE;
                    colors[1] = Utility.RandomSaturatedColor(randomGenerator);
                }

                if (colors.Length > 2)
                {
                    // Unique persons always set slot 2 from their own palette, even when the slot
                    // is not marked for randomizing.
                    if (uniquePerson != null)
                    {
                        customColors.slot2Initialization = CustomColors.InitializationOption.IGNORE;
                        colors[2] = uniquePerson
                            .customColorSlot2.getColor(randomGenerator);
                    }
                    else if (customColors.slot2Initialization ==
                             CustomColors.InitializationOption.RANDOMIZE_SATURATED)
                    {
                        customColors.slot2Initialization = CustomColors.InitializationOption.IGNORE;
                        colors[2] = Utility.RandomSaturatedColor(randomGenerator);
                    }
                }

                if (colors.Length > 3)
                {
                    if (uniquePerson != null)
                    {
                        customColors.slot3Initialization = CustomColors.InitializationOption.IGNORE;
                        colors[3] = uniquePerson
                            .customColorSlot3.getColor(randomGenerator);
                    }
                    else if (customColors.slot3Initialization ==
                             CustomColors.InitializationOption.RANDOMIZE_SATURATED)
                    {
                        customColors.slot3Initialization = CustomColors.InitializationOption.IGNORE;
                        colors[3] = Utility.RandomSaturatedColor(randomGenerator);
                    }
                }
            }

            // equip random wearables
            spawnWearables(randomGenerator);


            // set parameters randomly

            // random variance that can be overridden by unique persons

            Hunger = UnityEngine.Random.Range(0f, 0.2f);
            // Needs, happiness and money use UnityEngine.Random rather than the seeded generator,
            // so they differ between people who share a seed.
            Thirst = UnityEngine.Random.Range(0f, 0.2f);
            ToiletUrgency = UnityEngine.Random.Range(0f, 0.1f);
            Tiredness = UnityEngine.Random.Range(0f, 0.3f);
            Happiness = UnityEngine.Random.Range(0.4f, tirednessThresholdIsTired);

            // Each money setting in 0..1 maps onto 50..200; e.g. settings 0.2 and 0.6 give a range
            // of 80 to 140.
            Money = UnityEngine.Random.Range(
                Mathf.Lerp(50, 200f, GameController.Instance.park.settings.moneyRangeMin),
                Mathf.Lerp(50, 200f, GameController.Instance.park.settings.moneyRangeMax));
            // Upper bound 0.8 equals maxNauseaTolerance.
            NauseaTolerance = randomGenerator.NextFloat(minNauseaTolerance, 0.8f);
            Patience = randomGenerator.NextFloat(0, 1);
            Grumpiness = randomGenerator.NextFloat(0, 1);
            Tidiness = randomGenerator.NextFloat(0, 1);
            Generosity = randomGenerator.NextFloat(0, 1);
            InterestedInScenery =
                randomGenerator.NextFloat(0, 1);


            // intensity range
            float intensityRange = randomGenerator.NextFloat(0.15f, 0.4f) / 2f;

            // intensity mean
            float intensityMean =
                MathUtility.boxMuller(Mathf.Lerp(0.3f, tirednessThresholdIsTired,
                    GameController.Instance.park.settings.intensityMean), 0.4f);
            // The mean comes from boxMuller around a center that park settings move between 0.3
            // and 0.7, with a half-range of 0.075..0.2. Trace with mean 0.1 and half-range 0.15:
            // MinIntensity is -0.05, the mean shifts up to 0.15, MaxIntensity becomes 0.3 and the
            // clamp lifts MinIntensity to 0, so the bracket keeps its full width.
            MinIntensity = intensityMean - intensityRange;
            if (MinIntensity < 0)
            {
                intensityMean += -MinIntensity;
            }

            MaxIntensity = intensityMean + intensityRange;
            // Mirror case at the top: mean 0.95 and half-range 0.1 give Max 1.05, so Min drops
            // from 0.85 to 0.8 and the clamp brings Max to 1.
            if (MaxIntensity > 1)
            {
                MinIntensity -= MaxIntensity - 1;
            }

            // clamp
            MinIntensity = Mathf.Clamp01(MinIntensity);
            MaxIntensity = Mathf.Clamp01(MaxIntensity);


            // overrides by unique person

            if (uniquePerson != null)
            {
                // intensity
                if (uniquePerson.useIntensity)
                {
                    // Unique values replace the computed bracket without clamping.
                    MinIntensity = uniquePerson.minIntensity;
                    MaxIntensity = uniquePerson.maxIntensity;
                }

                // money
                if (uniquePerson.useMoney)
                {
                    Money = uniquePerson.money;
                }

                // nausea
                if (uniquePerson.useNauseaTolerance)
                {
                    NauseaTolerance = uniquePerson.nauseaTolerance;
                }

                // patience
                if (uniquePerson.usePatience)
                {
                    Patience = uniquePerson.patience;
                }

                // grumpiness
                if (uniquePerson.useGrumpiness)
                {
                    Grumpiness = uniquePerson.grumpiness;
                }

                // tidiness
                if (uniquePerson.useTidiness)
                {
                    Tidiness = uniquePerson.tidiness;
                }

                // generosity
                if (uniquePerson.useGenerosity)
                {
                    Generosity = uniquePerson.generosity;
                }
            }

            // round values
            Patience = (float) Math.Round(Patience, 2);
            // Patience and NauseaTolerance are rounded to two decimals after all overrides, e.g.
            // 0.4567 becomes 0.46.
            NauseaTolerance = (float) Math.Round(NauseaTolerance, 2);

            // Fresh persons start roaming at once; loaded ones get their saved behaviour restored
            // in eventStart.
            instantlyChangeBehaviour<RoamingBehaviour>();
        }

        // Face parts exist only for bodies with heads; otherwise eyes, brows and mouth stay null,
        // which moveEyes and updateMouth check for.
        if (bodyPartsContainer.getHeadsCount(true) > 0)
        {
            face = Instantiate(AssetManager.Instance.peopleFacePartsGO, head.transform);
            eyes = face.transform.Find("eyes");
            eyes.GetComponent<MeshRenderer>()
                .SetPropertyBlock(PeopleFaceMaterialManager.Instance.eyeMaterialPropertyBlocks[eyesstyle]);
            brows = face.transform.Find("brows");
            brows.GetComponent<MeshRenderer>()
                .SetPropertyBlock(PeopleFaceMaterialManager.Instance.browMaterialPropertyBlocks[browsstyle]);
            mouth = face.transform.Find("mouth");
            mouthRenderer = mouth.GetComponent<Renderer>();

            face.transform.localPosition = Vector3.zero;
            // Same local rotation as hair and worn head items, so all head attachments share one
            // orientation.
            face.transform.localRotation = Quaternion.Euler(90, 270, 0);
        }

        baseVisualInterestValue = GetComponent<VisuallyInterestingObject>().value;

        experienceLog.OnNewExperience.immediateEvent += onNewExperience; // callback when new experience happens

        // instantiate hairstyle if not overwritten by equipping items
        if (!equippedItems.ContainsKey(WearableProduct.BodyLocation.HEAD))
        {
            instantiateHairstyle();
        }

        // From here on, isVisible and distanceBandIndex come from the culling group callbacks; the
        // sphere set here is replaced every main-thread pass.
        cullingChangeListener = CullingGroupManager.Instance.peopleCulling.addCullingChangeListener(onVisibilityChanged,
            onVisibilityDistanceBandIndexChanged);
        cullingChangeListener.boundingSphere =
            new BoundingSphere(transform.position + transform.up * 0.3f, 0.75f);
    }

    /// <summary>
    /// Releases what the person holds in shared systems: the unique id, the park's person list, the
    /// current behaviour, held and carried items, the spatial bin and the culling listener. Items
    /// are killed rather than dropped, so nothing is left behind in the world.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();

        if (uniqueID >= 0)
        {
            UniquePersonManager.Instance.returnAvailableUniquePersonId(uniqueID);
        }

        gameController.park.removePerson(this);

        onLeavePark();

        if (currentBehaviour != null)
        {
            currentBehaviour.onChangeAwayFromThisBehaviour();
        }

        if (leftHand.ItemInHand != null)
        {
            leftHand.ItemInHand.Kill();
        }

        if (rightHand.ItemInHand != null)
        {
            rightHand.ItemInHand.Kill();
        }

        foreach (Item item in inventory)
        {
            item.Kill();
        }

        if (bin != null)
        {
            bin.Remove(this);
        }

        CullingGroupManager.Instance.peopleCulling.removeCullingChangeListener(cullingChangeListener);
    }

    public override void eventStart()
    {
        base.eventStart();

        // start roaming behaviour
        if (currentBehaviour == null)
        {
            instantlyChangeBehaviour<RoamingBehaviour>();
        }
        else if (isDeserialized)
        {
            // reset behaviour by changing away and back
            // this is to make sure everything works how it should when the scenario is loaded, onChangeToThisBehaviour is called, etc.
            PersonBehaviour behaviourCache = currentBehaviour;

            // onMoved can switch the behaviour itself, e.g. to drowning; the restore below runs
            // only if it did not.
            onMoved();

            if (currentBehaviour == behaviourCache)
            {
                // Clearing currentBehaviour first makes changeBehaviour see no previous behaviour,
                // so the saved one receives onChangeToThisBehaviour with isDeserialized true and
                // no onChangeAwayFromThisBehaviour.
                currentBehaviour = null;
                changeBehaviour(behaviourCache, true);
            }
        }

        gameController.park.addPerson(this);
        // Fills the shared property block with the renderer's current values.
        bodyRenderer.GetPropertyBlock(bodyMaterialProperties);
    }

    protected override Transform getInitialTransformParent()
    {
        return gameController.park.guestsParent;
    }

    /// <summary>
    /// Writes transform, current and previous position together so the next interpolation starts at
    /// rest instead of sliding from the old spot; setRotation does the same for rotation.
    /// </summary>
    public void setPosition(Vector3 position)
    {
        cachedTransform.position = position;
        currentPosition = position;
        previousPosition = position;
    }

    public void setRotation(Quaternion rotation)
    {
        cachedTransform.rotation = rotation;
        currentRotation = rotation;
        previousRotation = rotation;
    }

    /// <summary>
    /// States at the end of the last two ticks; triggerTick lerps between them for visible persons.
    /// </summary>
    private Vector3 previousPosition;

    [NonSerialized] 
    public Vector3 currentPosition;
    private Quaternion previousRotation;

    [NonSerialized] 
    public Quaternion currentRotation;

    /// <summary>
    /// Whether the previous and the current tick called interpolateMovement; smoothing continues
    /// one tick after movement stops, so the final step is still drawn.
    /// </summary>
    private bool previousInterpolateMovement = false;
    private bool currentInterpolateMovement = false;

    /// <summary>
    /// Runs as many fixed ticks as the banked time allows, then places the transform. With
    /// tickDelta 0.125: 0.05 banked plus a 0.25 frame gives 0.3, so two ticks run, 0.05 remains,
    /// and a visible person is drawn 0.4 of the way from previousPosition to currentPosition.
    /// </summary>
    public void triggerTick(int personIndex, float frameTime)
    {
        // The animator clock gets the full frame time, unlike the tick clock clamped below.
        accumulatedAnimatorTickTime += frameTime;

        // Caps one frame's contribution at 0.25 s, so a hitch of several seconds costs at most a
        // few ticks rather than a long burst.
        if (frameTime > tickDeltaTimeInvisible)
        {
            frameTime = tickDeltaTimeInvisible;
        }

        accumulatedTickTime += frameTime;

        // Read once per frame; a behaviour change inside a tick does not change the step length
        // until the next frame.
        float tickDelta = currentBehaviour.getTickDelta();

        bool hasBeenTicked = false;
        // Ends because executeTick subtracts tickDelta on each pass, so tickDelta must be
        // positive.
        while (accumulatedTickTime >= tickDelta)
        {
            // Shifting current into previous before each tick leaves previous one tick behind,
            // which the interpolation needs.
            previousPosition = currentPosition;
            previousRotation = currentRotation;
            previousInterpolateMovement = currentInterpolateMovement;
            currentInterpolateMovement = false;
            hasBeenTicked = true;

            executeTick(tickDelta);
        }


        moved = false;
        if (currentInterpolateMovement || previousInterpolateMovement)
        {
            // Hidden persons skip smoothing: on a frame with a tick they jump to previousPosition,
            // the state one tick back, and between ticks they are not moved.
            if (isVisible)
            {
                float tickDeltaT = accumulatedTickTime / tickDelta;
                cachedTransform.position = Vector3.Lerp(previousPosition, currentPosition, tickDeltaT);
                cachedTransform.rotation = Quaternion.Slerp(previousRotation, currentRotation, tickDeltaT);

                moved = true;
            }
            else if (hasBeenTicked)
            {
                cachedTransform.position = previousPosition;
                cachedTransform.rotation = previousRotation;
                moved = true;
            }

            if (moved)
            {
                // Block, bin and footprint state update only when the transform actually moved
                // this frame.
                onMoved();
            }
        }
    }

    private VisuallyInterestingObject visuallyInterestingObject;

    /// <summary>
    /// Applies the results of triggerTick to Unity objects: renderer, face, animator, transform
    /// sync, expression, footsteps, item ticking, hidden-animator catch-up and the culling sphere.
    /// It reads the hasBeenTicked field that tick() sets and clears it at the end, so the per-tick
    /// work here runs once per frame in which triggerTick ran at least one tick.
    /// </summary>
    public void triggerTickMainThread(int personIndex, float frameTime)
    {
        rendererEnabled = isVisible;

        // disable renderer per code if baked animations are used and the person isn't visible
        rendererEnabled &= !useBakedAnimations;

        bodyRenderer.enabled = rendererEnabled;

        // enable face only if visible
        bool faceEnabled = isVisible && !(useBakedAnimations && distanceBandIndex > 0);

        // have to rerender face again after inactive animator because bug in unity
        // causes head to be at 000 coordinates just for a frame when
        // animator is disabled for over 30 sec
        if (faceEnabled != previousFaceEnabled)
        {
            // ReferenceEquals bypasses Unity's overloaded == and only tests whether a face was
            // ever created.
            if (!ReferenceEquals(face, null))
            {
                face.SetActive(faceEnabled);
            }

            previousFaceEnabled = faceEnabled;
        }

        // The animator runs when visible and not baked, or always when cullOffscreenAnimation is
        // off.
        bool animatorEnabled = isVisible;
        animatorEnabled &= !useBakedAnimations;
        animatorEnabled |= !cullOffscreenAnimation;

        // animator.enabled is written only on a change.
        if (animatorEnabled != previousAnimatorEnabled)
        {
            animator.enabled = animatorEnabled;
            previousAnimatorEnabled = animatorEnabled;
        }

        bool parentHasChanged = cachedTransform.parentHasChanged;
        if (cachedTransform.hasChanged)
        {
            // Hidden unparented persons skip writing the transform; parented ones and those whose
            // parent just changed still sync.
            if (isVisible || parentHasChanged || cachedTransform.parent != null)
            {
                cachedTransform.syncWrite();

                // After a parent change the cached transform is taken as the truth, and both tick
                // states are reset to it so no interpolation runs from the old frame of reference.
                if (parentHasChanged)
                {
                    currentPosition = cachedTransform.position;
                    currentRotation = cachedTransform.rotation;

                    previousPosition = currentPosition;
                    previousRotation = currentRotation;
                }
            }
        }

        animator.SetFloat(animationParamWalkingSpeed, walkingSpeed);

        // move far away if parent isn't valid anymore and person isn't visible
        if (visibilityChanged || parentHasChanged)
        {
            if (!isVisible && cachedTransform.parent == null)
            {
                // Moves hidden unparented persons to -1000 on each axis, since their transform is
                // not synced while hidden.
                transform.position = new Vector3(-1000, -1000, -1000);
            }
        }

        if (isVisible)
        {
            // Only frames with a tick qualify, so this fires on one tick in ten; e.g. with offset
            // 7 it fires at tickCount 3, 13, 23.
            shouldUpdateFaceDuringThisFrame =
                hasBeenTicked && (tickCount + decisionFrameOffset) % 10 == 0; // update every 10 frames

            if (shouldUpdateFaceDuringThisFrame)
            {
                // set nausea param
                // only where arms are not occupied
                if (currentBehaviour.canPoseArms())
                {
                    animator.SetFloat(animationParamNausea, nausea);
                }
                else
                {
                    animator.SetFloat(animationParamNausea, 0);     
                }               

                animator.SetFloat(animationParamToiletUrgency, toiletUrgency);
                // IsUnwell uses the same thresholds as updateMouth: tiredness above 0.7 or nausea
                // above 0.66.
                animator.SetBool(animationParamIsUnwell,
                    Tiredness > tirednessThresholdIsTired || nausea > nauseaThresholdIsSick);

                if (faceEnabled)
                {
                    updateMouth();
                }
            }

            if (faceEnabled)
            {
                moveEyes();
            }

            // Steps are counted only on frames that ran a tick and moved the transform, and the
            // countdown falls by the tick length.
            if (hasBeenTicked && moved)
            {
                footDownCountdown -= deltaTime;
                if (footDownCountdown <= 0)
                {
                    // 0.2 s per step; each step flips footDown to the other foot.
                    footDownCountdown = 0.2f;
                    footDown *= -1;

                    if (walkingSpeed >= speedThresholdIsRunning)
                    {
                        GameObject footDustParticles = ObjectPoolExtensions.Spawn(AssetManager.Instance.footDustParticlesGO);
                        footDustParticles.transform.position = getFootPosition(footDown);
                        footDustParticles.transform.forward = transform.forward;
                    }

                    if (vomitOnFeet > 0 && currentBlock != null)
                    {
                        VomitFootprint footprint = ObjectPoolExtensions.Spawn(AssetManager.Instance.vomitFootprintGO);
                        Vector3 footPosition = getFootPosition(footDown);
                        Vector3 normal = currentBlock.getNormal();
                        // The footprint is shifted along the block normal by part of its depth:
                        // outwards by 0.8 of half its scale on flat blocks and inwards by 0.75 on
                        // sloped ones.
                        if (currentBlock.isFlat())
                        {
                            footPosition += normal * (footprint.transform.localScale.z / 2f) * 0.8f;
                        }
                        else
                        {
                            footPosition -= normal * (footprint.transform.localScale.z / 2f) * 0.75f;
                        }

                        footprint.transform.SetPositionAndRotation(footPosition,
                            Quaternion.LookRotation(normal, transform.forward));
                        // The trail fades as it runs out: with 4 steps left the intensities are 1,
                        // 0.75, 0.5 and 0.25.
                        footprint.intensity = vomitOnFeet / (float) vomitFootprintMaxTrailLength;
                        vomitOnFeet--;
                    }
                }
            }
        }

        if (hasBeenTicked)
        {
            if (IsConsuming)
            {
                ConsumedItem.tick(this, deltaTime);
            }

            // Idle items tick only while the behaviour counts as idle; iterating from the end lets
            // an item remove itself from the list during its tick.
            if (tickedWhileIdleItems.Count > 0 && !isBusy())
            {
                for (int i = tickedWhileIdleItems.Count - 1; i >= 0; i--)
                {
                    tickedWhileIdleItems[i].tick(this, deltaTime);
                }
            }
        }

        visibilityChanged = false;
        this.hasBeenTicked = false;

        // Hidden animators catch up in one step once more than 2 s have built up, and only on the
        // frame that matches this person's index modulo 120, which spreads the catch-ups over
        // frames; e.g. index 250 updates when frameCount % 120 is 10.
        if (!animatorEnabled && accumulatedAnimatorTickTime > tickDeltaTimeInvisibleAnimators)
        {
            if (personIndex % tickFramerateInvisibleAnimators == (Time.frameCount) % tickFramerateInvisibleAnimators)
            {
                animator.Update(accumulatedAnimatorTickTime);
                accumulatedAnimatorTickTime = 0;
            }
        }

        // For parented persons the world position is read from the transform itself; the sphere
        // sits 0.3 above the feet with radius 0.5.
        Vector3 boundingSphereCenter = cachedTransform.position;
        if (cachedTransform.parent != null)
        {
            boundingSphereCenter = transform.position;
        }

        boundingSphereCenter.y += 0.3f;
        cullingChangeListener.boundingSphere =
            new BoundingSphere(boundingSphereCenter, 0.5f);
    }

    /// <summary>
    /// Called by movement helpers on each tick they move the person. On the first tick after a
    /// stationary one it reads the transform into both tick states, so smoothing starts from where
    /// the person stands rather than from stale values.
    /// </summary>
    public void interpolateMovement()
    {
        currentInterpolateMovement = true;
        if (!previousInterpolateMovement)
        {
            currentPosition = cachedTransform.position;
            currentRotation = cachedTransform.rotation;
            previousPosition = currentPosition;
            previousRotation = currentRotation;
        }
    }

    /// <summary>
    /// Publishes the fixed step through deltaTime before tick() so behaviours and helpers use it,
    /// and takes that time out of the bank.
    /// </summary>
    private void executeTick(float deltaTime)
    {
        this.deltaTime = deltaTime;

        accumulatedTickTime -= deltaTime;

        tick();
    }

    /// <summary>
    /// One simulation step: runs the behaviour, then drifts the needs. Nothing runs while the game
    /// is loading. On an attraction, happiness, nausea and tiredness are frozen, while hunger,
    /// thirst and sugar boost always change.
    /// </summary>
    protected virtual void tick()
    {
        if (gameController.isLoadingGame) return;

        // An enabled animator runs every frame, so the catch-up timer is reset each tick, which
        // keeps triggerTickMainThread from advancing the animator a second time.
        if (previousAnimatorEnabled)
        {
            accumulatedAnimatorTickTime = 0;
        }

        currentBehaviour.tick(deltaTime);

        bool isOnAttraction = currentBehaviour is OnAttractionBehaviour;

        Hunger += deltaTime * hungerChangePerSec * Global.PERSON_HUNGER_MULTIPLICATOR *
                  Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.hungerMultiplicator);
        // Heat raises thirst: the factor rises linearly from 1 at temperature 20 to 1.15 at 35 and
        // stays at those ends outside that range.
        Thirst += deltaTime * thirstChangePerSec *
                  Mathf.Lerp(1f, 1.15f,
                      Mathf.InverseLerp(20, 35, GameController.Instance.park.weatherController.Temperature))
                  * Global.PERSON_THIRST_MULTIPLICATOR *
                  Mathf.Lerp(0.4f, 1.6f, GameController.Instance.park.settings.thirstMultiplicator);

        if (!isOnAttraction)
        {
            // Mean of toilet urgency, hunger, thirst and nausea; squaring makes only high needs
            // matter, e.g. a mean of 0.5 gives a multiplier of 1.5 and a mean of 1 gives 3.
            float averageNauseaCausingConditions = (ToiletUrgency + Hunger + Thirst + Nausea) / 4f;
            float happinessChangeRateMultiplicator = 1f +
                                                     averageNauseaCausingConditions * averageNauseaCausingConditions *
                                                     2f;
            happinessChangeRateMultiplicator = Mathf.Clamp(happinessChangeRateMultiplicator, 1, 3);
            // The multiplier applies only to happy people: not at all below happiness 0.5 and
            // fully at 1; e.g. 1.5 at happiness 0.75 becomes 1.25.
            happinessChangeRateMultiplicator =
                Mathf.Lerp(1, happinessChangeRateMultiplicator, Mathf.InverseLerp(0.5f, 1f, Happiness));

            // happinessChangePerSec is negative, so full immersion slows the loss to 75 % and full
            // grumpiness speeds it up to 120 %.
            Happiness += deltaTime * happinessChangePerSec * happinessChangeRateMultiplicator
                         * Mathf.Lerp(1, 0.75f, Immersion)
                         * Mathf.Lerp(1, 1.2f, Grumpiness)
                         * Global.PERSON_HAPPINESS_MULTIPLICATOR *
                         Mathf.Lerp(0.4f, 1.6f,
                             GameController.Instance.park.settings.happinessMultiplicator);

            // Nausea decays; a higher nauseaMultiplicator setting slows the decay, since the lerp
            // runs from 1.6 down to 0.4.
            Nausea += deltaTime * nauseaChangePerSec * Global.PERSON_NAUSEA_MULTIPLICATOR * Mathf.Lerp(1.6f, 0.4f,
                GameController.Instance.park.settings.nauseaMultiplicator);
        }

        SugarBoost += deltaTime * sugarBoostChangePerSec;

        // decrease increased walking speed timer
        if (increasedWalkingSpeedTimer > 0)
        {
            increasedWalkingSpeedTimer -= deltaTime;
        }

        if (!isOnAttraction)
        {
            // Sitting recovers tiredness at a fixed rate that ignores park settings.
            if (SittingOn != null)
            {
                Tiredness += deltaTime * tirednessChangeWhileSitting;
            }
            else
            {
                Tiredness += deltaTime * Global.PERSON_TIREDNESS_MULTIPLICATOR * tirednessChangePerSec *
                             Mathf.Lerp(0.4f, 1.6f,
                                 GameController.Instance.park.settings.tirednessMultiplicator);
            }
        }

        tickCount++;
        // Tells triggerTickMainThread that this frame contained a tick.
        hasBeenTicked = true;
    }

    /// <summary>
    /// Set by the culling callback and cleared after the next main-thread pass, which handles the
    /// off-screen relocation.
    /// </summary>
    private bool visibilityChanged = false;

    private bool hasBeenTicked = false;
    private bool moved = false;

    /// <summary>
    /// Maps the current position to a block cell. A new cell updates the spatial bin, the current
    /// block and the drowning check. An unchanged cell with no block retries the lookup. Otherwise,
    /// a visible person on a path may step into vomit and start a footprint trail.
    /// </summary>
    public void onMoved()
    {
        Vector3 position = cachedTransform.position;

        int blockX = Mathf.FloorToInt(position.x);
        float blockY = MathUtility.roundToTileY(position.y);
        int blockZ = Mathf.FloorToInt(position.z);
        if (blockX != currentBlockX || blockZ != currentBlockZ || blockY != currentBlockY)
        {
            currentBlockX = blockX;
            currentBlockY = blockY;
            currentBlockZ = blockZ;

            // Hidden persons leave their bin entirely; updatePersonBin adds them again once a
            // visible move changes cell.
            if (isVisible)
            {
                gameController.park.updatePersonBin(this);
            }
            else if (bin != null)
            {
                bin.Remove(this);
                bin = null;
            }

            checkIfReachedNewBlock(blockX, blockY, blockZ);
            checkIfDrowning();
        }
        else if (currentBlock == null)
        {
            // Retried while standing in the same cell, so a block built under the person is picked
            // up.
            checkIfReachedNewBlock(blockX, blockY, blockZ);
        }
        else if (isVisible)
        {
            Path path = currentBlock as Path;
            // No new trail starts while one is still running.
            if (Global.PERSON_FOOTPRINTS_ENABLED &&
                vomitOnFeet <= 0 &&
                path != null && path.steppedIntoVomit(cachedTransform.position))
            {
                ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(SoundAssetManager.Instance.personFootstepPuke,
                    cachedTransform.linkedTransform, false);
                vomitOnFeet = RandomGenerator.Range(1, 5);
            }
        }
    }

    /// <summary>
    /// Keeps PeopleOnBlock balanced by decrementing the old block and incrementing the new one,
    /// then derives the walking direction and fires the reach hooks; other behaviours' block
    /// listeners are notified only when the person is not busy.
    /// </summary>
    private void checkIfReachedNewBlock(int x, float y, int z)
    {
        Block block = gameController.park.blockData.getBlock(x, y, z);
        if (block != currentBlock)
        {
            if (currentBlock != null)
            {
                currentBlock.PeopleOnBlock--;
            }

            previousBlock = currentBlock;
            currentBlock = block;

            if (currentBlock != null)
            {
                currentBlock.PeopleOnBlock++;

                // calculate walkingDirection when spawning
                if (previousBlock != null)
                {
                    // Flattened to the ground plane before normalizing, e.g. centers (0,0,0) and
                    // (1,0.5,0) give (1,0,0).
                    walkingDirection = currentBlock.centerPosition - previousBlock.centerPosition;
                    walkingDirection.y = 0;
                    walkingDirection.Normalize();
                }

                onReachedNewBlock();

                if (!isBusy())
                {
                    triggerOnReachedNewBlockListeners();
                }
            }
        }
    }

    /// <summary>
    /// Switches to drowning when the water surface is more than 0.25 above the feet, the tile has
    /// water, no block is underfoot and the current behaviour allows interruption.
    /// </summary>
    public void checkIfDrowning()
    {
        LandPatch landPatch = gameController.park.getTerrain(currentBlockX, currentBlockZ);

        if (currentBehaviour != null && currentBehaviour.canBeInterrupted() && landPatch != null)
        {
            if (landPatch.WaterHeight > (cachedTransform.position.y + 0.25f) && landPatch.hasWater() &&
                !(currentBehaviour is DrowningBehaviour) && currentBlock == null)
            {
                instantlyChangeBehaviour<DrowningBehaviour>();
            }
        }
    }

    /// <summary>
    /// Applies one tick of gravity to currentPosition and lands on the terrain or on a block top
    /// below the person. Returns true while still falling and false on landing, when velocity is
    /// reset to zero.
    /// </summary>
    public bool fall()
    {
        interpolateMovement();
        // actual position processed this tick
        Vector3 actualPosition = currentPosition;

        // Terrain height is the default landing height; a block's top replaces it only if that top
        // is below the person.
        float fallToY = gameController.park.getHeightAt(actualPosition); // surface without block;
        Block block = gameController.park.blockData.getBlock(actualPosition);
        if (block != null)
        {
            float sideY = block.getTopSideY(actualPosition);
            if (sideY < actualPosition.y)
            {
                fallToY = sideY;
            }
        }

        // apply gravity
        velocity.y -= 9.81f * deltaTime;

        // move by velocity on ground
        float fallDistance = Mathf.Max(-0.45f, velocity.y / 3f * deltaTime);
        // The drop per tick is velocity / 3 times the tick length, capped at 0.45; e.g. after one
        // 0.125 s tick velocity is about -1.23 and the drop about 0.05.
        actualPosition.y += fallDistance;

        if (actualPosition.y < fallToY)
        {
            actualPosition.y = fallToY;
            currentPosition = actualPosition;

            velocity = Vector3.zero;

            return false;
        }

        currentPosition = actualPosition;

        return true;
    }

    public bool walkedToOnCurrentBlock(Vector3 position)
    {
        return walkedToOnCurrentBlock(position, 0.01f);
    }

    /// <summary>
    /// Moves one tick toward position on the ground plane and reports arrival, which means a flat
    /// distance within maxDist. The step is cut short so the person stops just inside maxDist
    /// instead of overshooting. Height follows the current block's top, and callers repeat the call
    /// each tick until it returns true.
    /// </summary>
    public bool walkedToOnCurrentBlock(Vector3 position, float maxDist)
    {
        interpolateMovement();       
        // actual position processed this tick
        Vector3 actualPosition = currentPosition;

        Vector3 directionFlat = position - actualPosition;
        directionFlat.y = 0;
        float directionFlatLengthSqr = directionFlat.sqrMagnitude;
        if (directionFlatLengthSqr <= maxDist * maxDist)
        {
            // A zero vector has no direction, so rotation is set only when not exactly on the
            // point.
            if (directionFlatLengthSqr > 0)
            {
                setRotation(Quaternion.LookRotation(directionFlat));
            }

            needsLerpRotation = false;
            return true;
        }

        Vector3 walkingDirection = directionFlat.normalized;
        float walkingSpeed = calculateWalkingSpeed();
        Vector3 walkVector = walkingDirection * deltaTime * walkingSpeed;

        // Compares the step's square with the remaining square distance minus maxDist²; e.g.
        // distance 0.05, maxDist 0.01 and a 0.1 step give 0.01 > 0.0024, so the person is placed
        // 0.0099 short of the target.
        if (walkVector.sqrMagnitude > directionFlatLengthSqr - maxDist * maxDist)
        {
            actualPosition = position - walkingDirection * Mathf.Max(0, maxDist - 0.0001f);
        }
        else
        {
            actualPosition += walkVector;
        }

        setAnimationSpeedFromWalkingSpeed(walkingSpeed);

        if (currentBlock != null)
        {
            // Height is sampled at the transform's position, not at the new one.
            actualPosition.y = currentBlock.getTopSideY(cachedTransform.position);
        }

        currentPosition = actualPosition;
        currentRotation = Quaternion.LookRotation(directionFlat);

        lerpRotation();

        return false;
    }

    /// <summary>
    /// Called with a hand whose item changed. It shows and positions a new item, and when the right
    /// hand was emptied it refills it with the first CarriedItem in the inventory. Tools and other
    /// items set separate animator flags, so one of the two is always false.
    /// </summary>
    public virtual void onChangeCarriedItem(Hand hand)
    {
        if (hand.ItemInHand != null)
        {
            hand.ItemInHand.onPutInHand(hand);
            hand.ItemInHand.show(!isVisible);
            hand.ItemInHand.transform.parent = hand.transform;
            hand.ItemInHand.positionToHandle(hand.transform);
        }
        else if (hand == rightHand)
        {
            // try restore production item(s) from inventory
            foreach (Item item in inventory)
            {
                if (item is CarriedItem)
                {
                    hand.ItemInHand = item;
                    break;
                }
            }
        }

        if (hand.ItemInHand is ToolItem)
        {
            animator.SetBool(hand.animationParamIsCarryingItem, false);
            animator.SetBool(hand.animationParamIsCarryingTool, hand.IsCarryingItemInHand);
        }
        else
        {
            animator.SetBool(hand.animationParamIsCarryingTool, false);
            animator.SetBool(hand.animationParamIsCarryingItem, hand.IsCarryingItemInHand);
        }
    }

    /// <summary>
    /// Unique persons that have their own body parts get all their fixed accessories; everyone else
    /// has a 1 in 4 chance each of a head item and a face item. Random draws happen only in the
    /// random branch and only for pools that are not empty, which affects the seeded draw order in
    /// Initialize.
    /// </summary>
    protected void spawnWearables(System.Random randomGenerator)
    {
        BodyPartsContainer bodyPartsContainer = getBodyPartsContainer();

        UniquePerson uniquePerson = UniquePersonManager.Instance.getUniquePerson(uniqueID);
        if (uniquePerson != null && uniquePerson.bodyPartsContainer != null &&
            bodyPartsContainer.getAccessoriesCount(false) > 0)
        {
            // accessories defined by unique person prefab
            for (int i = 0; i < bodyPartsContainer.getAccessoriesCount(false); i++)
            {
                WearableProduct wearableProduct = Instantiate(bodyPartsContainer.getAccessory(i, false));
                wearableProduct.Initialize();
                addToInventory(wearableProduct);
            }
        }
        else
        {
            // accessories by random
            if (bodyPartsContainer.getHeadItemsCount(true) > 0 && randomGenerator.Next(0, 4) == 0)
            {
                WearableProduct wearableProduct =
                    Instantiate(bodyPartsContainer.getHeadItem(
                        randomGenerator.Next(0, bodyPartsContainer.getHeadItemsCount(true)), true));
                wearableProduct.Initialize();
                addToInventory(wearableProduct);
            }

            if (bodyPartsContainer.getFaceItemsCount(true) > 0 && randomGenerator.Next(0, 4) == 0)
            {
                WearableProduct wearableProduct =
                    Instantiate(bodyPartsContainer.getFaceItem(
                        randomGenerator.Next(0, bodyPartsContainer.getFaceItemsCount(true)), true));
                wearableProduct.Initialize();
                addToInventory(wearableProduct);
            }
        }
    }

    /// <summary>
    /// Builds the body mesh from the chosen head, torso and legs, then flattens the bone hierarchy
    /// with AnimatorUtility.OptimizeTransformHierarchy, keeping only the transforms named by
    /// getExposedTransforms. The root is detached, and its position and rotation are restored
    /// around the optimization. Rebind then refreshes the animator's bindings to the new hierarchy.
    /// </summary>
    protected void stitchAndOptimize()
    {
        PersonStitcher.stitch(gameObject, getBodyPartsContainer(), headstyle, torsostyle, legsstyle);

        // Temp store for the current parent
        Transform parentTransform = transform.parent;

        // Remove the parent, creates new rotation for each person
        transform.parent = null;

        // Store previous rotation, re-instantiate for "Optimize Game Object" function
        // This will only effect the root transform
        Vector3 previousPos = transform.position;
        Quaternion previousRotation = transform.rotation;

        // Optimize the game object
        AnimatorUtility.OptimizeTransformHierarchy(gameObject, getExposedTransforms().ToArray());

        // Restore transform
        transform.position = previousPos;
        transform.rotation = previousRotation;

        // Re-attach to parent
        transform.parent = parentTransform;

        // Update animator cache
        animator.Rebind();
    }

    // trigger OnReachedNewBlockListeners
    public void triggerOnReachedNewBlockListeners()
    {
        // Notifies behaviours other than the current one. Plain listeners and calculators that
        // enforce triggering are all called; among the remaining calculators, only the one with
        // the highest interest is called, and only if that interest is above 0. Ties go to the
        // first found, which is the later one in the list, since the loop runs backward.
        if (currentBlock == null)
        {
            return;
        }

        // get the WalkToInterestCalculator with the highest interest
        WalkToInterestCalculator highestInterestCalculator = null;
        float highestInterest = 0;
        
        for (int i = behaviours.Count - 1; i >= 0; i--)
        {
            PersonBehaviour behaviour = behaviours[i];
            if (behaviour != currentBehaviour && behaviour is OnReachNewBlockListener)
            {
                WalkToInterestCalculator calculator = behaviour as WalkToInterestCalculator;
                if (calculator == null || calculator.enforceTriggerOnReachNewBlock(this))
                {
                    (behaviour as OnReachNewBlockListener).onReachNewBlock(this);
                }
                else
                {
                    float currentInterest = calculator.calculateInterest(currentBlock, this);
                    if (currentInterest > highestInterest)
                    {
                        highestInterestCalculator = calculator;
                        highestInterest = currentInterest;
                    }
                }
            }
        }

        if (highestInterestCalculator != null)
        {
            (highestInterestCalculator as OnReachNewBlockListener).onReachNewBlock(this);
        }
    }

    /// <summary>
    /// Forwards each experience to the long-term plan and, when notifications are enabled, queues
    /// one on the main thread; the click handler checks this first because Unity's bool conversion
    /// is false once the person is destroyed.
    /// </summary>
    protected virtual void onNewExperience(Experience experience)
    {
        if (longTermPlan != null)
        {
            longTermPlan.onNewExperience(experience);
        }

        // trigger notifications
        if (triggerExperienceNotifications)
        {
            Notification notification = new Notification(getName() + ": " + experience.getDescription(),
                Notification.Type.PERSON_EXPERIENCE,
                experience.position);

            notification.OnClick += delegate
            {
                if (this)
                {
                    onOpenInfoWindow();
                }
            };

            ExecuteOnMainThread.add<ActionTriggerNotification>().set(notification);
        }
    }

    /// <summary>
    /// Patience maps to 0.75..1 and immersion to 0.75..1.25, and the product is clamped to 1; e.g.
    /// both at 1 give 1.25, reported as 1, and both at 0 give 0.5625.
    /// </summary>
    public float getPatienceMultiplicator()
    {
        return Mathf.Clamp01(Mathf.Lerp(0.75f, 1f, Patience) *
                             Mathf.Lerp(0.75f, 1.25f, Immersion));
    }

    /// <summary>
    /// Generosity 0..1 maps to 1..1.2.
    /// </summary>
    public float getGenerosityMultiplicator()
    {
        return Mathf.Lerp(1f, 1.2f, Generosity);
    }

    /// <summary>
    /// Generosity 0..1 maps to 140..280.
    /// </summary>
    public float getMoneyLimit()
    {
        return 140f * Mathf.Lerp(1f, 2f, Generosity);
    }

    /// <summary>
    /// Bone names that survive OptimizeTransformHierarchy, so hands, butt and head stay usable as
    /// attachment points; subclasses may add more.
    /// </summary>
    protected virtual List<string> getExposedTransforms()
    {
        return new List<string>() { leftHandTransform.name, rightHandTransform.name, butt.name, head.name };
    }

    /// <summary>
    /// Resumes the long-term plan by starting it again, which calls its Initialize once more;
    /// without a plan the person roams.
    /// </summary>
    public void changeToRoamingBehaviour()
    {
        if (longTermPlan != null)
        {
            startLongTermPlan(longTermPlan);
        }
        else
        {
            instantlyChangeBehaviour<RoamingBehaviour>();
        }
    }

    public virtual void instantlyChangeBehaviour<T>() where T : PersonBehaviour
    {
        changeBehaviour(getBehaviour<T>());
    }

    /// <summary>
    /// Switches only to a behaviour that is in the behaviours list. The old behaviour always
    /// receives onChangeAwayFromThisBehaviour, even when the new one was not found and
    /// currentBehaviour stays unchanged; teleportToPosition relies on this by passing null and then
    /// clearing currentBehaviour itself. Changing to the same behaviour does nothing.
    /// </summary>
    public virtual void changeBehaviour(PersonBehaviour newBehaviour, bool isDeserialized = false)
    {
        PersonBehaviour behaviourCache = currentBehaviour;

        if (newBehaviour == behaviourCache)
        {
            return;
        }

        foreach (PersonBehaviour behaviour in behaviours)
        {
            if (behaviour == newBehaviour)
            {
                currentBehaviour = behaviour;
                break;
            }
        }

        if (behaviourCache != null)
        {
            behaviourCache.onChangeAwayFromThisBehaviour();
        }

        if (currentBehaviour == newBehaviour && newBehaviour != null)
        {
            currentBehaviour.onChangeToThisBehaviour(behaviourCache, isDeserialized);
        }
    }

    /// <summary>
    /// The double cast lets the generic call reuse the Type-based lookup.
    /// </summary>
    public virtual T getBehaviour<T>() where T : PersonBehaviour
    {
        return (T) (object) getBehaviour(typeof(T));
    }

    /// <summary>
    /// Returns the first cached behaviour assignable to type, so asking for a base type yields
    /// whichever subclass instance was created first. A missing one is created with the
    /// parameterless constructor, given the person through onInstantiate and cached, so each type
    /// is created at most once. Null or non-behaviour types return null.
    /// </summary>
    private PersonBehaviour getBehaviour(Type type)
    {
        if (type == null || !typeof(PersonBehaviour).IsAssignableFrom(type))
        {
            return null;
        }

        foreach (PersonBehaviour behaviour in behaviours)
        {
            if (type.IsAssignableFrom(behaviour.GetType()))
            {
                return behaviour;
            }
        }

        PersonBehaviour newBehaviour = Activator.CreateInstance(type) as PersonBehaviour;
        if (newBehaviour == null)
            return null;

        newBehaviour.onInstantiate(this);
        behaviours.Add(newBehaviour);

        return newBehaviour;
    }

    /// <summary>
    /// Stores the thought with the person's current position and keeps at most 20. It adjusts
    /// happiness by +0.1 for HAPPY, -0.05 for SAD and -0.1 for ANGRY and counts the thought, then
    /// raises the person event and the global one.
    /// </summary>
    public void think(Thought thought)
    {
        if (thoughts.Count >= maxThoughtsCount)
        {
            thoughts.RemoveAt(0);
        }

        thought.person = this;
        thought.setLocation(cachedTransform.position);

        thoughts.Add(thought);

        switch (thought.emotion)
        {
            case Thought.Emotion.HAPPY:
                Happiness += 0.1f;
                positiveThoughtsCount++;
                break;
            case Thought.Emotion.SAD:
                Happiness -= 0.05f;
                negativeThoughtsCount++;
                break;
            case Thought.Emotion.ANGRY:
                Happiness -= 0.1f;
                negativeThoughtsCount++;
                break;
        }

        OnNewThought.raise(this, thought);
        EventManager.Instance.RaiseOnNewThought(this);
    }

    /// <summary>
    /// Refusal over price: an angry thought, a turnaround, a 120-unit cooldown on the attraction
    /// and a rejection reported to the attraction.
    /// </summary>
    public void addNotPayingThatMuchThought(Attraction attraction)
    {
        think(new Thought(I18N.GetString("I'm not paying that much for {0}!", attraction.getCustomizedColorizedName()),
            Thought.Emotion.ANGRY, attraction));
        instantlyChangeBehaviour<TurnAroundBehaviour>();

        setCooldownOn(attraction, 60 * 2);

        attraction.onGuestReject();
    }

    /// <summary>
    /// Like the price refusal, but neutral, counted in neededMoreMoneyTimes and with a 60-unit
    /// cooldown.
    /// </summary>
    public void addCantAffordThought(Attraction attraction)
    {
        think(new Thought(I18N.GetString("I can't afford {0}.", attraction.getCustomizedColorizedName()),
            Thought.Emotion.NEUTRAL, attraction));
        neededMoreMoneyTimes++;
        instantlyChangeBehaviour<TurnAroundBehaviour>();

        setCooldownOn(attraction, 60);

        attraction.onGuestReject();
    }

    /// <summary>
    /// Picks a mouth by priority: nausea first, then tiredness, then happiness. Very sick starts
    /// above 0.83 (halfway from 0.66 to 1), the tilde above tiredness 0.85, and the happiness bands
    /// break at 0.8, 0.64, 0.48, 0.32 and 0.16. The property block is applied on the main thread.
    /// </summary>
    private void updateMouth()
    {
        if (mouth == null || mouthLocked)
            return;

        PeopleFaceMaterialManager.MouthType mouthType = PeopleFaceMaterialManager.MouthType.VERY_HAPPY;

        if (nausea > nauseaThresholdIsSick)
        {
            if (nausea > nauseaThresholdIsSick + (1f - nauseaThresholdIsSick) * 0.5f)
            {
                mouthType = PeopleFaceMaterialManager.MouthType.VERY_SICK;
            }
            else
            {
                mouthType = PeopleFaceMaterialManager.MouthType.SICK;
            }
        }
        else if (tiredness > tirednessThresholdIsTired)
        {
            if (tiredness > tirednessThresholdIsTooTiredForLongTermPlans)
            {
                mouthType = PeopleFaceMaterialManager.MouthType.TILDE;
            }
            else
            {
                mouthType = PeopleFaceMaterialManager.MouthType.BLANK;
            }
        }
        else
        {
            // 0.16 × 5 = 0.8.
            if (happiness > happinessThresholdIsAngry * 5)
            {
                mouthType = PeopleFaceMaterialManager.MouthType.VERY_HAPPY;
            }
            else if (happiness > 0.64f)
            {
                mouthType = PeopleFaceMaterialManager.MouthType.HAPPY;
            }
            else if (happiness > 0.48f)
            {
                mouthType = PeopleFaceMaterialManager.MouthType.NEUTRAL;
            }
            else if (happiness > 0.32f)
            {
                mouthType = PeopleFaceMaterialManager.MouthType.SAD;
            }
            else if (happiness > happinessThresholdIsAngry)
            {
                mouthType = PeopleFaceMaterialManager.MouthType.VERY_SAD;
            }
            else
            {
                mouthType = PeopleFaceMaterialManager.MouthType.ANGRY;
            }
        }

        ExecuteOnMainThread.add<ActionSetPropertyBlock>().set(mouthRenderer, PeopleFaceMaterialManager.Instance.mouthMaterialPropertyBlocks[(int) mouthType]);
    }

    /// <summary>
    /// Forces a mouth until unlockMouth; updateMouth returns early while it is locked.
    /// </summary>
    public void lockMouthTo(PeopleFaceMaterialManager.MouthType mouthType)
    {
        if (mouth == null)
            return;

        mouthLocked = true;
        ExecuteOnMainThread.add<ActionSetPropertyBlock>().set(
            mouthRenderer, PeopleFaceMaterialManager.Instance.mouthMaterialPropertyBlocks[(int) mouthType]);
    }

    public void unlockMouth()
    {
        mouthLocked = false;
        updateMouth();
    }

    /// <summary>
    /// Rejects missing items and duplicates with a warning. Attaching touches Unity objects, so off
    /// the main thread it is queued, while list membership, idle ticking, interest value and the
    /// event update at once; code that reads the hands right after a queued add may not see the
    /// item yet.
    /// </summary>
    public virtual void addToInventory(Item inventoryItem)
    {
        if (!exists(inventoryItem))
        {
            Debug.LogWarning("This item you're trying to add to the inventory is null! Aborting.");
            return;
        }

        if (inventory.Contains(inventoryItem))
        {
            Debug.LogWarning("Trying to add an item to the inventory that's already in it. Aborting.");
            return;
        }

        if (!ExecuteOnMainThread.isCurrentlyRunningOnMainThread)
        {
            ExecuteOnMainThread.add<ActionAttachInventoryItem>().set(this, inventoryItem);
        }
        else
        {
            attachInventoryItem(inventoryItem);
        }

        if (inventoryItem is ITickedWhileIdleItem)
        {
            tickedWhileIdleItems.Add(inventoryItem as ITickedWhileIdleItem);
        }

        inventory.Add(inventoryItem);

        recalculatePersonVisualInterestValue();

        OnAddToInventory.raise(this, inventoryItem);
    }

    /// <summary>
    /// Hides the item by default; balloons stay visible and are tied to the right hand, wearables
    /// are equipped, and carried items go into their hand only if that hand is empty. A balloon's
    /// OnDetached removes it from the inventory.
    /// </summary>
    public virtual void attachInventoryItem(Item inventoryItem)
    {
        if (inventoryItem == null)
            return;

        inventoryItem.gameObject.SetActive(false);

        if (inventoryItem is Trash)
        {
            carriesTrash = true;
        }
        else if (inventoryItem is Balloon)
        {
            inventoryItem.gameObject.SetActive(true);

            (inventoryItem as Balloon).attachedTo = rightHand.transform;
            (inventoryItem as Balloon).OnDetached += onBalloonDetached;
        }
        else if (inventoryItem is WearableProduct)
        {
            equipItem(inventoryItem as WearableProduct);
        }
        else if (inventoryItem is CarriedItem && !getHandForSide(inventoryItem.handSide).IsCarryingItemInHand)
        {
            getHandForSide(inventoryItem.handSide).ItemInHand = inventoryItem;
        }

        inventoryItem.pickup();
    }

    public virtual bool isInInventory<T>() where T : Item
    {
        foreach (Item item in inventory)
        {
            if (item is T)
            {
                return true;
            }
        }

        return false;
    }

    public virtual bool isInInventory(Item inventoryItem)
    {
        return inventory.Contains(inventoryItem);
    }

    /// <summary>
    /// Returns false without side effects if the item is not owned. Otherwise it puts the item back
    /// in the world under the unclassified parent, recomputes carriesTrash from the rest, and drops
    /// the item from idle ticking, hands and worn slots before updating interest. Callers position
    /// the item afterwards.
    /// </summary>
    public bool removeFromInventory(Item item)
    {
        if (!inventory.Remove(item))
        {
            return false;
        }

        item.gameObject.SetActive(true);
        item.transform.parent = gameController.park.unclassifiedParent.transform;

        if (item is Trash)
        {
            carriesTrash = false;

            foreach (Item i in inventory)
            {
                if (i is Trash)
                {
                    carriesTrash = true;
                }
            }
        }

        if (item is ITickedWhileIdleItem)
        {
            tickedWhileIdleItems.Remove(item as ITickedWhileIdleItem);
        }

        if (leftHand.ItemInHand == item)
        {
            leftHand.detachItemWithoutHiding();
        }
        else if (rightHand.ItemInHand == item)
        {
            rightHand.detachItemWithoutHiding();
        }

        if (item is WearableProduct)
        {
            List<WearableProduct.BodyLocation> toUnequip = new List<WearableProduct.BodyLocation>();
            foreach (KeyValuePair<WearableProduct.BodyLocation, WearableProduct> kvp in equippedItems)
            {
                if (kvp.Value.Equals(item))
                {
                    toUnequip.Add(kvp.Key);
                }
            }

            foreach (WearableProduct.BodyLocation bodyLocation in toUnequip)
            {
                unequipItem(bodyLocation);
            }
        }

        recalculatePersonVisualInterestValue();
        OnRemoveFromInventory.raise(this, item);

        return true;
    }

    /// <summary>
    /// Lazy: items are removed only as the sequence is enumerated, so it must be iterated to the
    /// end; walking indices from the end keeps removals from skipping elements.
    /// </summary>
    public IEnumerable<T> removeFromInventory<T>() where T : Item
    {
        for (int i = inventory.Count - 1; i >= 0; i--)
        {
            Item inventoryItem = inventory[i];
            if (inventoryItem is T)
            {
                removeFromInventory(inventoryItem);
                yield return (T)(object)inventoryItem;
            }
        }
    }

    public void tossItem(Item item)
    {
        tossItem(item, Vector3.one);
    }

    /// <summary>
    /// Aims at a random point within 0.4 of the block center on x and z, adjusted by the block;
    /// visible persons throw with an animation, hidden ones drop the item in place.
    /// </summary>
    public void tossItem(Item item, Vector3 rotationAxis)
    {
        if (removeFromInventory(item))
        {
            item.transform.position = rightHand.transform.position;
            item.transform.localRotation = Quaternion.identity;

            Vector3 targetPosition = currentBlock.centerPosition;
            targetPosition.x += UnityEngine.Random.Range(-0.4f, 0.4f);
            targetPosition.z += UnityEngine.Random.Range(-0.4f, 0.4f);
            targetPosition = currentBlock.makeValidItemTossPosition(targetPosition);

            if (isVisible)
            {
                item.toss(targetPosition, rotationAxis, false);
            }
            else
            {
                item.drop(targetPosition);
            }
        }
    }

    /// <summary>
    /// Without a block underfoot the removed item is destroyed; with one it lands at a random point
    /// inside the tile.
    /// </summary>
    public void dropItem(Item item)
    {
        if (removeFromInventory(item))
        {
            // item was valid
            if (currentBlock != null)
            {
                item.drop(currentBlock.tilePosition + new Vector3(UnityEngine.Random.value, 0, UnityEngine.Random.value));
                item.transform.localRotation = Quaternion.identity;
            }
            else
            {
                item.Kill();
            }
        }
    }

    /// <summary>
    /// Each trash goes into the bin; the throw is only shown for visible persons, otherwise the
    /// object is killed at once.
    /// </summary>
    public void throwAllTrashIntoBin(TrashBin trashBin)
    {
        foreach (Trash trash in removeFromInventory<Trash>())
        {
            trashBin.addTrash(trash);

            if (isVisible)
            {
                trash.transform.position = rightHand.transform.position;

                Vector3 target = new Vector3(trashBin.transform.position.x, trashBin.transform.position.y + 0.3f,
                    trashBin.transform.position.z);
                trash.toss(target, true);
            }
            else
            {
                trash.Kill();
            }
        }
    }

    private void onBalloonDetached(Balloon balloon)
    {
        removeFromInventory(balloon);
    }

    /// <summary>
    /// Adds 0.05 per eye-catching item to the base value, e.g. base 1 with two such items gives
    /// 1.1.
    /// </summary>
    private void recalculatePersonVisualInterestValue()
    {
        float newVisualInterestValue = baseVisualInterestValue;
        foreach (Item inventoryItem in inventory)
        {
            if (inventoryItem.interestingToLookAt)
            {
                newVisualInterestValue += 0.05f;
            }
        }

        visuallyInterestingObject.value = newVisualInterestValue;
    }

    /// <summary>
    /// Scores a price against its worth on 0..1. Below worth the score is 1 minus half of
    /// (price/worth)^1.6, so price 2 for worth 4 gives about 0.84; at or above worth it is 1 minus
    /// half the ratio, so equal gives 0.5 and double gives 0. A worth near zero scores 1 if the
    /// price is also near zero and 0 otherwise.
    /// </summary>
    public float calculatePriceStatisfaction(float price, float worth)
    {
        if (Mathf.Approximately(worth, 0))
        {
            if (Mathf.Approximately(price, worth))
            {
                return 1f;
            }

            return 0f;
        }

        float priceSatisfaction = 0;

        if (price < worth)
        {
            priceSatisfaction = 1f - Mathf.Pow(price / worth, 1.6f) * 0.5f;
        }
        else
        {
            priceSatisfaction = 1f - (price / worth) / 2f;
        }

        if (float.IsNaN(priceSatisfaction))
        {
            Debug.LogError("priceSatisfaction is NaN! price = " + price.ToString("R") + ", worth = " +
                           worth.ToString("R"));
        }

        return Mathf.Clamp01(priceSatisfaction);
    }

    /// <summary>
    /// Same score as calculatePriceStatisfaction, also added to the running sum and count for
    /// averaging.
    /// </summary>
    public float ratePriceStatisfaction(float price, float worth)
    {
        float priceSatisfaction = calculatePriceStatisfaction(price, worth);

        priceSatisfactionSum += priceSatisfaction;
        priceSatisfactionCount++;

        return priceSatisfaction;
    }

    /// <summary>
    /// Base persons never need more money; subclasses may override.
    /// </summary>
    public virtual float calculateNeedForMoreMoney()
    {
        return 0;
    }

    /// <summary>
    /// Base speed falls with tiredness: 0.8 at 0, 0.8 - 0.06 - 0.12 = 0.62 at 0.5 and 0.2 at 1. It
    /// is then scaled by the global and subclass multipliers, by 1.5 while the speed timer runs, by
    /// 0.6 while consuming and by up to 1.25 with a full sugar boost. The behaviour's minimum is
    /// applied last as a floor.
    /// </summary>
    public float calculateWalkingSpeed()
    {
        float walkingSpeed = (0.8f - Tiredness * 0.12f - Tiredness * Tiredness * 0.48f) *
                             Global.PERSON_SPEED_MULTIPLICATOR * getWalkingSpeedMultiplicator();

        if (increasedWalkingSpeedTimer > 0)
        {
            walkingSpeed *= 1.5f;
        }

        if (IsConsuming)
        {
            walkingSpeed *= 0.6f;
        }

        walkingSpeed *= 1 + SugarBoost * 0.25f;

        walkingSpeed = Mathf.Max(walkingSpeed, currentBehaviour.getMinWalkingSpeed());

        return walkingSpeed;
    }

    protected virtual float getWalkingSpeedMultiplicator()
    {
        return 1f;
    }

    public void setIncreasedWalkingSpeedTimer(float increasedWalkingSpeedTimer)
    {
        this.increasedWalkingSpeedTimer = increasedWalkingSpeedTimer;
    }

    public float getMinIntensity()
    {
        return MinIntensity;
    }

    public float getMaxIntensity()
    {
        return MaxIntensity;
    }

    /// <summary>
    /// Widens the bracket by factor × 0.0375 on each side and clamps to 0..1; e.g. factor 2 turns
    /// 0.3..0.5 into 0.225..0.575.
    /// </summary>
    public void widenIntensityBracket(float factor)
    {
        float maxOffset = factor * 0.075f;
        MinIntensity = Mathf.Clamp01(MinIntensity - maxOffset / 2f);
        MaxIntensity = Mathf.Clamp01(MaxIntensity + maxOffset / 2f);
    }

    /// <summary>
    /// Counts LeftAttractionExperience entries whose station belongs to this attraction and returns
    /// the latest time stamp; with none, the count is 0 and the time int.MinValue.
    /// </summary>
    public void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime)
    {
        previousVisitsCount = 0;
        lastVisitTime = int.MinValue;

        List<Experience> experiences = experienceLog.getExperiences();
        for (int i = 0; i < experiences.Count; i++)
        {
            if (!(experiences[i] is LeftAttractionExperience experience))
            {
                continue;
            }

            if (experience.stationController == null || experience.stationController.getAttraction() == null)
            {
                continue;
            }

            if (experience.stationController.getAttraction() != attraction)
            {
                continue;
            }

            if (experience.timeStamp > lastVisitTime)
            {
                lastVisitTime = experience.timeStamp;
            }

            previousVisitsCount++;
        }
    }

    public virtual Attraction getFavoriteAttraction()
    {
        return null;
    }

    public virtual bool doesCarryTrash()
    {
        return carriesTrash;
    }

    public virtual int getTimeSinceLastRideVisit()
    {
        return 0;
    }

    /// <summary>
    /// Yields matching items lazily, newest first, since addToInventory appends.
    /// </summary>
    public IEnumerable<T> getFromInventory<T>() where T : Item
    {
        for (int i = inventory.Count - 1; i >= 0; i--)
        {
            Item inventoryItem = inventory[i];
            if (inventoryItem == null)
            {
                Debug.LogWarning("InventoryItem of type " + inventoryItem.GetType() +
                                 " is null! Hasn't been properly removed from inventory somewhere.");
                inventory.RemoveAt(i);
                continue;
            }

            if (inventoryItem is T)
            {
                yield return (T)(object)inventoryItem;
            }
        }
    }

    public int getFromInventoryCount<T>() where T : Item
    {
        int count = 0;
        for (int i = inventory.Count - 1; i >= 0; i--)
        {
            if (inventory[i] is T)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Newest matching item, or null when there is none.
    /// </summary>
    public T getFromInventoryFirst<T>() where T : Item
    {
        return getFromInventory<T>().FirstOrDefault();
    }

    // end of event => kill this person
    public void die(DeathReason reason, bool silent = false)
    {
        // Announces the death with a message for the reason, raises the global event, spawns a
        // ghost tinted with custom color slot 2 when that slot exists, plays its sound and kills
        // the person, which runs onKill.
        string text = I18N.GetString("{0} has died!", getName());

        switch (reason)
        {
            case DeathReason.COASTER_CRASHED:
                text = I18N.GetString("{0} has died in a crash!", getName());
                break;
            case DeathReason.DROWNED:
                text = I18N.GetString("{0} has drowned!", getName());
                break;
        }

        EventManager.Instance.RaiseOnPersonDied(this, reason);

        NotificationBar.Instance.addNotification(
            new Notification(text, Notification.Type.PERSON_DEATH, cachedTransform.position), silent);

        ParticleSystem particles = UnityEngine.Object.Instantiate(AssetManager.Instance.personDeathGhostGO);
        particles.transform.position = transform.position;
        Color[] colors = customColors.getColors();
        if (colors.Length > 2)
        {
            var main = particles.main;
            main.startColor = colors[2];
        }

        SoundAssetManager.Instance.personGhost.playFlat(particles.transform, true);

        Kill();
    }

    public virtual void onLeavePark()
    {
    }


    /// <summary>
    /// Busy means the current behaviour is not an idle one; idle items and block listeners only run
    /// when the person is not busy.
    /// </summary>
    public virtual bool isBusy()
    {
        return !currentBehaviour.isIdleBehaviour();
    }

    /// <summary>
    /// Marks the seat occupied first, then sets SittingOn, whose setter queues the seating work on
    /// the main thread.
    /// </summary>
    public void sitDownOn(Seat seat)
    {
        seat.beOccupied(this);
        SittingOn = seat;
    }

    /// <summary>
    /// The setter ignores repeats and queues setToSittingPosition so the transform and animator are
    /// changed on the main thread; it is private, so seating goes through sitDownOn and standUp.
    /// </summary>
    public Seat SittingOn {
        get { return __sittingOn; }
        private set
        {
            if (value == __sittingOn)
            {
                return;
            }

            needsLerpRotation = false;

            __sittingOn = value;
            ExecuteOnMainThread.add<ActionSetToSittingPosition>().set(this);
        }
    }

    private Seat __sittingOn;
    private Coroutine coroutineSitDownTransition;

    /// <summary>
    /// Applies the current SittingOn. With a seat it parents the person to it and either animates
    /// into place or snaps there when hidden, loading or without an animator. Without one it stops
    /// any transition, triggers stand-up and parents the person back to the guests parent.
    /// </summary>
    public void setToSittingPosition()
    {
        if (__sittingOn != null)
        {
            bool animateTransition = animator != null && !Deserializer.Instance.isDeserializing && isVisible;

            cachedTransform.cachedParent = __sittingOn.cachedTransform;


            if (animateTransition)
            {
                coroutineSitDownTransition = StartCoroutine(animateSitDownTransition());
            }
            else
            {
                cachedTransform.localRotation = Quaternion.identity;
                cachedTransform.localPosition = getSittingOffset(__sittingOn);
            }


            __sittingOn.setAnimatorValues(this, animator, rightHand.IsCarryingItemInHand);

            velocity = Vector3.zero;
        }
        else
        {
            if (coroutineSitDownTransition != null)
            {
                StopCoroutine(coroutineSitDownTransition);
                coroutineSitDownTransition = null;
            }

            animator.ResetTrigger(animationTriggerSitDown);
            animator.SetTrigger(animationTriggerStandUp);
            cachedTransform.parent = gameController.park.guestsParent;
        }
    }

    /// <summary>
    /// Moves and turns from the current local pose to the seat pose over 0.56 s, with Mirrored set
    /// from the starting yaw.
    /// </summary>
    private IEnumerator animateSitDownTransition()
    {
        float t = 0;

        Quaternion startRotation = cachedTransform.localRotation;
        Quaternion targetRotation = Quaternion.identity;
        animator.SetFloat(animationParamMirrored, startRotation.eulerAngles.y > 0 ? 1 : 0);
        Vector3 startPosition = cachedTransform.localPosition;
        Vector3 endPosition = getSittingOffset(SittingOn);
        while (t < 1.0f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / 0.56f);
            cachedTransform.localRotation = Quaternion.Lerp(startRotation, targetRotation, t);
            cachedTransform.localPosition = Vector3.Lerp(startPosition, endPosition, t);
            yield return null;
        }

        coroutineSitDownTransition = null;
    }

    /// <summary>
    /// Standing seat types need no offset; others shift the person so the butt bone lands on the
    /// seat, plus 0.04008 up.
    /// </summary>
    public Vector3 getSittingOffset(Seat seat)
    {
        if (seat == null || seat.sittingType == Seat.SittingType.STAND_NORMAL)
            return Vector3.zero;

        return getSittingOffset();
    }

    public Vector3 getSittingOffset()
    {
        return -butt.transform.localPosition + Vector3.up * 0.04008f;
    }

    /// <summary>
    /// Clears SittingOn before freeing the seat, so stand-up is queued before the seat is released.
    /// </summary>
    public void standUp()
    {
        Seat seat = SittingOn;
        if (seat != null)
        {
            SittingOn = null;
            seat.beFreed();
        }
    }

    /// <summary>
    /// Despawns a person that may despawn when it steps from a non-spawn block onto a spawn tile;
    /// moving between spawn tiles does not count. The kill is queued on the main thread.
    /// </summary>
    protected virtual void onReachedNewBlock()
    {
        if (previousBlock != null && canDespawn() && currentBlock != null)
        {
            if (gameController.park.isSpawnTile(currentBlock.tilePosition))
            {
                if (previousBlock != null && gameController.park.isSpawnTile(previousBlock.tilePosition))
                {
                    return;
                }

                ExecuteOnMainThread.add<ActionSMBKill>().set(this);
            }
        }
    }

    /// <summary>
    /// Only unique persons think special thoughts. One with a particular tag complains about the
    /// silence, with one of three lines, when all sound is muted; otherwise a random entry from the
    /// unique person's list is used.
    /// </summary>
    public void thinkSpecialThought()
    {
        if (uniqueID < 0)
        {
            return;
        }

        UniquePerson uniquePerson = UniquePersonManager.Instance.getUniquePerson(uniqueID);

        if (uniquePerson.tag == UniquePerson.Tag.GORDON && gameController.isAllSoundMuted())
        {
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0:
                    think(new Thought(I18N.GetString("THIS PARK SURE IS QUIET."), Thought.Emotion.ANGRY, null));
                    break;
                case 1:
                    think(new Thought(I18N.GetString("It's so silent here..."), Thought.Emotion.SAD, null));
                    break;
                case 2:
                    think(new Thought(I18N.GetString("Where's the music?"), Thought.Emotion.SAD, null));
                    break;
            }

            return;
        }

        if (uniquePerson.specialThoughts.Length > 0)
        {
            UniquePerson.SpecialThoughtEntry entry =
                uniquePerson.specialThoughts[UnityEngine.Random.Range(0, uniquePerson.specialThoughts.Length)];
            think(new Thought(I18N.GetString(entry.text), entry.emotion, null));
        }
    }

    private bool previousAnimatorEnabled = true;
    private bool previousFaceEnabled = true;
    private static int tickFramerateInvisibleAnimators = Mathf.RoundToInt(tickDeltaTimeInvisibleAnimators * 60f);

    [NonSerialized]
    public bool useBakedAnimations = false;
    [NonSerialized]
    public float bakedAnimationTime = 0;
    private float increasedWalkingSpeedTimer = 0;

    public void setAnimationSpeedFromWalkingSpeed(float walkingSpeed)
    {
        this.walkingSpeed = walkingSpeed;
    }

    public void lerpRotation()
    {
    }

    /// <summary>
    /// Adds a HeadLook at most once and only when the global switch allows it; stopHeadLook removes
    /// it.
    /// </summary>
    public void startHeadLook()
    {
        if (Global.PERSON_HEADLOOK_ENABLED && headLook == null)
        {
            headLook = bodyRenderer.gameObject.AddComponent<HeadLook>();
        }
    }

    public void stopHeadLook()
    {
        if (headLook != null)
        {
            headLook.Kill();
            headLook = null;
        }
    }

    /// <summary>
    /// Resting appeal on 0..1: 1 while consuming, 1 when tired and not already resting, the nausea
    /// level when sick, and otherwise the tiredness level.
    /// </summary>
    public virtual float calculateRestingInterest()
    {
        if (IsConsuming)
        {
            return 1f;
        }

        if (Tiredness > tirednessThresholdIsTired && !(currentBehaviour is RestingBehaviour))
        {
            return 1f;
        }

        if (Nausea > nauseaThresholdIsSick)
        {
            return Nausea;
        }

        return Tiredness;
    }

    /// <summary>
    /// The shop returns the product instance that goes into the inventory, while the experience
    /// records the requested product.
    /// </summary>
    public void buyProduct(ProductShop shop, Product product)
    {
        Product tossedProduct = shop.buyProduct(this, product);
        addToInventory(tossedProduct);
        experienceLog.addExperience(new BoughtProductExperience(cachedTransform.position, product));
    }

    /// <summary>
    /// Deducts the cost from the person, books the same amount in park finances and, for a positive
    /// cost, plays the spend sound if the person is visible.
    /// </summary>
    public virtual void makePurchase(MonthlyTransactions.Transaction transaction, float cost)
    {
        Money -= cost;
        gameController.park.parkInfo.moneyTransaction(cost, transaction);

        if (isVisible && cost > 0)
        {
            ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(SoundAssetManager.Instance.guestSpendMoney, cachedTransform.linkedTransform, false);
        }
    }

    /// <summary>
    /// Cooldowns only lengthen: an earlier end never replaces a later one, e.g. one ending at 200
    /// stays when a 30-unit cooldown is set at time 150.
    /// </summary>
    public void setCooldownOn(object cooldownObject, int duration)
    {
        int finalTime = ParkInfo.ParkTime + duration;

        if (!cooldowns.ContainsKey(cooldownObject) || cooldowns[cooldownObject] < finalTime)
        {
            cooldowns[cooldownObject] = finalTime;
        }
    }

    /// <summary>
    /// True while the stored end lies after the current park time; unknown keys have no cooldown.
    /// </summary>
    public bool hasCooldownOn(object cooldownObject)
    {
        if (cooldownObject == null)
        {
            Debug.LogError("Trying to get cooldown for null object.");
            return false;
        }

        int cooldown;
        if (cooldowns.TryGetValue(cooldownObject, out cooldown))
        {
            return cooldown > ParkInfo.ParkTime;
        }

        return false;
    }

    /// <summary>
    /// An attraction counts for pathfinding only when it has no cooldown and the person can pay its
    /// entrance fee.
    /// </summary>
    public virtual bool canUseForPathfinding(Attraction attraction)
    {
        return !hasCooldownOn(attraction) && money >= attraction.entranceFee;
    }

    /// <summary>
    /// Inside a queue, a queueing person may not step to a queue block farther from the entrance;
    /// all other moves defer to the target block.
    /// </summary>
    public virtual bool canWanderOnto(Block fromBlock, Block toBlock)
    {
        if (currentBehaviour is QueueingBehaviour && toBlock is Queue && fromBlock is Queue &&
            (toBlock as Queue).distanceToEntrance > (fromBlock as Queue).distanceToEntrance)
        {
            return false;
        }

        return toBlock.canBeWanderedOn(fromBlock, this);
    }

    public virtual bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
    {
        return false;
    }

    public virtual float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
    {
        return 1;
    }

    /// <summary>
    /// Runs every visible frame. On face-update ticks it may pick a new gaze within ±6° of yaw and
    /// -8..2° of pitch, more often with sugar (1 in 3 with no boost, every time with a full one),
    /// and eases the eyes toward it and the brows half as far. Blinks squash the eyes' y scale to 0
    /// and back, reopening to 1 + 0.45 × sugar boost.
    /// </summary>
    private void moveEyes()
    {
        if (eyes == null)
        {
            return;
        }

        if (shouldUpdateFaceDuringThisFrame &&
            UnityEngine.Random.Range(0, 3 - Mathf.RoundToInt(2 * SugarBoost)) == 0)
        {
            eyeFocus = Quaternion.AngleAxis(UnityEngine.Random.Range(-6f, 6f), Vector3.up) *
                       Quaternion.AngleAxis(UnityEngine.Random.Range(-8f, 2f), Vector3.right);
            eyeMoveT = 0f;
            eyeMove = true;
        }

        if (eyeMove)
        {
            // eyeMoveT rises by ten times the frame time, so a gaze shift completes in about 0.1
            // s.
            eyeMoveT += Time.deltaTime * moneyThresholdNeedsMoney;
            eyes.localRotation = Quaternion.Lerp(eyes.localRotation, eyeFocus, eyeMoveT);
            brows.localRotation =
                Quaternion.Lerp(brows.localRotation, Quaternion.Lerp(Quaternion.identity, eyeFocus, 0.5f), eyeMoveT);

            if (eyeMoveT >= 1f)
            {
                eyeMove = false;
            }
        }

        if (eyeBlink)
        {
            Vector3 scale = eyes.transform.localScale;
            scale.y = Mathf.Lerp(scale.y, eyeBlinkState, Time.deltaTime * 20f);
            eyes.transform.localScale = scale;
                
            // Fully closed, so the target switches back to open.
            if (scale.y < 0.01f)
            {
                eyeBlinkState = 1f + SugarBoost * 0.45f;
            }
            else if (scale.y > eyeBlinkState - 0.01f && eyeBlinkState > 0f)
            {
                eyeBlink = false;
                scale.y = eyeBlinkState;
                eyes.transform.localScale = scale;
            }
        }
        else if (shouldUpdateFaceDuringThisFrame &&
                 UnityEngine.Random.Range(0, 6 - Mathf.RoundToInt(2 * SugarBoost)) == 0)
        {
            // Blink chance per face update is 1 in 6 with no sugar and 1 in 4 with a full boost.
            eyeBlink = true;
            eyeBlinkState = 0f;
        }
    }

    /// <summary>
    /// Re-equips the first worn item in the inventory for that location, if there is one.
    /// </summary>
    private void equipItemFromInventory(WearableProduct.BodyLocation bodyLocation)
    {
        foreach (Item item in inventory)
        {
            if (item is WearableProduct)
            {
                WearableProduct wearableProduct = item as WearableProduct;
                if (wearableProduct.bodyLocation == bodyLocation)
                {
                    equipItem(wearableProduct);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Only head and face locations are equipped here; subclasses may handle more.
    /// </summary>
    protected virtual void equipItem(WearableProduct item)
    {
        if (item.bodyLocation == WearableProduct.BodyLocation.HEAD)
        {
            setHeadItem(item);
        }
        else if (item.bodyLocation == WearableProduct.BodyLocation.FACE)
        {
            setFaceItem(item);
        }
    }

    /// <summary>
    /// Replaces any head item; the hair stays visible only if the new item allows it.
    /// </summary>
    protected void setHeadItem(WearableProduct item)
    {
        unequipItem(WearableProduct.BodyLocation.HEAD);
        if (hairstyleInstance != null)
        {
            hairstyleInstance.SetActive(item.dontHideHair);
        }

        equippedItems.Add(WearableProduct.BodyLocation.HEAD, item);
        item.show(!isVisible);
        item.transform.parent = head.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.Euler(90, 270, 0);
    }

    protected void unequipItem(WearableProduct.BodyLocation bodyLocation)
    {
        if (equippedItems.ContainsKey(bodyLocation))
        {
            equippedItems[bodyLocation].gameObject.SetActive(false);
            equippedItems.Remove(bodyLocation);
            if (bodyLocation == WearableProduct.BodyLocation.HEAD && hairstyleInstance != null)
            {
                hairstyleInstance.SetActive(true);
            }
        }
    }

    protected void setFaceItem(WearableProduct item)
    {
        unequipItem(WearableProduct.BodyLocation.FACE);
        equippedItems.Add(WearableProduct.BodyLocation.FACE, item);
        item.show(!isVisible);
        item.transform.parent = head.transform;
        item.transform.localPosition = Vector3.zero;
        item.transform.localRotation = Quaternion.Euler(90, 270, 0);
    }

    /// <summary>
    /// Recreates the hair from the saved index, hidden if a head item is already worn.
    /// </summary>
    protected void instantiateHairstyle()
    {
        if (hairstyleInstance != null)
        {
            Destroy(hairstyleInstance);
        }
        if (getBodyPartsContainer().getHairstylesCount(true) > 0)
        {
            hairstyleInstance = UnityEngine.Object.Instantiate(getBodyPartsContainer().getHairstyle(hairstyle, true),
                head.transform);
            hairstyleInstance.transform.localPosition = Vector3.zero;
            hairstyleInstance.transform.localRotation = Quaternion.Euler(90, 270, 0);

            // hide hair if head item is equipped
            if (equippedItems.ContainsKey(WearableProduct.BodyLocation.HEAD))
            {
                hairstyleInstance.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Offset of 0.05 to the side: foot 1 goes right and -1 goes left.
    /// </summary>
    private Vector3 getFootPosition(int foot)
    {
        return transform.position + transform.right * footSpacing * foot;
    }

    /// <summary>
    /// Decides whether the person should leave a ride at the given station.
    /// </summary>
    /// <param name="stationController">Station to choose with.</param>
    /// <returns>true if person should leave attraction.</returns>
    public bool shouldLeaveTrackedRide(StationController stationController)
    {
        if (!(stationController.getAttraction() is TransportRide))
        {
            return true;
        }

        // A plan that expects to leave this attraction decides exactly: the person leaves only at
        // the station the plan expects.
        if (longTermPlan != null)
        {
            ExpectedExperience? expectedExperience = longTermPlan.getNextExpectedExperience();
            if (expectedExperience != null)
            {
                if (expectedExperience.Value.experience is LeftAttractionExperience)
                {
                    LeftAttractionExperience leftAttractionExperience =
                        expectedExperience.Value.experience as LeftAttractionExperience;
                    if (leftAttractionExperience.stationController.getAttraction() ==
                        stationController.getAttraction())
                    {
                        return leftAttractionExperience.stationController == stationController;
                    }
                }
            }
        }

        // Rides with two or fewer stations always let the person leave; larger ones give a 50 %
        // chance at each station.
        if (stationController.getAttraction().getStationControllersCount() <= 2)
        {
            return true;
        }

        return UnityEngine.Random.Range(0, 2) == 0;
    }

    /// <summary>
    /// Notifies the old plan, then initializes the new one; passing null just ends the current
    /// plan.
    /// </summary>
    public void startLongTermPlan(LongTermPlan longTermPlan)
    {
        if (this.longTermPlan != null)
        {
            this.longTermPlan.onChangeAwayFromThisPlan();
        }

        this.longTermPlan = longTermPlan;

        if (longTermPlan != null)
        {
            longTermPlan.Initialize();
        }
    }

    /// <summary>
    /// Finds an owned item of the same prefab type as the given prefab and puts it in its hand,
    /// emptying both hands first for a two-handed item.
    /// </summary>
    protected void PutItemFromInventoryInHand(GameObject itemPrefab)
    {
        Item item = itemPrefab.GetComponent<Item>();
        if (item == null)
        {
            Debug.LogError("This is not an Item that can be put into the hand!");
            return;
        }

        // find item in inventory
        Item itemToPutInHand = null;
        foreach (Item _item in inventory)
        {
            if (item.getPrefabType() == _item.getPrefabType())
            {
                itemToPutInHand = _item;
                break;
            }
        }

        if (itemToPutInHand != null)
        {
            // clear hands for two handed item
            if (itemToPutInHand.isTwoHanded)
            {
                leftHand.ItemInHand = null;
                rightHand.ItemInHand = null;
            }

            getHandForSide(itemToPutInHand.handSide).ItemInHand = itemToPutInHand;
        }
        else
        {
            Debug.LogWarning("No item of type " + item + " in inventory that could be put into hand!", this);
        }
    }

    /// <summary>
    /// Spawns a fresh pooled item instead of taking one from the inventory.
    /// </summary>
    public void PutItemInHand(GameObject item)
    {
        Item newItem = ObjectPoolExtensions.Spawn(item).GetComponent<Item>();

        // clear hands for two handed item
        if (newItem.isTwoHanded)
        {
            leftHand.ItemInHand = null;
            rightHand.ItemInHand = null;
        }

        getHandForSide(newItem.handSide).ItemInHand = newItem;
    }

    public void PutAwayItemInHand()
    {
        rightHand.ItemInHand = null;
        leftHand.ItemInHand = null;
    }

    /// <summary>
    /// Interrupts only an idle animation in progress or starting, switching to Stand and emptying
    /// both hands.
    /// </summary>
    public void interruptIdleAnimation()
    {
        if (animator.IsInOrTransitioningToTaggedState(animationLayerIndexBase, animationTagIdle))
        {
            animator.Play(animationStand);
            PutAwayItemInHand();
        }
    }

    public virtual int getUnitsToWalkUntilTired()
    {
        return unitsToWalkUntilTired;
    }

    /// <summary>
    /// changeBehaviour(null) only sends the exit call to the old behaviour, so currentBehaviour is
    /// cleared by hand before moving and restarting as roaming.
    /// </summary>
    public void teleportToPosition(Vector3 position)
    {
        changeBehaviour(null);
        currentBehaviour = null;
        setPosition(position);
        cachedTransform.dontSyncPositionAfterParentChange = true;

        instantlyChangeBehaviour<RoamingBehaviour>();
    }

    public void teleportToValidPosition()
    {
        // Always uses the first park entrance.
        teleportToPosition(gameController.park.parkEntrances[0].getRandomPathTileInsidePark().centerPosition);
    }

    public virtual void triggerLongTermPlan()
    {
    }

    /// <summary>
    /// Builds and caches forename, quoted nickname and surname, leaving out empty parts; e.g. F, N,
    /// S give F "N" S, and only S gives S.
    /// </summary>
    public override String getName()
    {
        if (__name == null)
        {
            if (!String.IsNullOrEmpty(nickname))
            {
                __name = "\"" + nickname + "\"";
                if (!String.IsNullOrEmpty(forename))
                {
                    __name = forename + " " + __name;
                }
            }
            else
            {
                __name = forename;
            }

            if (!String.IsNullOrEmpty(surname))
            {
                if (!String.IsNullOrEmpty(__name))
                {
                    __name += " ";
                }
                else
                {
                    __name = string.Empty;
                }

                __name += surname;
            }
        }
        return __name;
    }

    /// <summary>
    /// overrides are used for employees with job titles which are prepended
    /// </summary>
    public virtual String getJobAndName()
    {
        if (__jobAndName == null)
        {
            __jobAndName = getName();
        }

        return __jobAndName;
    }

    /// <summary>
    /// Prefixes a star sprite tag for favorites; cached until setIsFavorite or setName clears it.
    /// </summary>
    public virtual String getNameForUI()
    {
        if (__nameForUI == null)
        {
            __nameForUI = getJobAndName();

            if (isFavorite)
            {
                __nameForUI = "<sprite=\"ui_icon_peepstaralert\" name=\"ui_icon_peepstaralert\"> " + __nameForUI;
            }
        }

        return __nameForUI;
    }

    public bool hasName(string forename, string surname)
    {
        return this.forename == forename && this.surname == surname;
    }

    protected virtual String getDebugInfo()
    {
        String debugInfo = currentBehaviour.ToString();
        if (currentBehaviour is TreeBehaviour)
        {
            debugInfo += "\nBehaviourTree: " + (currentBehaviour as TreeBehaviour).treeRootNode;
        }

        if (currentBehaviour is QueueingBehaviour)
        {
            int positionInQueue = (currentBehaviour as QueueingBehaviour).StationController.queueingPeople
                .FindIndex(guest => guest == this);
            debugInfo += "\nQueue position: " + positionInQueue;
        }

        if (longTermPlan != null)
        {
            debugInfo += "\nLong term plan: " + longTermPlan;
        }

        return debugInfo;
    }

    public Hand getHandForSide(Hand.Side handSide)
    {
        return handSide == Hand.Side.LEFT ? leftHand : rightHand;
    }

    /// <summary>
    /// Clears all cached name strings so they are rebuilt on the next read.
    /// </summary>
    public void setName(string firstName, string nickname, string lastName)
    {
        forename = firstName;
        this.nickname = nickname;
        surname = lastName;

        __name = null;
        __jobAndName = null;
        __nameForUI = null;

        if (OnNameChanged != null)
        {
            OnNameChanged(this);
        }
    }

    /// <summary>
    /// Nausea from a ride rating: rating × 0.9, scaled by tolerance from 1 at 0 down to 0.2 at 1.
    /// Within the 0.2..0.8 clamp the factor spans 0.84..0.36, e.g. rating 1 at tolerance 0.5 gives
    /// 0.54 before the global multiplier.
    /// </summary>
    public float getNauseaProducedFromNauseaRating(float nauseaRating)
    {
        return nauseaRating * 0.9f * Mathf.Lerp(1, minNauseaTolerance, NauseaTolerance) * Global.PERSON_NAUSEA_MULTIPLICATOR;
    }

    /// <summary>
    /// Appends the plan's status in parentheses unless the person is already heading somewhere, and
    /// takes the plan's buttons if the behaviour has none.
    /// </summary>
    public virtual PersonStatus getStatus()
    {
        PersonStatus status = currentBehaviour.getStatus();

        if (!(currentBehaviour is GoToLocationBehaviour) && longTermPlan != null)
        {
            PersonStatus longTermPlanStatus = longTermPlan.getStatus();
            status.text += " (" + longTermPlanStatus.text + ")";

            if (status.buttons == null)
            {
                status.buttons = longTermPlanStatus.buttons;
            }
        }

        return status;
    }

    public ReadOnlyCollection<PersonBehaviour> getBehaviours()
    {
        return behavioursReadOnly;
    }

    /// <summary>
    /// Fires the event and clears the UI name only on an actual change.
    /// </summary>
    public void setIsFavorite(bool isFavorite)
    {
        if (isFavorite == this.isFavorite)
            return;

        this.isFavorite = isFavorite;
        __nameForUI = null;

        if (OnIsFavoriteChanged != null)
        {
            OnIsFavoriteChanged(this);
        }
    }

    /// <summary>
    /// Uniform pick among the candidates; the prohibited list is not used here but is passed on to
    /// overrides.
    /// </summary>
    public virtual Block pickWanderBlock(Block[] blocks, int blockCount, Block[] prohibitedBlocks, int prohibitedBlockCount)
    {
        if (blockCount < 1)
            return null;

        return blocks[RandomGenerator.Range(0, blockCount)];
    }

    /// <summary>
    /// Becoming a vandal adds a bandana item; ceasing to be one removes every bandana and then
    /// re-equips a head item left in the inventory.
    /// </summary>
    public void setIsVandal(bool isVandal)
    {
        if (this.isVandal != isVandal)
        {
            this.isVandal = isVandal;

            if (isVandal)
            {
                Item item = AssetManager.Instance.instantiatePrefab<Item>(Prefabs.VandalBandana);
                item.Initialize();
                addToInventory(item);
            }
            else
            {
                for (int i = inventory.Count - 1; i >= 0; i--)
                {
                    if (inventory[i] != null && inventory[i].getPrefabType() == Prefabs.VandalBandana)
                    {
                        Item item = inventory[i];
                        removeFromInventory(item);
                        item.animatedKill();
                    }
                }

                equipItemFromInventory(WearableProduct.BodyLocation.HEAD);
            }
        }
    }

    /// <summary>
    /// Unparented persons use the cached position the simulation writes; parented ones read the
    /// live transform.
    /// </summary>
    public Vector3 getCurrentWorldPosition()
    {
        if (transform.parent == null)
        {
            return cachedTransform.position;
        }

        return transform.position;
    }

    public override Vector3 getPositionForSerialization()
    {
        if (transform.parent == null)
        {
            return cachedTransform.position;
        }

        return transform.position;
    }

    /// <summary>
    /// Adds the current behaviour and the ids of the serializable inventory items; the items are
    /// saved as their own objects and resolved by id on load.
    /// </summary>
    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values.Add("behaviour", Serializer.serialize(context, currentBehaviour));

        if (inventory.Count > 0)
        {
            values.Add("inventory", inventory.Where(item => item.canBeSerialized()).Select(item => item.getId()).ToArray());
        }
    }

    /// <summary>
    /// Becoming visible forces a transform sync, since hidden persons may not have been written.
    /// </summary>
    private void onVisibilityChanged(bool isVisible)
    {
        visibilityChanged = true;
        this.isVisible = isVisible;
        if (isVisible)
        {
            cachedTransform.hasChanged = true;
        }

        onVisibilityChanged();
    }

    private void onVisibilityDistanceBandIndexChanged(int distanceBandIndex)
    {
        this.distanceBandIndex = distanceBandIndex;
    }

    /// <summary>
    /// On hiding, shifts the tick phase by up to one hidden tick so hidden persons spread out, and
    /// drops any footprint trail.
    /// </summary>
    private void onVisibilityChanged()
    {
        if (!isVisible)
        {
            // randomize so that tick updates are not always at the same time
            accumulatedTickTime += UnityEngine.Random.value * tickDeltaTimeInvisible * Time.timeScale;
            vomitOnFeet = 0;
        }
    }

    /// <summary>
    /// Tries each spawn once, starting at a random one and wrapping, e.g. with 3 spawns and start 2
    /// the order is 2, 0, 1; the first reachable spawn becomes the exit target.
    /// </summary>
    protected virtual void startLeaveParkPlan()
    {
        IList<Spawn> spawns = gameController.park.getSpawns();
        int randomIndex = RandomGenerator.Range(0, spawns.Count);

        for (int i = 0; i < spawns.Count; i++)
        {
            int currentSpawnIndex = (randomIndex + i) % spawns.Count;

            Vector3 position = spawns[currentSpawnIndex].centerPosition;

            if (ConnectivityMapper.Instance.canReach(this, cachedTransform.position, position))
            {
                startLongTermPlan(new LeaveParkPlan(this, position));
                return;
            }
        }

        if (spawns.Count > 0)
        {
            onCantReachParkExit();
        }
        else
        {
            // With no spawns at all, the person is removed directly.
            ExecuteOnMainThread.add<ActionSMBKill>().set(this);
        }
    }

    /// <summary>
    /// Loses 10 % of current happiness, e.g. 0.5 becomes 0.45, and waits 30 units before the leave
    /// plan is tried again.
    /// </summary>
    public void onCantReachParkExit()
    {
        happiness -= 0.1f * happiness;
        think(new Thought(I18N.GetString("I can't get to the park exit!"), Thought.Emotion.ANGRY, GameController.Instance.park));
        setCooldownOn(COOLDOWN_LEAVE_PARK, 30);
    }

    /// <summary>
    /// Rebuilds what Initialize skips for loaded persons: the stitched body, the saved behaviour by
    /// type name and the inventory, which is resolved after all objects load because the items may
    /// not exist yet. Older saves are migrated: the seed comes from the name before version 8,
    /// color slots move up by one with a new hair color in slot 0 before 10, and the walking
    /// direction comes from the facing before 20.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        stitchAndOptimize();

        Dictionary<string, object> behaviourValues = (Dictionary<string, object>) values["behaviour"];
        currentBehaviour = getBehaviour(Type.GetType((string) behaviourValues["@type"]));
        if (currentBehaviour != null)
        {
            Serializer.deserialize(context, currentBehaviour, behaviourValues);
        }
        else
        {
            Debug.LogWarning("Failed to load behaviour (doesn't exist): " + behaviourValues["@type"]);
        }

        if (values.ContainsKey("inventory"))
        {
            Deserializer.Instance.addAfterDeserializationHandler((() =>
            {
                List<object> inventoryItems = (List<object>)values["inventory"];
                foreach (object item in inventoryItems)
                {
                    addToInventory(Deserializer.Instance.resolveReference<Item>((string)item));
                }
            }));
        }

        if (context.header.savegameVersion < 8)
        {
            seed = getName().GetHashCode();
        }
        
        if (context.header.savegameVersion < 10)
        {
            Deserializer.Instance.addAfterDeserializationHandler((() =>
            {
                CustomColors customColors = GetComponent<CustomColors>();
                Color[] colorsCache = customColors.getColors();
                Color[] colors = new Color[colorsCache.Length];
                // Slot i takes the old slot i - 1, so slot 0 is left for the hair color and the
                // last old slot has no place.
                for (int i = 1; i < colors.Length; i++)
                {
                    colors[i] = colorsCache[i - 1];
                }

                // maybe generate new random hair color
                if (getBodyPartsContainer().getHairstylesCount(true) > 0)
                {
                    GameObject hairstylePrefab = getBodyPartsContainer().getHairstyle(hairstyle, true);
                    HairStyleColorPalette hairStyleColorPalette =
                        hairstylePrefab.GetComponent<HairStyleColorPalette>();
                    if (hairStyleColorPalette != null)
                    {
                        // Uses an unseeded generator.
                        colors[0] = hairStyleColorPalette.getRandomColor(new System.Random());
                    }
                }

                customColors.setColors(colors, false);
            }));
        }

        if (context.header.savegameVersion < 20)
        {
            walkingDirection = transform.forward;
        }
        
        cachedTransform.syncRead(false);
    }

    public delegate void AnimationEventHandler();

    public enum Gender
    {
        MALE,
        FEMALE
    }

    public delegate void OnIsFavoriteChangedHandler(Person person);

    public delegate void OnNameChangedHandler(Person person);

    /// <summary>
    /// Animator hashes computed once from state, trigger, parameter and tag names; they must match
    /// the names in the animator controller.
    /// </summary>
    [NonSerialized]
    public static readonly Int32 animationCheer = Animator.StringToHash("Base Layer.Cheer");

    [NonSerialized]
    public static readonly Int32 animationSit = Animator.StringToHash("Sitting.Sit");

    [NonSerialized]
    public static readonly Int32 animationWalk = Animator.StringToHash("Walk.Walk");

    [NonSerialized]
    public static readonly Int32 animationWalkUnwell = Animator.StringToHash("Walk.UnwellWalk");

    [NonSerialized]
    public static readonly Int32 animationWalkCarryDelivery = Animator.StringToHash("Walk.CarryDeliveryWalk");

    [NonSerialized]
    public static readonly Int32 animationDrowning = Animator.StringToHash("Base Layer.Drowning");

    [NonSerialized]
    public static readonly Int32 animationPickedUp = Animator.StringToHash("Base Layer.PickedUp");

    [NonSerialized]
    public static readonly Int32 animationStand = Animator.StringToHash("Base Layer.Stand.Stand");

    [NonSerialized]
    public static readonly Int32 animationConsumeGeneric = Animator.StringToHash("Right Arm Layer.ConsumeGeneric");

    [NonSerialized]
    public static readonly Int32 animationConsumeDrinkStraw = Animator.StringToHash("Right Arm Layer.ConsumeDrinkStraw");

    [NonSerialized]
    public static readonly Int32 animationConsumeLick = Animator.StringToHash("Right Arm Layer.ConsumeLick");

    [NonSerialized]
    public static readonly Int32 animationTriggerConsumeWithHands = Animator.StringToHash("TriggerConsumeWithHands");

    [NonSerialized]
    public static readonly Int32 animationTriggerSitDown = Animator.StringToHash("TriggerSitDown");

    [NonSerialized]
    public static readonly Int32 animationTriggerStandUp = Animator.StringToHash("TriggerStandUp");

    [NonSerialized]
    public static readonly Int32 animationParamWalkingSpeed = Animator.StringToHash("WalkingSpeed");

    [NonSerialized]
    public static readonly Int32 animationParamDrivingSpeed = Animator.StringToHash("DrivingSpeed");

    [NonSerialized]
    public static readonly Int32 animationParamNausea = Animator.StringToHash("Nausea");

    [NonSerialized]
    public static readonly Int32 animationParamMirrored = Animator.StringToHash("Mirrored");

    [NonSerialized]
    public static readonly Int32 animationParamIsCarryingItemInRightHand =
        Animator.StringToHash("IsCarryingItemInRightHand");

    [NonSerialized]
    public static readonly Int32 animationParamIsCarryingToolInRightHand =
        Animator.StringToHash("IsCarryingToolInRightHand");

    [NonSerialized]
    public static readonly Int32 animationParamIsCarryingItemInLeftHand =
        Animator.StringToHash("IsCarryingItemInLeftHand");

    [NonSerialized]
    public static readonly Int32 animationParamIsCarryingToolInLeftHand =
        Animator.StringToHash("IsCarryingToolInLeftHand");

    [NonSerialized]
    public static readonly Int32 animationParamIsCarryingDelivery = Animator.StringToHash("IsCarryingDelivery");

    [NonSerialized]
    public static readonly Int32 animationParamIsArmsRaised = Animator.StringToHash("IsArmsRaised");

    [NonSerialized]
    public static readonly Int32 animationParamIsUnwell = Animator.StringToHash("IsUnwell");

    [NonSerialized]
    public static readonly Int32 animationParamToiletUrgency = Animator.StringToHash("ToiletUrgency");

    [NonSerialized]
    public static readonly Int32 animationParamSittingType = Animator.StringToHash("SittingType");

    [NonSerialized]
    public static readonly Int32 animationParamTriggerStartPathfinding =
        Animator.StringToHash("TriggerStartPathfinding");

    [NonSerialized]
    public static readonly Int32 animationParamIsPathfindingRunning = Animator.StringToHash("IsPathfindingRunning");

    [NonSerialized]
    public static readonly Int32 animationTagPathfinding = Animator.StringToHash("Pathfinding");

    [NonSerialized]
    public static readonly Int32 animationTagIdle = Animator.StringToHash("Idle");

    [NonSerialized]
    public static readonly Int32 animationParamTriggerIdleAnimation = Animator.StringToHash("TriggerIdleAnimation");

    [NonSerialized]
    public static readonly Int32 animationParamHeadHorizontal = Animator.StringToHash("HeadHorizontal");

    [NonSerialized]
    public static readonly Int32 animationParamHeadVertical = Animator.StringToHash("HeadVertical");

    [NonSerialized]
    public static readonly Int32 animationParamIsDrowning = Animator.StringToHash("IsDrowning");

    /// <summary>
    /// Shared static layer indices, written by the Awake of each person.
    /// </summary>
    [NonSerialized]
    public static Int32 animationLayerIndexBase = 0;

    [NonSerialized]
    public static Int32 animationHeadLayerIndex = 0;
}
