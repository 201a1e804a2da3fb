/*
 * Models a ride in the park: its closed, testing or open state, its condition and breakdowns,
 * maintenance and repair jobs, ride music, the guests on board, and the formulas guests use to
 * judge interest and price. Awake runs first and sets up caches and event subscriptions.
 * Initialize then registers the ride with the park and starts music and lights. After that,
 * eventUpdate ticks every StationController and, while canBreakDown holds, runs
 * maintenanceAndBreakdowns. A breakdown happens in two steps: triggerRandomBreakdown only queues
 * nextBreakReason, and a later triggerIsBroken or setBroken call turns it into a broken condition
 * through setCondition, which changes safety, music pitch and the park's jobs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Implements IUpdateEvent so that an update list calls eventUpdate. updateListNode holds this
/// object's node in that pooled list.
/// </summary>
public abstract class Attraction : BuildableObject, IOpinionableObject, ICustomizableName, IAdvertisable, IResearchable,
    IUpdateEvent, ISerialized, IEventedObject
{
    /// <summary>
    /// Only OPENED lets breakdowns and maintenance run (see canBreakDown). TESTING adds happy bots.
    /// CLOSED stops music and lights and ejects guests.
    /// </summary>
    public enum State
    {
        CLOSED = 0,
        TESTING = 1,
        OPENED = 2,
    }

    /// <summary>
    /// Any value other than OPERATIONAL counts as broken in isBroken. CRASHED also stamps
    /// lastCrashTime and halves satisfaction in setCondition.
    /// </summary>
    public enum Condition
    {
        OPERATIONAL = 0,
        BROKEN = 1,
        CRASHED = 2,
    }

    /// <summary>
    /// Each reason is its own bit, so possibleBreakReasons can hold a set of them. breakReason and
    /// nextBreakReason hold one value at a time.
    /// </summary>
    public enum BreakReason
    {
        NONE = 0,
        CRASHED = 1 << 1,
        STRUCK_BY_LIGHTNING = 1 << 2,
        RESTRAINTS_STUCK_OPEN = 1 << 3,
        RESTRAINTS_STUCK_CLOSED = 1 << 4,
        BRAKE_FAILURE = 1 << 5,
        BLOCK_BRAKE_FAILURE = 1 << 6,
        STATION_BRAKE_FAILURE = 1 << 7,
        CONTROL_FAILURE = 1 << 8,
        HYDRAULIC_LAUNCH_FAILURE = 1 << 9,
        STUCK = 1 << 10,
        ON_FIRE = 1 << 11
    }

    /// <summary>
    /// Chosen per ride. getFillAmountWaitPercentage maps each mode to a fraction, and
    /// GetFillAmountWaitStrings labels the modes in the same order.
    /// </summary>
    public enum FillAmountWait
    {
        ANY = 0,
        ANY_NOT_EMPTY = 1,
        HALF = 2,
        FULL = 3,
    }

    public delegate void OnEntranceFeeChangedHandler();

    public delegate void OnMaximumWaitTimeChangedHandler(int newMaximumWaitTime);

    public delegate void OnMinimumWaitTimeChangedHandler(int newMinimumWaitTime);

    public delegate void OnStartRideHandler();

    public delegate void OnSynchronizedStationsChangedHandler();

    /// <summary>
    /// Built lazily on first access, so the I18N lookups run only once a description is actually
    /// needed.
    /// </summary>
    private static Dictionary<BreakReason, string> __breakReasonDescriptions;

    public static Dictionary<BreakReason, string> breakReasonDescriptions
    {
        get
        {
            if (__breakReasonDescriptions == null)
            {
                __breakReasonDescriptions = new Dictionary<BreakReason, string>
                {
                    {BreakReason.NONE, I18N.GetString("Unknown")},
                    {BreakReason.CRASHED, I18N.GetString("Crashed")},
                    {BreakReason.STRUCK_BY_LIGHTNING, I18N.GetString("Struck by lightning")},
                    {BreakReason.RESTRAINTS_STUCK_OPEN, I18N.GetString("Restraints stuck open")},
                    {BreakReason.RESTRAINTS_STUCK_CLOSED, I18N.GetString("Restraints stuck closed")},
                    {BreakReason.BRAKE_FAILURE, I18N.GetString("Brake failure")},
                    {BreakReason.BLOCK_BRAKE_FAILURE, I18N.GetString("Block brake failure")},
                    {BreakReason.STATION_BRAKE_FAILURE, I18N.GetString("Station brake failure")},
                    {BreakReason.CONTROL_FAILURE, I18N.GetString("Control failure")},
                    {BreakReason.HYDRAULIC_LAUNCH_FAILURE, I18N.GetString("Hydraulic launch failure")},
                    {BreakReason.STUCK, I18N.GetString("Stuck")}
                };
            }

            return __breakReasonDescriptions;
        }
    }

    /// <summary>
    /// Pitch that the breakdown animation settles on and that startRideMusic applies while broken.
    /// CONTROL_FAILURE uses the next constant instead.
    /// </summary>
    private const float brokenMusicPitch = 0.50f;
    private const float brokenMusicPitchControlFailure = 1.5f;
    [MultilineAttribute] public string description;

    [Header("Operation Modes")]
    public bool canChangeFillAmountWait = true;
    public bool canHaveMinimumWaitTime = true;

    /// <summary>
    /// Copied to minimumWaitTime in Awake. The inspector hides it unless canHaveMinimumWaitTime is
    /// set, and FormerlySerializedAs lets data stored under the earlier field name load into it.
    /// </summary>
    [OnlyVisibleIf("canHaveMinimumWaitTime", true)] [FormerlySerializedAs("defaultWaitTime")]
    public int defaultMinimumWaitTime = 10;

    public bool canHaveMaximumWaitTime = true;
    [OnlyVisibleIf("canHaveMaximumWaitTime", true)] public int defaultMaximumWaitTime = 30;

    public bool hasTestMode = true;

    /// <summary>
    /// Base upkeep returned by getBaseMaintenanceCost. getMaintenanceCost scales it by
    /// maintenanceBudget and cuts it to a tenth while CLOSED.
    /// </summary>
    [Header("Money Balance")] [SerializeField]
    public float maintenanceCost;

    [Serialized] public FillAmountWait fillAmountWait;

    /// <summary>
    /// Read through getRainProtection. Below 0.8 the ride must stop in thunderstorms unless
    /// canOperateDuringThunderstorms is set, and during rain gaugeInterest scales interest by
    /// Lerp(0.1, 3, value).
    /// </summary>
    [Tooltip("How much protection does this ride offer against rain?")] [Range(0.0f, 1.0f)]
    public float rainProtection;

    /// <summary>
    /// gaugeInterest compares this with the weather through Utility.getTemperaturePreferenceFit.
    /// NONE skips that factor entirely.
    /// </summary>
    [Tooltip("Does this ride become more popular during cold/hot temperatures?")]
    public TemperaturePreference temperaturePreference;

    /// <summary>
    /// When set, gaugeInterest spreads the temperature factor from 0.4 to 1.6 instead of from 1.0
    /// to 1.25, so a poor fit lowers interest rather than merely not raising it.
    /// </summary>
    [OnlyVisibleIfNot("temperaturePreference", TemperaturePreference.NONE)]
    [Tooltip(
        "Does this ride become more unpopular if the temperature is the opposite of the preferred one?")]
    public bool temperaturePreferencePenalizeMiss;

    [Tooltip(
        "On scenic rides guests move their head around to look at things and are more likely to head for specific locations for a while after leaving")]
    public bool isScenicRide;

    public bool canOperateDuringThunderstorms;

    /// <summary>
    /// Multiplied with safety in resetBreakdownTimer to place the expected breakdown interval
    /// between 1800 s and 3600 s. A value of 1 with full safety gives the longest interval.
    /// </summary>
    [Header("Attraction Settings")] [Range(0.0f, 1.0f)]
    public float reliability = 1.0f;

    /// <summary>
    /// Bitmask of the reasons this ride may break for at random. Entries from
    /// getRandomBreakReasonProbabilities outside this mask get no weight.
    /// </summary>
    [BreakReason] public BreakReason possibleBreakReasons = BreakReason.RESTRAINTS_STUCK_OPEN | BreakReason.RESTRAINTS_STUCK_CLOSED;

    public float maxDecorationContributionExcitement = 0.1f;
    /// <summary>
    /// Applied in Initialize only to newly built rides. It is overridden to 0 when the park uses
    /// free ride entrance fees.
    /// </summary>
    public float defaultEntranceFee;

    public bool guestsCanRaiseArms = true;
    public bool guestsCanScream = true;
    /// <summary>
    /// Holds guests who are boarded, walking to a seat or walking to the exit. addGuestOnRide and
    /// removeGuestOnRide change it under a lock on this list.
    /// </summary>
    protected List<Guest> guestsOnRide = new List<Guest>();
    /// <summary>
    /// Wrapper created once in Awake. It reflects later changes to guestsOnRide instead of holding
    /// a copy.
    /// </summary>
    private ReadOnlyCollection<Guest> guestsOnRideReadOnly;

    public Entrance entranceGO;
    public Exit exitGO;

    [RideMusic] public string defaultRideMusicReferenceName;

    /// <summary>
    /// Kept only in saves. Blueprints and scenarios leave it out, so copies start at the default
    /// OPERATIONAL.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    protected Condition condition;
    
    /// <summary>
    /// Reason of the current or most recent breakdown. repair does not clear it, so
    /// animateRepairedMusicPitch can still read it after the fix.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    protected BreakReason breakReason;

    /// <summary>
    /// Filled by subclasses through addAttractionSetting. Each entry adds a UI panel in
    /// getSettingsUIPanels.
    /// </summary>
    protected IList<AttractionSetting> attractionSettings = new List<AttractionSetting>();

    /// <summary>
    /// List order sets each controller's stationIndex. stationControllersReadOnly wraps this same
    /// list instance.
    /// </summary>
    [Serialized] [DontInstantiateNewWhenDeserializing]
    protected List<StationController> stationControllers = new List<StationController>();
    private ReadOnlyCollection<StationController> stationControllersReadOnly;

    /// <summary>
    /// Seconds of park time after the last inspection before checkAddMaintainAttractionJob
    /// schedules maintenance. The default 2700 is 45 minutes.
    /// </summary>
    [System.NonSerialized] [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public int maintenanceInterval = 2700;

    /// <summary>
    /// float.MinValue means the ride has not crashed yet; at that value the field is not written
    /// out.
    /// </summary>
    [Serialized] [DontSerializeIfValue(float.MinValue)]
    [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public float lastCrashTime { get; private set; } = float.MinValue;

    /// <summary>
    /// Park time at which maintenanceAndBreakdowns next rolls a random break reason. Set by
    /// resetBreakdownTimer.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private int nextBreakdownTime;

    /// <summary>
    /// Null means getCustomizedName falls back to getName.
    /// </summary>
    [Serialized] private string customizedName;

    [Serialized] public float rideMusicVolume { get; private set; } = 1f;

    /// <summary>
    /// Cache for getCustomizedColorizedName, cleared by setCustomizedName.
    /// </summary>
    [System.NonSerialized] private string __customizedColorizedName;

    /// <summary>
    /// Created in Awake and re-synced in Initialize, onPositionedForPreview and deserialize.
    /// getFallbackCameraFocusPoint reads its position.
    /// </summary>
    protected CachedTransform cachedTransform;

    /// <summary>
    /// Weighted 75% against decoQueueScore's 25% in getDecoResultScore.
    /// </summary>
    [System.NonSerialized] [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public float decoAttractionScore;

    /// <summary>
    /// Average decoScore of the Path tiles leading to the entrances. updateDecoQueueScore refreshes
    /// it each time triggerOnStatsChanged runs.
    /// </summary>
    [System.NonSerialized] [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public float decoQueueScore;

    /// <summary>
    /// Starts true and is set again whenever an AttractionSetting changes. While it is true,
    /// calculateIntensityBracketMatch and calculateValueFor apply floors so the ride is not judged
    /// on stale ratings.
    /// </summary>
    [System.NonSerialized] [Serialized] [DontSerializeIfValue(true)] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public bool statsAreOutdated = true;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public AttractionTransactionHistories transactionHistories = new AttractionTransactionHistories();

    /// <summary>
    /// Created in Initialize for non-preview rides if loading did not restore one, and killed in
    /// onKill.
    /// </summary>
    [Serialized] private AttractionMaintenancePaymentProcessor maintenancePaymentProcessor;

    /// <summary>
    /// Registered through onAddEntrance. Kept apart from the stations so onKill can destroy every
    /// entrance object.
    /// </summary>
    protected List<Entrance> entrances = new List<Entrance>();

    protected List<Exit> exits = new List<Exit>();
    private int instanceID;
    /// <summary>
    /// Holds the single running pitch animation. Starting a new animation stops this one first.
    /// </summary>
    private Coroutine musicPitchChangeCoroutine;

    /// <summary>
    /// One handle per playing music source. startRideMusic fills it, stopRideMusic empties it, and
    /// every use null-checks each handle.
    /// </summary>
    private List<MHandle> rideMusicInstances = new List<MHandle>();

    public MainThreadEvent OnConditionChanged = new MainThreadEvent();
    public MainThreadEvent OnRepaired = new MainThreadEvent();
    public MainThreadEvent<State> OnStateChanged = new MainThreadEvent<State>();
    public MainThreadEvent OnCustomersCountChanged = new MainThreadEvent();
    public MainThreadEvent OnMissedCustomersLastMonthCountChanged = new MainThreadEvent();
    public MainThreadEvent OnCustomersLastMonthCountChanged = new MainThreadEvent();
    public MainThreadEvent OnGuestsOnRideChanged = new MainThreadEvent();

    public MainThreadEvent OnSatisfactionRateChanged { get; } = new MainThreadEvent();

    public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;

    public event OnMinimumWaitTimeChangedHandler OnMinimumWaitTimeChanged;

    public event OnMaximumWaitTimeChangedHandler OnMaximumWaitTimeChanged;

    public event OnSynchronizedStationsChangedHandler OnSynchronizedStationsChanged;

    public event OnEntranceFeeChangedHandler OnEntranceFeeChanged;

    public event OnStartRideHandler OnStartRide;

    public MainThreadEvent<Guest> OnGuestEntered = new MainThreadEvent<Guest>();

    public MainThreadEvent<Guest> OnGuestLeft = new MainThreadEvent<Guest>();

    public MainThreadEvent OnStatsChanged = new MainThreadEvent();

    public MainThreadEvent OnSafetyChanged = new MainThreadEvent();

    public MainThreadEvent<MaintainAttractionJob> OnMaintainAttractionJobStarted =
        new MainThreadEvent<MaintainAttractionJob>();

    /// <summary>
    /// Seeded from the defaults in Awake. After that, only setMinimumWaitTime and
    /// setMaximumWaitTime change these values, and they keep minimum at or below maximum.
    /// </summary>
    [Serialized] public int minimumWaitTime { get; private set; }

    [Serialized] public int maximumWaitTime { get; private set; }

    /// <summary>
    /// All-time count. The monthly counters below roll over in updateCustomersCount on every month
    /// change.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int customersCount { get; private set; }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int customersLastMonthCount { get; private set; }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int customersCurrentMonthCount { get; private set; }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int missedCustomersLastMonthCount { get; private set; }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int missedCustomersCurrentMonthCount { get; private set; }

    /// <summary>
    /// Multiplier on upkeep in getMaintenanceCost. averageMaintenanceBudget follows it week by week
    /// and sets how much a repair restores safety.
    /// </summary>
    [System.NonSerialized] [Serialized] public float maintenanceBudget = 1.0f;

    [System.NonSerialized] [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public float averageMaintenanceBudget = 1.0f;
    
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int breakdowns { get; private set; }

    /// <summary>
    /// Kept within 0..1 by triggerOnSafetyChanged. Breakdowns lower it and repairs raise it. It
    /// shortens the breakdown interval and, in gaugeInterest, reduces interest.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    protected float safety = 1.0f;

    [Serialized] public float entranceFee { get; private set; }

    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public State state { get; private set; }

    /// <summary>
    /// Park time of the last repair or of opening. It drives maintenance scheduling and how
    /// strongly breakdowns and repairs move safety.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int lastInspectionTime { get; private set; }

    /// <summary>
    /// Queued by triggerRandomBreakdown and consumed by setBroken. NONE means nothing is pending,
    /// and that value is not written out.
    /// </summary>
    [Serialized] [DontSerializeIfValue(BreakReason.NONE)]
    [DontSerializeIn(SerializationContext.Context.Blueprint)]
    public BreakReason nextBreakReason { get; protected set; }

    /// <summary>
    /// Cycle length used by getMaxCustomersPerMonth.
    /// </summary>
    [Serialized] public float duration { get; set; }

    /// <summary>
    /// Cleared to 0 by onBreakDown.
    /// </summary>
    public float startedRunningAtTime { get; set; }

    /// <summary>
    /// Running average of guest ratings, starting at 0.5. receiveRating updates it.
    /// </summary>
    [Serialized] [DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float satisfactionRate = 0.5f;

    [Serialized] public string rideMusicReferenceName { get; private set; }

    public bool isBeingEdited { get; private set; }

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    /// <summary>
    /// Writing through this property raises OnSatisfactionRateChanged. Both receiveRating and the
    /// crash branch of setCondition write this way.
    /// </summary>
    public float SatisfactionRate
    {
        get => satisfactionRate;
        private set
        {
            satisfactionRate = value;

            OnSatisfactionRateChanged.raise();
        }
    }

    public abstract float getExcitementRating();

    public abstract float getIntensityRating();

    public abstract float getNauseaRating();

    public abstract int getSeatCount();

    public abstract List<Vector3> getPathFromEntranceToSeat(Entrance entrance, Seat seat);

    public abstract List<Vector3> getPathFromSeatToExit(Seat seat, Exit exit);

    public abstract float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation,
        StationController toStation);

    public abstract void addHappyBots();

    public abstract void removeHappyBots();

    public abstract StationController getNewStationControllerInstance();

    public abstract Builder getNewEntranceBuilderInstance();

    public abstract Builder getNewExitBuilderInstance();

    /// <summary>
    /// Sets up everything Initialize relies on: the cached transform, the read-only wrappers, the
    /// wait times from their defaults, and subscriptions to month and week ticks and to OnRepaired.
    /// onKill removes the month and week subscriptions again.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        cachedTransform = new CachedTransform(transform);
        // Cached for the notification cooldown handle and the name link.
        instanceID = GetInstanceID();

        stationControllersReadOnly = stationControllers.AsReadOnly();
        guestsOnRideReadOnly = guestsOnRide.AsReadOnly();

        minimumWaitTime = defaultMinimumWaitTime;
        maximumWaitTime = defaultMaximumWaitTime;

        EventManager.Instance.OnMonthChanged += updateCustomersCount;
        EventManager.Instance.OnWeekChanged += updateBudgetAverage;
        OnRepaired.mainThreadEvent += onRepaired;
    }

    public override void Initialize()
    {
        base.Initialize();

        // Re-reads the transform so the cached position matches where the ride was placed or
        // loaded.
        cachedTransform.syncRead(false);

        // Preview objects get no payment processor, inspection time or breakdown timer, so they
        // neither pay upkeep nor break.
        if (!isPreview)
        {
            if (maintenancePaymentProcessor == null)
            {
                maintenancePaymentProcessor = new AttractionMaintenancePaymentProcessor();
            }

            maintenancePaymentProcessor.attraction = this;
            maintenancePaymentProcessor.initialize();
        }

        // Only new rides take the defaults. Loaded rides keep their saved fee and music, but their
        // station controllers must be linked to this attraction again and renumbered.
        if (!isDeserialized)
        {
            //set default values
            entranceFee = defaultEntranceFee;
            rideMusicReferenceName = defaultRideMusicReferenceName;

            if (!isPreview)
            {
                lastInspectionTime = ParkInfo.ParkTime;
                resetBreakdownTimer();
            }
        }
        else
        {
            for (int i = 0; i < stationControllers.Count; i++)
            {
                stationControllers[i].initialize(this);
            }

            updateStationControllerNumbers();
        }

        if (!isPreview)
        {
            transform.parent = gameController.park.transform;
            gameController.park.addAttraction(this);

            // Runs after both branches, so the park setting wins over both a saved fee and a
            // default fee.
            if (gameController.park.settings.freeRideEntranceFees)
            {
                entranceFee = 0;
            }
        }

        // startRideMusic returns early when CLOSED, so music only plays here for rides created or
        // loaded while testing or open. The lights follow the state the same way.
        startRideMusic();
        updateLightEffectsState();
    }

    /// <summary>
    /// Brings back test bots for a ride already in TESTING, because setState adds them only on a
    /// state change.
    /// </summary>
    public override void eventStart()
    {
        base.eventStart();

        if (state == State.TESTING)
        {
            addHappyBots();
        }
    }

    protected override void onKill()
    {
        base.onKill();

        // Iterates backwards so that entrances leaving the list while being killed do not shift
        // indices that have not been visited yet.
        for (int i = entrances.Count - 1; i >= 0; i--)
        {
            var entrance = entrances[i];

            if (entrance != null)
            {
                entrance.Kill();
            }
        }

        for (int i = exits.Count - 1; i >= 0; i--)
        {
            var exit = exits[i];

            if (exit != null)
            {
                exit.Kill();
            }
        }

        if (maintenancePaymentProcessor != null)
        {
            maintenancePaymentProcessor.kill();
        }

        // Ejects guests and detaches them from the ride transform before the state change closes
        // the ride.
        removeGuestsFromRide(true);

        setState(State.CLOSED);

        gameController.park.removeAttraction(this);

        // Unlinks every station so no synchronized partner keeps a reference to this ride's
        // stations.
        foreach (var stationController in stationControllers)
        {
            stationController.removeAllSynchronizedStations();
        }

        EventManager.Instance.OnMonthChanged -= updateCustomersCount;
        EventManager.Instance.OnWeekChanged -= updateBudgetAverage;
    }

    public override bool requiresDestroyConfirmation()
    {
        return true;
    }

    /// <summary>
    /// Adds each station's entrance and exit, and whatever belongs to them, to the collected list.
    /// </summary>
    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

        for (int i = 0; i < stationControllers.Count; i++)
        {
            if (stationControllers[i].getEntrance() != null)
            {
                stationControllers[i].getEntrance().retrieveObjectsBelongingToThis(objectsBelongingToThis);
            }

            if (stationControllers[i].getExit() != null)
            {
                stationControllers[i].getExit().retrieveObjectsBelongingToThis(objectsBelongingToThis);
            }
        }
    }

    /// <summary>
    /// Stations tick on every update. Breakdown and maintenance logic runs only while canBreakDown
    /// holds.
    /// </summary>
    public void eventUpdate()
    {
        for (int i = 0; i < stationControllers.Count; i++)
        {
            stationControllers[i].tick();
        }

        if (canBreakDown())
        {
            maintenanceAndBreakdowns();
        }
    }

    /// <summary>
    /// Breakdowns and maintenance are off for previews, for any ride not OPENED (so testing never
    /// breaks at random), and in build challenge scenarios.
    /// </summary>
    protected bool canBreakDown()
    {
        return !isPreview && isOpened() && !(gameController.park.scenario is BuildChallengeScenario);
    }

    public void clearStationControllers()
    {
        stationControllers.Clear();
    }

    public ReadOnlyCollection<StationController> getStationControllers()
    {
        return stationControllersReadOnly;
    }

    public int getStationControllersCount()
    {
        return stationControllers.Count;
    }

    /// <summary>
    /// Scans every park guest on each call.
    /// </summary>
    public int getFavoritesCount()
    {
        var guests = gameController.park.getGuests();

        int count = 0;
        for (int i = 0; i < guests.Count; i++)
        {
            if (guests[i].favoriteAttraction == this)
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// Rough throughput estimate: each seat adds 0.25 s of boarding, and 300 is divided by one
    /// cycle's time, then multiplied by the seat count. Example: 20 seats and duration 60 give 65 s
    /// per cycle, and RoundToInt(300 / 65 * 20) = 92. A zero cycle time returns 0, which avoids
    /// dividing by zero.
    /// </summary>
    public int getMaxCustomersPerMonth()
    {
        //estimate wait time
        float estimatedQueueTime = 0.25f * getSeatCount();

        float estimatedTotalTime = duration + estimatedQueueTime;
        if (estimatedTotalTime == 0)
        {
            return 0;
        }

        return Mathf.RoundToInt(300 / estimatedTotalTime * getSeatCount());
    }

    public float getMaxRevenuePerMonth()
    {
        return getMaxCustomersPerMonth() * entranceFee;
    }

    public float getMaxProfitPerMonth()
    {
        return getMaxRevenuePerMonth() - getMaintenanceCost();
    }

    /// <summary>
    /// Reads the entry before the newest one. With fewer than two entries it returns 0.
    /// </summary>
    public float getRevenueLastMonth()
    {
        ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
        if (histories.Count >= 2)
        {
            var historyEntry = histories[histories.Count - 2];
            return historyEntry.totalRevenue;
        }
        else
        {
            return 0; //not enough data
        }
    }

    public float getProfitLastMonth()
    {
        ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = transactionHistories.getHistories();
        if (histories.Count >= 2)
        {
            var historyEntry = histories[histories.Count - 2];
            return historyEntry.totalProfit;
        }
        else
        {
            return 0; //not enough data
        }
    }

    /// <summary>
    /// Sums every stored history entry, the newest one included.
    /// </summary>
    public float getTotalProfit()
    {
        float result = 0;
        foreach (AttractionTransactionHistories.HistoryEntry historyEntry in transactionHistories.getHistories())
        {
            result += historyEntry.totalProfit;
        }

        return result;
    }

    public float getTotalRevenue()
    {
        float result = 0;
        foreach (AttractionTransactionHistories.HistoryEntry historyEntry in transactionHistories.getHistories())
        {
            result += historyEntry.totalRevenue;
        }

        return result;
    }

    /// <summary>
    /// Averages only over stations that have an entrance. Integer division truncates, so 10 and 15
    /// give 12. With no such station the result is 0.
    /// </summary>
    public int getAverageWaitingTime()
    {
        int summedAverageWaitingTime = 0;
        int measuredStationControllers = 0;
        for (int i = 0; i < stationControllers.Count; i++)
        {
            //only count entrances that are active
            if (stationControllers[i].getEntrance() == null)
            {
                continue;
            }

            summedAverageWaitingTime += stationControllers[i].getAverageWaitingTime();
            ++measuredStationControllers;
        }

        if (measuredStationControllers > 0)
        {
            return summedAverageWaitingTime / measuredStationControllers;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Starts at a random station and walks the list once with wrap-around, so any station with an
    /// entrance can be chosen. The integer Random.Range excludes the upper bound. Returns null when
    /// no station has an entrance.
    /// </summary>
    public Entrance getRandomEntrance()
    {
        if (stationControllers.Count <= 0)
        {
            return null;
        }

        int index = Random.Range(0, stationControllers.Count);
        for (int i = 0; i < stationControllers.Count; i++)
        {
            index = (index + 1) % stationControllers.Count;

            Entrance entrance = stationControllers[index].getEntrance();
            if (entrance != null)
            {
                return entrance;
            }
        }

        return null;
    }

    /// <summary>
    /// Same wrap-around search as getRandomEntrance, applied to exits.
    /// </summary>
    public Exit getRandomExit()
    {
        if (stationControllers.Count <= 0)
        {
            return null;
        }

        int index = Random.Range(0, stationControllers.Count);
        for (int i = 0; i < stationControllers.Count; i++)
        {
            index = (index + 1) % stationControllers.Count;

            Exit exit = stationControllers[index].getExit();
            if (exit != null)
            {
                return exit;
            }
        }

        return null;
    }

    /// <summary>
    /// Tiles in pathToAttractionTiles that are not Path objects are skipped and left out of the
    /// count, so they do not dilute the average.
    /// </summary>
    private void updateDecoQueueScore()
    {
        float score = 0;
        int measuredTiles = 0;
        for (int stationControllerIndex = 0; stationControllerIndex < stationControllers.Count; stationControllerIndex++)
        {
            StationController stationController = stationControllers[stationControllerIndex];
            Entrance entrance = stationController.getEntrance();
            if (entrance == null)
            {
                continue;
            }

            for (int pathIndex = 0; pathIndex < entrance.pathToAttractionTiles.Count; pathIndex++)
            {
                var path = entrance.pathToAttractionTiles[pathIndex] as Path;
                if (path != null)
                {
                    score += path.decoScore;
                    ++measuredTiles;
                }
            }
        }

        if (measuredTiles > 0)
        {
            decoQueueScore = score / measuredTiles;
        }
        else
        {
            decoQueueScore = 0;
        }
    }

    public virtual float getRainProtection()
    {
        return rainProtection;
    }

    public virtual float getSafety()
    {
        return safety;
    }

    /// <summary>
    /// Recomputes the queue deco score before notifying, so listeners see fresh values.
    /// </summary>
    protected void triggerOnStatsChanged()
    {
        updateDecoQueueScore();

        OnStatsChanged.raise();
    }

    public void triggerOnSynchronizedStationsChanged()
    {
        if (OnSynchronizedStationsChanged != null)
        {
            OnSynchronizedStationsChanged.Invoke();
        }
    }

    /// <summary>
    /// Every safety change passes through here, which clamps safety to 0..1 before any listener
    /// runs.
    /// </summary>
    private void triggerOnSafetyChanged()
    {
        safety = Mathf.Clamp01(safety);

        OnSafetyChanged.raise();
    }

    /// <summary>
    /// Bonus for synchronized stations: the total link count is capped at 4 and fed into a
    /// quadratic clamped to 1..1.15. One link gives 1.05, two give 1.085 and four give 1.11.
    /// </summary>
    public float getExcitementBonusMultiplier()
    {
        float excitementBonus = 1f;

        int linkedStationsCount = 0;
        for (int i = 0; i < stationControllers.Count; i++)
        {
            linkedStationsCount += stationControllers[i].getSynchronizedStationsCount();
        }

        linkedStationsCount = Mathf.Clamp(linkedStationsCount, 0, 4);
        excitementBonus *= Mathf.Clamp(-0.0075f * linkedStationsCount * linkedStationsCount +
                                       0.0575f * linkedStationsCount + 1f, 1f, 1.15f);

        return excitementBonus;
    }

    /// <summary>
    /// Base draw is excitement times 80, scaled from 0.8 to 1 by satisfaction. For example,
    /// excitement 2 at satisfaction 0.5 gives 160 * 0.9 = 144.
    /// </summary>
    public virtual float getAttractedGuests()
    {
        float newPeople = getExcitementRating() * 80f * Mathf.Lerp(0.8f, 1f, satisfactionRate);

        //scale down interest for copies of this attraction again - people don't want to see the same ride over and over again
        float identicalCopies = 0;
        string referenceName = getReferenceName();
        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            if (attraction.getReferenceName() == referenceName)
            {
                ++identicalCopies;
            }
        }

        // Identical rides are counted by reference name, this one included when it is in the
        // park's list. Above 3 copies the count is capped at 8, and the quadratic gives about 0.9
        // for 4, 0.82 for 5 and 0.67 for 8 or more.
        if (identicalCopies > 3)
        {
            //this polynomial goes through the points: (3,1), (4,0.8), (8,0) and is used to scale down
            identicalCopies = Mathf.Clamp(identicalCopies, 3, 8);
            float attractionInterestMultiplier =
                Mathf.Clamp01(0.00833333f * identicalCopies * identicalCopies - 0.158333f * identicalCopies + 1.4f);
            newPeople *= attractionInterestMultiplier;
        }

        return newPeople;
    }

    public virtual float getBaseMaintenanceCost()
    {
        return maintenanceCost;
    }

    /// <summary>
    /// True when no station has an entrance, including when there are no stations at all. One
    /// entrance on any station satisfies it.
    /// </summary>
    public virtual bool requiresEntrance()
    {
        foreach (var stationController in stationControllers)
        {
            if (stationController.getEntrance() != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when no station has an exit, including when there are no stations. One exit anywhere
    /// satisfies it.
    /// </summary>
    public virtual bool requiresExit()
    {
        foreach (var stationController in stationControllers)
        {
            if (stationController.getExit() != null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True while at least one station still lacks an entrance.
    /// </summary>
    public virtual bool canHaveAdditionalEntrance()
    {
        foreach (var stationController in stationControllers)
        {
            if (stationController.getEntrance() == null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True while at least one station still lacks an exit.
    /// </summary>
    public virtual bool canHaveAdditionalExit()
    {
        foreach (var stationController in stationControllers)
        {
            if (stationController.getExit() == null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Category tags missing from the lookup fall back to COASTER.
    /// </summary>
    public ResearchCategoryType getResearchCategory()
    {
        if (!ResearchController.researchCategoryTagAssoc.ContainsKey(categoryTag))
        {
            return ResearchCategoryType.COASTER;
        }

        return ResearchController.researchCategoryTagAssoc[categoryTag];
    }

    public virtual string getResearchReferenceName()
    {
        return getReferenceName();
    }

    public virtual string getResearchName()
    {
        return getName();
    }

    /// <summary>
    /// Example: a base cost of 100 at budget 1.5 costs 150, or 15 while the ride is CLOSED.
    /// </summary>
    public float getMaintenanceCost()
    {
        //is assumingly in idle mode
        var result = getBaseMaintenanceCost() * maintenanceBudget;
        if (state == State.CLOSED)
        {
            result *= .1f;
        }

        return result;
    }

    /// <summary>
    /// Available when the base allows it and either there is no scenario, the scenario's research
    /// has unlocked this ride, or the scenario editor is open.
    /// </summary>
    public override bool isAvailable()
    {
        return base.isAvailable() && (GameController.Instance.park.scenario == null ||
                                      GameController.Instance.park.scenario.research.isUnlocked(
                                          getResearchReferenceName()) == true ||
                                      GameController.Instance.isInScenarioEditor);
    }

    /// <summary>
    /// Applies only while the ride is not CLOSED and a storm is active. Rides with
    /// canOperateDuringThunderstorms or with at least 0.8 rain protection keep running.
    /// </summary>
    public bool needsToStopDueToThunderstorm()
    {
        return state != State.CLOSED && GameController.Instance.park.weatherController.IsStorming &&
               !canOperateDuringThunderstorms && getRainProtection() < 0.8f;
    }

    public virtual bool canLetMoreGuestsIn()
    {
        return !needsToStopDueToThunderstorm();
    }

    /// <summary>
    /// The ride will keep running while guests are inside and the ride has to stop.
    /// </summary>
    protected virtual bool keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding()
    {
        return true;
    }

    /// <summary>
    /// If the loop shouldnt sart a running ride, the ride is now empty, use this function.
    /// </summary>
    public bool canCurrentlyNotOperate()
    {
        // Broken rides never start. A storm stops a ride only once nobody is on board, unless the
        // subclass makes keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding return false.
        if (isBroken())
        {
            return true;
        }

        return needsToStopDueToThunderstorm() && (!keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding() ||
                                                  !isAnyoneCurrentlyRiding());
    }

    /// <summary>
    /// Skips duplicates, so the same entrance is never killed twice in onKill.
    /// </summary>
    public virtual void onAddEntrance(Entrance entrance)
    {
        if (!entrances.Contains(entrance))
        {
            entrances.Add(entrance);
        }
    }

    public virtual void onAddExit(Exit exit)
    {
        if (!exits.Contains(exit))
        {
            exits.Add(exit);
        }
    }

    public virtual void onRemoveEntrance(Entrance entrance)
    {
        entrances.Remove(entrance);
    }

    public virtual void onRemoveExit(Exit exit)
    {
        exits.Remove(exit);
    }

    /// <summary>
    /// Takes the same lock as the readers of this list. The event fires only when the guest was not
    /// already present.
    /// </summary>
    public void addGuestOnRide(Guest guest)
    {
        lock (guestsOnRide)
        {
            if (!guestsOnRide.Contains(guest))
            {
                guestsOnRide.Add(guest);

                OnGuestsOnRideChanged.raise();
            }
        }
    }

    /// <summary>
    /// Raises the event only when the guest was actually in the list.
    /// </summary>
    public void removeGuestOnRide(Guest guest)
    {
        lock (guestsOnRide)
        {
            if (guestsOnRide.Remove(guest))
            {
                OnGuestsOnRideChanged.raise();
            }
        }
    }

    public int getGuestsOnRideCount()
    {
        return guestsOnRide.Count;
    }

    public ReadOnlyCollection<Guest> getGuestsOnRide()
    {
        return guestsOnRideReadOnly;
    }

    /// <summary>
    /// Returns true, if at least one guest is currently riding the ride.
    /// </summary>
    /// <returns>True if at least one guest is currently riding the ride, otherwise false.</returns>
    public bool isAnyoneCurrentlyRiding()
    {
        // Guests walking to seats or exits are in this list as well, so only those in
        // OnAttractionBehaviour count as riding.
        lock (guestsOnRide)
        {
            for (int i = 0; i < guestsOnRide.Count; i++)
            {
                if (guestsOnRide[i].currentBehaviour is OnAttractionBehaviour)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();

        cachedTransform.syncRead(false);
    }

    /// <summary>
    /// Raises safety, returns the ride to OPERATIONAL (which resets the breakdown timer and raises
    /// OnRepaired if it was broken), and restarts the inspection clock.
    /// </summary>
    public void repair()
    {
        float safetyRepairPercentage = 0.15f;

        if (GameController.Instance.park.randomEventManager.ridePartShortageEvent.isActive)
        {
            safetyRepairPercentage *=
                GameController.Instance.park.randomEventManager.ridePartShortageEvent
                    .maintenanceSafetyChangeReducment;
        }

        // Restores 15% of the missing safety, reduced during a ride part shortage, times
        // averageMaintenanceBudget, times a timeliness factor. That factor is 1 when the ride was
        // inspected within idealMaintenanceInterval and falls to 0 at four times that. Example:
        // safety 0.6, budget 1, on time gives 0.6 + 0.4 * 0.15 = 0.66.
        safety += ((1f - safety) * safetyRepairPercentage * averageMaintenanceBudget) * Mathf.InverseLerp(
            idealMaintenanceInterval() * 4f,
            idealMaintenanceInterval(),
            ParkInfo.ParkTime - lastInspectionTime);
        triggerOnSafetyChanged();

        setCondition(Condition.OPERATIONAL);
        // Set only after the safety formula, which needs the previous inspection time.
        lastInspectionTime = ParkInfo.ParkTime;

        EventManager.Instance.RaiseOnAttractionRepaired(this);
    }

    /// <summary>
    /// Turns a queued nextBreakReason into a real breakdown. The queue is cleared even when the
    /// ride is already broken, so an old reason cannot fire later.
    /// </summary>
    public void setBroken()
    {
        if (!isBroken() && nextBreakReason != BreakReason.NONE)
        {
            setBroken(nextBreakReason);
        }

        nextBreakReason = BreakReason.NONE;
    }

    /// <summary>
    /// Stores the reason before setCondition, so onBreakDown and its pitch animation read the new
    /// reason. Called while already BROKEN, it only updates the reason, because setCondition
    /// returns early on an unchanged condition.
    /// </summary>
    public void setBroken(BreakReason breakReason)
    {
        this.breakReason = breakReason;
        setCondition(Condition.BROKEN);
    }

    /// <summary>
    /// Does nothing when the condition is unchanged. Otherwise a crash stamps lastCrashTime and
    /// halves satisfaction, and entering any broken condition runs onBreakDown. Returning to
    /// OPERATIONAL resets the breakdown timer and raises OnRepaired. Afterwards the subclass hook
    /// and listeners run, and the repair jobs are brought in line with the new condition.
    /// </summary>
    private void setCondition(Condition condition)
    {
        var oldCondition = this.condition;

        if (oldCondition == condition)
        {
            return;
        }

        this.condition = condition;

        if (condition == Condition.CRASHED)
        {
            lastCrashTime = ParkInfo.ParkTime;
            SatisfactionRate /= 2;
        }

        if (isBroken())
        {
            onBreakDown();
        }
        else
        {
            resetBreakdownTimer();
        }

        if (oldCondition != Condition.OPERATIONAL && condition == Condition.OPERATIONAL)
        {
            OnRepaired.raise();
        }

        onConditionChanged(oldCondition);
        OnConditionChanged.raise();

        updateRepairAttractionJob();
    }

    protected virtual void onConditionChanged(Condition previousCondition)
    {
    }

    /// <summary>
    /// Maintenance is checked on every tick. While operational, passing nextBreakdownTime queues a
    /// random break reason. While broken, the repair job and its overdue notice are kept current.
    /// </summary>
    private void maintenanceAndBreakdowns()
    {
        checkAddMaintainAttractionJob();

        if (!isBroken())
        {
            if (ParkInfo.ParkTime > nextBreakdownTime)
            {
                if (!isBroken())
                {
                    triggerRandomBreakdown();
                }
                else
                {
                    resetBreakdownTimer();
                }
            }
        }
        else
        {
            updateRepairAttractionJob();
        }
    }

    /// <summary>
    /// Makes a weighted random pick of one reason allowed by possibleBreakReasons and stores it in
    /// nextBreakReason instead of breaking now. The timer is reset first, so even when nothing is
    /// picked the next roll waits a full interval.
    /// </summary>
    protected virtual void triggerRandomBreakdown()
    {
        resetBreakdownTimer();

        var breakReasonProbabilities = getRandomBreakReasonProbabilities();
        if (breakReasonProbabilities.Count <= 0)
        {
            return;
        }

        float breakReasonProbabilitySum = 0;

        foreach (var breakReasonProbability in breakReasonProbabilities)
        {
            if ((possibleBreakReasons & breakReasonProbability.Key) == BreakReason.NONE)
            {
                continue;
            }

            breakReasonProbabilitySum += breakReasonProbability.Value;
        }

        // Example with the default weights 0.5 and 0.5: a roll of 0.7 passes the first running sum
        // of 0.5 and lands on the second entry in the dictionary's enumeration order. If no reason
        // is allowed, the sum and the roll are both 0 and nothing is queued.
        float randomWeight = Random.Range(0f, breakReasonProbabilitySum);

        breakReasonProbabilitySum = 0;
        foreach (var breakReasonProbability in breakReasonProbabilities)
        {
            if ((possibleBreakReasons & breakReasonProbability.Key) == BreakReason.NONE)
            {
                continue;
            }

            breakReasonProbabilitySum += breakReasonProbability.Value;

            if (randomWeight < breakReasonProbabilitySum)
            {
                nextBreakReason = breakReasonProbability.Key;
                break;
            }
        }
    }

    private void resetBreakdownTimer()
    {
        // The expected interval runs from 1800 s when reliability times safety is 0 up to 3600 s
        // when it is 1; reliability 1 with safety 0.5 gives 2700 s. The actual interval is drawn
        // through Utility.expovariate.
        float expectedBreakdownTime = Mathf.Lerp(1800f, 3600f, reliability * safety);
        int nextBreakdownInterval = (int) Utility.expovariate(expectedBreakdownTime);

        // Grace period: within a ride's first 900 s, any drawn interval shorter than 900 s is
        // pushed out by another 900 s.
        if ((ParkInfo.ParkTime - spawnedAtTime < 60 * 15) && (nextBreakdownInterval < 60 * 15))
        {
            nextBreakdownInterval += (60 * 15);
        }

        nextBreakdownTime = ParkInfo.ParkTime + nextBreakdownInterval;
    }

    /// <summary>
    /// Shrinks from 2700 s for a new ride to 1200 s once the ride is 14400 s old. At an age of 7200
    /// s it is 1950 s.
    /// </summary>
    private float idealMaintenanceInterval()
    {
        return Mathf.Lerp(2700f, 1200f,
            Mathf.InverseLerp(0f, 14400f, ParkInfo.ParkTime - spawnedAtTime) //can react to age of ride
        );
    }

    private void onBreakDown()
    {
        startedRunningAtTime = 0f;

        breakdowns++;

        // Removes a quarter of the current safety, scaled by how overdue maintenance is. On time
        // it removes half of that quarter; at four times the ideal interval it removes the full
        // quarter. Example: safety 0.8 on time drops to 0.7.
        safety -= (0.25f * safety) * Mathf.Max(0.5f,
                      Mathf.InverseLerp(
                          idealMaintenanceInterval(),
                          idealMaintenanceInterval() * 4f,
                          ParkInfo.ParkTime - lastInspectionTime)
                  );
        triggerOnSafetyChanged();

        if (musicPitchChangeCoroutine != null)
        {
            StopCoroutine(musicPitchChangeCoroutine);
        }

        // Restarted rather than stacked, so two pitch animations never write to the same handles
        // at once.
        musicPitchChangeCoroutine = StartCoroutine(animateBreakDownMusicPitch());
    }

    /// <summary>
    /// Runs in two phases: a quarter-second sweep from pitch 1 to 3 (or to 1/3 on CONTROL_FAILURE),
    /// then a two-second slide to the broken pitch, where the music stays until repaired. It
    /// depends on breakReason having been set before setCondition ran.
    /// </summary>
    private IEnumerator animateBreakDownMusicPitch()
    {
        float pitchToStep1 = 3f;
        float pitchToStep2 = brokenMusicPitch;

        if (isBroken(BreakReason.CONTROL_FAILURE))
        {
            pitchToStep1 = 1f / 3f;
            pitchToStep2 = brokenMusicPitchControlFailure;
        }

        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime * 4f);
            float pitch = Mathfx.Coserp(1f, pitchToStep1, t);

            foreach (var rideMusicInstance in rideMusicInstances)
            {
                if (rideMusicInstance != null)
                {
                    rideMusicInstance.SetPitch(pitch);
                }
            }

            yield return null;
        }

        t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / 2f);
            float pitch = Mathfx.Sinerp(pitchToStep1, pitchToStep2, t);

            foreach (var rideMusicInstance in rideMusicInstances)
            {
                if (rideMusicInstance != null)
                {
                    rideMusicInstance.SetPitch(pitch);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Called through OnRepaired, subscribed in Awake. An override that skips the base call leaves
    /// the music at the broken pitch.
    /// </summary>
    protected virtual void onRepaired()
    {
        if (musicPitchChangeCoroutine != null)
        {
            StopCoroutine(musicPitchChangeCoroutine);
        }

        musicPitchChangeCoroutine = StartCoroutine(animateRepairedMusicPitch());
    }

    /// <summary>
    /// Returns to pitch 1 over four seconds, starting from the pitch the broken state used.
    /// breakReason still holds the old reason here.
    /// </summary>
    private IEnumerator animateRepairedMusicPitch()
    {
        float fromPitch = brokenMusicPitch;
        if (breakReason == BreakReason.CONTROL_FAILURE)
        {
            fromPitch = brokenMusicPitchControlFailure;
        }

        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / 4f);
            float pitch = Mathfx.Hermite(fromPitch, 1f, t);

            foreach (var rideMusicInstance in rideMusicInstances)
            {
                if (rideMusicInstance != null)
                {
                    rideMusicInstance.SetPitch(pitch);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Schedules maintenance once maintenanceInterval seconds have passed since the last
    /// inspection. Broken rides are left to the repair job instead.
    /// </summary>
    private void checkAddMaintainAttractionJob()
    {
        if ((ParkInfo.ParkTime - lastInspectionTime < maintenanceInterval) || isBroken())
        {
            return;
        }

        scheduleMaintenance();
    }

    /// <summary>
    /// Evoke maintenance of the ride.
    /// </summary>
    public void scheduleMaintenance()
    {
        // Allows at most one maintenance job, and none while a repair job exists. If a job is
        // already pending, the ride is checked for being overdue instead. At twice
        // maintenanceInterval (90 minutes for the default 2700 s) a notice is posted, repeated no
        // more often than max(interval, 300 s).
        if (getMaintainAttractionJob() == null && getRepairAttractionJob() == null)
        {
            MaintainAttractionJob job = new MaintainAttractionJob(this);
            gameController.park.jobAgency.addJob(job);

            OnMaintainAttractionJobStarted.raise(job);
        }
        else
        {
            int unmaintainedMinutes = Mathf.RoundToInt((ParkInfo.ParkTime - lastInspectionTime) / 60f);
            if (unmaintainedMinutes >= maintenanceInterval * 2 / 60)
            {
                string cooldownHandle = GetInstanceID() + "_attraction_unmaintained";
                float cooldown = Mathf.Max(maintenanceInterval, 60 * 5);
                if (!NotificationBar.Instance.@global.hasCooldownOn(cooldownHandle, cooldown))
                {
                    NotificationBar.Instance.@global.notify(cooldownHandle, cooldown,
                        new Notification(
                            I18N.GetString("{0} has not been maintained for {1} minutes.",
                                getCustomizedColorizedName(), unmaintainedMinutes),
                            GlobalStrings.ATTRACTION_MAKE_SURE_MECHANICS_CAN_REACH_EXIT,
                            Notification.Type.DEFAULT,
                            getCameraFocusPoint()));
                }
            }
        }
    }

    public MaintainAttractionJob getMaintainAttractionJob()
    {
        return gameController.park.jobAgency.findJob<MaintainAttractionJob>(this);
    }

    public RepairAttractionJob getRepairAttractionJob()
    {
        return gameController.park.jobAgency.findJob<RepairAttractionJob>(this);
    }

    /// <summary>
    /// Keeps the jobs in line with the condition. While broken, maintenance is cancelled and
    /// exactly one repair job is kept. After 10 broken minutes a notice is queued on the main
    /// thread with a 600 s cooldown. When operational, every repair job for this ride is cancelled.
    /// </summary>
    private void updateRepairAttractionJob()
    {
        if (isBroken())
        {
            Job maintenanceJob = getMaintainAttractionJob();
            if (maintenanceJob != null)
            {
                gameController.park.jobAgency.cancelJob(maintenanceJob);
            }

            Job job = getRepairAttractionJob();
            if (job == null)
            {
                gameController.park.jobAgency.addJob(new RepairAttractionJob(this));
            }
            else
            {
                int brokenMinutes = Mathf.RoundToInt((ParkInfo.ParkTime - job.createdAtTime) / 60f);
                if (brokenMinutes >= 10)
                {
                    string cooldownHandle = instanceID + "_attraction_broken";
                    if (!NotificationBar.Instance.@global.hasCooldownOn(cooldownHandle, 60 * 10))
                    {
                        ExecuteOnMainThread.add<ActionTriggerGlobalNotification>().set(cooldownHandle,
                            new Notification(
                                I18N.GetString("{0} has been broken for {1} minutes.",
                                    getCustomizedColorizedName(), brokenMinutes),
                                GlobalStrings.ATTRACTION_MAKE_SURE_MECHANICS_CAN_REACH_EXIT,
                                Notification.Type.BROKEN_RIDE,
                                getCameraFocusPoint()));
                    }
                }
            }
        }
        else
        {
            gameController.park.jobAgency.cancelJobs<RepairAttractionJob>(this);
        }
    }

    /// <summary>
    /// Stops the existing handles first so none are left playing, then restarts with the new track.
    /// Restarting does nothing while CLOSED.
    /// </summary>
    public void setRideMusic(string rideMusicReferenceName)
    {
        stopRideMusic();

        this.rideMusicReferenceName = rideMusicReferenceName;

        startRideMusic();
    }

    public void setRideMusicVolume(float rideMusicVolume)
    {
        this.rideMusicVolume = rideMusicVolume;

        updateRideMusicVolume();
    }

    private void updateRideMusicVolume()
    {
        foreach (MHandle musicInstance in this.rideMusicInstances)
        {
            if (musicInstance != null)
            {
                musicInstance.SetVolume(rideMusicVolume);
            }
        }
    }

    /// <summary>
    /// Flat rides play one source at the ride itself. Other rides play one source per station
    /// entrance. An unknown reference name is cleared, which also removes the music bonus in
    /// gaugeInterest. New handles get the current volume and, when broken, the broken pitch at once
    /// without animation.
    /// </summary>
    protected void startRideMusic()
    {
        if (state == State.CLOSED)
        {
            return;
        }

        Jukebox.IPlayableSong song = SoundAssetManager.Instance.rideJukebox.getSong(rideMusicReferenceName);
        if (song == null)
        {
            rideMusicReferenceName = null;
            return;
        }

        if (this is FlatRide)
        {
            rideMusicInstances.Add(song.songPlayEvent.playFlat(this.transform, true));
        }
        else
        {
            for (int i = 0; i < stationControllers.Count; i++)
            {
                var entrance = stationControllers[i].getEntrance();
                if (entrance == null)
                {
                    continue;
                }

                rideMusicInstances.Add(song.songPlayEvent.playFlat(entrance.transform, true));
            }
        }

        updateRideMusicVolume();

        if (isBroken())
        {
            float pitch = brokenMusicPitch;
            if (breakReason == BreakReason.CONTROL_FAILURE)
            {
                pitch = brokenMusicPitchControlFailure;
            }

            foreach (MHandle musicInstance in rideMusicInstances)
            {
                if (musicInstance != null)
                {
                    musicInstance.SetPitch(pitch);
                }
            }
        }
    }

    protected void stopRideMusic()
    {
        foreach (MHandle musicInstance in rideMusicInstances)
        {
            if (musicInstance != null)
            {
                musicInstance.Stop();
            }
        }

        rideMusicInstances.Clear();
    }

    /// <summary>
    /// Reports the first missing part, checking entrances before exits. errorMessage stays empty on
    /// success.
    /// </summary>
    public virtual bool canOpen(out string errorMessage)
    {
        errorMessage = string.Empty;

        if (requiresEntrance())
        {
            errorMessage = I18N.GetString("This attraction needs additional entrances.");
            return false;
        }

        if (requiresExit())
        {
            errorMessage = I18N.GetString("This attraction needs additional exits.");
            return false;
        }

        return true;
    }

    public bool isOpened()
    {
        return state == State.OPENED;
    }

    /// <summary>
    /// Requires at least one station, an entrance and an exit somewhere, the OPENED state and no
    /// breakdown.
    /// </summary>
    public bool isOperational()
    {
        if (getStationControllers().Count <= 0)
        {
            return false;
        }

        if (requiresEntrance() || requiresExit())
        {
            return false;
        }

        return isOpened() && !isBroken();
    }

    /// <summary>
    /// When the park is closed and sending guests home, only rides usable for transportation still
    /// accept guests into the queue.
    /// </summary>
    public bool queueCanBeEntered()
    {
        if (gameController.park.isClosedSendGuestsHome() && !canBeUsedForTransportation())
        {
            return false;
        }

        return isOperational();
    }

    public override bool canBeSelected()
    {
        return base.canBeSelected() && !gameController.park.hideAttractionsEnabled;
    }

    public virtual bool canBeUsedForTransportation()
    {
        return false;
    }

    /// <summary>
    /// The event fires only on an actual change.
    /// </summary>
    public void setEntranceFee(float entranceFee)
    {
        if (this.entranceFee == entranceFee)
        {
            return;
        }

        this.entranceFee = entranceFee;

        if (OnEntranceFeeChanged != null)
        {
            OnEntranceFeeChanged();
        }
    }

    /// <summary>
    /// Order matters here: the state is assigned first because startRideMusic and
    /// updateLightEffectsState read it.
    /// </summary>
    public void setState(State newState)
    {
        if (this.state == newState)
        {
            return;
        }

        State oldState = this.state;
        this.state = newState;

        switch (this.state)
        {
            case State.CLOSED:
                SoundAssetManager.Instance.uiRideClose.play2D();
                break;
            case State.TESTING:
                SoundAssetManager.Instance.uiRideTest.play2D();
                break;
            case State.OPENED:
                SoundAssetManager.Instance.uiRideOpen.play2D();
                break;
        }

        //reset state on opening, it is not reset when transiting from TEST to OPEN
        if (this.state != State.CLOSED && oldState != State.TESTING)
        {
            // This resets stations on CLOSED to TESTING, CLOSED to OPENED and OPENED to TESTING,
            // but not on TESTING to OPENED.
            for (int i = 0; i < stationControllers.Count; i++)
            {
                stationControllers[i].reset();
            }
        }

        // Music starts only when leaving CLOSED. Switching between TESTING and OPENED keeps the
        // existing handles.
        if (this.state == State.CLOSED)
        {
            stopRideMusic();
        }
        else if (oldState == State.CLOSED)
        {
            startRideMusic();
        }

        // Opening counts as an inspection and restarts the breakdown timer, so a freshly opened
        // ride does not break at once. Any other state ejects guests and notifies the stations.
        if (this.state == State.OPENED)
        {
            lastInspectionTime = ParkInfo.ParkTime;
            resetBreakdownTimer();
        }
        else
        {
            removeGuestsFromRide(true);
            for (int i = 0; i < stationControllers.Count; i++)
            {
                stationControllers[i].onAttractionClosed();
            }
        }

        updateLightEffectsState();

        // Listeners receive the previous state. Happy bots are added or removed only after the
        // listeners have run.
        OnStateChanged.raise(oldState);

        if (this.state == State.TESTING)
        {
            addHappyBots();
        }
        else if (oldState == State.TESTING)
        {
            removeHappyBots();
        }
    }

    /// <summary>
    /// Teleports every guest to a point 0.55 units outward from the first station exit found, or to
    /// the first park spawn if there is no exit. Iterates backwards because removeGuestOnRide
    /// shrinks the list. unparentImmediately detaches each guest from the ride transform first.
    /// </summary>
    private void removeGuestsFromRide(bool unparentImmediately = false)
    {
        if (guestsOnRide.Count > 0)
        {
            Vector3 exitPosition = Vector3.zero;

            bool foundExit = false;
            for (int i = 0; i < stationControllers.Count; i++)
            {
                Exit exit = stationControllers[i].getExit();

                if (exit == null)
                {
                    continue;
                }

                exitPosition = exit.centerPosition + exit.getPathDirection() * 0.55f;

                foundExit = true;
                break;
            }

            if (!foundExit)
            {
                Debug.LogWarning(
                    "Ride has no exit that the guests on the ride could be teleported to! Teleporting to spawn.");

                exitPosition = gameController.park.getSpawns()[0].centerPosition;
            }

            for (int i = guestsOnRide.Count - 1; i >= 0; i--)
            {
                Guest guest = guestsOnRide[i];

                if (guest == null)
                {
                    continue;
                }

                if (unparentImmediately)
                {
                    guest.transform.parent = null;
                }

                guest.teleportToPosition(exitPosition);
                removeGuestOnRide(guest);
            }
        }
    }

    /// <summary>
    /// A breakdown takes priority over the opened, testing or closed label.
    /// </summary>
    public string getStateDescription()
    {
        if (isBroken())
        {
            return I18N.GetString("Broken ({0})", getBreakReason());
        }
        else if (state == State.OPENED)
        {
            return I18N.GetString("Opened");
        }
        else if (state == State.TESTING)
        {
            return I18N.GetString("Testing");
        }
        else
        {
            return I18N.GetString("Closed");
        }
    }

    /// <summary>
    /// Collects child components on every call and turns them on for any state other than CLOSED.
    /// </summary>
    protected virtual void updateLightEffectsState()
    {
        ILightEffect[] lightEffects = GetComponentsInChildren<ILightEffect>();

        foreach (ILightEffect lightEffect in lightEffects)
        {
            lightEffect.setEnabled(state != State.CLOSED);
        }
    }

    /// <summary>
    /// Looks up the localized description of the stored breakReason.
    /// </summary>
    public string getBreakReason()
    {
        string breakReasonDescription = I18N.GetString("Unknown");
        breakReasonDescriptions.TryGetValue(breakReason, out breakReasonDescription);

        return breakReasonDescription;
    }

    /// <summary>
    /// Keeps minimum at or below maximum by raising the maximum. The recursion ends because each
    /// setter returns early on an unchanged value. Example: with min 10 and max 30,
    /// setMinimumWaitTime(40) sets max to 40, and that call's own check sees 40 &lt; 40 as false.
    /// </summary>
    public void setMinimumWaitTime(int minimumWaitTime)
    {
        if (this.minimumWaitTime == minimumWaitTime)
        {
            return;
        }

        this.minimumWaitTime = minimumWaitTime;

        if (OnMinimumWaitTimeChanged != null)
        {
            OnMinimumWaitTimeChanged(minimumWaitTime);
        }

        if (minimumWaitTime > maximumWaitTime)
        {
            setMaximumWaitTime(minimumWaitTime);
        }
    }

    /// <summary>
    /// Mirror of setMinimumWaitTime: lowers the minimum when the new maximum falls below it.
    /// </summary>
    public void setMaximumWaitTime(int maximumWaitTime)
    {
        if (this.maximumWaitTime == maximumWaitTime)
        {
            return;
        }

        this.maximumWaitTime = maximumWaitTime;

        if (OnMaximumWaitTimeChanged != null)
        {
            OnMaximumWaitTimeChanged(maximumWaitTime);
        }

        if (maximumWaitTime < minimumWaitTime)
        {
            setMinimumWaitTime(maximumWaitTime);
        }
    }

    /// <summary>
    /// True if any guest on the ride is walking toward this particular exit.
    /// </summary>
    public bool guestsAreWalkingToExit(Exit exit)
    {
        lock (guestsOnRide)
        {
            for (int i = 0; i < guestsOnRide.Count; i++)
            {
                Guest guest = guestsOnRide[i];
                if (guest != null && guest.currentBehaviour is WalkToAttractionExitBehaviour &&
                    ((WalkToAttractionExitBehaviour) guest.currentBehaviour).stationController.getExit() == exit)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// False while any guest is still walking to a seat of this station. Guests walking to seats of
    /// other stations are ignored.
    /// </summary>
    public bool allGuestsSitting(StationController stationController)
    {
        lock (guestsOnRide)
        {
            for (int i = 0; i < guestsOnRide.Count; i++)
            {
                Guest guest = guestsOnRide[i];
                if (guest != null && guest.currentBehaviour is WalkToSeatBehaviour &&
                    !(((WalkToSeatBehaviour) guest.currentBehaviour).StationController != stationController))
                {
                    return false;
                }
            }

            return true;
        }
    }

    public bool isBroken()
    {
        return condition != Condition.OPERATIONAL;
    }

    public bool isBroken(BreakReason breakReason)
    {
        return isBroken() && this.breakReason == breakReason;
    }

    /// <summary>
    /// Called with a specific reason: if that reason is the queued one, the ride breaks now. Either
    /// way it returns whether the ride is broken for that reason.
    /// </summary>
    public bool triggerIsBroken(BreakReason breakReason)
    {
        if (nextBreakReason == breakReason)
        {
            setBroken();
        }

        return isBroken(breakReason);
    }

    public Condition getCondition()
    {
        return condition;
    }

    public override void onOpenInfoWindow()
    {
        AttractionInfoWindow infoWindow =
            UIWindowsController.Instance.spawnWindowFromPrefab<AttractionInfoWindow>(UIAssetManager.Instance
                .attractionInfoWindowGO, this);
        infoWindow.setObject(this);
    }

    public virtual void onStartEditing()
    {
        isBeingEdited = true;
    }

    public virtual void onStopEditing()
    {
        isBeingEdited = false;
    }

    public virtual void onStartRide()
    {
        if (OnStartRide != null)
        {
            OnStartRide();
        }
    }

    /// <summary>
    /// Links the controller to this ride and renumbers, so stationIndex matches the list position.
    /// </summary>
    public void addStationController(StationController stationController)
    {
        this.stationControllers.Add(stationController);
        stationController.initialize(this);

        updateStationControllerNumbers();
    }

    /// <summary>
    /// Unsynchronizes the station before removing it, so no partner station keeps a link to it.
    /// </summary>
    public void removeStationController(StationController stationController)
    {
        stationController.removeAllSynchronizedStations();

        this.stationControllers.Remove(stationController);

        updateStationControllerNumbers();
    }

    private void updateStationControllerNumbers()
    {
        for (int i = 0; i < stationControllers.Count; i++)
        {
            stationControllers[i].stationIndex = i;
        }
    }

    /// <summary>
    /// Clears the cached colorized name so the next read rebuilds it with the new text.
    /// </summary>
    public void setCustomizedName(string attractionName)
    {
        this.customizedName = attractionName;

        __customizedColorizedName = null;

        if (OnCustomizedNameChanged != null)
        {
            OnCustomizedNameChanged();
        }
    }

    public string getCustomizedName()
    {
        if (customizedName != null)
        {
            return customizedName;
        }

        return getName();
    }

    /// <summary>
    /// Built once and cached: rich text that wraps the name in a color tag and a link carrying
    /// instanceID. setCustomizedName clears the cache.
    /// </summary>
    public string getCustomizedColorizedName()
    {
        if (__customizedColorizedName == null)
        {
            __customizedColorizedName = "<color=#3e9cf9><link=\"" + instanceID + "\">" + getCustomizedName() +
                                        "</link></color>";
        }

        return __customizedColorizedName;
    }

    public string getAdvertisingName()
    {
        return getCustomizedName();
    }

    /// <summary>
    /// The common settings panel comes first, then one panel per AttractionSetting in the order
    /// they were added.
    /// </summary>
    public virtual List<RectTransform> getSettingsUIPanels()
    {
        var returnList = new List<RectTransform>();

        returnList.Add(Instantiate(UIAssetManager.Instance.attractionSettingsPanelGO));
        foreach (var attractionSetting in attractionSettings)
        {
            returnList.Add(attractionSetting.instantiateUI());
        }

        return returnList;
    }

    public virtual List<RectTransform> getStatsUIPanels()
    {
        return new List<RectTransform>
        {
            Instantiate(UIAssetManager.Instance.attractionTestResultsPanelGO),
            Instantiate(UIAssetManager.Instance.attractionStatsPanelGO),
            Instantiate(UIAssetManager.Instance.attractionFinancePanelGO)
        };
    }

    /// <summary>
    /// Patience starts at Global.PERSON_MAX_QUEUE_WAIT_TIME. A guest found in the queue gets up to
    /// half that again: the most at the front, falling to none at a quarter of the queue length
    /// times the intensity fit (the count is integer-divided by 4). The total is scaled by
    /// intensity fit and personal patience, and by up to 1.25 if an entertainer influenced the
    /// guest in the last 60 s. PERSON_MIN_QUEUE_WAIT_TIME is the floor.
    /// </summary>
    public float calculateMaxQueueingTime(Guest guest, StationController stationController)
    {
        float intensityBracketMatch = calculateIntensityBracketMatch(guest);

        float maxQueueTime = Global.PERSON_MAX_QUEUE_WAIT_TIME;

        int personInQueue = stationController.getPositionInQueue(guest);
        if (personInQueue >= 0)
        {
            float queueTimeFactorBasedOnPosition = Mathf.Lerp(0f, Global.PERSON_MAX_QUEUE_WAIT_TIME / 2f,
                Mathf.InverseLerp(stationController.guetQueueingGuestsCount() / 4 * intensityBracketMatch,
                    0f, personInQueue));

            maxQueueTime += queueTimeFactorBasedOnPosition;
        }

        return Mathf.Max(Global.PERSON_MIN_QUEUE_WAIT_TIME,
            maxQueueTime * intensityBracketMatch * guest.getPatienceMultiplicator() *
            Mathf.Lerp(1f, 1.25f, Mathf.InverseLerp(60f, 0f, ParkInfo.ParkTime - guest.lastEntertainerInfluenceTime)));
    }

    /// <summary>
    /// Returns a 0..1 interest value built from multipliers: excitement, time since the last ride,
    /// novelty, safety and satisfaction, repeat visits, boredom, music, campaigns and events,
    /// intensity fit, rain and temperature.
    /// </summary>
    public virtual float gaugeInterest(IAttractionRider attractionRider)
    {
        float intensityBracketMatch = calculateIntensityBracketMatch(attractionRider);

        // Even a dull ride counts as at least a quarter of the intensity fit, so a perfect fit
        // gives 0.25.
        float excitementMultiplier = Mathf.Max(getExcitementRating(), intensityBracketMatch / 4.0f);

        // Up to 1.5x for a guest who has ridden nothing for 9 minutes. Lerp clamps, so longer gaps
        // give no more.
        excitementMultiplier *= Mathf.Lerp(1f, 3f / 2f, attractionRider.getTimeSinceLastRideVisit() / (9f * 60f));

        // Rides younger than 900 s get up to 1.25x, and the safety and satisfaction penalty fades
        // in only as the ride ages.
        float newRideFactor = Mathf.InverseLerp(900f, 0f, ParkInfo.ParkTime - spawnedAtTime);
        excitementMultiplier *= Mathf.Lerp(1f, 1.25f, newRideFactor);
        float safetyMultiplier = Mathf.Lerp(0.15f, 1f, safety) *
                                 Mathf.Lerp(0.1f, 1f, Utility.normalizedSigmoid(0f, 1f, satisfactionRate));
        excitementMultiplier *= Mathf.Lerp(safetyMultiplier, 1f, newRideFactor);

        int visitsLastXMinutes, lastRideVisit;
        attractionRider.getPreviousVisitsInfo(this, out visitsLastXMinutes, out lastRideVisit);

        // Quadratic falloff for repeat visits: 1 at 0 visits, about 0.33 at 5 and 0.1 at 9. Above
        // 9 it is pinned to 0.1 because the curve rises again. A favorite doubles it, up to 1.
        float repetitionMultiplier =
            Mathf.Clamp01(0.00833333f * Mathf.Pow(visitsLastXMinutes, 2) - 0.175f * visitsLastXMinutes + 1f);

        if (visitsLastXMinutes > 9)
        {
            repetitionMultiplier = 0.1f;
        }

        if (attractionRider.getFavoriteAttraction() == this)
        {
            repetitionMultiplier = Mathf.Clamp01(repetitionMultiplier * 2f);
        }

        // Time since this guest last rode this ride can outweigh the repetition penalty. The
        // minutes, halved for dull rides, go through a quadratic that reaches 1 at about 28; 20
        // gives about 0.65.
        float timeSinceLastRideMinutes = (ParkInfo.ParkTime - lastRideVisit) / 60f;
        float timeSinceLastRideScaledBriefly =
            timeSinceLastRideMinutes * Mathf.Lerp(0.5f, 1f, excitementMultiplier);

        float timeSinceLastRideFactor = Mathf.Clamp01(
            0.000372024f * Mathf.Pow(timeSinceLastRideScaledBriefly, 2) +
            0.0252976f * timeSinceLastRideScaledBriefly);

        excitementMultiplier *= Mathf.Max(repetitionMultiplier, timeSinceLastRideFactor);

        // 1 with no recent visits, about 0.83 after one, 0.5 after two and 0 from three on. This
        // gives up to a 1.75x boost for rides not ridden lately.
        float boredomMultiplier = Mathf.Clamp01(-1f / 12f * visitsLastXMinutes * visitsLastXMinutes -
                                                1f / 12f * visitsLastXMinutes + 1f);
        excitementMultiplier *= Mathf.Lerp(1f, 1.75f, boredomMultiplier);

        float finalInterestMultiplier = Mathf.Max(0.1f, excitementMultiplier);

        if (rideMusicReferenceName != null)
        {
            finalInterestMultiplier *= 1.05f;
        }

        if (GameController.Instance != null && GameController.Instance.park != null)
        {
            finalInterestMultiplier *= GameController.Instance.park.getExtraCampaignInterestMultiplier(this);

            if (GameController.Instance.park.randomEventManager.attractionBoostEvent.isAttraction(this))
            {
                finalInterestMultiplier *=
                    GameController.Instance.park.randomEventManager.attractionBoostEvent.interestIncrease;
            }
        }

        // Clamped before the intensity factor, so the result ranges from 0.25 to 1.75 times a 0..1
        // value.
        finalInterestMultiplier = Mathf.Clamp01(finalInterestMultiplier);

        finalInterestMultiplier *= Mathf.Lerp(0.25f, 1.75f, intensityBracketMatch);

        if (GameController.Instance != null)
        {
            finalInterestMultiplier = Mathf.Clamp01(finalInterestMultiplier);

            // In rain, a ride with no protection drops to 0.1x and full protection triples
            // interest; 0.3 protection gives about 0.97x.
            if (GameController.Instance.park.weatherController.IsRaining)
            {
                finalInterestMultiplier *= Mathf.Lerp(0.1f, 3f, getRainProtection());
            }

            if (temperaturePreference != TemperaturePreference.NONE)
            {
                float minPenalty = temperaturePreferencePenalizeMiss ? 0.4f : 1.0f;
                float maxPenalty = temperaturePreferencePenalizeMiss ? 1.6f : 1.25f;

                // The fit is cubed, so a fit of 0.5 moves only 0.125 of the way from the low
                // factor to the high one.
                float temperaturePrefFit = Utility.getTemperaturePreferenceFit(temperaturePreference);
                finalInterestMultiplier *=
                    Mathf.Lerp(minPenalty, maxPenalty, Mathf.Pow(temperaturePrefFit, 3f));
            }
        }

        return Mathf.Clamp01(finalInterestMultiplier);
    }

    /// <summary>
    /// 1 inside the guest's intensity range. Outside it, the result is exp(-15 * d * d) of the
    /// distance d to the nearest bound: d = 0.1 gives about 0.86 and d = 0.2 about 0.55. Outdated
    /// stats keep it at 0.6 or higher.
    /// </summary>
    public float calculateIntensityBracketMatch(IAttractionRider attractionRider)
    {
        if (Global.GUESTS_LIKE_EVERY_RIDE)
        {
            return 1.0f;
        }

        float attractionIntensity = getIntensityRating();
        if (attractionIntensity >= attractionRider.getMinIntensity() &&
            attractionIntensity <= attractionRider.getMaxIntensity())
        {
            return 1f;
        }

        float minDeviation = attractionRider.getMinIntensity() - attractionIntensity;
        float maxDeviation = attractionIntensity - attractionRider.getMaxIntensity();

        float deviation = 0f;
        if (minDeviation > 0f)
        {
            deviation = Mathf.Max(deviation, minDeviation);
        }

        if (maxDeviation > 0f)
        {
            deviation = Mathf.Max(deviation, maxDeviation);
        }

        float intensityBracketMatch = Mathf.Exp(-15 * deviation * deviation);

        if (statsAreOutdated)
        {
            intensityBracketMatch = Mathf.Max(0.6f, intensityBracketMatch);
        }

        return intensityBracketMatch;
    }

    /// <summary>
    /// Value for this rider: excitement times 16, times 0.25..1.25 depending on interest. Example:
    /// excitement 3 and interest 0.75 give 3 * 16 * 1.125 = 54, while interest 0.25 gives a
    /// multiplier of 0.625. Outdated stats assume excitement of at least 0.5.
    /// </summary>
    public float calculateValueFor(IAttractionRider attractionRider)
    {
        float exHelper = getExcitementRating();
        if (statsAreOutdated)
        {
            exHelper = Mathf.Max(0.5f, exHelper);
        }

        float interestHelper = gaugeInterest(attractionRider);

        float priceMultiplier;
        if (interestHelper > 0.5f)
        {
            priceMultiplier = Mathf.Lerp(1f, 1.25f, (interestHelper - 0.5f) * 2f);
        }
        else
        {
            priceMultiplier = Mathf.Lerp(0.25f, 1f, interestHelper * 2f);
        }

        return exHelper * 16 * priceMultiplier;
    }

    public float calculateValueFor(Person person)
    {
        return calculateValueFor((IAttractionRider) person) * person.getGenerosityMultiplicator();
    }

    /// <summary>
    /// NaN is rejected so it cannot spoil the running average. Each rating moves the rate 5% of the
    /// way toward itself, so 0.5 rated 1 becomes 0.525.
    /// </summary>
    public void receiveRating(float satisfaction)
    {
        if (float.IsNaN(satisfaction))
        {
            Debug.LogError("Trying to rate attraction " + getCustomizedName() + " (" + getName() + ") with NaN!");
            return;
        }

        SatisfactionRate = satisfactionRate * 0.95f + Mathf.Clamp(satisfaction, 0f, 1f) * 0.05f;
    }

    public float getSatisfactionRate()
    {
        return satisfactionRate;
    }

    public int getQueueingGuestsCount()
    {
        int count = 0;
        for (int i = 0; i < stationControllers.Count; i++)
        {
            count += stationControllers[i].guetQueueingGuestsCount();
        }

        return count;
    }

    public void onGuestEntered(Guest guest)
    {
        increaseCustomersCount();

        OnGuestEntered.raise(guest);

        EventManager.Instance.RaiseOnGuestEnteredAttraction(guest, this);
    }

    /// <summary>
    /// Counts guests turned away this month. updateCustomersCount rolls it over.
    /// </summary>
    public void onGuestReject()
    {
        missedCustomersCurrentMonthCount++;
    }

    public void onGuestLeft(Guest guest)
    {
        OnGuestLeft.raise(guest);

        EventManager.Instance.RaiseOnGuestLeftAttraction(guest, this);
    }

    /// <summary>
    /// Runs on each month change: the current counters become last month's values and restart at
    /// zero.
    /// </summary>
    public void updateCustomersCount()
    {
        missedCustomersLastMonthCount = missedCustomersCurrentMonthCount;
        missedCustomersCurrentMonthCount = 0;

        OnMissedCustomersLastMonthCountChanged.raise();

        customersLastMonthCount = customersCurrentMonthCount;
        customersCurrentMonthCount = 0;

        OnCustomersLastMonthCountChanged.raise();
    }

    public void increaseCustomersCount()
    {
        customersCount++;
        customersCurrentMonthCount++;

        OnCustomersCountChanged.raise();
    }

    /// <summary>
    /// Any change to this setting marks the stats as outdated.
    /// </summary>
    protected void addAttractionSetting(AttractionSetting attractionSetting)
    {
        attractionSettings.Add(attractionSetting);

        attractionSetting.OnValueChanged += onAttractionSettingChanged;
    }

    private void onAttractionSettingChanged()
    {
        statsAreOutdated = true;
    }

    protected virtual Vector3 getFallbackCameraFocusPoint()
    {
        return cachedTransform.position;
    }

    /// <summary>
    /// Prefers the first station entrance and otherwise uses the subclass fallback.
    /// </summary>
    public virtual Vector3 getCameraFocusPoint()
    {
        for (int i = 0; i < stationControllers.Count; i++)
        {
            if (stationControllers[i].getEntrance() != null)
            {
                return stationControllers[i].getEntrance().centerPosition;
            }
        }

        return getFallbackCameraFocusPoint();
    }

    public virtual void followCamera()
    {
        GameController.Instance.cameraController.panTo(getCameraFocusPoint(), false);
    }

    /// <summary>
    /// Returns a fraction for each mode. ANY_NOT_EMPTY is just above zero so it differs from ANY's
    /// 0.
    /// </summary>
    public float getFillAmountWaitPercentage()
    {
        switch (fillAmountWait)
        {
            case FillAmountWait.ANY:
                return 0;
            case FillAmountWait.ANY_NOT_EMPTY:
                return 0.0001f;
            case FillAmountWait.HALF:
                return 0.5f;
            case FillAmountWait.FULL:
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Builds a new array with fresh translations on every access, ordered like FillAmountWait.
    /// </summary>
    public static string[] GetFillAmountWaitStrings
    {
        get
        {
            return new string[4]
            {
                I18N.GetString("Any"),
                I18N.GetString("Any (Not Empty)"),
                I18N.GetString("Half Full"),
                I18N.GetString("Full")
            };
        }
    }

    /// <summary>
    /// Weekly moving average that moves 4% toward the current budget; 1.0 with budget 2 becomes
    /// 1.04.
    /// </summary>
    private void updateBudgetAverage(int week)
    {
        averageMaintenanceBudget = averageMaintenanceBudget * 0.96f + maintenanceBudget * 0.04f;
    }

    public virtual float getDecoResultScore()
    {
        return decoAttractionScore * 0.75f + decoQueueScore * 0.25f;
    }

    public override IEnumerable<object> extractString()
    {
        foreach (var str in base.extractString())
        {
            yield return str;
        }

        yield return description;
    }

    public virtual bool canBeStruckByLightning()
    {
        return true;
    }

    /// <summary>
    /// Default weights give the two restraint failures equal chances. Subclasses may return other
    /// sets, which are still filtered by possibleBreakReasons.
    /// </summary>
    public virtual Dictionary<BreakReason, float> getRandomBreakReasonProbabilities()
    {
        return new Dictionary<BreakReason, float>
        {
            {BreakReason.RESTRAINTS_STUCK_OPEN, 0.5f},
            {BreakReason.RESTRAINTS_STUCK_CLOSED, 0.5f}
        };
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // A ride that is broken in a build challenge scenario from a save below version 33 is
        // repaired on load, since canBreakDown keeps such scenarios free of breakdown handling.
        if (context.header.savegameVersion < 33 && isBroken() && gameController.park.scenario is BuildChallengeScenario)
        {
            repair();
        }

        cachedTransform.syncRead(false);
    }
}
