/*
 * Holds the state of one park and runs it frame by frame. Update ticks people in two passes, lets
 * guests arrive, and runs per-second, weekly and monthly work, while LateUpdate applies the
 * terrain edits queued in the dirty sets and hands people to the LOD manager. Update does nothing
 * until onParkLoaded and then onStartPlayingPark have been called on a terrain built by
 * createTerrain or deserialize, and onQuit (also reached from OnDestroy) stops it again. The
 * terrain, person bins, tile registries and terrain type texels all use row-major indices of the
 * form x + z * width, and buildTerrain rebuilds them together. Underground mode and the hide
 * options are each on while the user or any outstanding game token asks for them, and their events
 * fire only when that combined result changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Parkitect.UI;
using UnityEngine;

// The park that is played or edited: its terrain, its settings and finances, the people, rides and shops in it and
// the registries that let its objects find each other. It is saved as the second line of a savegame ("Park") and
// drives the park's simulation: people, guest arrivals, calendar events, random events, campaigns and research.
public class Park : SerializedMonoBehaviour, IOpinionableObject, IAdvertisable
{
    /// <summary>
    /// Only OPENED counts as open: isClosed is true for both other states, and
    /// isClosedSendGuestsHome picks out the last one.
    /// </summary>
    public enum State
    {
        OPENED,
        CLOSED,
        CLOSED_SEND_GUESTS_HOME
    }

    // handed out for a request of the game to change a view option; the option stays changed until every token is returned
    public class ViewOptionToken
    {
    }

    // objects registered on the tiles they stand on
    public class TileRegistry<T> where T : class
    {
        /// <summary>
        /// One list per tile, at index x + z * xSize. A list is made only when the first object is
        /// added to its tile, so a tile that never held anything stays null.
        /// </summary>
        private readonly List<T>[] tiles;
        private readonly int xSize;
        private readonly int zSize;
        /// <summary>
        /// Shared answer for empty or invalid tiles, returned by getObjects. Callers must only read
        /// it, because anything added to it would appear on every empty tile.
        /// </summary>
        private static readonly List<T> noObjects = new List<T>();

        public TileRegistry(int xSize, int zSize)
        {
            this.xSize = xSize;
            this.zSize = zSize;
            tiles = new List<T>[xSize * zSize];
        }

        private bool isValid(int x, int z)
        {
            return x >= 0 && z >= 0 && x < xSize && z < zSize;
        }

        public void addObject(T obj, int x, int z)
        {
            // Null objects and tiles outside the grid are ignored without an error. A List keeps
            // duplicates, so an object added twice to a tile needs two removals.
            if (obj == null || !isValid(x, z))
            {
                return;
            }

            int index = x + z * xSize;
            if (tiles[index] == null)
            {
                tiles[index] = new List<T>(2);
            }
            tiles[index].Add(obj);
        }

        /// <summary>
        /// Removes one occurrence. A list emptied this way is kept, so getObjects then returns that
        /// list, with a count of zero, instead of noObjects.
        /// </summary>
        public void removeObject(T obj, int x, int z)
        {
            if (!isValid(x, z))
            {
                return;
            }

            List<T> objects = tiles[x + z * xSize];
            if (objects != null)
            {
                objects.Remove(obj);
            }
        }

        /// <summary>
        /// Returns the tile's live list, not a copy. Code that changes the registry while looping
        /// over the result should copy it first, as processTerrainChanges does with ToArray.
        /// </summary>
        public List<T> getObjects(int x, int z)
        {
            if (!isValid(x, z))
            {
                return noObjects;
            }

            return tiles[x + z * xSize] ?? noObjects;
        }

        // the objects on the tiles within the given distance of a tile
        public ICollection<T> getObjectsOutline(int x, int z, int distance)
        {
            // Scans a square with sides of 2 * distance + 1 tiles, not a circle: distance 1 around
            // (5, 5) covers x and z from 4 to 6, nine tiles. The HashSet lists an object found on
            // several of these tiles once, and tiles off the grid add nothing.
            HashSet<T> result = new HashSet<T>();
            for (int i = x - distance; i <= x + distance; i++)
            {
                for (int j = z - distance; j <= z + distance; j++)
                {
                    result.UnionWith(getObjects(i, j));
                }
            }
            return result;
        }

        public bool containsObjectsOutline(int x, int z, int distance)
        {
            // Covers the same square as getObjectsOutline but stops at the first tile that holds
            // anything, so no set is built. Distance 0 checks only the tile itself.
            for (int i = x - distance; i <= x + distance; i++)
            {
                for (int j = z - distance; j <= z + distance; j++)
                {
                    if (getObjects(i, j).Count > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    // when security guards last walked by, in areas of a few tiles
    public class SecurityPatrolTimes
    {
        /// <summary>
        /// Side of a square area in tiles. Every tile inside one area shares one patrol time.
        /// </summary>
        private const int areaSize = 4;
        private readonly float[] lastPatrolTimes;
        private readonly int xAreas;
        private readonly int zAreas;

        public SecurityPatrolTimes(int xSize, int zSize)
        {
            // One area more than xSize / 4 per axis, so a last, partial area exists: xSize 102
            // gives 25 full areas plus one for tiles 100 and 101, 26 in all.
            xAreas = xSize / areaSize + 1;
            zAreas = zSize / areaSize + 1;
            lastPatrolTimes = new float[xAreas * zAreas];
            for (int i = 0; i < lastPatrolTimes.Length; i++)
            {
                // float.MinValue marks an area that no guard has passed, so any comparison with a
                // recent park time treats that area as patrolled long ago.
                lastPatrolTimes[i] = float.MinValue;
            }
        }

        private int getIndex(Vector3 position)
        {
            // Example: position (9.5, 0, 13.2) gives area (2, 3), which with 26 areas per row is
            // index 2 + 3 * 26 = 80. The float position is tested for negative values because
            // integer division rounds toward zero, so x = -3 would otherwise land in area 0. A
            // result of -1 means the position is outside the grid.
            int x = Mathf.FloorToInt(position.x) / areaSize;
            int z = Mathf.FloorToInt(position.z) / areaSize;
            if (position.x < 0 || position.z < 0 || x >= xAreas || z >= zAreas)
            {
                return -1;
            }
            return x + z * xAreas;
        }

        public void ping(Vector3 position)
        {
            // Positions outside the grid are dropped without an error.
            int index = getIndex(position);
            if (index >= 0)
            {
                lastPatrolTimes[index] = ParkInfo.ParkTime;
            }
        }

        public float getLastPatrolTime(Vector3 position)
        {
            int index = getIndex(position);
            // Outside the grid the answer is float.MinValue, the same as for an area that was
            // never patrolled.
            return index >= 0 ? lastPatrolTimes[index] : float.MinValue;
        }
    }

    public delegate void OnNameChangedHandler(string oldName, string newName);
    /// <summary>
    /// enabled is the new state of the option; for the hide options it tells whether the objects
    /// are now hidden. wasRequestedByUser tells a choice made by the player apart from a change
    /// caused by the game's own requests.
    /// </summary>
    public delegate void OnViewOptionChangedHandler(bool enabled, bool wasRequestedByUser);
    public delegate void OnZonesChangedHandler();

    public event OnNameChangedHandler OnNameChanged;
    public event OnViewOptionChangedHandler OnUndergroundModeEnabledChanged;
    public event OnViewOptionChangedHandler OnSceneryVisibilityChanged;
    public event OnViewOptionChangedHandler OnPathsVisibilityChanged;
    public event OnViewOptionChangedHandler OnAttractionsVisibilityChanged;
    public event OnZonesChangedHandler OnZonesChanged;
    public event OnZonesChangedHandler OnZoneAddedOrRemoved;

    public MainThreadEvent<State> OnStateChanged = new MainThreadEvent<State>();
    public MainThreadEvent<Guest> OnGuestLeft = new MainThreadEvent<Guest>();
    /// <summary>
    /// Raised whenever the EventManager reports a change of the park rating, after
    /// onStartPlayingPark has subscribed to it.
    /// </summary>
    public MainThreadEvent OnSatisfactionRateChanged { get; } = new MainThreadEvent();

    public const int defaultSize = 100;
    public const float defaultLandHeight = 1f;
    /// <summary>
    /// Width in tiles of the border that createTerrain leaves out of the park's ownership on every
    /// side.
    /// </summary>
    private const int defaultUnownedBorder = 4;

    [Serialized] public string parkName = "Park";
    [Serialized] public ParkInfo parkInfo;
    [Serialized] public ParkSettings settings;
    [Serialized] public Scenario scenario;
    [Serialized] public JobAgency jobAgency;
    [Serialized] public RandomEventManager randomEventManager;
    [Serialized] public CampaignRunner campaignRunner;
    [Serialized] public LoanController loanController;
    [Serialized] public AchievementController achievementController;
    [Serialized] public WeatherController weatherController;
    [Serialized] public MarketResearchCampaign.ResearchResults lastMarketResearchResults;
    [Serialized] public int advertisementGuestIncreasement;
    [Serialized] public State state { get; private set; }
    // park time since when the park is in debt, -1 while it isn't
    [Serialized] private int bankruptStartTime = -1;

    /// <summary>
    /// Once this is set, checkBankruptcy treats the park as solvent and does not launch the game
    /// over menu again.
    /// </summary>
    public bool isGameOver;

    public int xSize { get; private set; }
    public int ySize { get; private set; }
    public int zSize { get; private set; }

    /// <summary>
    /// Recalculated once per second in tickSecond, with advertising and events included.
    /// spawnArrivingGuests lets guests arrive until this number is reached.
    /// </summary>
    public int maxGuestCount { get; private set; }

    public BlockData blockData { get; private set; }
    public BlockData ghostBlockData { get; private set; }
    public Walls walls { get; private set; }
    public VisibilityGrid visibilityGrid { get; private set; }
    /// <summary>
    /// Registries keyed by tile. buildTerrain replaces all of them, so anything registered before a
    /// new terrain is built is no longer listed there.
    /// </summary>
    public TileRegistry<Block> blockRegistry { get; private set; }
    public TileRegistry<TrackSegment4> trackSegmentRegistry { get; private set; }
    public TileRegistry<ITileListenerTerraformingChange> tileTerraformingChangeRegistry { get; private set; }
    public TileRegistry<ITileListenerObjectChanged> tileObjectPlacedRegistry { get; private set; }
    public SecurityPatrolTimes securityPatrolTimes { get; private set; }
    public SupportRightsLandHighlight supportRightsLandHighlight { get; private set; }

    public ReturningGuests returningGuests = new ReturningGuests();
    public PersonLODManager personLODManager;
    public CrowdNoiseController crowdNoiseController = new CrowdNoiseController(3);
    public CrowdNoiseController rideScreamsController = new CrowdNoiseController(5);

    /// <summary>
    /// shops is public as well as exposed read-only through getShops. Adding to it directly skips
    /// addShop's duplicate check and its event.
    /// </summary>
    public readonly List<Shop> shops = new List<Shop>();
    public readonly List<Buoy> buoys = new List<Buoy>();
    public readonly List<ParkEntranceBuilding> parkEntrances = new List<ParkEntranceBuilding>();
    public readonly List<DeliveriesBuilding> deliveriesBuildings = new List<DeliveriesBuilding>();
    // the pads delivery trucks bring ordered crates to (in deliveries buildings or standing alone)
    public readonly List<DeliveriesPad> deliveriesPads = new List<DeliveriesPad>();
    public readonly List<ITrashBagReceiver> trashBagReceivers = new List<ITrashBagReceiver>();
    /// <summary>
    /// Tile IDs from LandPatch.getLandPatchID. While the set holds any ID, isValidBuildPosition
    /// allows building only on these tiles, even in the scenario editor.
    /// </summary>
    public readonly HashSet<int> limitedBuildPositionsTileIDs = new HashSet<int>();
    /// <summary>
    /// Maps a costume name to its colours. These are saved and loaded as lists of serializable
    /// colours.
    /// </summary>
    public Dictionary<string, Color[]> employeeCostumeNameColorAssoc = new Dictionary<string, Color[]>();

    public readonly Dictionary<Block, float> lastVisitedBlockTimesJanitor = new Dictionary<Block, float>();
    public readonly Dictionary<Block, float> lastVisitedBlockTimesMechanic = new Dictionary<Block, float>();
    public readonly Dictionary<Block, float> lastVisitedBlockTimesHandyman = new Dictionary<Block, float>();
    public readonly Dictionary<Block, float> lastVisitedBlockTimesSecurity = new Dictionary<Block, float>();
    public readonly Dictionary<Block, float> lastVisitedBlockTimesShopkeeper = new Dictionary<Block, float>();

    // terrain changes waiting to be processed at the end of the frame
    public readonly HashSet<LandChunk> dirtyHeightsChunks = new HashSet<LandChunk>();
    public readonly HashSet<LandPatch> dirtyHeightsPatches = new HashSet<LandPatch>();
    public readonly HashSet<LandPatch> dirtyFences = new HashSet<LandPatch>();
    public readonly HashSet<LandPatch> dirtyWaterPatches = new HashSet<LandPatch>();

    public GameObject landChunksParent { get; private set; }
    public GameObject fencesParent { get; private set; }
    public GameObject unclassifiedParent { get; private set; }
    // none: people stand at the scene's root, where their CachedTransform writes the world position they walk to
    public Transform guestsParent { get; private set; }

    /// <summary>
    /// Row-major: the patch of tile (x, z) is at x + z * xSize, and buildTerrain writes x and z
    /// into each patch from that index.
    /// </summary>
    private LandPatch[] terrain;
    /// <summary>
    /// In the same order: chunk (cx, cz) is at cx + cz * xChunks.
    /// </summary>
    private LandChunk[] landChunks;
    private int xChunks;
    private int zChunks;

    // two terrain texture texels per tile and axis, holding the terrain type; one texture covers 128x128 tiles
    private byte[] terrainTypeTexels;
    /// <summary>
    /// Splat textures made on demand by getTerrainTexture, keyed by texture column plus row times
    /// 1000.
    /// </summary>
    private readonly Dictionary<int, Texture2D> terrainTextures = new Dictionary<int, Texture2D>();
    /// <summary>
    /// Textures whose pixels setTerrainTexel changed. They are uploaded once per frame at the end
    /// of processTerrainChanges.
    /// </summary>
    private readonly HashSet<Texture2D> dirtyTerrainTextures = new HashSet<Texture2D>();

    /// <summary>
    /// people holds every Person the park ticks. guests holds only those that entered through
    /// addGuest or enter, and employees holds the Employee instances among people.
    /// </summary>
    private readonly List<Person> people = new List<Person>();
    private readonly List<Guest> guests = new List<Guest>();
    private readonly List<Employee> employees = new List<Employee>();
    private readonly List<Attraction> attractions = new List<Attraction>();
    private readonly List<Spawn> spawns = new List<Spawn>();
    private readonly List<Zone> zones = new List<Zone>();
    private readonly List<UtilityBuilding> utilityBuildings = new List<UtilityBuilding>();
    private readonly List<ResourceDelivery> resourceDeliveries = new List<ResourceDelivery>();
    private readonly List<GameObject> tunnelObjects = new List<GameObject>();
    /// <summary>
    /// One list of people per tile, indexed like terrain. Lists are made on first use, and each
    /// Person keeps a reference to its current list in person.bin.
    /// </summary>
    private List<Person>[] personBins;

    /// <summary>
    /// Read-only views made once in Awake. They wrap the lists rather than copy them, so callers
    /// always see the current contents.
    /// </summary>
    private ReadOnlyCollection<Person> peopleReadOnly;
    private ReadOnlyCollection<Guest> guestsReadOnly;
    private ReadOnlyCollection<Employee> employeesReadOnly;
    private ReadOnlyCollection<Attraction> attractionsReadOnly;
    private ReadOnlyCollection<Shop> shopsReadOnly;
    private ReadOnlyCollection<Spawn> spawnsReadOnly;
    private ReadOnlyCollection<Zone> zonesReadOnly;
    private ReadOnlyCollection<UtilityBuilding> utilityBuildingsReadOnly;
    private ReadOnlyCollection<ResourceDelivery> resourceDeliveriesReadOnly;

    private CameraSaveInfo cameraSaveInfo;
    private StatTracker statTracker;
    /// <summary>
    /// Set last in onStartPlayingPark and cleared by onQuit. Update does nothing while it is false.
    /// </summary>
    private bool isPlaying;
    /// <summary>
    /// Park time, week and month seen in the previous frame. Update compares against them so that
    /// per-second work and each week or month event runs once per change.
    /// </summary>
    private int lastTickParkTime;
    private int lastWeek;
    private int lastMonth;
    /// <summary>
    /// Fractional count of guests the park is owed. Each whole unit spawns one guest, and the
    /// remainder carries into the next frame.
    /// </summary>
    private float guestSpawnCounter;

    /// <summary>
    /// The applied state, computed in updateUndergroundMode as the OR of the user request, the
    /// forced flag and any outstanding game token.
    /// </summary>
    private bool undergroundModeEnabled;
    private bool undergroundModeForced;
    private readonly List<ViewOptionToken> undergroundModeRequests = new List<ViewOptionToken>();
    /// <summary>
    /// The user's own hide choices. The request lists below hold the game's tokens, and each option
    /// is on while either side asks for it.
    /// </summary>
    private bool hideSceneryUserRequest;
    private bool hidePathsUserRequest;
    private bool hideAttractionsUserRequest;
    private readonly List<ViewOptionToken> hideSceneryRequests = new List<ViewOptionToken>();
    private readonly List<ViewOptionToken> hidePathsRequests = new List<ViewOptionToken>();
    private readonly List<ViewOptionToken> hideAttractionsRequests = new List<ViewOptionToken>();

    /// <summary>
    /// What the player asked for, regardless of forcing or game requests.
    /// </summary>
    public bool undergroundModeRequestEnabled { get; private set; }
    /// <summary>
    /// Applied state of each hide option, as last computed by updateHiddenObjects.
    /// </summary>
    public bool hideSceneryEnabled { get; private set; }
    public bool hidePathsEnabled { get; private set; }
    public bool hideAttractionsEnabled { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        peopleReadOnly = people.AsReadOnly();
        guestsReadOnly = guests.AsReadOnly();
        employeesReadOnly = employees.AsReadOnly();
        attractionsReadOnly = attractions.AsReadOnly();
        shopsReadOnly = shops.AsReadOnly();
        spawnsReadOnly = spawns.AsReadOnly();
        zonesReadOnly = zones.AsReadOnly();
        utilityBuildingsReadOnly = utilityBuildings.AsReadOnly();
        resourceDeliveriesReadOnly = resourceDeliveries.AsReadOnly();

        // ySize must be set before any terrain is built, because buildTerrain creates BlockData
        // with it. Nothing in this class changes it afterwards.
        ySize = 64;
        state = State.CLOSED;

        // a new park; loading a savegame replaces these with the saved ones
        parkInfo = new ParkInfo();
        settings = new ParkSettings();
        scenario = new Scenario();
        jobAgency = new JobAgency();
        randomEventManager = new RandomEventManager();
        campaignRunner = new CampaignRunner();
        loanController = new LoanController();
        achievementController = new AchievementController();
        personLODManager = new PersonLODManager();

        // Children of the park object. buildTerrain parents each land chunk to landChunksParent.
        landChunksParent = createChild("LandChunks");
        fencesParent = createChild("Fences");
        unclassifiedParent = createChild("Unclassified");
    }

    private GameObject createChild(string childName)
    {
        GameObject child = new GameObject(childName);
        child.transform.SetParent(transform, false);
        return child;
    }

    public override string getReferenceName()
    {
        // Every park answers with the same reference name.
        return "Park";
    }

    #region Starting and stopping

    // Called by the GameController once the park is loaded or created, before the park's objects are initialized.
    public void onParkLoaded()
    {
        // Set on every load, because the job agency needs its park before onStartPlayingPark
        // starts its work coroutine.
        jobAgency.park = this;

        // A loaded savegame may bring its own weather controller. A fresh one is made and set up
        // for a new park only when none exists.
        if (weatherController == null)
        {
            weatherController = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<WeatherController>(Prefabs.WeatherController);
            if (weatherController != null)
            {
                weatherController.onNewPark();
                weatherController.Initialize();
            }
        }

        // The highlight is made once per park and needs a built terrain, because it walks every
        // patch. Every SUPPORT_RIGHTS patch is added before render() draws them, and the highlight
        // is shown only in the scenario editor.
        SupportRightsLandHighlight supportRightsLandHighlightGO = ScriptableSingleton<AssetManager>.Instance.supportRightsLandHighlightGO;
        if (supportRightsLandHighlight == null && supportRightsLandHighlightGO != null)
        {
            supportRightsLandHighlight = Instantiate(supportRightsLandHighlightGO);
            supportRightsLandHighlight.transform.SetParent(transform, false);
            for (int i = 0; i < terrain.Length; i++)
            {
                if (terrain[i].Ownership == LandPatch.OwnershipState.SUPPORT_RIGHTS)
                {
                    supportRightsLandHighlight.addLandPatch(terrain[i]);
                }
            }
            supportRightsLandHighlight.render();
            supportRightsLandHighlight.gameObject.SetActive(GameController.Instance.isInScenarioEditor);
        }
    }

    // Called by the GameController when every object of the park has started: from now on the park runs.
    public void onStartPlayingPark()
    {
        // The park info, random events and research start before the stat tracker and the job
        // agency's coroutine. isPlaying is set at the very end, so Update cannot run a
        // half-started park.
        parkInfo.onStartPlayingPark();
        randomEventManager.start();
        if (scenario != null && scenario.research != null)
        {
            scenario.research.initialize();
        }
        statTracker = new StatTracker();

        StartCoroutine(jobAgency.work());

        EventManager.Instance.OnParkRatingChanged += onParkRatingChanged;

        // The camera info read by deserialize is applied only now, and only if a camera controller
        // exists.
        if (cameraSaveInfo != null && GameController.Instance.cameraController != null)
        {
            GameController.Instance.cameraController.restoreFromSaveInfo(cameraSaveInfo);
        }

        // Using the current time, week and month as the baseline keeps the first Update from
        // running a second tick or raising a week or month change for the time the park was not
        // playing.
        lastTickParkTime = ParkInfo.ParkTime;
        lastWeek = Calendar.getWeek();
        lastMonth = Calendar.getMonth();
        // Computed now so that guests can start arriving in the first frame rather than after the
        // first second tick.
        maxGuestCount = calculateMaxGuestCount(true);
        isPlaying = true;
    }

    public void onQuit()
    {
        // Returns at once when the park is not playing, so a second call, for example from
        // OnDestroy after a quit, shuts nothing down twice.
        if (!isPlaying)
        {
            return;
        }

        isPlaying = false;
        // Stops the job agency's work coroutine along with every other coroutine of the park, then
        // cleans up the pathfinding and connectivity services.
        StopAllCoroutines();
        PathfindingScheduler.Instance.cleanup();
        Pathfinding.cleanup();
        ConnectivityMapper.Instance.cleanup();
        randomEventManager.stop();
        if (statTracker != null)
        {
            statTracker.stop();
        }
    }

    // the pathfinding thread must end with the park, also when its scene is left without quitting the game first
    protected override void OnDestroy()
    {
        onQuit();
        base.OnDestroy();
    }

    private void onParkRatingChanged()
    {
        // Forwards the EventManager's rating change to OnSatisfactionRateChanged.
        OnSatisfactionRateChanged.raise();
    }

    public float getSatisfactionRate()
    {
        // This is the same overall rating that calculateValueFor and calculateMaxGuestCount scale
        // by.
        return parkInfo.getOverallRating();
    }

    #endregion

    #region Ticks

    private void Update()
    {
        // Nothing runs before onStartPlayingPark or while the game is quitting.
        if (!isPlaying || GameController.Instance.isQuittingGame)
        {
            return;
        }

        // People, the noise controllers and guest arrivals all get the same frame time, so all of
        // them advance by the same amount in one frame.
        float deltaTime = Time.deltaTime;

        tickPeople(deltaTime);

        crowdNoiseController.update(deltaTime);
        rideScreamsController.update(deltaTime);

        // In the scenario editor, research and guest arrivals stand still, while second ticks,
        // weeks and months still run.
        if (!GameController.Instance.isInScenarioEditor)
        {
            if (scenario != null && scenario.research != null && settings.researchEnabled)
            {
                scenario.research.update();
            }

            spawnArrivingGuests(deltaTime);
        }

        // once a second of park time
        int parkTime = ParkInfo.ParkTime;
        if (parkTime != lastTickParkTime)
        {
            lastTickParkTime = parkTime;
            tickSecond();
        }

        int week = Calendar.getWeek();
        int month = Calendar.getMonth();
        // Month is checked before week, so on a frame where both change, the month's transactions
        // are closed and OnMonthChanged is raised before OnWeekChanged. finishMonthlyTransactions
        // runs before the event, so listeners see the closed month.
        if (month != lastMonth)
        {
            lastMonth = month;
            parkInfo.finishMonthlyTransactions();
            EventManager.Instance.RaiseOnMonthChanged();
        }
        if (week != lastWeek)
        {
            lastWeek = week;
            EventManager.Instance.RaiseOnWeekChanged(week);
        }
    }

    private void LateUpdate()
    {
        // Before a terrain exists there is nothing to rebuild or draw.
        if (terrain == null)
        {
            return;
        }

        // Runs after every Update of the frame, so all terrain edits queued during it are applied
        // together.
        processTerrainChanges();

        if (isPlaying)
        {
            // The LOD list is rebuilt from scratch each frame. Only people that are visible but
            // have their own renderer switched off are handed to the LOD manager, which then draws
            // them.
            personLODManager.clear();
            for (int i = 0; i < people.Count; i++)
            {
                Person person = people[i];
                if (person != null && person.isVisible && !person.rendererEnabled)
                {
                    personLODManager.add(person, true);
                }
            }
            personLODManager.draw();
        }
    }

    // People think on worker threads in the game; here they tick one after the other. What they may only do on the
    // main thread is queued meanwhile and run after all of them have ticked.
    private void tickPeople(float deltaTime)
    {
        // the paths' connectivity is mapped again after they changed, and finished pathfinding jobs report back
        ConnectivityMapper.Instance.run();
        PathfindingScheduler.Instance.update(deltaTime);
        CachedTransformSynchronizer.Instance.synchronize();

        // Ticks run over a copy of the list. People added during a tick are first ticked next
        // frame, and people removed meanwhile are skipped by the exists check instead of breaking
        // the loop.
        Person[] tickedPeople = people.ToArray();

        // While this flag is false, work meant for the main thread is queued by
        // ExecuteOnMainThread. The flag is set back before the queue runs.
        ExecuteOnMainThread.isCurrentlyRunningOnMainThread = false;
        for (int i = 0; i < tickedPeople.Length; i++)
        {
            Person person = tickedPeople[i];
            if (!exists(person))
            {
                continue;
            }

            // An exception is logged with the person as context and the loop goes on, so one
            // failing person does not stop the others from ticking.
            try
            {
                person.triggerTick(i, deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e, person);
            }
        }

        ExecuteOnMainThread.isCurrentlyRunningOnMainThread = true;
        // The queued work runs between the two passes, so every main-thread tick sees the work
        // queued in the first pass already done.
        ExecuteOnMainThread.run();

        for (int i = 0; i < tickedPeople.Length; i++)
        {
            Person person = tickedPeople[i];
            if (!exists(person))
            {
                continue;
            }

            try
            {
                // Both passes walk the same array, so each person gets the same index i in both.
                person.triggerTickMainThread(i, deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e, person);
            }
        }
    }

    private void tickSecond()
    {
        // The guest limit follows changes of rides, shops, rating and advertising after at most
        // one second.
        maxGuestCount = calculateMaxGuestCount(true);

        // The scenario editor skips random events, campaigns and bankruptcy, but it still checks
        // the scenario goals.
        if (!GameController.Instance.isInScenarioEditor)
        {
            randomEventManager.tick();
            campaignRunner.tick();
            checkBankruptcy();
        }

        if (scenario != null && scenario.goals != null)
        {
            scenario.goals.checkGoals();
        }
    }

    // A park in debt has two months to get out of it (the menu's bankruptcy warning counts them down), else it is
    // closed for good: the game is over.
    private void checkBankruptcy()
    {
        UIMenuController menu = UIMenuController.Instance;
        // Each of these cases ends a running debt: the clock goes back to -1 and the warning is
        // hidden. A park that gets out of debt even for a moment therefore starts the full period
        // again the next time.
        if (!settings.moneyEnabled || settings.isSandboxMode || isGameOver || parkInfo.money >= 0f)
        {
            bankruptStartTime = -1;
            if (menu != null && menu.bankruptcyWarning != null)
            {
                menu.bankruptcyWarning.gameObject.SetActive(false);
            }
            return;
        }

        // The first second in debt starts the clock, and later seconds keep it.
        if (bankruptStartTime < 0)
        {
            bankruptStartTime = ParkInfo.ParkTime;
        }
        if (menu != null && menu.bankruptcyWarning != null)
        {
            menu.bankruptcyWarning.update(bankruptStartTime);
        }
        // Example: a debt that starts at park time 5000 launches the game over menu once park time
        // reaches 5600.
        if (ParkInfo.ParkTime >= bankruptStartTime + 600)
        {
            GameOverMenu.launch(I18N.GetString("Your park went bankrupt."));
        }
    }

    // Guests keep arriving at the spawns while the park is open and not full; the fewer guests there are
    // compared to the number the park attracts, the faster they come.
    private void spawnArrivingGuests(float deltaTime)
    {
        // A closed park, or one without spawns, keeps its fractional counter unchanged until
        // guests may arrive again.
        if (!isOpen() || spawns.Count == 0)
        {
            return;
        }

        // Counts guests in people, not in guests, so guests still on their way from a spawn to the
        // entrance count too. Only guests that have left the park are left out.
        int arrivingAndVisiting = 0;
        for (int i = 0; i < people.Count; i++)
        {
            Guest guest = people[i] as Guest;
            if (guest != null && guest.visitingState != Guest.VisitingState.LEFT_PARK)
            {
                arrivingAndVisiting++;
            }
        }

        int missingGuests = maxGuestCount - arrivingAndVisiting;
        if (missingGuests <= 0)
        {
            return;
        }

        // Guests per second are missingGuests / 60, kept between 0.05 and 2. For example, 30
        // missing guests give 0.5 per second, one every two seconds. 600 missing give 10, capped
        // at 2. A single missing guest gives 0.017, raised to 0.05, one every 20 seconds.
        guestSpawnCounter += deltaTime * Mathf.Clamp(missingGuests / 60f, 0.05f, 2f);
        // A long frame can owe several guests. The loop spawns all of them and keeps the leftover
        // fraction.
        while (guestSpawnCounter >= 1f)
        {
            guestSpawnCounter -= 1f;
            spawnGuest();
        }
    }

    #endregion

    #region Terrain

    public bool hasTerrain()
    {
        return terrain != null;
    }

    // Makes new flat terrain of the given size; the land is the park's but for a border where guests arrive.
    public void createTerrain(int xSize, int zSize, float landHeight)
    {
        LandPatch[] patches = new LandPatch[xSize * zSize];
        for (int i = 0; i < patches.Length; i++)
        {
            patches[i] = new LandPatch();
            // Every patch gets the same land height for all four of its heights, so the land is
            // flat.
            patches[i].h = new float[] { landHeight, landHeight, landHeight, landHeight };
        }

        // buildTerrain sets each patch's tile coordinates and initializes it before the ownership
        // loop below runs.
        buildTerrain(patches, xSize, zSize, null);

        // Only tiles at least defaultUnownedBorder away from every edge become OWNED. On a 100 x
        // 100 terrain these are x and z from 4 to 95, a 92 x 92 square, and the outer ring keeps
        // the ownership a new LandPatch starts with.
        for (int z = defaultUnownedBorder; z < zSize - defaultUnownedBorder; z++)
        {
            for (int x = defaultUnownedBorder; x < xSize - defaultUnownedBorder; x++)
            {
                getTerrain(x, z).Ownership = LandPatch.OwnershipState.OWNED;
            }
        }
    }

    private void buildTerrain(LandPatch[] patches, int xSize, int zSize, byte[] texels)
    {
        // The old terrain's fences, chunks and textures are destroyed first and the dirty sets
        // emptied, so nothing of the old terrain is processed later.
        destroyTerrain();

        this.xSize = xSize;
        this.zSize = zSize;
        terrain = patches;
        for (int i = 0; i < terrain.Length; i++)
        {
            // Tile coordinates come from the array index, not from the patch data: with xSize 100,
            // patch 250 becomes tile (50, 2).
            terrain[i].x = i % xSize;
            terrain[i].z = i / xSize;
        }

        // Every per-tile structure is made anew at the new size. People in the old bins and
        // objects in the old registries are no longer listed.
        personBins = new List<Person>[xSize * zSize];
        walls = new Walls(xSize, zSize);
        blockData = new BlockData(xSize, ySize, zSize);
        ghostBlockData = new BlockData(xSize, ySize, zSize);
        blockRegistry = new TileRegistry<Block>(xSize, zSize);
        trackSegmentRegistry = new TileRegistry<TrackSegment4>(xSize, zSize);
        tileTerraformingChangeRegistry = new TileRegistry<ITileListenerTerraformingChange>(xSize, zSize);
        tileObjectPlacedRegistry = new TileRegistry<ITileListenerObjectChanged>(xSize, zSize);
        securityPatrolTimes = new SecurityPatrolTimes(xSize, zSize);
        visibilityGrid = new VisibilityGrid(this);

        // Four texels per tile: the texel grid is xSize * 2 wide and zSize * 2 high.
        terrainTypeTexels = new byte[xSize * 2 * zSize * 2];
        // Loaded texels are used only when their count fits the terrain size. Otherwise each
        // tile's TerrainType fills its four texels, with j from 0 to 3 giving offsets (0,0),
        // (1,0), (0,1) and (1,1).
        if (texels != null && texels.Length == terrainTypeTexels.Length)
        {
            Array.Copy(texels, terrainTypeTexels, texels.Length);
        }
        else
        {
            for (int i = 0; i < terrain.Length; i++)
            {
                // Types are clamped to fit a byte, so a type above 255 is stored as 255.
                byte type = (byte)Mathf.Clamp(terrain[i].TerrainType, 0, 255);
                for (int j = 0; j < 4; j++)
                {
                    terrainTypeTexels[getTexelIndex(terrain[i].x * 2 + j % 2, terrain[i].z * 2 + j / 2)] = type;
                }
            }
        }

        // Ceiling division gives a side that is not a multiple of chunkSize one more chunk, which
        // toX and toZ below clip at the terrain edge. If chunkSize were 32, 100 tiles would need
        // four chunks, the last covering tiles 96 to 99.
        xChunks = (xSize + LandChunk.chunkSize - 1) / LandChunk.chunkSize;
        zChunks = (zSize + LandChunk.chunkSize - 1) / LandChunk.chunkSize;
        landChunks = new LandChunk[xChunks * zChunks];
        for (int cz = 0; cz < zChunks; cz++)
        {
            for (int cx = 0; cx < xChunks; cx++)
            {
                // Each chunk is a game object on the terrain layer with a mesh filter, a renderer
                // using the terrain material, a mesh collider and a WaterChunk child.
                GameObject chunkGO = new GameObject("LandChunk");
                chunkGO.layer = LayerMasks.ID_TERRAIN;
                chunkGO.transform.SetParent(landChunksParent.transform, false);
                chunkGO.AddComponent<MeshFilter>();
                chunkGO.AddComponent<MeshRenderer>().sharedMaterial = ScriptableSingleton<AssetManager>.Instance.terrainMaterial;
                chunkGO.AddComponent<MeshCollider>();
                LandChunk landChunk = chunkGO.AddComponent<LandChunk>();
                landChunk.fromX = cx * LandChunk.chunkSize;
                landChunk.fromZ = cz * LandChunk.chunkSize;
                landChunk.toX = Mathf.Min(xSize, landChunk.fromX + LandChunk.chunkSize);
                landChunk.toZ = Mathf.Min(zSize, landChunk.fromZ + LandChunk.chunkSize);

                GameObject waterGO = new GameObject("WaterChunk");
                waterGO.transform.SetParent(chunkGO.transform, false);
                landChunk.waterChunk = waterGO.AddComponent<WaterChunk>();

                landChunks[cx + cz * xChunks] = landChunk;
            }
        }

        // Patches are initialized last, once the chunks, registries and texels exist.
        for (int i = 0; i < terrain.Length; i++)
        {
            terrain[i].Initialize();
        }
    }

    private void destroyTerrain()
    {
        // There is nothing to destroy before the first terrain.
        if (terrain == null)
        {
            return;
        }

        for (int i = 0; i < terrain.Length; i++)
        {
            terrain[i].destroyFences();
        }
        // Destroying a chunk's game object also removes its WaterChunk child.
        foreach (LandChunk landChunk in landChunks)
        {
            Destroy(landChunk.gameObject);
        }
        // The textures belong to no game object, so they are destroyed here one by one.
        foreach (Texture2D texture in terrainTextures.Values)
        {
            Destroy(texture);
        }
        terrainTextures.Clear();
        dirtyTerrainTextures.Clear();
        dirtyHeightsChunks.Clear();
        dirtyHeightsPatches.Clear();
        dirtyFences.Clear();
        dirtyWaterPatches.Clear();
        terrain = null;
        landChunks = null;
    }

    public LandPatch getTerrain(int x, int z)
    {
        // Returns null before a terrain exists and for any tile off the map.
        if (terrain == null || x < 0 || z < 0 || x >= xSize || z >= zSize)
        {
            return null;
        }

        return terrain[x + z * xSize];
    }

    public LandPatch getTerrain(Vector3 position)
    {
        // Uses floor, not truncation, so x = -0.5 gives tile -1 and therefore null instead of tile
        // 0.
        return getTerrain(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z));
    }

    // the patch dx/dz tiles away from the one at position (the terrain has no layers, so dy does not matter)
    public LandPatch getTerrain(Vector3 position, int dx, int dy, int dz)
    {
        return getTerrain(Mathf.FloorToInt(position.x) + dx, Mathf.FloorToInt(position.z) + dz);
    }

    public LandChunk getLandChunkAt(int x, int z)
    {
        // If chunkSize were 32, tile (70, 40) would be in chunk (2, 1), at index 2 + 1 * xChunks.
        if (landChunks == null || x < 0 || z < 0 || x >= xSize || z >= zSize)
        {
            return null;
        }

        return landChunks[x / LandChunk.chunkSize + z / LandChunk.chunkSize * xChunks];
    }

    public bool isValidPosition(int x, int z)
    {
        return x >= 0 && z >= 0 && x < xSize && z < zSize;
    }

    public bool isValidPosition(int x, int y, int z)
    {
        // y counts block layers and must lie between 0 and ySize - 1.
        return isValidPosition(x, z) && y >= 0 && y < ySize;
    }

    public bool isValidPosition(Vector3 position)
    {
        // Compares floats: on a terrain 100 tiles wide, x may be 99.99 but not 100.
        return position.x >= 0 && position.z >= 0 && position.y >= 0 && position.x < xSize && position.z < zSize && position.y < ySize;
    }

    public bool isValidPosition(IntVector3 position)
    {
        return isValidPosition(position.x, position.y, position.z);
    }

    // inside the park and within the build height: on land the park owns, or on land with construction rights clear
    // of its ground (a tile above or below it); the scenario editor and the debug option build anywhere
    public bool isValidBuildPosition(Vector3 position)
    {
        if (!isValidPosition(position))
        {
            return false;
        }

        int x = Mathf.FloorToInt(position.x);
        int z = Mathf.FloorToInt(position.z);
        // A limited build area restricts every mode, including the scenario editor, because this
        // test comes before the editor shortcut.
        if (limitedBuildPositionsTileIDs.Count > 0 && !limitedBuildPositionsTileIDs.Contains(LandPatch.getLandPatchID(x, z)))
        {
            return false;
        }

        if (GameController.Instance.isInScenarioEditor || Global.CAN_BUILD_OUTSIDE_PARKBOUNDS)
        {
            return true;
        }

        LandPatch landPatch = getTerrain(x, z);
        if (landPatch.BelongsToPark)
        {
            return true;
        }

        // Example: a patch with build rights between heights 2 and 3 allows y = 4, one above its
        // top, and y = 1, one below its bottom (1 + 1 <= 2), but not y = 2.5.
        return landPatch.HasBuildRights && (position.y >= landPatch.getHighestHeight() + 1f || position.y + 1f <= landPatch.getLowestHeight());
    }

    // moves a position onto the terrain, keeping the given distance to its borders
    public Vector3 clampToValidPosition(Vector3 position, float margin = 0f)
    {
        // The 0.001 keeps the result just below the far edge, so flooring it still gives a valid
        // tile: x = 150 on a terrain 100 wide becomes 99.999, tile 99. A margin of 1 keeps x
        // between 1 and 98.999.
        position.x = Mathf.Clamp(position.x, margin, xSize - margin - 0.001f);
        position.z = Mathf.Clamp(position.z, margin, zSize - margin - 0.001f);
        position.y = Mathf.Clamp(position.y, 0f, ySize - 1);
        return position;
    }

    public void clampToValidPosition(ref int x, ref int z)
    {
        // The integer version clamps to the tiles themselves, 0 to xSize - 1.
        x = Mathf.Clamp(x, 0, xSize - 1);
        z = Mathf.Clamp(z, 0, zSize - 1);
    }

    public float getHeightAt(Vector3 position)
    {
        return getTerrainPointAt(position).y;
    }

    public Vector3 getTerrainPointAt(Vector3 position)
    {
        LandPatch landPatch = getTerrain(position);
        if (landPatch == null)
        {
            // Off the terrain the height is 0, and x and z are kept.
            position.y = 0f;
            return position;
        }

        return landPatch.getPoint(position);
    }

    public bool hasSolidCover(TileVector3 tile, int checkHeight = 15, float startOffset = 1)
    {
        return visibilityGrid.hasSolidCover(tile, checkHeight, startOffset);
    }

    public bool hasSolidCover(Vector3 position, int checkHeight = 15, float startOffset = 1)
    {
        // x and z are floored to the tile, while y keeps the exact height.
        return hasSolidCover(new TileVector3(Mathf.FloorToInt(position.x), position.y, Mathf.FloorToInt(position.z)), checkHeight, startOffset);
    }

    // ownership may change unless something on the land needs it as it is
    public bool canChangeOwnershipPatch(LandPatch landPatch)
    {
        if (landPatch == null)
        {
            return false;
        }

        // A spawn on the tile blocks the change at any height, since only x and z are compared. A
        // GuestEntrance registered on the tile blocks it too.
        foreach (Spawn spawn in spawns)
        {
            if (spawn.tilePosition.x == landPatch.x && spawn.tilePosition.z == landPatch.z)
            {
                return false;
            }
        }

        foreach (Block block in blockRegistry.getObjects(landPatch.x, landPatch.z))
        {
            if (block is GuestEntrance)
            {
                return false;
            }
        }

        return true;
    }

    public bool isAnyLandAvailableForPurchase()
    {
        // Scans every patch, and returns false before a terrain exists.
        if (terrain == null)
        {
            return false;
        }

        for (int i = 0; i < terrain.Length; i++)
        {
            if (terrain[i].Ownership == LandPatch.OwnershipState.FOR_SALE)
            {
                return true;
            }
        }
        return false;
    }

    public void addLimitedBuildArea(int fromX, int fromZ, int toX, int toZ)
    {
        // Both corners are included and may be given in either order: (5, 5) to (3, 4) adds x from
        // 3 to 5 and z from 4 to 5, six tiles. Tiles off the map are skipped.
        for (int x = Mathf.Min(fromX, toX); x <= Mathf.Max(fromX, toX); x++)
        {
            for (int z = Mathf.Min(fromZ, toZ); z <= Mathf.Max(fromZ, toZ); z++)
            {
                if (isValidPosition(x, z))
                {
                    limitedBuildPositionsTileIDs.Add(LandPatch.getLandPatchID(x, z));
                }
            }
        }
    }

    public void removeLimitedBuildArea(int fromX, int fromZ, int toX, int toZ)
    {
        // Removing a tile that was never added changes nothing, so no bounds check is needed here.
        for (int x = Mathf.Min(fromX, toX); x <= Mathf.Max(fromX, toX); x++)
        {
            for (int z = Mathf.Min(fromZ, toZ); z <= Mathf.Max(fromZ, toZ); z++)
            {
                limitedBuildPositionsTileIDs.Remove(LandPatch.getLandPatchID(x, z));
            }
        }
    }

    // Terrain that changed this frame: tell the objects standing on it, rebuild meshes and fences.
    private void processTerrainChanges()
    {
        if (dirtyHeightsPatches.Count > 0)
        {
            // Each set is copied and cleared before its patches are handled. Patches marked dirty
            // by the listeners' reactions therefore wait for the next frame instead of changing
            // the set being walked.
            LandPatch[] changedPatches = new LandPatch[dirtyHeightsPatches.Count];
            dirtyHeightsPatches.CopyTo(changedPatches);
            dirtyHeightsPatches.Clear();

            // Collecting into sets first means an object is notified once even when several
            // changed tiles list it.
            HashSet<ITileListenerTerraformingChange> listeners = new HashSet<ITileListenerTerraformingChange>();
            HashSet<Block> blocks = new HashSet<Block>();
            foreach (LandPatch landPatch in changedPatches)
            {
                landPatch.HeightDirty = false;
                listeners.UnionWith(tileTerraformingChangeRegistry.getObjects(landPatch.x, landPatch.z));
                blocks.UnionWith(blockRegistry.getObjects(landPatch.x, landPatch.z));
            }

            // While a game is loading, objects are not told about terraforming or water changes,
            // but the visibility grid, meshes and fences are still updated.
            if (!GameController.Instance.isLoadingGame)
            {
                // Blocks react before the other listeners. Blocks destroyed meanwhile are skipped
                // by exists, and listeners whose game object is gone by the null check.
                foreach (Block block in blocks)
                {
                    if (exists(block))
                    {
                        block.onTerraformed();
                    }
                }
                foreach (ITileListenerTerraformingChange listener in listeners)
                {
                    if (listener.gameObject != null)
                    {
                        listener.onTileTerraformed();
                    }
                }
            }

            visibilityGrid.markAreaDirty(changedPatches);
        }

        if (dirtyHeightsChunks.Count > 0)
        {
            LandChunk[] changedChunks = new LandChunk[dirtyHeightsChunks.Count];
            dirtyHeightsChunks.CopyTo(changedChunks);
            dirtyHeightsChunks.Clear();
            foreach (LandChunk landChunk in changedChunks)
            {
                // Chunks destroyed after being marked are skipped.
                if (landChunk != null)
                {
                    landChunk.render();
                }
            }
        }

        if (dirtyWaterPatches.Count > 0)
        {
            LandPatch[] changedPatches = new LandPatch[dirtyWaterPatches.Count];
            dirtyWaterPatches.CopyTo(changedPatches);
            dirtyWaterPatches.Clear();
            if (!GameController.Instance.isLoadingGame)
            {
                foreach (LandPatch landPatch in changedPatches)
                {
                    // Loops over a copy of the tile's block list, so that blocks registered or
                    // removed during onWaterChanged do not disturb the loop.
                    foreach (Block block in blockRegistry.getObjects(landPatch.x, landPatch.z).ToArray())
                    {
                        if (exists(block))
                        {
                            block.onWaterChanged();
                        }
                    }
                }
            }
        }

        if (dirtyFences.Count > 0)
        {
            LandPatch[] changedPatches = new LandPatch[dirtyFences.Count];
            dirtyFences.CopyTo(changedPatches);
            dirtyFences.Clear();
            foreach (LandPatch landPatch in changedPatches)
            {
                landPatch.FencesDirty = false;
                landPatch.rebuildFences();
            }
        }

        // Each changed texture is uploaded once with Apply, however many of its texels were set
        // this frame.
        foreach (Texture2D texture in dirtyTerrainTextures)
        {
            texture.Apply();
        }
        dirtyTerrainTextures.Clear();
    }

    #endregion

    #region Terrain texture

    private int getTexelIndex(int texelX, int texelZ)
    {
        // Rows are xSize * 2 texels long: on a terrain 100 wide, texel (3, 5) is at 3 + 5 * 200 =
        // 1003.
        return texelX + texelZ * xSize * 2;
    }

    // the splat texture of the terrain types for the land chunk starting at the given tile
    public Texture2D getTerrainTexture(int fromX, int fromZ)
    {
        // Finds which texture the chunk falls in. All chunks in one texture's area share one
        // Texture2D, looked up by the key textureX + textureZ * 1000.
        int textureX = fromX / LandChunk.tilesPerTexture;
        int textureZ = fromZ / LandChunk.tilesPerTexture;
        int key = textureX + textureZ * 1000;

        Texture2D texture;
        if (terrainTextures.TryGetValue(key, out texture))
        {
            return texture;
        }

        // RGBA32 with point filtering and clamping, so each texel shows exactly one type and no
        // colours are interpolated or wrapped across the texture's edges.
        texture = new Texture2D(LandChunk.textureSplatMapSize, LandChunk.textureSplatMapSize, TextureFormat.RGBA32, false);
        texture.filterMode = FilterMode.Point;
        texture.wrapMode = TextureWrapMode.Clamp;

        Color32[] pixels = new Color32[LandChunk.textureSplatMapSize * LandChunk.textureSplatMapSize];
        int texelFromX = textureX * LandChunk.textureSplatMapSize;
        int texelFromZ = textureZ * LandChunk.textureSplatMapSize;
        for (int z = 0; z < LandChunk.textureSplatMapSize; z++)
        {
            for (int x = 0; x < LandChunk.textureSplatMapSize; x++)
            {
                int texelX = texelFromX + x;
                int texelZ = texelFromZ + z;
                // Texels past the terrain edge, in the last texture of a row or column, are
                // written as type 0.
                byte type = texelX < xSize * 2 && texelZ < zSize * 2 ? terrainTypeTexels[getTexelIndex(texelX, texelZ)] : (byte)0;
                // The type is stored in the red channel, with alpha at full.
                pixels[x + z * LandChunk.textureSplatMapSize] = new Color32(type, 0, 0, 255);
            }
        }
        texture.SetPixels32(pixels);
        texture.Apply();

        terrainTextures[key] = texture;
        return texture;
    }

    private void setTerrainTexel(int texelX, int texelZ, int type)
    {
        // Texels off the map are ignored, which lets setTerrainTexture's brush run past the edges.
        if (texelX < 0 || texelZ < 0 || texelX >= xSize * 2 || texelZ >= zSize * 2)
        {
            return;
        }

        byte typeByte = (byte)Mathf.Clamp(type, 0, 255);
        terrainTypeTexels[getTexelIndex(texelX, texelZ)] = typeByte;

        // terrainTypeTexels is updated above in every case, but only a texture that already exists
        // is edited here and marked for upload. A texture made later reads the texels directly.
        int key = texelX / LandChunk.textureSplatMapSize + texelZ / LandChunk.textureSplatMapSize * 1000;
        Texture2D texture;
        if (terrainTextures.TryGetValue(key, out texture))
        {
            // Pixel coordinates within the texture are the remainders of the texel coordinates.
            texture.SetPixel(texelX % LandChunk.textureSplatMapSize, texelZ % LandChunk.textureSplatMapSize, new Color32(typeByte, 0, 0, 255));
            dirtyTerrainTextures.Add(texture);
        }

        // a tile covered by one type takes that type for its decorations and sides
        LandPatch landPatch = getTerrain(texelX / 2, texelZ / 2);
        int baseX = landPatch.x * 2;
        int baseZ = landPatch.z * 2;
        // Example: painting type 3 on one texel of a tile of type 1 leaves TerrainType at 1. The
        // tile becomes type 3 only once all four of its texels are 3.
        for (int i = 0; i < 4; i++)
        {
            if (terrainTypeTexels[getTexelIndex(baseX + i % 2, baseZ + i / 2)] != typeByte)
            {
                return;
            }
        }
        if (landPatch.TerrainType != type)
        {
            landPatch.TerrainType = type;
        }
    }

    // paints the terrain type in a round brush of about a tile around the position
    public void setTerrainTexture(float x, float z, int type)
    {
        // Works in texel units, two per tile, so the radius of 2 texels equals one tile.
        float centerX = x * 2f;
        float centerZ = z * 2f;
        const float radius = 2f;
        for (int texelX = Mathf.FloorToInt(centerX - radius); texelX <= Mathf.CeilToInt(centerX + radius); texelX++)
        {
            for (int texelZ = Mathf.FloorToInt(centerZ - radius); texelZ <= Mathf.CeilToInt(centerZ + radius); texelZ++)
            {
                // Texel centres lie at +0.5, and a texel is painted when its centre is within the
                // radius. Example: x = 10.25 gives a centre of 20.5, and the loop scans texels 18
                // to 23. Texel 20 (centre 20.5) and texel 18 (2 away) are painted, but texel 23
                // (2.5 away) is not.
                float dx = texelX + 0.5f - centerX;
                float dz = texelZ + 0.5f - centerZ;
                if (dx * dx + dz * dz <= radius * radius)
                {
                    setTerrainTexel(texelX, texelZ, type);
                }
            }
        }
    }

    // sets the terrain type of the half tile square at the position
    public void setTerrainTextureSubRectangle(float x, float z, int type)
    {
        // Example: x = 10.7 and z = 4.2 give texel (21, 8), the half tile on the high-x, low-z
        // side of tile (10, 4).
        setTerrainTexel(Mathf.FloorToInt(x * 2f), Mathf.FloorToInt(z * 2f), type);
    }

    #endregion

    #region Underground mode and visibility of objects

    public bool isInUndergroundMode()
    {
        return undergroundModeEnabled;
    }

    // below the terrain surface
    public bool shouldEnableUndergroundMode(Vector3 position)
    {
        LandPatch landPatch = getTerrain(position);
        // The 0.1 margin keeps a position lying on the surface from counting as underground.
        return landPatch != null && position.y + 0.1f < landPatch.getPoint(position).y;
    }

    public void checkForceEnableUndergroundMode(Vector3 position)
    {
        // Sets or clears only the forced flag. A user request or a game token keeps the mode on
        // even when the position is above ground.
        if (shouldEnableUndergroundMode(position))
        {
            forceEnableUndergroundMode();
        }
        else
        {
            forceDisableUndergroundMode();
        }
    }

    public void forceEnableUndergroundMode()
    {
        undergroundModeForced = true;
        updateUndergroundMode(false);
    }

    public void forceDisableUndergroundMode()
    {
        undergroundModeForced = false;
        updateUndergroundMode(false);
    }

    public void userRequestEnableUndergroundMode()
    {
        // The user's requests report their change as requested by the user.
        undergroundModeRequestEnabled = true;
        updateUndergroundMode(true);
    }

    public void userRequestDisableUndergroundMode()
    {
        undergroundModeRequestEnabled = false;
        // A user's disable also drops the forced state, but outstanding game tokens still keep the
        // mode on.
        undergroundModeForced = false;
        updateUndergroundMode(true);
    }

    public ViewOptionToken gameRequestEnableUndergroundMode()
    {
        // The mode stays requested until this exact token is returned. Tokens are told apart by
        // reference, so returning one twice, or returning one never handed out, changes nothing.
        ViewOptionToken token = new ViewOptionToken();
        undergroundModeRequests.Add(token);
        updateUndergroundMode(false);
        return token;
    }

    public void gameReturnRequestEnableUndergroundMode(ViewOptionToken token)
    {
        undergroundModeRequests.Remove(token);
        updateUndergroundMode(false);
    }

    private void updateUndergroundMode(bool wasRequestedByUser)
    {
        // With the user request off and nothing forced, a single outstanding token is enough to
        // keep the mode on.
        bool enabled = undergroundModeRequestEnabled || undergroundModeForced || undergroundModeRequests.Count > 0;
        // Only a real change of the combined state does the work below and raises the event.
        if (enabled == undergroundModeEnabled)
        {
            return;
        }

        undergroundModeEnabled = enabled;

        // the terrain turns see-through, so what is below it shows
        Material undergroundMaterial = ScriptableSingleton<AssetManager>.Instance.undergroundViewTerrainMaterial;
        if (landChunks != null)
        {
            // Land chunks get the material only on their own object, not recursively, while tunnel
            // objects get it on all their children.
            foreach (LandChunk landChunk in landChunks)
            {
                setUndergroundMaterial(landChunk.transform, enabled, undergroundMaterial, false);
            }
        }
        // Destroyed tunnel objects compare equal to null in Unity and are dropped first.
        tunnelObjects.RemoveAll(tunnel => tunnel == null);
        foreach (GameObject tunnel in tunnelObjects)
        {
            setUndergroundMaterial(tunnel.transform, enabled, undergroundMaterial, true);
        }
        if (terrain != null)
        {
            // Every patch is also told, in the direction of the change.
            for (int i = 0; i < terrain.Length; i++)
            {
                if (enabled)
                {
                    terrain[i].onEnableUndergroundMode();
                }
                else
                {
                    terrain[i].onDisableUndergroundMode();
                }
            }
        }

        if (OnUndergroundModeEnabledChanged != null)
        {
            OnUndergroundModeEnabledChanged(enabled, wasRequestedByUser);
        }
    }

    private static void setUndergroundMaterial(Transform target, bool enabled, Material undergroundMaterial, bool recursive)
    {
        if (enabled)
        {
            if (recursive)
            {
                Utility.attachMaterialManagerRecursive(target, "UndergroundTerrainMaterial", undergroundMaterial, null);
            }
            else
            {
                Utility.attachMaterialManager(target, "UndergroundTerrainMaterial", undergroundMaterial, null);
            }
        }
        else
        {
            Utility.destroyMaterialManager(target, "UndergroundTerrainMaterial", recursive);
        }
    }

    public void onAddedTunnelObject(GameObject tunnel)
    {
        tunnelObjects.Add(tunnel);
        // A tunnel added while the mode is on gets the underground material at once. Later changes
        // reach it through tunnelObjects.
        if (undergroundModeEnabled)
        {
            setUndergroundMaterial(tunnel.transform, true, ScriptableSingleton<AssetManager>.Instance.undergroundViewTerrainMaterial, true);
        }
    }

    public void userRequestSetHideScenery(bool hide)
    {
        hideSceneryUserRequest = hide;
        updateHiddenObjects(true);
    }

    public void userRequestSetHidePaths(bool hide)
    {
        hidePathsUserRequest = hide;
        updateHiddenObjects(true);
    }

    public void userRequestSetHideAttractions(bool hide)
    {
        hideAttractionsUserRequest = hide;
        updateHiddenObjects(true);
    }

    public ViewOptionToken gameRequestHideScenery()
    {
        ViewOptionToken token = new ViewOptionToken();
        hideSceneryRequests.Add(token);
        updateHiddenObjects(false);
        return token;
    }

    public ViewOptionToken gameRequestHidePaths()
    {
        ViewOptionToken token = new ViewOptionToken();
        hidePathsRequests.Add(token);
        updateHiddenObjects(false);
        return token;
    }

    public ViewOptionToken gameRequestHideAttractions()
    {
        ViewOptionToken token = new ViewOptionToken();
        hideAttractionsRequests.Add(token);
        updateHiddenObjects(false);
        return token;
    }

    public void gameReturnRequestHideScenery(ViewOptionToken token)
    {
        hideSceneryRequests.Remove(token);
        updateHiddenObjects(false);
    }

    public void gameReturnRequestHidePaths(ViewOptionToken token)
    {
        hidePathsRequests.Remove(token);
        updateHiddenObjects(false);
    }

    public void gameReturnRequestHideAttractions(ViewOptionToken token)
    {
        hideAttractionsRequests.Remove(token);
        updateHiddenObjects(false);
    }

    private void updateHiddenObjects(bool wasRequestedByUser)
    {
        // Each option is on while the user asks for it or while any game token is out.
        bool hideScenery = hideSceneryUserRequest || hideSceneryRequests.Count > 0;
        bool hidePaths = hidePathsUserRequest || hidePathsRequests.Count > 0;
        bool hideAttractions = hideAttractionsUserRequest || hideAttractionsRequests.Count > 0;

        bool sceneryChanged = hideScenery != hideSceneryEnabled;
        bool pathsChanged = hidePaths != hidePathsEnabled;
        bool attractionsChanged = hideAttractions != hideAttractionsEnabled;
        // If no option changed, nothing is walked and no event fires.
        if (!sceneryChanged && !pathsChanged && !attractionsChanged)
        {
            return;
        }

        hideSceneryEnabled = hideScenery;
        hidePathsEnabled = hidePaths;
        hideAttractionsEnabled = hideAttractions;

        // Walks every serialized object of the game. Objects of a category whose option did not
        // change keep their renderers as they are.
        foreach (SerializedMonoBehaviour serializedObject in GameController.Instance.getSerializedObjects())
        {
            bool hidden;
            if (serializedObject is Deco && sceneryChanged)
            {
                hidden = hideScenery;
            }
            else if (serializedObject is Path && pathsChanged)
            {
                hidden = hidePaths;
            }
            else if (serializedObject is Attraction && attractionsChanged)
            {
                hidden = hideAttractions;
            }
            else
            {
                continue;
            }

            // All renderers below the object are switched, not only its own.
            foreach (Renderer objectRenderer in serializedObject.GetComponentsInChildren<Renderer>())
            {
                objectRenderer.enabled = !hidden;
            }
        }

        // Events fire after the renderers were switched, only for the options that changed, with
        // the hidden state as their first argument.
        if (sceneryChanged && OnSceneryVisibilityChanged != null)
        {
            OnSceneryVisibilityChanged(hideScenery, wasRequestedByUser);
        }
        if (pathsChanged && OnPathsVisibilityChanged != null)
        {
            OnPathsVisibilityChanged(hidePaths, wasRequestedByUser);
        }
        if (attractionsChanged && OnAttractionsVisibilityChanged != null)
        {
            OnAttractionsVisibilityChanged(hideAttractions, wasRequestedByUser);
        }
    }

    public void setSeeThroughObjectAlpha(float alpha)
    {
        // The alpha is stored in the settings and written into the shared see-through material, so
        // every object using that material changes at once.
        Settings.Instance.seeThroughObjectsAlpha = alpha;

        Material seeThroughMaterial = ScriptableSingleton<AssetManager>.Instance.seeThroughMaterial;
        if (seeThroughMaterial != null)
        {
            Color color = seeThroughMaterial.color;
            color.a = alpha;
            seeThroughMaterial.color = color;
        }
    }

    public bool lightsShouldBeOn()
    {
        // Lights are on at night and during storms, and never without a weather controller.
        return weatherController != null && (weatherController.IsNight || weatherController.IsStorming);
    }

    public List<LightSequence> getLightSequences()
    {
        // Builds a new list on each call, gathered from the children of every attraction, closed
        // ones included.
        List<LightSequence> lightSequences = new List<LightSequence>();
        foreach (Attraction attraction in attractions)
        {
            lightSequences.AddRange(attraction.GetComponentsInChildren<LightSequence>());
        }
        return lightSequences;
    }

    #endregion

    #region Park state and name

    public void setState(State newState)
    {
        // Setting the same state again raises nothing.
        if (state == newState)
        {
            return;
        }

        State previousState = state;
        state = newState;
        // The argument is the previous state; listeners read the new one from state.
        OnStateChanged.raise(previousState);
    }

    public bool isOpen()
    {
        return state == State.OPENED;
    }

    public bool isClosed()
    {
        return state != State.OPENED;
    }

    public bool isClosedSendGuestsHome()
    {
        return state == State.CLOSED_SEND_GUESTS_HOME;
    }

    // the park itself can be advertised
    public string getAdvertisingName()
    {
        return parkName;
    }

    public void setParkName(string newName)
    {
        string oldName = parkName;
        parkName = newName;

        // OnNameChanged fires even when the new name equals the old one.
        if (OnNameChanged != null)
        {
            OnNameChanged(oldName, newName);
        }
    }

    #endregion

    #region People

    public ReadOnlyCollection<Person> getPeople()
    {
        return peopleReadOnly;
    }

    public ReadOnlyCollection<Guest> getGuests()
    {
        return guestsReadOnly;
    }

    public ReadOnlyCollection<Employee> getEmployees()
    {
        return employeesReadOnly;
    }

    public int getGuestCount()
    {
        return guests.Count;
    }

    public void addPerson(Person person)
    {
        // Adding a person twice does nothing.
        if (people.Contains(person))
        {
            return;
        }

        // Guests are not put into guests here; that happens when they enter. Employees join
        // employees at once, with their event.
        people.Add(person);

        Employee employee = person as Employee;
        if (employee != null && !employees.Contains(employee))
        {
            employees.Add(employee);
            EventManager.Instance.RaiseOnEmployeeAdded(employee);
        }
    }

    public void removePerson(Person person)
    {
        people.Remove(person);

        // The person also leaves its bin, so getNearbyPersons no longer returns it.
        if (person.bin != null)
        {
            person.bin.Remove(person);
            person.bin = null;
        }

        Employee employee = person as Employee;
        if (employee != null && employees.Remove(employee))
        {
            EventManager.Instance.RaiseOnEmployeeRemoved(employee);
        }

        Guest guest = person as Guest;
        // A guest still in guests leaves through removeGuest, which counts it as having left the
        // park.
        if (guest != null && guests.Contains(guest))
        {
            removeGuest(guest);
        }
    }

    public void addGuest(Guest guest)
    {
        if (guests.Contains(guest))
        {
            return;
        }

        guests.Add(guest);
        EventManager.Instance.RaiseOnGuestCountChanged(guests.Count);
    }

    public void removeGuest(Guest guest)
    {
        // A guest not in the list returns early, so each guest is counted and announced as having
        // left only once.
        if (!guests.Remove(guest))
        {
            return;
        }

        parkInfo.guestsLeftCount++;
        OnGuestLeft.raise(guest);
        EventManager.Instance.RaiseOnGuestLeftPark(guest);
        EventManager.Instance.RaiseOnGuestCountChanged(guests.Count);
    }

    // a guest passed the park entrance
    public void enter(Guest guest)
    {
        // addGuest ignores a guest who is already inside, but the entered event is raised on every
        // call.
        addGuest(guest);
        EventManager.Instance.RaiseOnGuestEnteredPark(guest);
    }

    // a guest turned back at the entrance
    public void onGuestReject()
    {
        parkInfo.addMissedCustomer();
    }

    // what a visit of the park is worth to a guest: the rides he may use for the entrance fee and how good the park is
    public float calculateValueFor(Guest guest)
    {
        float value = 1f;
        // Example: two open rides worth 4 each, without free rides, give 1 + 2 * 4 * 0.25 = 3. An
        // overall rating of 1 multiplies this by 1.5 to 4.5, and a rating of 0 by 0.5 to 1.5.
        // Closed rides add nothing, and with free ride entrance fees a ride's whole value counts.
        float rideShare = settings.freeRideEntranceFees ? 1f : 0.25f;
        foreach (Attraction attraction in attractions)
        {
            if (attraction.isOpened())
            {
                value += attraction.calculateValueFor(guest) * rideShare;
            }
        }

        return value * Mathf.Lerp(0.5f, 1.5f, parkInfo.getOverallRating());
    }

    // How many guests the park attracts: what its rides and shops draw, how good it is, and (optionally)
    // advertising and random events on top.
    public int calculateMaxGuestCount(bool includeAdvertisement)
    {
        float attractedGuests = 0f;
        foreach (Attraction attraction in attractions)
        {
            attractedGuests += attraction.getAttractedGuests();
        }
        foreach (Shop shop in shops)
        {
            attractedGuests += shop.getAttractedGuests();
        }

        // Example: rides and shops drawing 100 guests, a rating of 0.5 (factor 1) and a
        // multiplicator of 1 give 100 * 1 * 1 * 2 = 200.
        attractedGuests *= Mathf.Lerp(0.5f, 1.5f, parkInfo.getOverallRating()) * settings.maxGuestMultiplicator * 2f;

        int guestCount = Mathf.RoundToInt(attractedGuests);
        // Advertising and boost events add guests and a decline event subtracts them; the total
        // never goes below 0.
        if (includeAdvertisement)
        {
            guestCount += advertisementGuestIncreasement;
            guestCount += randomEventManager.parkBoostEvent.increase;
            guestCount -= randomEventManager.parkDeclineEvent.decrease;
        }

        return Mathf.Max(0, guestCount);
    }

    public Guest spawnGuest()
    {
        Guest guest = (Guest)spawnUnInitializedPerson(Prefabs.Guest);
        // spawnUnInitializedPerson already placed the guest at the first spawn; a randomly chosen
        // spawn then replaces that position.
        if (spawns.Count > 0)
        {
            Spawn spawn = spawns[UnityEngine.Random.Range(0, spawns.Count)];
            guest.setPosition(spawn.centerPosition);
            guest.setRotation(spawn.transform.rotation);
        }

        // some guests come again, a few are people the player may know
        if (UnityEngine.Random.value < 0.2f)
        {
            ReturningGuests.ReturningGuest returningGuest = returningGuests.retrieveReturningGuest();
            if (returningGuest != null)
            {
                // The returning guest's seed, ID, visit count, flags and name are copied before
                // Initialize, so the guest is set up as that person.
                guest.seed = returningGuest.seed;
                guest.uniqueID = returningGuest.uniqueID;
                guest.visits = returningGuest.visits;
                guest.setIsFavorite(returningGuest.isFavorite);
                guest.triggerExperienceNotifications = returningGuest.triggerExperienceNotifications;
                guest.setName(returningGuest.forename, returningGuest.nickname, returningGuest.surname);
            }
        }
        else if (UnityEngine.Random.value < 0.01f)
        {
            int uniquePersonId = UniquePersonManager.Instance.getRandomAvailableUniquePersonId();
            if (uniquePersonId >= 0)
            {
                guest.uniqueID = uniquePersonId;
            }
        }

        // Initialize comes last, after position and identity are set.
        guest.Initialize();
        return guest;
    }

    public Person spawnUnInitializedPerson(Prefabs prefab)
    {
        // The person is not initialized, so the caller can change its position or identity first
        // and must then call Initialize itself.
        Person person = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Person>(prefab);
        if (spawns.Count > 0)
        {
            person.setPosition(spawns[0].centerPosition);
            person.setRotation(spawns[0].transform.rotation);
        }
        return person;
    }

    public Person spawnPerson(Prefabs prefab, Spawn spawn)
    {
        Person person = spawnUnInitializedPerson(prefab);
        // A null spawn keeps the position set by spawnUnInitializedPerson.
        if (spawn != null)
        {
            person.setPosition(spawn.centerPosition);
            person.setRotation(spawn.transform.rotation);
        }
        person.Initialize();
        return person;
    }

    public ReadOnlyCollection<Spawn> getSpawns()
    {
        return spawnsReadOnly;
    }

    public void addSpawn(Spawn spawn)
    {
        // A spawn added twice is listed once.
        if (!spawns.Contains(spawn))
        {
            spawns.Add(spawn);
        }
    }

    public void removeSpawn(Spawn spawn)
    {
        spawns.Remove(spawn);
    }

    public bool isSpawnTile(TileVector3 tilePosition)
    {
        foreach (Spawn spawn in spawns)
        {
            // x and z must match exactly, and the height within 0.01.
            if (spawn.tilePosition.x == tilePosition.x && spawn.tilePosition.z == tilePosition.z && Mathf.Abs(spawn.tilePosition.y - tilePosition.y) < 0.01f)
            {
                return true;
            }
        }
        return false;
    }

    // a spawn from which staff can walk to the shop
    public Spawn getReachableSpawnForStaff(ProductShop shop)
    {
        // Returns the first spawn in list order from which employees can reach the shop, or null
        // if there is none.
        foreach (Spawn spawn in spawns)
        {
            if (ConnectivityMapper.Instance.canReachEmployees(spawn.centerPosition, shop.centerPosition))
            {
                return spawn;
            }
        }
        return null;
    }

    // people are sorted into bins by the tile they stand on, so that nearby people are found quickly
    public void updatePersonBin(Person person)
    {
        // The tile under the person picks the bin. Outside the terrain, or before a terrain
        // exists, the bin is null, so the person leaves its old bin and is in none.
        int x = Mathf.FloorToInt(person.currentPosition.x);
        int z = Mathf.FloorToInt(person.currentPosition.z);

        List<Person> bin = null;
        if (personBins != null && isValidPosition(x, z))
        {
            int index = x + z * xSize;
            bin = personBins[index];
            if (bin == null)
            {
                bin = new List<Person>();
                personBins[index] = bin;
            }
        }

        // Still on the same tile, the usual case, so nothing moves.
        if (person.bin == bin)
        {
            return;
        }

        if (person.bin != null)
        {
            person.bin.Remove(person);
        }

        person.bin = bin;
        if (bin != null)
        {
            bin.Add(person);
        }
    }

    public List<Person> getPersonsFromBin(int x, int z)
    {
        // Off the map, a fresh empty list is returned and not stored. On the map, the tile's live
        // list is returned, created if needed.
        if (personBins == null || !isValidPosition(x, z))
        {
            return new List<Person>();
        }

        List<Person> bin = personBins[x + z * xSize];
        if (bin == null)
        {
            bin = new List<Person>();
            personBins[x + z * xSize] = bin;
        }
        return bin;
    }

    public void getNearbyPersons(Vector3 position, float radius, List<List<Person>> nearbyPersons)
    {
        // Fills nearbyPersons with the bins themselves, not copies, for every tile in the square
        // around position whose bin holds someone. A radius of 1.5 at x = 10.2 covers tiles 8 to
        // 11. At its corners the square reaches beyond the radius, so people there are included
        // too.
        nearbyPersons.Clear();
        if (personBins == null)
        {
            return;
        }

        for (int x = Mathf.FloorToInt(position.x - radius); x <= Mathf.FloorToInt(position.x + radius); x++)
        {
            for (int z = Mathf.FloorToInt(position.z - radius); z <= Mathf.FloorToInt(position.z + radius); z++)
            {
                if (!isValidPosition(x, z))
                {
                    continue;
                }

                List<Person> bin = personBins[x + z * xSize];
                if (bin != null && bin.Count > 0)
                {
                    nearbyPersons.Add(bin);
                }
            }
        }
    }

    #endregion

    #region Rides, shops and buildings

    public ReadOnlyCollection<Attraction> getAttractions()
    {
        return attractionsReadOnly;
    }

    public void addAttraction(Attraction attraction)
    {
        // Duplicates are ignored, and the added event is raised only for a new entry.
        // removeAttraction likewise raises its event only when something was removed.
        if (!attractions.Contains(attraction))
        {
            attractions.Add(attraction);
            EventManager.Instance.RaiseOnAttractionAdded(attraction);
        }
    }

    public void removeAttraction(Attraction attraction)
    {
        if (attractions.Remove(attraction))
        {
            EventManager.Instance.RaiseOnAttractionRemoved(attraction);
        }
    }

    public ReadOnlyCollection<Shop> getShops()
    {
        return shopsReadOnly;
    }

    public void addShop(Shop shop)
    {
        if (!shops.Contains(shop))
        {
            shops.Add(shop);
            EventManager.Instance.RaiseOnShopAdded(shop);
        }
    }

    public void removeShop(Shop shop)
    {
        if (shops.Remove(shop))
        {
            EventManager.Instance.RaiseOnShopRemoved(shop);
        }
    }

    public ReadOnlyCollection<UtilityBuilding> getUtilityBuildings()
    {
        return utilityBuildingsReadOnly;
    }

    public void addUtilityBuilding(UtilityBuilding utilityBuilding)
    {
        if (!utilityBuildings.Contains(utilityBuilding))
        {
            utilityBuildings.Add(utilityBuilding);
            EventManager.Instance.RaiseOnUtilityBuildingAdded(utilityBuilding);
        }
    }

    public void removeUtilityBuilding(UtilityBuilding utilityBuilding)
    {
        utilityBuildings.Remove(utilityBuilding);
    }

    public void addBuoy(Buoy buoy)
    {
        if (!buoys.Contains(buoy))
        {
            buoys.Add(buoy);
        }
    }

    public void removeBuoy(Buoy buoy)
    {
        buoys.Remove(buoy);
    }

    // how much the running advertising campaigns for a ride or shop raise the interest in it
    public float getExtraCampaignInterestMultiplier(IAdvertisable advertisable)
    {
        float multiplier = 1f;
        foreach (AbstractCampaign campaign in campaignRunner.runningCampaigns)
        {
            AdvertisingCampaign advertisingCampaign = campaign as AdvertisingCampaign;
            if (advertisingCampaign != null && advertisingCampaign.isAdvertisementFor(advertisable))
            {
                // Campaigns multiply: two campaigns for the same ride, each with a medium factor
                // of 0.5 and an effectiveness of 0.4, give 1.2 * 1.2 = 1.44. Without a matching
                // campaign the result is 1.
                multiplier *= 1f + advertisingCampaign.getMediumFactor() * advertisingCampaign.effectiveness;
            }
        }
        return multiplier;
    }

    // gives the price to every shop selling the product with its price synchronized
    public void setSynchronizedProductPrice(Product product, float price)
    {
        foreach (Shop shop in shops)
        {
            ProductShop productShop = shop as ProductShop;
            // Shops that do not offer the product are skipped. The shop the price came from is not
            // excluded, so it also gets the price if it is synchronized.
            if (productShop == null || Array.IndexOf(productShop.selectedProducts, product) < 0)
            {
                continue;
            }

            ProductSettings productSettings = ((ProductShopSettings)productShop.getSettings()).getProductSettings(product);
            if (productSettings != null && productSettings.synchronizedPrice)
            {
                productSettings.setPrice(price);
            }
        }
    }

    // the price other shops sell the product for with their price synchronized, or -1 if there are none
    public float getSynchronizedProductPrice(Product product, ProductShop exceptShop)
    {
        foreach (Shop shop in shops)
        {
            ProductShop productShop = shop as ProductShop;
            if (productShop == null || productShop == exceptShop || Array.IndexOf(productShop.selectedProducts, product) < 0)
            {
                continue;
            }

            ProductSettings productSettings = ((ProductShopSettings)productShop.getSettings()).getProductSettings(product);
            if (productSettings != null && productSettings.synchronizedPrice)
            {
                // The first synchronized shop in list order answers.
                return productSettings.price;
            }
        }
        return -1f;
    }

    public void setSynchronizedAdmissionPrice(AdmissionShop admissionShop, float price)
    {
        foreach (Shop shop in shops)
        {
            AdmissionShop otherShop = shop as AdmissionShop;
            // Only other admission shops with the same reference name, and only those with
            // synchronized prices, take the price. The given shop itself is not changed here.
            if (otherShop == null || otherShop == admissionShop || otherShop.getReferenceName() != admissionShop.getReferenceName())
            {
                continue;
            }

            if (((AdmissionShopSettings)otherShop.getSettings()).synchronizedPrice)
            {
                otherShop.setPrice(price);
            }
        }
    }

    #endregion

    #region Deliveries

    public ReadOnlyCollection<ResourceDelivery> getResourceDeliveries()
    {
        return resourceDeliveriesReadOnly;
    }

    public void addResourceDelivery(ResourceDelivery resourceDelivery)
    {
        if (!resourceDeliveries.Contains(resourceDelivery))
        {
            resourceDeliveries.Add(resourceDelivery);
        }
    }

    public void removeResourceDelivery(ResourceDelivery resourceDelivery)
    {
        resourceDeliveries.Remove(resourceDelivery);
    }

    // A shop needs resources: a crate that nobody waits for takes the order, or a new crate is bought and brought
    // onto a deliveries pad (from which the deliveries building sends it on to the shop's depot) or else in where staff
    // arrive, from where haulers carry it to the shop.
    public void orderResources(ProductShop shop, Resource resource, int amount)
    {
        foreach (ResourceDelivery waitingDelivery in resourceDeliveries)
        {
            // A crate that has no shop and was not killed takes the order first, whatever its
            // amount. This happens even when amount is 0.
            if (waitingDelivery.deliverTo == null && waitingDelivery.resource == resource && !waitingDelivery.hasBeenKilled)
            {
                waitingDelivery.setDeliverTo(shop);
                return;
            }
        }

        if (amount <= 0)
        {
            return;
        }

        // Example: 20 units of a resource costing 1.5 each cost 30. When parkInfo refuses the
        // purchase, nothing is ordered and no money moves.
        float costs = resource.getCosts() * amount;
        if (!parkInfo.mayDoPurchase(costs))
        {
            return;
        }
        parkInfo.moneyTransaction(-costs, MonthlyTransactions.Transaction.SUPPLIES);

        ResourceDelivery delivery = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<ResourceDelivery>(Prefabs.ResourceDelivery);
        delivery.resource = resource;
        delivery.amount = amount;

        DeliveriesPad pad = getDeliveriesPadFor(shop);
        Spawn spawn = getReachableSpawnForStaff(shop);
        // The crate starts on the chosen pad, else at a spawn from which staff can reach the shop,
        // else at the shop itself.
        delivery.transform.position = pad != null ? pad.centerPosition : spawn != null ? spawn.centerPosition : shop.centerPosition;
        delivery.Initialize();
        // The crate gets its shop before it is put on the pad.
        delivery.setDeliverTo(shop);
        if (pad != null)
        {
            pad.receiveDelivery(delivery);
        }
    }

    // the pad crates for the shop are brought to: one its depot is connected to by transport system, else one staff can walk from,
    // else a deliveries building's, where they wait until the building sends them on to a depot the shop gets connected to
    private DeliveriesPad getDeliveriesPadFor(ProductShop shop)
    {
        // First loop: a pad inside a deliveries building whose transport connector reaches the
        // shop's depot wins at once, and pads outside buildings are skipped. The last building pad
        // seen is kept as the fallback.
        DeliveriesPad deliveriesBuildingPad = null;
        foreach (DeliveriesPad pad in deliveriesPads)
        {
            DeliveriesBuilding building = pad.GetComponentInParent<DeliveriesBuilding>();
            if (building == null)
            {
                continue;
            }
            if (shop.depot != null && ConnectivityMapper.Instance.canReachEmployees(building.transportSystemConnector, shop.depot.transportSystemConnector))
            {
                return pad;
            }
            deliveriesBuildingPad = pad;
        }
        // Second loop: any pad, in a building or not, from which employees can walk to the shop.
        foreach (DeliveriesPad pad in deliveriesPads)
        {
            if (ConnectivityMapper.Instance.canReachEmployees(pad.centerPosition, shop.centerPosition))
            {
                return pad;
            }
        }
        return deliveriesBuildingPad;
    }

    // a crate that was put down on its way: it is picked up again for its shop, or waits for another order
    public void resetDelivery(ResourceDelivery resourceDelivery)
    {
        if (!exists(resourceDelivery))
        {
            return;
        }

        // A crate held by something (it has a parent) and not lying on a stack is detached and
        // dropped where it is.
        if (resourceDelivery.transform.parent != null && !resourceDelivery.isOnStack())
        {
            resourceDelivery.transform.parent = null;
            resourceDelivery.drop(resourceDelivery.transform.position);
        }

        // A crate that still has a shop gets its delivery job restarted. One without a shop lies
        // where it is until orderResources hands it a new one.
        if (resourceDelivery.deliverTo != null)
        {
            resourceDelivery.stopDeliveryJob();
            resourceDelivery.startDeliveryJob();
        }
    }

    // the way to the shop changed: every crate for it is brought along the new way
    public void resetDeliveriesFor(ProductShop shop)
    {
        // Iterates over a copy, so changes to resourceDeliveries during the restarts do not
        // disturb the loop.
        foreach (ResourceDelivery resourceDelivery in resourceDeliveries.ToArray())
        {
            if (resourceDelivery.deliverTo == shop)
            {
                resourceDelivery.stopDeliveryJob();
                resourceDelivery.startDeliveryJob();
            }
        }
    }

    // the shop doesn't need its crates anymore
    public void clearDeliveriesFor(ProductShop shop)
    {
        foreach (ResourceDelivery resourceDelivery in resourceDeliveries.ToArray())
        {
            if (resourceDelivery.deliverTo == shop)
            {
                // The shop is cleared first, so resetDelivery only drops the crate and does not
                // restart a job for it.
                resourceDelivery.setDeliverTo(null);
                resetDelivery(resourceDelivery);
            }
        }
    }

    #endregion

    #region Zones

    public ReadOnlyCollection<Zone> getZones()
    {
        return zonesReadOnly;
    }

    public void addZone(Zone zone)
    {
        if (zones.Contains(zone))
        {
            return;
        }

        zones.Add(zone);
        // These handlers tie the zone's own events to the park: removing the zone calls
        // removeZone, and renaming or recolouring it raises OnZonesChanged.
        zone.OnRemove += delegate { removeZone(zone); };
        zone.OnNameChanged += delegate { raiseZonesChanged(); };
        zone.OnColorChanged += delegate { raiseZonesChanged(); };

        // Adding raises OnZoneAddedOrRemoved and then OnZonesChanged. A zone already listed
        // returns above and raises nothing.
        if (OnZoneAddedOrRemoved != null)
        {
            OnZoneAddedOrRemoved();
        }
        raiseZonesChanged();
    }

    private void removeZone(Zone zone)
    {
        // Removing a zone that is not in the list raises nothing.
        if (!zones.Remove(zone))
        {
            return;
        }

        if (OnZoneAddedOrRemoved != null)
        {
            OnZoneAddedOrRemoved();
        }
        raiseZonesChanged();
    }

    private void raiseZonesChanged()
    {
        if (OnZonesChanged != null)
        {
            OnZonesChanged();
        }
    }

    #endregion

    #region Serialization

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        // The sizes are saved separately, because deserialize needs them to split the flat patch
        // list into rows.
        values["xSize"] = xSize;
        values["zSize"] = zSize;

        using (MemoryStream stream = new MemoryStream())
        {
            // Patches are written with protobuf as one list and stored as Base64 text. The texels
            // are stored as Base64 of their raw bytes.
            ProtoBuf.Serializer.Serialize(stream, new List<LandPatch>(terrain));
            values["terrain"] = Convert.ToBase64String(stream.ToArray());
        }
        values["terrainTypes"] = Convert.ToBase64String(terrainTypeTexels);

        List<object> zonesData = new List<object>();
        foreach (Zone zone in zones)
        {
            List<object> patchIds = new List<object>();
            foreach (LandPatch landPatch in zone.getLandPatches())
            {
                // Zones keep their patches by patch ID, and deserialize turns each ID back into a
                // tile.
                patchIds.Add(landPatch.getID());
            }

            Dictionary<string, object> zoneData = new Dictionary<string, object>();
            zoneData["name"] = zone.Name;
            zoneData["color"] = Serializer.makeSerializable(zone.Color);
            zoneData["patches"] = patchIds;
            zonesData.Add(zoneData);
        }
        values["zones"] = zonesData;

        Dictionary<string, object> costumeColors = new Dictionary<string, object>();
        foreach (KeyValuePair<string, Color[]> costume in employeeCostumeNameColorAssoc)
        {
            List<object> colors = new List<object>();
            foreach (Color color in costume.Value)
            {
                colors.Add(Serializer.makeSerializable(color));
            }
            costumeColors[costume.Key] = colors;
        }
        values["employeeCostumeColors"] = costumeColors;

        // Without a camera controller no camera entry is written, and loading then leaves the
        // camera as it is.
        if (GameController.Instance.cameraController != null)
        {
            values["camera"] = Serializer.serialize(context, GameController.Instance.cameraController.getSaveInfo());
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Convert.ToInt32 accepts whichever numeric type the saved value comes back as.
        int loadedXSize = Convert.ToInt32(values["xSize"]);
        int loadedZSize = Convert.ToInt32(values["zSize"]);

        LandPatch[] patches;
        using (MemoryStream stream = new MemoryStream(Convert.FromBase64String((string)values["terrain"])))
        {
            patches = ProtoBuf.Serializer.Deserialize<List<LandPatch>>(stream).ToArray();
        }

        byte[] texels = null;
        object texelsObject;
        // Without a terrainTypes entry, texels stays null and buildTerrain derives the texels from
        // each patch's TerrainType.
        if (values.TryGetValue("terrainTypes", out texelsObject))
        {
            texels = Convert.FromBase64String((string)texelsObject);
        }

        buildTerrain(patches, loadedXSize, loadedZSize, texels);

        // Zones are cleared and rebuilt, and addZone raises the zone events for each loaded zone.
        zones.Clear();
        object zonesObject;
        if (values.TryGetValue("zones", out zonesObject))
        {
            foreach (object zoneObject in (List<object>)zonesObject)
            {
                Dictionary<string, object> zoneData = (Dictionary<string, object>)zoneObject;
                Zone zone = new Zone();
                zone.Name = (string)zoneData["name"];
                zone.Color = Serializer.deserializeColor(zoneData["color"]);
                foreach (object patchId in (List<object>)zoneData["patches"])
                {
                    int id = Convert.ToInt32(patchId);
                    // Patch IDs are read back as x = id % xSize and z = id / xSize: with xSize
                    // 100, id 250 is tile (50, 2). IDs beyond the map find no patch and are
                    // skipped.
                    LandPatch landPatch = getTerrain(id % xSize, id / xSize);
                    if (landPatch != null)
                    {
                        landPatch.Zone = zone;
                    }
                }
                addZone(zone);
            }
        }

        employeeCostumeNameColorAssoc.Clear();
        object costumeColorsObject;
        if (values.TryGetValue("employeeCostumeColors", out costumeColorsObject))
        {
            foreach (KeyValuePair<string, object> costume in (Dictionary<string, object>)costumeColorsObject)
            {
                List<object> colorsData = (List<object>)costume.Value;
                Color[] colors = new Color[colorsData.Count];
                for (int i = 0; i < colors.Length; i++)
                {
                    colors[i] = Serializer.deserializeColor(colorsData[i]);
                }
                employeeCostumeNameColorAssoc[costume.Key] = colors;
            }
        }

        object cameraObject;
        if (values.TryGetValue("camera", out cameraObject))
        {
            // The camera info is only stored here; onStartPlayingPark applies it.
            cameraSaveInfo = Serializer.deserializeObject(context, (Dictionary<string, object>)cameraObject) as CameraSaveInfo;
        }
    }

    #endregion

    public void drawDebugUI()
    {
        // Uses GUILayout, so it only works when called from an OnGUI method.
        GUILayout.Label("Park " + parkName + " (" + xSize + "x" + zSize + "), " + state);
        GUILayout.Label("People: " + people.Count + ", guests: " + guests.Count + "/" + maxGuestCount + ", employees: " + employees.Count);
        GUILayout.Label("Attractions: " + attractions.Count + ", shops: " + shops.Count + ", spawns: " + spawns.Count);
        GUILayout.Label("Deliveries: " + resourceDeliveries.Count + ", zones: " + zones.Count);
        GUILayout.Label("Underground mode: " + undergroundModeEnabled);
    }
}
