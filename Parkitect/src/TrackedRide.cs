/*
 * Models a ride whose trains run on a single Track4, combining inspector-tuned settings with the
 * per-ride state that is saved with it. The inspector settings cover build limits, powering,
 * rating curves and costs; the saved state covers lift speed, laps, colors, guid, stats and
 * finished racers. Initialize must run once after creation or deserialization: it fills defaults
 * for new rides and subscribes onStateChanged, which respawns or removes trains as the ride opens
 * and closes. Trains query getNextBlockEndIndex and isBlocked to respect block sections. Stats
 * runs record into two swapped DataPoint lists. Random breakdowns can arm a specific brake, which
 * only fails once a train enters it through onEnterBrake.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Parkitect;
using Parkitect.UI;

[SerializedPosition]
[SerializedRotation]
public class TrackedRide : VehicleRide, ITerraformListener, ITileListenerTerraformingChange, ISupportsMovedListener
{
    /// <summary>
    /// Raised by startNewTrackingRun only after the two data point lists have been swapped and the
    /// new one cleared, so handlers find the finished run in previousStatsDataPoints.
    /// </summary>
    public event OnNewStatsTrackingRunStartedHandler OnNewStatsTrackingRunStarted;
    public delegate void OnNewStatsTrackingRunStartedHandler();
    
    /// <summary>
    /// Carries no arguments and is raised only through triggerOnTrainSettingsMightHaveChanged;
    /// handlers must re-read whatever train settings they depend on.
    /// </summary>
    public event OnTrainSettingsMightHaveChangedHandler OnTrainSettingsMightHaveChanged;
    public delegate void OnTrainSettingsMightHaveChangedHandler();
    
    /// <summary>
    /// Only CONTINUOUS_CIRCUIT_MODE permits laps: both isInMultiLapMode and the laps settings panel
    /// check for it.
    /// </summary>
    public enum OperationMode
    {
        CONTINUOUS_CIRCUIT_MODE = 0,
        BLOCK_SECTIONED_MODE = 1
    }

    /// <summary>
    /// Set to defaultLiftSpeed for new rides in Initialize, and in deserialize for saves older than
    /// version 22.
    /// </summary>
    [NonSerialized]
    [Serialized] public float liftSpeed;

    /// <summary>
    /// Chosen by breakBrake, matched by reference in onEnterBrake and cleared in onRepaired.
    /// </summary>
    [NonSerialized]
    [Serialized] public TrackSegment4 brokenBrake;

    public TrackedRideEntranceExitBuilder entranceExitBuilderGO;
    public MeshGenerator meshGenerator;
    public SupportConfiguration supportConfiguration;
    public Train trainGO;

    public CaldavoEvent trackSpawnSound;
    public CaldavoEvent runloopSound;
    public CaldavoEvent liftSound;
    [Tooltip("Played when leaving the station")]
    public CaldavoEvent startSound;
    [Tooltip("Played when stopping anywhere (station, brake)")]
    public CaldavoEvent stopSound;
    public CaldavoEvent brakeReleaseSound;
    public CaldavoEvent stationEnterSound;

    public bool isRace;
    public bool canChangeLaps;
    public bool canRunInShuttleMode;
    public bool canOnlyPlaceOnWater;
    [Header("Track Settings")]
    public float[] laneOffsets;
    public float stationStopPositionOffset;
    public bool removeGroundDecorators;
    public float minDeltaHeightUp;
    public float minDeltaHeightDown;
    public bool everyUpIsLift;
    public bool canHaveHoldingBrakes;
    public bool canHaveLSM;
    public bool canChangeCarRotation;
	public bool canCurveVertical;
    public bool canPretzelLoop;
    public SpecialSegmentsList specialSegments;
    [Tooltip("Can this ride spawn more trains than fitting into the station? This value defines how many % of the track length are used for train spawns.")]
    [Range(0f, 1f)] public float trackLengthPercentageUsedForTrainSpawns;
    
    [Header("Powered Train Settings")]
    [Tooltip("Enable if this ride is not just driven by gravity")]
    public bool isPowered;
    [Tooltip("Enable if the trains of this ride accelerate/decelerate by themselves (doesn't receive any speed modifications from stations, lift hills, brakes, etc.)")]
    public bool isSelfPowered;
    [Tooltip("Can this ride have special segment that tell the train to change its speed?")]
    [OnlyVisibleIf("isPowered")]
    public bool canChangeTargetVelocityPerSegment;
    [Velocity("")] public float minPerSegmentVelocity;
    [Velocity("")] public float maxPerSegmentVelocity;
    [Velocity("If the ride is powered, which velocity should it try to reach?")]
    public float targetVelocity;
    [Velocity("If the ride is powered, how fast does it accelerate? Delta per second")]
    public float accelerationVelocity;

    [OnlyVisibleIf("isPowered")]
    public bool decelerateBasedOnVelocityPercentage;
    [OnlyVisibleIf("decelerateBasedOnVelocityPercentage")]
    public float decelerationPercentageOfVelocity;

    [Header("Braking Train Settings")]
    [Tooltip("Should this ride never exceed a certain velocity?")]
    public bool isSpeedLimited;
    [Velocity("The maximum velocity this ride can reach")]
    public float maximumVelocity;
    [NonSerialized]
    public OperationMode operationMode = OperationMode.CONTINUOUS_CIRCUIT_MODE;

    /// <summary>
    /// Filled with the current number of trains on the track when a race ride opens; omitted from
    /// saves while it is 0.
    /// </summary>
    [NonSerialized]
    [Serialized] [DontSerializeIfValue(0)]
    public int finishedRacers = 0;
    /// <summary>
    /// Time.time of the last opening or ride start; checkTrainsStuck treats a value of 0 or less as
    /// "not started yet" and only starts the clock.
    /// </summary>
    private float leaveStationTime = 0;

    [Header("Intensity Settings")]
    [Range(0, 1)]
    public float baseIntensity = 0.0f;

    /* ------------------------------------------------- */

    [Velocity("Acceleration of the lift hills. Delta per second")]
    public float defaultLiftSpeed = 2.0833335f; // 7.5 km/h

    [Velocity("Min acceleration of the lift hills, km/h")]
    public float minLiftSpeed = 1.388889f; // 5km/h

    [Velocity("Max acceleration of the lift hills, km/h")]
    public float maxLiftSpeed = 4.166667f; // 15 km/h

    public bool canAdjustLiftSpeeds = true;

    [Range(0, 1)]
    public float airSoundVolume = 1.0f;

    /* ------------------------------------------------- */

    [Header("Excitement Settings")]
    [Range(0, 1)]
    public float baseExcitement = 0.5f;

    /// <summary>
    /// Index of the train the camera follows; followCamera advances it before use, so the first
    /// call with three trains selects train 1.
    /// </summary>
    private int lockedOntoTrainNumber = 0;

    public AnimationCurve rideLengthTimeContributionExcitement;
    public AnimationCurve directionChangesPerMinuteContributionExcitement;
    public AnimationCurve dropsContributionExcitement;
    public AnimationCurve inversionsContributionExcitement;
    public AnimationCurve airtimeContributionExcitement;
    public AnimationCurve velocityContributionExcitement;
    public AnimationCurve maxPositiveVertGContributionExcitement;
    public AnimationCurve accelerationContributionExcitement;
    public AnimationCurve averageLatGContributionExcitement;

    /* ------------------------------------------------- */

    [Header("Nausea Settings")]
    [Range(0, 1)]
    public float baseNausea = 0;

    /// <summary>
    /// Assign through the Track property so the track also gets its back-reference to this ride.
    /// </summary>
    protected Track4 track;

    /// <summary>
    /// At most one visualizer is kept; enableStatVisualizer destroys the previous one's GameObject
    /// before creating a new one.
    /// </summary>
    private TrackedRideStatVisualizer activeStatVisualizer;

    public float gravity = 9.81f;

    [OnlyVisibleIf("canChangeLaps")]
    public int defaultLaps = 1;
    public bool canCrashFromCollisions = true;
    public int min90CurveSize = 1;
    public int maxBankingAngle = 180;

    public float maxDeltaHeightUp = 10;
    public float maxDeltaHeightDown = 10;
    public float maxDeltaHeightPerUnit = 1;
    public float maxDeltaHeightForLift = 1;
    public int maxSupportHeight = 10;
    public bool canHaveLifts = true;
    public bool canCurveLifts = true;
    
    public bool canHaveBrakes = true;
    public bool canHaveBlockBrakes = true;
    public bool canConfigureBrakeMaxSpeed = true;
    
    public bool canCurveSlopes = true;
    [Tooltip("E.g., can this ride go directly from a +1 slope into a -1 one?")]
    public bool canInvertSlopes = true;
    public int loopHorizontalSize = 1;
    public int minCorkscrewSize = 1;
    public int minHalfHelixSize = 1;
    public float halfHelixDeltaHeightChange = 0.25f;

    [Header("Stats tracking")]
    public bool statsTrackLatG = true;

    [Range(0, 2)]
    public float positiveVertGMultiplierIntensity = 1.0f;
    [Range(0, 2)]
    public float negativeVertGMultiplierIntensity = 1.0f;
    [Range(0, 2)]
    public float peakLatGMultiplierIntensity = 1.0f;
    [Range(0, 2)]
    public float decelerationMultiplierIntensity = 1.0f;
    [Range(0, 2)]
    public float highestDropMultiplierIntensity = 1.0f;
    [Range(0, 2)]
    public float inversionsMultiplierIntensity = 1.0f;
    [Range(0, 2)]
    public float velocityMultiplierIntensity = 1.0f;

    [Tooltip("How much does the average drop height affect the excitement gained from the number of drops?")]
    [Range(0, 1)]
    public float dropImportanceAverageHeight = 1.0f;

    [Tooltip("How much does the intensity rating affect the overall excitement rating?")]
    [Range(0, 1)]
    public float excitementImportanceIntensity = 1.0f;

    [Tooltip("How much does the ride length time affect the overall excitement rating?")]
    [Range(0, 1)]
    [HideInInspector]
    public float excitementImportanceRideLengthTime = 1.0f;

    [Range(0, 1)]
    [HideInInspector]
    public float dropsImportanceExcitement = 1.0f;
    [Range(0, 1)]
    [HideInInspector]
    public float inversionsImportanceExcitement = 1.0f;
    [Range(0, 1)]
    [HideInInspector]
    public float airtimeImportanceExcitement = 1.0f;
    [Range(0, 1)]
    [HideInInspector]
    public float velocityImportanceExcitement = 1.0f;
    [Range(0, 1)]
    [HideInInspector]
    public float accelerationImportanceExcitement = 1.0f;
    [Range(0, 1)]
    [HideInInspector]
    public float averageLatGImportanceExcitement = 1.0f;

    /* ------------------------------------------------- */

    [Range(0, 2)]
    public float gForcesMultiplierNausea = 1.0f;
    [Range(0, 2)]
    public float latGTimeMultiplierNausea = 1.0f;
    [Range(0, 2)]
    public float inversionsMultiplierNausea = 1.0f;
    [Range(0, 2)]
    public float dropsMultiplierNausea = 1.0f;

    /* ------------------------------------------------- */

    [Header("Money Balance")]
    public float trackPricePerUnit =  50;
    /// <summary>
    /// FormerlySerializedAs lets Unity load values that were saved under the old field name into
    /// this field.
    /// </summary>
    [FormerlySerializedAs("maintenanceCostPerMeter")]
    [SerializeField] public float maintenanceCostPerUnit = 1;
    
    /// <summary>
    /// Cached sum of all segment maintenance costs; getBaseMaintenanceCost rebuilds it only while
    /// maintenanceCostDirty is true.
    /// </summary>
    private float trackMaintenanceCost = 0;
    [NonSerialized]
    public bool maintenanceCostDirty = false;

    /* ------------------------------------------------- */

    public bool canCurveUp
    {
        // Upward curves are refused when every upward slope becomes a lift and lifts cannot curve;
        // otherwise canCurveSlopes decides. Example: everyUpIsLift true and canCurveLifts false
        // gives false even if canCurveSlopes is true.
        get
        {
            bool blockedByLiftSetting = everyUpIsLift && !canCurveLifts;
            return !blockedByLiftSetting
                   && this.canCurveSlopes
                   ;
        }
    }

    /// <summary>
    /// One sample taken during a stats tracking run, stored in statsDataPoints together with the
    /// track segment it was taken on.
    /// </summary>
    public struct DataPoint
    {
        public float t;
        public float time;
        public float velocity;
        public float vertG;
        public float latG;
        public float longG;
        public float sumAirtime;
        public bool hasAirtime;
        public bool isNauseating;
        public TrackSegment4 trackSegment;
    }

    /// <summary>
    /// Replaced as a whole by updateStats; ratings, rain protection, transport time between
    /// stations and the stuck check all read from it.
    /// </summary>
    [NonSerialized]
    [Serialized] public TrackedRideStats stats = new TrackedRideStats();
    /// <summary>
    /// Current run's samples, preallocated for 500 entries; startNewTrackingRun swaps it with
    /// previousStatsDataPoints instead of allocating a new list.
    /// </summary>
    [NonSerialized]
    public List<DataPoint> statsDataPoints = new List<DataPoint>(500);

    // if we use stats data points for more than one thing, we can extract this to an separate data point note list later
    [NonSerialized]
    public List<DataPoint> previousStatsDataPoints = new List<DataPoint>();

    /// <summary>
    /// Set from defaultLaps for new rides; left out of saves while it equals 1.
    /// </summary>
    [NonSerialized]
    [Serialized] [DontSerializeIfValue(1)]
    public int laps = 1;

    /// <summary>
    /// Per-ride copy of the mesh generator's custom colors; Initialize rebuilds it when it is
    /// missing or has a different number of entries.
    /// </summary>
    [Serialized]
    public Color[] trackColors { get; private set; }
    /// <summary>
    /// Generated once in Initialize for rides that were not deserialized, and kept through saves
    /// afterwards.
    /// </summary>
    [Serialized]
    public string guid { get; private set; }

    /// <summary>
    /// The setter dereferences the new value to link it back to this ride, so it must not be given
    /// null.
    /// </summary>
    [SerializedReference]
    public Track4 Track
    {
        get
        {
            return this.track;
        }
        set
        {
            this.track = value;
            this.track.TrackedRide = this;
        }
    }

    /// <summary>
    /// Gives the brake release sound the shared asset from the sound asset manager whenever the
    /// component is reset.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        brakeReleaseSound = new CaldavoEvent() { mObject = ScriptableSingleton<SoundAssetManager>.Instance.trackedRideBrakeRelease.mObject };
    }

    /// <summary>
    /// New rides get a fresh guid, their own copy of the colors, the first car type's default train
    /// length, default laps and default lift speed. Deserialized rides keep their values and only
    /// rebuild and repaint the colors when the count no longer matches. Both paths subscribe
    /// onStateChanged.
    /// </summary>
    override public void Initialize()
    {
        base.Initialize();
        
        if (!isDeserialized)
        {
            guid = Guid.NewGuid().ToString();
            // Cloned so that editing this ride's colors leaves the mesh generator's shared array
            // unchanged; Color is a struct, so the copy is fully independent.
            trackColors = (Color[])this.meshGenerator.customColors.Clone();

            // set train length to the lowest train-length defined by the carType default values
            trainLength = carTypes[0].defaultTrainLength;

            laps = this.defaultLaps;
            liftSpeed = this.defaultLiftSpeed;
        }
        else
            if (trackColors == null || trackColors.Length != this.meshGenerator.customColors.Length)
            {
                trackColors = (Color[])this.meshGenerator.customColors.Clone();
                applyTrackColors();
            }

        OnStateChanged.immediateEvent += onStateChanged;
    }

    override public Builder instantiateBuilder()
    {
        // Creates the track builder from the shared prefab and hands it this ride to edit.
        Builder trackedRideBuilder = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.trackedRideBuilderGO);
        trackedRideBuilder.setBuiltObject(this);
        return trackedRideBuilder;
    }

    override public void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        if (track != null)
        {
            track.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        }
    }

    override public StationController getNewStationControllerInstance()
    {
        return new TrackedRideStationController();
    }

    override public Builder getNewEntranceBuilderInstance()
    {
        // Entrance and exit builders come from the same prefab; each is given its target object
        // plus this ride, so placement can relate it to the track.
        TrackedRideEntranceExitBuilder entranceBuilder = UnityEngine.Object.Instantiate(entranceExitBuilderGO);
        entranceBuilder.setBuiltObject(entranceGO);
        entranceBuilder.trackedRide = this;
        return entranceBuilder;
    }

    override public Builder getNewExitBuilderInstance()
    {
        TrackedRideEntranceExitBuilder exitBuilder = UnityEngine.Object.Instantiate(entranceExitBuilderGO);
        exitBuilder.setBuiltObject(exitGO);
        exitBuilder.trackedRide = this;
        return exitBuilder;
    }

    override public List<RectTransform> getSettingsUIPanels()
    {
        // The colors panel is inserted ahead of the base panels and the train panel is appended;
        // the laps panel appears only for rides that can change laps in continuous mode.
        List<RectTransform> panels = base.getSettingsUIPanels();

        panels.Insert(0, UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.trackedRideColorsSettingsPanelGO));
        panels.Add(UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.trackedRideTrainSettingsPanelGO));

        if (canChangeLaps && this.operationMode == OperationMode.CONTINUOUS_CIRCUIT_MODE)
            panels.Add(UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.trackedRideLapsSettingsPanelGO));

        return panels;
    }

    override public List<RectTransform> getStatsUIPanels()
    {
        List<RectTransform> panels = base.getStatsUIPanels();
        panels.Add(UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.trackedRideStatsPanelGO));
        return panels;
    }

    /// <summary>
    /// On a change into any non-closed state except from TESTING, train length is clamped between
    /// the instantiator's minimum and what the track fits, train count is clamped, and all trains
    /// are respawned. Example: length 8, minimum 2, track maximum 5 gives 5. Going from TESTING to
    /// another open state keeps the existing trains, and closing removes them.
    /// </summary>
    private void onStateChanged( Attraction.State previousState)
    {
        if (state != State.CLOSED && previousState != State.TESTING)
        {
            trainLength = Mathf.Max(trainLength, getVehicleInstantiator().minTrainLength);
            trainLength = Mathf.Min(trainLength, track.calculateMaxTrainLength());
            trainCount = Mathf.Min(trainCount, calculateMaxTrainCount());
            despawnVehicles();
            spawnVehicles();

            // Restarts the clock used by checkTrainsStuck for the freshly spawned trains.
            this.leaveStationTime = Time.time;

            if (this.isRace)
            {
                finishedRacers = track.trains.Count;
            }
        }
        else if (state == State.CLOSED)
        {
            despawnVehicles();
        }
    }

    /// <summary>
    /// Each entrance and exit attaches itself to a station controller; this method only triggers
    /// that for all of them.
    /// </summary>
    public void assignEntrancesAndExistsToStationControllers()
    {
        foreach (Entrance entrance in entrances)
        {
            entrance.assignToStationController();
        }

        foreach (Exit exit in exits)
        {
            exit.assignToStationController();
        }
    }

    public bool isInMultiLapMode()
    {
        // Example: laps 3 in block sectioned mode is not multi-lap, because only continuous
        // circuit mode counts.
        return this.operationMode == OperationMode.CONTINUOUS_CIRCUIT_MODE && canChangeLaps && laps > 1;
    }

    /// <summary>
    /// The checks run in order and the first failure returns its message. A race needs a closed
    /// track and a single station, and a water-only ride needs every segment on water. If all pass,
    /// the base class makes the final decision and writes its own message.
    /// </summary>
    override public bool canOpen(out string errorMessage)
    {
        errorMessage = string.Empty;

        if (this.isRace && !this.track.isClosedTrack)
        {
            errorMessage = I18N.GetString("This track is not a closed circuit.");
            return false;
        }
        else if (this.isRace && this.stationControllers.Count > 1)
        {
            errorMessage = I18N.GetString("This attraction can only have one station.");
            return false;
        }
        else if (canOnlyPlaceOnWater && !isPlacedOnWater())
        {
            errorMessage = GlobalStrings.OBJECT_MUST_PLACE_ON_WATER;
            return false;
        }
        
        return base.canOpen(out errorMessage);
    }

    /// <summary>
    /// Adds trainCount initialized trains; in TESTING, happy bots are added afterwards so they can
    /// fill the seats of the trains just created.
    /// </summary>
    override public void spawnVehicles()
    {
        for (int i = 0; i < trainCount; i++)
        {
            addTrain(trainGO);
        }

        if(state == State.TESTING)
            addHappyBots();
    }

    override public int calculateMaxTrainCount()
    {
        return this.track.calculateMaxTrainCount();
    }

    /// <summary>
    /// The track is assigned before Initialize so the train can use it while initializing; pass
    /// initialize false to defer initialization to the caller.
    /// </summary>
    public Train addTrain(Train trainGO, bool initialize = true)
    {
        Train train = UnityEngine.Object.Instantiate(trainGO);
        train.track = this.track;
        
        if (initialize) train.Initialize();

        return train;
    }

    /// <summary>
    /// Terrain changes only require repainting, so the segments' existing colors are re-applied.
    /// </summary>
    public void onTerraformed()
    {
        applyTrackColors();
    }

    public void onSupportsMoved()
    {
        applyTrackColors();
    }

    /// <summary>
    /// Re-applies each segment's current custom colors without changing them, unlike
    /// onUpdateTrackColors, which pushes the ride's trackColors.
    /// </summary>
    private void applyTrackColors()
    {
        for (int i = 0; i < track.trackSegments.Count; i++)
        {
            track.trackSegments[i].customColors.apply();
        }
    }

    /// <summary>
    /// Each segment receives its own clone, so no two segments share one color array.
    /// </summary>
    public void onUpdateTrackColors()
    {
        for (int i = 0; i < track.trackSegments.Count; i++)
        {
            track.trackSegments[i].applyCustomColors((Color[])trackColors.Clone());
        }
    }

    /// <summary>
    /// After the base update, every train on the track receives its own clone of carColors.
    /// </summary>
    public override void onUpdateCarColors()
    {
        base.onUpdateCarColors();

        for (int i = 0; i < this.track.trains.Count; i++)
        {
            this.track.trains[i].applyCustomColors((Color[])carColors.Clone());
        }
    }

    public override void setCarType(string carType)
    {
        base.setCarType(carType);

        // The track is notified only after the base class has switched the car type, so it sees
        // the new type.
        track.onCarTypeChanged();
    }

    override public void onContextClick(bool isInBuildingTool)
    {
        tryStartEditingRide();
    }

    /// <summary>
    /// An opened ride asks for confirmation first and runs startEditingRide only through the
    /// window's callback; a ride that is not opened goes straight to editing.
    /// </summary>
    public void tryStartEditingRide()
    {
        if (this.isOpened())
        {
            ConfirmationWindow.launch(I18N.GetString("Do you want to close this ride and start editing it?"), this.track.TrackedRide.getCustomizedName(), startEditingRide);
        }
        else
        {
            startEditingRide();
        }
    }

    private void startEditingRide()
    {
        // Spawns the track builder window and passes this ride to its TrackBuilder component.
        UIWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO, null);

        TrackBuilder builder = window.GetComponent<TrackBuilder>();
        builder.onStartEditing(this);
    }

    override protected void onKill()
    {
        base.onKill();
        // The track is killed together with the ride, so its segments do not outlive it.
        this.track.Kill();
    }

    /// <summary>
    /// Kills trains from the last down to the first, then clears the list so it is empty afterwards
    /// whatever Kill does to it.
    /// </summary>
    override public void despawnVehicles()
    {
        for (int i = this.track.trains.Count - 1; i >= 0; i--)
        {
            this.track.trains[i].Kill();
        }

        this.track.trains.Clear();
    }

    // Used for car seat selection probability
    public int carSeatSelectionProbabilityValue(int carNumber, int trainLength)
    {
        if (isScenicRide)
        {
            return 1;
        }

        int middleCarNumber = trainLength / 2;
        int distance = Mathf.Abs(carNumber - middleCarNumber);
        int retVal = distance * 2;
        if (retVal < 1)
        {
            retVal = 1;
        }

        return retVal;
    }

    /// <summary>
    /// Replaces the stats, clears the outdated flag, then raises the ride's own stats event before
    /// the global one.
    /// </summary>
    public void updateStats(TrackedRideStats stats)
    {
        this.stats = stats;
        statsAreOutdated = false;

        triggerOnStatsChanged();

        InternalEventManager.Instance.RaiseOnTrackedRideStatsChanged(this);
    }

    /// <summary>
    /// Excitement, intensity and nausea all come straight from the stats last passed to
    /// updateStats.
    /// </summary>
    override public float getExcitementRating()
    {
        return stats.ratingExcitement;
    }

    override public float getIntensityRating()
    {
        return stats.ratingIntensity;
    }

    override public float getNauseaRating()
    {
        return stats.ratingNausea;
    }

    override public float getAttractedGuests()
    {
        // showcase and competitors coasters should attract more guests
        return base.getAttractedGuests() * 2;
    }

    /// <summary>
    /// Example: three segments costing 2, 3 and 5 cache 10, which is added to the base cost.
    /// Whatever changes the track must set maintenanceCostDirty, otherwise the old sum stays.
    /// </summary>
    override public float getBaseMaintenanceCost()
    {
        if (this.maintenanceCostDirty)
        {
            this.trackMaintenanceCost = 0;

            foreach (TrackSegment4 ts in track.trackSegments)
            {
                this.trackMaintenanceCost += ts.calculateMaintenanceCost();
            }

            this.maintenanceCostDirty = false;
        }

        return base.getBaseMaintenanceCost() + this.trackMaintenanceCost;
    }

    /// <summary>
    /// Returns 0 until a ride length has been measured. Full coverage (1 or more) is returned as
    /// is; otherwise the larger of base protection and coverage wins, so coverage 0.4 with base 0.6
    /// gives 0.6.
    /// </summary>
    public override float getRainProtection()
    {
        if (stats.rideLengthDistance <= 0)
            return 0;

        float coverage = stats.rideCoveredPercentage;

        if (coverage >= 1)
            return coverage;

        return Mathf.Max(base.getRainProtection(), coverage);
    }


    /// <summary>
    /// For each position in the train, the instantiator picks the car prefab for that position and
    /// length, and its seats are counted; the total is then multiplied by trainCount. Example: 3
    /// cars with 4 seats each and 2 trains give 24.
    /// </summary>
    override public int getSeatCount()
    {
        // check number of seats for each available type of car
        CoasterCarInstantiator coasterInstantiator = getVehicleInstantiator();

        int guestCapacity = 0;

        for (int i = 0; i < trainLength; i++)
        {
            Car car = coasterInstantiator.getVehicleGO(i, trainLength) as Car;

            // clumsy way to obtain seat count: check if car as any rabbitholes attached - if it does, ask it for its number of seats. Otherwise, look for seat transforms in its hierarchy
            RabbitHole[] rabbitholes = car.GetComponentsInChildren<RabbitHole>(true);
            foreach (RabbitHole r in rabbitholes)
            {
                guestCapacity += r.seatCount;
            }

            // Find if our train has any seat representations?
            List<Transform> seats = new List<Transform>();
            Utility.recursiveFindTransformsStartingWith("Seat", car.transform, seats);
            guestCapacity += seats.Count;
        }

        return guestCapacity * trainCount;
    }

    override public void onStartRide()
    {
        base.onStartRide();
        // Restarts the clock that checkTrainsStuck compares against.
        this.leaveStationTime = Time.time;
    }

    override public float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation, StationController toStation)
    {
        // Example: an average of 12 becomes 4; a distance of 100 then gives 25.
        float avgVelocity = this.stats.averageVelocity * 1f / 3; // discounting velocity deviations at stops at stations

        // this only works well for closed circuit mode, but it's alright at the moment
        int startingSegmentIndex = this.Track.getNextSegmentIndex(((TrackedRideStationController)fromStation).getStationEndIndex());
        int endingSegmentIndex = ((TrackedRideStationController)toStation).getStationEndIndex();
        float transportationDistance = this.Track.getDistanceBetween(startingSegmentIndex, endingSegmentIndex);

        // When the average velocity is not positive, the raw distance is returned unchanged
        // instead of dividing by zero.
        float time = transportationDistance;

        if (avgVelocity > 0)
            time /= avgVelocity;

        return time;
    }

    /// <summary>
    /// The first call only starts the clock. Afterwards, a warning is raised once an opened ride
    /// has gone more than five times the larger of duration and ride length since its last start
    /// while at least one train is still DRIVING. The notification is keyed per ride instance, and
    /// the 600 passed to hasCooldownOn stops it from repeating.
    /// </summary>
    public void checkTrainsStuck()
    {
        if (this.leaveStationTime <= 0)
        {
            this.leaveStationTime = Time.time;
            return;
        }

        // Example: duration 40 and ride length 120 give a threshold of 600; if both are 0 or less
        // the value becomes 100, so the threshold is 500.
        float longestTime = Mathf.Max(this.duration, this.stats.rideLengthDistance);

        if (longestTime <= 0)
        { // workaround for initialization problems when creating rides
            longestTime = 100;
        }

        if (this.isOpened() && Time.time - this.leaveStationTime > longestTime * 5)
        {
            bool someTrainInDriveState = false;
            foreach (Train train in this.track.trains)
            {
                if (train.state == Train.State.DRIVING)
                {
                    someTrainInDriveState = true;
                    break;
                }
            }

            if (someTrainInDriveState)
            {
                string notificationIdentifier = this.track.TrackedRide.GetInstanceID() + "DidNotReturnToStation";
                if (!NotificationBar.Instance.global.hasCooldownOn(notificationIdentifier, 600))
                {
                    NotificationBar.Instance.global.notify(notificationIdentifier, new Notification(I18N.GetString("{0} hasn't returned to the station for a long time.", this.track.TrackedRide.getCustomizedColorizedName(), I18N.GetString("Make sure the ride isn't stuck.")), Notification.Type.DEFAULT, transform.position));
                }
            }
        }
    }

    /// <summary>
    /// With no segments the base result is used. Otherwise the first station controller's position
    /// is used; failing that, the endpoint of the first Station segment, or of the first segment if
    /// no Station exists.
    /// </summary>
    override protected Vector3 getFallbackCameraFocusPoint()
    {
        if (this.Track.trackSegments.Count <= 0)
        { // can happen when track end piece was not yet built
            return base.getFallbackCameraFocusPoint();
        }
        else if (this.stationControllers.Count > 0)
        {
            return stationControllers[0].getPosition();
        }
        else
        { // try to get first station piece
            TrackSegment4 trackSegment = Track.trackSegments[0];
            foreach (TrackSegment4 trackSegment4 in this.Track.trackSegments)
            {
                if (trackSegment4 is Station)
                {
                    trackSegment = trackSegment4;
                    break;
                }
            }

            return trackSegment.getEndpoint();
        }
    }

    /// <summary>
    /// Each call moves to the next train in turn and locks onto its first car; with no trains, or a
    /// train without cars, the base camera behaviour is used.
    /// </summary>
    override public void followCamera()
    {
        if (this.Track.trains.Count > 0)
        {
            lockedOntoTrainNumber = (lockedOntoTrainNumber + 1) % this.Track.trains.Count;

            Train t = this.Track.trains[lockedOntoTrainNumber];
            if (t.cars.Count > 0)
            {
                GameController.Instance.cameraController.lockOnto(t.cars[0].gameObject);
                return;
            }
        }

        base.followCamera();
    }

    // returns last trackSegment index in block
    public int getNextBlockEndIndex(int trackSegmentIndex)
    {
        // Walks forward around the loop from the segment after trackSegmentIndex, for at most
        // count minus 2 steps. It stops at a segment that ends a block, at the last block segment
        // before a non-block one, or where block segments change between station and non-station.
        // nextEndIndex is not wrapped, so the returned value, one past the last segment reached,
        // can exceed the segment count. Example: 10 segments, start 3, segment 5 ends a block:
        // steps reach 4, then 5, and 6 is returned.
        int trackSegmentsCount = this.Track.trackSegments.Count;
        int nextEndIndex = trackSegmentIndex;
        for(int i = 1; i < trackSegmentsCount - 1; i++)
        {
            int index = (trackSegmentIndex + i) % trackSegmentsCount;
            nextEndIndex++;

            if (this.Track.trackSegments[index].terminatesBlockSegment())
                break;

            int followingIndex = (index + 1) % trackSegmentsCount;
            if (this.Track.trackSegments[index].isBlockSegment() &&
                (
                    !this.Track.trackSegments[followingIndex].isBlockSegment()
                    || (this.Track.trackSegments[index] as Station && !(this.Track.trackSegments[followingIndex] as Station)
                    || !(this.Track.trackSegments[index] as Station) && this.Track.trackSegments[followingIndex] as Station)
                ))
            {
                break;
            }
        }

        int nextBrakeOrStationIndex = nextEndIndex + 1;

        return nextBrakeOrStationIndex;
    }

    public virtual bool isBlocked(Train train, int trackSegmentIndex)
    {
        // A ride that currently cannot operate blocks every train, and a lone train is never
        // blocked by another.
        if (canCurrentlyNotOperate()) return true;

        int numberTrains = this.Track.trains.Count;
        if (numberTrains <= 1) return false;

        int numberSegments = this.Track.trackSegments.Count;

        Train trainAhead = track.getTrainAhead(train.trainNumber);
        float trainAheadTrackPosition = trainAhead.currentBackTrackPosition;

        // Positions count in segments; adding the segment count moves a train ahead that has
        // wrapped past the end into the same unwrapped range as the block end index. Example: 10
        // segments, this train at 8.2 and the back of the train ahead at 1.5 gives 11.5, which is
        // below a block end of 12, so the train is blocked.
        if (trainAheadTrackPosition < train.currentTrackPosition) trainAheadTrackPosition += numberSegments;

        int blockEndIndex = this.getNextBlockEndIndex(trackSegmentIndex);
        if (trainAheadTrackPosition < blockEndIndex)
            return true;

        return false;
    }

    public void startNewTrackingRun()
    {
        // Swapping reuses the old list's storage: previousStatsDataPoints now holds the finished
        // run, and the list that becomes current is cleared for the new run.
        var swap = previousStatsDataPoints;
        previousStatsDataPoints = statsDataPoints;
        statsDataPoints = swap;

        statsDataPoints.Clear();

        if (OnNewStatsTrackingRunStarted != null)
            OnNewStatsTrackingRunStarted();
    }

    /// <summary>
    /// Destroys any previous visualizer's GameObject, then builds a new one of type T on a fresh
    /// GameObject, giving it the shared material and this ride.
    /// </summary>
    public T enableStatVisualizer<T>() where T : TrackedRideStatVisualizer
    {
        if (activeStatVisualizer != null)
            Destroy(activeStatVisualizer.gameObject);

        GameObject go = new GameObject("Visualizer");
        T visualizer = go.AddComponent<T>();
        visualizer.material = ScriptableSingleton<AssetManager>.Instance.trackedRideStatVisualizerMaterial;
        visualizer.trackedRide = this;

        activeStatVisualizer = visualizer;

        return visualizer;
    }

    public override float gaugeInterest(IAttractionRider attractionRider)
    {
        float interest = base.gaugeInterest(attractionRider);
        if (! (this is TransportRide))
        {
            // Excitement scales interest from 1 up to 1.25 (Mathf.Lerp clamps t), so an excitement
            // of 0.5 gives 1.125; the result is then clamped to 0..1.
            interest *= Mathf.Lerp(1.0f, 1.25f, getExcitementRating());
        }

        return Mathf.Clamp01(interest);
    }

    public void triggerOnTrainSettingsMightHaveChanged()
    {
        if (OnTrainSettingsMightHaveChanged != null)
        {
            OnTrainSettingsMightHaveChanged();
        }
    }

    /// <summary>
    /// Adds a happy bot to every seat of every car of every train; removeHappyBots below reverses
    /// it in the same order.
    /// </summary>
    public override void addHappyBots()
    {
        foreach (Train train in this.track.trains)
        {
            foreach (Car car in train.cars)
            {
                foreach (Seat seat in car.seats)
                {
                    seat.addHappyBot();
                }
            }
        }
    }

    public override void removeHappyBots()
    {
        foreach (Train train in this.track.trains)
        {
            foreach (Car car in train.cars)
            {
                foreach (Seat seat in car.seats)
                {
                    seat.removeHappyBot();
                }
            }
        }
    }

    public void onTileTerraformed()
    {
        // The check is delayed by 5 and only scheduled while the ride is not closed.
        if(this.state != State.CLOSED)
            DelayedExecution.add(gameObject, checkCanStillBeOpen, 5f);
    }

    private void checkCanStillBeOpen()
    {
        // The state is checked again because the ride may have been closed during the delay.
        if (state != State.CLOSED && this.canOnlyPlaceOnWater && !isPlacedOnWater())
        {
            setState(State.CLOSED);
        }
    }

    /// <summary>
    /// Every segment must be on water; with no segments at all, the result is true.
    /// </summary>
    public override bool isPlacedOnWater()
    {
        foreach (TrackSegment4 t in this.track.trackSegments)
        {
            if (!t.isPlacedOnWater())
                return false;
        }

        return true;
    }

    public override float getDecoResultScore()
    {
        // Example: a base score of 0.4 becomes 0.7, while 0.8 becomes 1.4 and is clamped to 1.
        return Mathf.Clamp(base.getDecoResultScore() * 1.75f, -1, 1);
    }

    protected override void onRepaired()
    {
        base.onRepaired();

        // Clearing the brake means a later brake failure has to pick a new one through breakBrake.
        this.brokenBrake = null;
    }

    public void onEnterBrake(TrackSegment4 brake)
    {
        // A brake failure is only armed until a train enters the exact brake that breakBrake
        // chose; the ride breaks at that moment.
        if (nextBreakReason == BreakReason.BRAKE_FAILURE || nextBreakReason == BreakReason.BLOCK_BRAKE_FAILURE || nextBreakReason == BreakReason.STATION_BRAKE_FAILURE)
        {
            if (brake == brokenBrake)
            {
                setBroken();
            }
        }
    }

    public override Dictionary<BreakReason, float> getRandomBreakReasonProbabilities()
    {
        // The base table must not already contain this reason, since Dictionary.Add throws on a
        // duplicate key.
        Dictionary<BreakReason, float> d = base.getRandomBreakReasonProbabilities();

        d.Add(BreakReason.HYDRAULIC_LAUNCH_FAILURE, 0.05f);

        return d;
    }

    /// <summary>
    /// Self-powered rides skip straight to the base breakdown. Others first roll a chance from 0.25
    /// (safety 0) down to 0.01 (safety 1) to arm a brake failure. If that fails or no brake exists,
    /// they roll from 0.1 down to 0.1/30 to break the station brake immediately. Example: safety
    /// 0.5 gives 0.13, then about 0.052.
    /// </summary>
    protected override void triggerRandomBreakdown()
    {
        if (!this.isSelfPowered)
        {
            if (UnityEngine.Random.value < Mathf.Lerp(0.25f, 0.01f, getSafety()))
            {
                if (breakBrake())
                {
                    return;
                }
            }

            if (UnityEngine.Random.value < Mathf.Lerp(0.1f, 0.1f / 30, getSafety()))
            {
                if (this.stationControllers.Count > 0)
                {
                    this.setBroken(Attraction.BreakReason.STATION_BRAKE_FAILURE);
                    return;
                }
            }
        }

        base.triggerRandomBreakdown();
    }

    public bool breakBrake()
    {
        // The random start spreads failures across brakes, and the wrapping scan still visits
        // every segment once. With no segments, Random.Range(0, 0) returns 0, the loop never runs,
        // and the result is false.
        int startIndex = UnityEngine.Random.Range(0, this.track.trackSegments.Count);
        for (int i = 0; i < this.track.trackSegments.Count; i++)
        {
            int index = (i + startIndex) % this.track.trackSegments.Count;

            if (this.track.trackSegments[index].isBrake())
            {
                this.brokenBrake = this.track.trackSegments[index];

                // Block brakes fail with the block reason only below 0.85 safety; every other case
                // uses the plain brake reason.
                if (this.brokenBrake is BlockBrake && getSafety() < 0.85f)
                {
                    this.nextBreakReason = BreakReason.BLOCK_BRAKE_FAILURE;
                }
                else
                {
                    this.nextBreakReason = BreakReason.BRAKE_FAILURE;
                }

                return true;
            }
        }

        return false;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Applied after the base has read the saved values, so it overrides whatever lift speed
        // was loaded for older saves.
        if (context.header.savegameVersion < 22)
        {
            liftSpeed = this.defaultLiftSpeed;
        }
    }

    public void onDecoScoreChanged(VisibilityGridCell cell)
    {
        // The score is recomputed over the tracked cells of every segment rather than from the
        // changed cell alone.
        List <VisibilityGridCell> allTrackedCells = new List<VisibilityGridCell>();
        for (int i = 0; i < this.Track.trackSegments.Count; i++)
        {
            allTrackedCells.AddRange(this.Track.trackSegments[i].decoScoreTrackers);
        }

        decoAttractionScore = gameController.park.visibilityGrid.getScore(allTrackedCells);
    }

    /// <summary>
    /// Both listener interfaces get the same GameObject through explicit implementations.
    /// </summary>
    GameObject ITileListenerTerraformingChange.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }

    GameObject ISupportsMovedListener.gameObject
    {
        get
        {
            return this.gameObject;
        }
    }


}
