/*
 * A boat ride that lays a straight station of platform tiles out behind its own position, spawns
 * boats in that station, and builds its own navigation mesh over the water around the station.
 * Initialize creates the platforms and, outside previews, the decoration score trackers.
 * eventStart registers the ride for terraforming and object-change notices on every park tile
 * within navigationRadius of the station centre. The first load and each notice rebuild the mesh
 * and close the ride if no complete path joins the station's leave end to its enter end.
 * stationLength sets platform count, boat count and the navigation area together, and the ratings
 * scale with the chosen duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Parkitect.UI;

[SerializedPosition]
[SerializedRotation]
public class BoatRide : VehicleRide, ITileListenerTerraformingChange, ITileListenerObjectChanged
{
  [Header("Attraction Settings")]
  public BoatRideEntranceExitBuilder entranceExitBuilderGO;
  public BoatRidePlatform boatRidePlatformGO;
  /// <summary>
  /// Base ratings in 0..1; the get*Rating overrides scale them by the duration multiplier.
  /// </summary>
  [Range(0f, 1f)]
  public float excitementRating;
  [Range(0f, 1f)]
  public float intensityRating;
  [Range(0f, 1f)]
  public float nauseaRating;

  public CaldavoEvent buildSection;
  public CaldavoEvent destroySection;


  /// <summary>
  /// Half-width in world units of the square around the station centre used for tile listeners,
  /// navmesh bounds and the water source; 15 gives a 30 by 30 area.
  /// </summary>
  public float navigationRadius = 15f;
  public int defaultDuration = 120;

  /// <summary>
  /// Each boat's boatNumber is set from its index when it is added through addBoat.
  /// </summary>
  [NonSerialized]
  public List<Boat> boats = new List<Boat>();
  /// <summary>
  /// Ordered from the ride's position backward: the tile at index k sits k units behind
  /// transform.position, so the last entry is the far end of the station.
  /// </summary>
  protected List<AttractionPlatform> stationPlatformTiles = new List<AttractionPlatform>();

  /// <summary>
  /// Duration changes made here reach duration through onDurationChanged, which is subscribed in
  /// Awake and unsubscribed in onKill.
  /// </summary>
  [Serialized]
  [DontInstantiateNewWhenDeserializing]
  private AttractionSettingDuration durationSettings = new AttractionSettingDuration(120);
  /// <summary>
  /// A navmesh agent type created for this ride in Initialize and removed in onKill; the ride's
  /// navmesh is built for this type only.
  /// </summary>
  public int navmeshAgentTypeID { get; private set; }
  /// <summary>
  /// Result of the last checkIsValid run; it is reset to false at the start of each run.
  /// </summary>
  public bool isUsable { get; private set; }
  /// <summary>
  /// Both end points lie at water height and are snapped onto the navmesh by checkIsValid.
  /// </summary>
  public Vector3 leavePosition { get; private set; }
  public Vector3 enterPosition { get; private set; }

  /// <summary>
  /// Length of the station in tiles, kept at 1 or more by setStationLength.
  /// </summary>
  [Serialized]
  public int stationLength { get; private set; }

  /// <summary>
  /// One tracker per platform, all created in spawnDecoScoreTrackers; their combined score becomes
  /// decoAttractionScore.
  /// </summary>
  private readonly List<VisibilityGridCell> visibilityGridTrackers = new List<VisibilityGridCell>();

  /// <summary>
  /// Null until the first updateNavMesh call builds it; later calls update it in place.
  /// </summary>
  private NavMeshData navMeshData;
  private NavMeshDataInstance navMeshDataInstance;

  private BoatRideStationLengthHandle stationLengthHandle;
  /// <summary>
  /// Index of the boat the camera follows; followCamera advances it.
  /// </summary>
  private int lockedOntoBoatNumber = 0;

  protected override void Awake()
  {
    base.Awake();
    // The default duration is set before the setting is registered with the attraction.
    durationSettings.setDefaultDuration(defaultDuration);
    durationSettings.OnDurationChanged += onDurationChanged;

    addAttractionSetting(durationSettings);

  }

  public override void Initialize()
  {
    base.Initialize();
    navmeshAgentTypeID = NavMesh.CreateSettings().agentTypeID;

    // Only new rides take the one-tile station and the default duration; deserialized rides keep
    // their saved stationLength.
    if (!isDeserialized)
    {
      stationLength = 1;
      duration = defaultDuration;
    }

    // Previews and deserialized rides skip creating a station controller here.
    if(!isDeserialized && !isPreview)
    {
      addStationController(getNewStationControllerInstance());
    }


    // Creates tiles until their count matches stationLength, for previews as well as placed rides.
    spawnStationPlatformTiles();

    if(!isPreview)
    {
      spawnDecoScoreTrackers();
    }

    OnStateChanged.mainThreadEvent += onStateChanged;
  }

  public override void eventStart()
  {
    base.eventStart();

    if (!isPreview)
    {
      registerTileChangeListeners();

      if (state != State.CLOSED)
      {
        // Builds the first navmesh and finishes loading the boats after a 0.01 second delay rather
        // than inside eventStart; a closed ride skips both.
        DelayedExecution.add(gameObject, firstLoad, 0.01f);
      }
    }
  }

  void firstLoad()
  {
    adaptNavMeshToExternalChanges();

    foreach (var boat in boats)
    {
      boat.onFinishedLoading();
    }
  }


  public override void onStartEditing()
  {
    base.onStartEditing();

    // The handle lets the player change the station length while editing; onStopEditing destroys
    // it.
    stationLengthHandle = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.boatRidestationLengthHandleGO);
    stationLengthHandle.setBoatRide(this);
  }

  public override void onStopEditing()
  {
    base.onStopEditing();

    if (stationLengthHandle != null)
    {
      Destroy(stationLengthHandle.gameObject);
    }
  }

  /// <summary>
  /// Ignores lengths below 1 and unchanged lengths. Listeners are removed before the length changes
  /// because the tile square comes from getNavigationCenter, which depends on stationLength;
  /// removing them afterward would target a shifted square and leave the old registrations in
  /// place.
  /// </summary>
  public void setStationLength(int stationLength)
  {
    if (this.stationLength == stationLength || stationLength < 1)
    {
      return;
    }

    unregisterTileChangeListeners();
    this.stationLength = stationLength;
    spawnStationPlatformTiles();
    registerTileChangeListeners();
    // The boat count is recomputed so it matches the new station length.
    trainCount = calculateMaxTrainCount();
  }

  void registerTileChangeListeners()
  {
    var navigationCenter = getNavigationCenter();
    // The range is widened to whole tiles: with a centre x of 10.5 and a radius of 15, i runs from
    // floor(-4.5) = -5 to ceil(25.5) = 26.
    for(int i = Mathf.FloorToInt(navigationCenter.x - navigationRadius); i <= Mathf.CeilToInt(navigationCenter.x + navigationRadius); i++)
    {
      for(int j = Mathf.FloorToInt(navigationCenter.z - navigationRadius); j <= Mathf.CeilToInt(navigationCenter.z + navigationRadius); j++)
      {
        // Tiles outside the park are skipped, so near the park edge the registered area is
        // cropped.
        if (gameController.park.isValidPosition(i, j))
        {
          gameController.park.tileTerraformingChangeRegistry.addObject(this, i, j);
          gameController.park.tileObjectPlacedRegistry.addObject(this, i, j);
        }
      }
    }
  }

  /// <summary>
  /// Must cover exactly the square that registerTileChangeListeners covered, so it has to run
  /// before stationLength changes.
  /// </summary>
  void unregisterTileChangeListeners()
  {
    var navigationCenter = getNavigationCenter();
    for (int i = Mathf.FloorToInt(navigationCenter.x - navigationRadius); i <= Mathf.CeilToInt(navigationCenter.x + navigationRadius); i++)
    {
      for (int j = Mathf.FloorToInt(navigationCenter.z - navigationRadius); j <= Mathf.CeilToInt(navigationCenter.z + navigationRadius); j++)
      {
        if (gameController.park.isValidPosition(i, j))
        {
          gameController.park.tileTerraformingChangeRegistry.removeObject(this, i, j);
          gameController.park.tileObjectPlacedRegistry.removeObject(this, i, j);
        }
      }
    }
  }

  void onStateChanged(State previousState)
  {
    // Any move into an open state, unless it comes from testing, caps trainCount to what fits and
    // respawns every boat. A move out of testing into a non-closed state keeps the boats already
    // running. Closing removes the boats.
    if (state != State.CLOSED && previousState != State.TESTING)
    {
      trainCount = Mathf.Min(trainCount, calculateMaxTrainCount());
      despawnVehicles();
      spawnVehicles();
    }
    else if (state == State.CLOSED)
    {
      despawnVehicles();
    }
  }

  public override void onPositionedForPreview()
  {
    base.onPositionedForPreview();
    // GetComponentsInChildren includes this component, so it is skipped to avoid calling the
    // method on itself again.
    foreach (var builderPart in GetComponentsInChildren<BuildableObject>())
    {
      if (builderPart == this)
        continue;

      builderPart.onPositionedForPreview();
    }
  }

  /// <summary>
  /// Boats are placed nose to tail, going backward from the stopping position. With offsetFront 0.3
  /// and a length of 1, the first boat sits 0.3 behind the stop and the second 1.3 behind it.
  /// </summary>
  public override void spawnVehicles()
  {
    var currentLength = 0f;
    var count = 0;
    var instantiator = getVehicleInstantiator();

    for (var i = 0; i < trainCount; i++)
    {
      var boat = instantiator.instantiateVehicle() as Boat;

      // Only the first boat is shifted back by its front offset.
      if (count == 0)
        currentLength += boat.offsetFront;



      boat.boatRide = this;
      boat.transform.position = getBoatStoppingPosition() - transform.forward * currentLength;
      boat.transform.parent = transform;
      boat.transform.forward = transform.forward;
      boat.Initialize();
      boat.onFinishedLoading();
      currentLength += boat.getLength();

      count++;
    }

    // During testing every seat gets a happy bot so the ride runs with riders.
    if (state == State.TESTING)
    {
      addHappyBots();
    }
  }

  /// <summary>
  /// Counts how many prefab boats fit fully in the station. For a length of 3 and boats of 1.2, the
  /// sums are 1.2, 2.4 and then 3.6, which exceeds 3 and ends the loop with a count of 2. Boats of
  /// exactly 1.0 give 3.
  /// </summary>
  public override int calculateMaxTrainCount()
  {
    var length = 0f;
    var count = 0;

    var instantiator = getVehicleInstantiator();
    while (length < stationLength)
    {
      length += (instantiator.getVehicleGO() as Boat).getLength();
      if (length > stationLength)
      {
        break;
      }
      count++;
    }
    return count;
  }

  public void addBoat(Boat boat)
  {
    // The number equals the boat's index at the moment it is added.
    boat.boatNumber = boats.Count;
    boats.Add(boat);
  }

  /// <summary>
  /// Resizes the tile list to stationLength. Shrinking removes tiles from the far end and first
  /// kills any station entrance or exit connected to the tile being removed. Growing appends tiles
  /// farther back.
  /// </summary>
  protected virtual void spawnStationPlatformTiles()
  {
    var currentPlatforms = stationPlatformTiles.Count;
    var platformDifference = stationLength - currentPlatforms;

    if (platformDifference < 0)
    {
      for (var k = 0; k < Math.Abs(platformDifference); k++)
      {
        foreach (var stationController in stationControllers)
        {
          var entrance = stationController.getEntrance();
          if (entrance != null && entrance.isConnectedTo(stationPlatformTiles[stationPlatformTiles.Count - 1]))
          {
            entrance.Kill();
          }

          var exit = stationController.getExit();
          if (exit != null && exit.isConnectedTo(stationPlatformTiles[stationPlatformTiles.Count - 1]))
          {
            exit.Kill();
          }

        }
        stationPlatformTiles[stationPlatformTiles.Count - 1].Kill();
        stationPlatformTiles.RemoveAt(stationPlatformTiles.Count - 1);
      }
    }
    else
    {
      for (var i = 0; i < platformDifference; i++)
      {
        var platform = Instantiate(boatRidePlatformGO, transform) as BoatRidePlatform;
        // The count read before Add places the new tile one unit behind the current last tile.
        platform.transform.position = transform.position - transform.forward * stationPlatformTiles.Count;
        platform.transform.localRotation = Quaternion.identity;
        platform.attraction = this;
        // Preview tiles are not rendered on start and do not register in the block grid.
        platform.isPreview = isPreview;
        platform.dontRenderOnStart = isPreview;
        platform.dontRegisterBlock = isPreview;
        platform.Initialize();
        stationPlatformTiles.Add(platform);
      }


    }
  }

  public override void despawnVehicles()
  {
    // Walking backward keeps the remaining indexes valid even if a Kill takes its boat out of the
    // list; Clear then empties the list whatever Kill did.
    for (var i = boats.Count - 1; i >= 0; i--)
    {
      boats[i].Kill();
    }

    boats.Clear();
  }

  public void removeBoat(Boat boat)
  {
    boats.Remove(boat);
    // Each station controller is cast to BoatRideStationController, which
    // getNewStationControllerInstance creates.
    foreach (var stationController in stationControllers)
    {
      (stationController as BoatRideStationController).removeBoat(boat);
    }
  }

  private float getDurationRatingMultiplicator()
  {
    // The duration-to-default ratio, clamped to [0, 3]; at the default duration it is 1, so the
    // ratings stay at their base values.
    return Mathf.Clamp(duration / durationSettings.defaultDuration, 0f, 3);
  }

  public override void onUpdateCarColors()
  {
    base.onUpdateCarColors();

    for (int i = 0; i < boats.Count; i++)
    {
      var boat = boats[i];
      if (boat.customColors != null)
        boat.customColors.setColors((Color[])carColors.Clone(), false);
    }
  }

  public override float getExcitementRating()
  {
    // Excitement is weighted by 0.75: a multiplier of 0 leaves 25% of the base, 1 leaves it
    // unchanged and 2 gives 175%. Decoration score is then added on top.
    return excitementRating * (1f - (1f - getDurationRatingMultiplicator()) * 0.75f) * getExcitementBonusMultiplier() + maxDecorationContributionExcitement * getDecoResultScore();
  }

  public override float getIntensityRating()
  {
    // Intensity is weighted by 0.5: a multiplier of 0 gives half the base and 3 gives double.
    return intensityRating * (1f - (1f - getDurationRatingMultiplicator()) * 0.5f);
  }

  public override float getNauseaRating()
  {
    // Nausea is weighted by 0.25, so duration changes it least of the three ratings.
    return nauseaRating * (1f - (1f - getDurationRatingMultiplicator()) * 0.25f);
  }

  public Vector3 getBoatStoppingPosition()
  {
    // Half a unit in front of the ride's position. Boats line up backward from here, and the leave
    // end of the navmesh is marked here too.
    return transform.position + transform.forward * 0.5f;
  }

  public override StationController getNewStationControllerInstance()
  {
    return new BoatRideStationController();
  }

  public override Builder getNewEntranceBuilderInstance()
  {
    // Entrance and exit builders use the same prefab and differ only in the object they build.
    var builder = Instantiate(entranceExitBuilderGO);
    builder.setBuiltObject(entranceGO);
    builder.boatRide = this;
    return builder;
  }

  public override Builder getNewExitBuilderInstance()
  {
    var builder = Instantiate(entranceExitBuilderGO);
    builder.setBuiltObject(exitGO);
    builder.boatRide = this;
    return builder;
  }

  public override Builder instantiateBuilder()
  {
    var go = Instantiate(ScriptableSingleton<AssetManager>.Instance.boatRideBuilderGO);
    go.setBuiltObject(this);
    return go;
  }

  public void onBoatReturnedToStation(Boat boat)
  {
    // A returning boat marks the ride's stats as current and notifies listeners.
    statsAreOutdated = false;

    triggerOnStatsChanged();
  }

  protected override void onKill()
  {
    base.onKill();
    if (!isPreview)
    {
      unregisterTileChangeListeners();
      removeDecoScoreTrackers();
    }

    // The navmesh and its agent type are released for previews too.
    navMeshDataInstance.Remove();
    NavMesh.RemoveSettings(navmeshAgentTypeID);

    durationSettings.OnDurationChanged -= onDurationChanged;

    // The ride kills all of its platforms and every station entrance and exit together with
    // itself.
    foreach (var stationPlatformTile in stationPlatformTiles)
    {
      stationPlatformTile.Kill();
    }
    stationPlatformTiles.Clear();
    foreach (var stationController in stationControllers)
    {
      var entrance = stationController.getEntrance();
      if (entrance != null)
      {
        entrance.Kill();
      }

      var exit = stationController.getExit();
      if (exit != null)
      {
        exit.Kill();
      }
    }
  }

  private void spawnDecoScoreTrackers()
  {
    for (var i = 0; i < stationPlatformTiles.Count; i++)
    {
      var tilePosition = stationPlatformTiles[i].tilePosition;
      // The cell is centred in the tile's x and z and 0.75 above its base.
      var cellPosition = tilePosition + new Vector3(0.5f, 0.75f, 0.5f);

      var visibilityGridTracker = new VisibilityGridCell(cellPosition);
      lock (visibilityGridTrackers)
      {
        visibilityGridTrackers.Add(visibilityGridTracker);
      }
      gameController.park.visibilityGrid.addScoreChangedListener(visibilityGridTracker, onDecoScoreChanged);
    }
  }

  private void removeDecoScoreTrackers()
  {
    // Listeners are removed, but the tracker list itself is left as it is.
    for (int i = 0; i < visibilityGridTrackers.Count; i++)
    {
      gameController.park.visibilityGrid.removeScoreChangedListener(visibilityGridTrackers[i], onDecoScoreChanged);
    }
  }

  private void onDecoScoreChanged(VisibilityGridCell cell)
  {
    // Any single cell change recomputes the score over all the trackers.
    decoAttractionScore = gameController.park.visibilityGrid.getScore(visibilityGridTrackers);
  }

  /// <summary>
  /// Refuses any placement that is not on water. If the terrain underneath has water at the wrong
  /// height, the message adds a hint that gives the floor and ceiling tile heights next to the
  /// current height rounded to 0.25.
  /// </summary>
  public override BuildableObject.CanBuild canBuild()
  {
    if (!isPlacedOnWater())
    {
      var result = new CanBuild();
      result.result = false;

      var message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_WATER);
      var landPatch = gameController.park.getTerrain(transform.position);

      if (landPatch != null && landPatch.hasWater())
      {
        message += "\n" + I18N.GetString("The water must be raised to a 0.5 unit increment (for example {0} or {1}, not {2}).", MathUtility.floorToTileY(landPatch.WaterHeight), MathUtility.ceilToTileY(landPatch.WaterHeight), MathUtility.roundToNearest(landPatch.WaterHeight, 0.25f));
      }

      result.message = message;
      return result;
    }

    return base.canBuild();
  }

  /// <summary>
  /// On the first build updateNavMesh works synchronously and yields null, so the check simply runs
  /// one frame later; otherwise the check waits for the async update to finish.
  /// </summary>
  IEnumerator<AsyncOperation> updateAndCheckIsValidAsync()
  {
    yield return updateNavMesh(true);

    if (!checkIsValid())
    {
      setState(State.CLOSED);
    }
  }

  /// <summary>
  /// Sets the leave point 1.05 units in front of the ride and the enter point 0.05 beyond the
  /// station's far end, both at water height; with a station length of 2 the enter point is 2.05
  /// behind. Each point must snap to the navmesh within 0.1, and the ride is usable only if a
  /// complete path runs from leave to enter.
  /// </summary>
  private bool checkIsValid()
  {
    isUsable = false;

    if (!isPlacedOnWater())
    {
      return false;
    }

    var center = transform.position;
    center.y = gameController.park.getTerrain(center).WaterHeight;

    leavePosition = center + transform.forward + transform.forward * 0.05f;
    enterPosition = center - transform.forward * stationLength - transform.forward * 0.05f;

    NavMeshHit hit;
    var accessButtonDistance = 0.1f;

    if (NavMesh.SamplePosition(leavePosition, out hit, accessButtonDistance, NavMesh.AllAreas))
    {
      leavePosition = hit.position;
    }
    else
    {
      Debug.LogError("No valid leavePosition on navmesh");
      return false;
    }
    if (NavMesh.SamplePosition(enterPosition, out hit, accessButtonDistance, NavMesh.AllAreas))
    {
      enterPosition = hit.position;
    }
    else
    {
      Debug.LogError("No valid enterPosition on navmesh");
      return false;
    }

    var path = new NavMeshPath();
    if (!NavMesh.CalculatePath(leavePosition, enterPosition, NavMesh.AllAreas, path))
    {
      return false;
    }

    isUsable = path.status == NavMeshPathStatus.PathComplete;
    return isUsable;
  }

  /// <summary>
  /// The agent height comes from the boat prefab's NavMeshAgent and the radius from its
  /// obstacleCollisionRadius. The first call builds and adds the mesh synchronously and returns
  /// null; later calls update it, either synchronously or through the returned async operation.
  /// </summary>
  private AsyncOperation updateNavMesh(bool updateAsync = false)
  {
    var boatGameObject = getVehicleInstantiator().getVehicleGO() as Boat;
    var agent = boatGameObject.GetComponent<NavMeshAgent>();

    NavMeshBuildSettings buildSettings = new NavMeshBuildSettings()
    {
      agentTypeID = navmeshAgentTypeID,
      agentHeight = agent.height,
      agentRadius = boatGameObject.obstacleCollisionRadius,
      overrideVoxelSize = true,
      voxelSize = 0.065f,
      overrideTileSize = true,
      tileSize = 64
    };

    var center = getNavigationCenter();
    var bounds = new Bounds(center, new Vector3(navigationRadius * 2, 1f, navigationRadius * 2));
    // The world bounds are clamped inside the park with a margin of 0.25 plus the agent radius,
    // then turned into local space because the mesh is placed at the ride's position and rotation.
    var min = transform.InverseTransformPoint(gameController.park.clampToValidPosition(bounds.min, 0.25f + buildSettings.agentRadius));
    var max = transform.InverseTransformPoint(gameController.park.clampToValidPosition(bounds.max, 0.25f + buildSettings.agentRadius));
    // A rotation can swap the converted corners, so the min and max are rebuilt per axis.
    bounds.SetMinMax(Vector3.Min(min, max), Vector3.Max(min, max));

    if (navMeshData == null)
    {
      navMeshData = NavMeshBuilder.BuildNavMeshData(buildSettings, collectSources(), bounds, transform.position, transform.rotation);

      navMeshDataInstance = NavMesh.AddNavMeshData(navMeshData, transform.position, transform.rotation);
      navMeshDataInstance.owner = this;
    }
    else
    {
      if (updateAsync)
      {
        return NavMeshBuilder.UpdateNavMeshDataAsync(navMeshData, buildSettings, collectSources(), bounds);
      }
      else
      {
        NavMeshBuilder.UpdateNavMeshData(navMeshData, buildSettings, collectSources(), bounds);
      }
    }

    return null;
  }

  public void onTileTerraformed()
  {
    // Terraforming rebuilds the navmesh after 5 seconds and object changes after 10, rather than
    // right away.
    DelayedExecution.add(gameObject, adaptNavMeshToExternalChanges, 5f);
  }

  public void onTileObjectChanged()
  {
    DelayedExecution.add(gameObject, adaptNavMeshToExternalChanges, 10f);
  }

  void adaptNavMeshToExternalChanges()
  {
    // A closed ride skips the rebuild.
    if (state != State.CLOSED)
    {
      StartCoroutine(updateAndCheckIsValidAsync());
    }
  }



  public override bool canOpen(out string errorMessage)
  {
    var result = base.canOpen(out errorMessage);

    if (!result)
    {
      return result;
    }

    // Rebuilt synchronously so checkIsValid sees the current water and obstacles before the ride
    // opens.
    updateNavMesh();

    if (!checkIsValid())
    {
      errorMessage = I18N.GetString("There's not enough space on the water for boats to move from one end of the station to the other.");
      return false;
    }

    return true;
  }

  public override void followCamera()
  {
    if (boats.Count > 0)
    {
      // The camera moves to the next boat on each call; with three boats, successive calls pick 1,
      // 2, 0.
      lockedOntoBoatNumber = (lockedOntoBoatNumber + 1) % boats.Count;
      var boat = boats[lockedOntoBoatNumber];

      GameController.Instance.cameraController.lockOnto(boat.gameObject);
    }
    else
    {
      base.followCamera();
    }
  }

  protected override bool keepRunningRideEmptyIfStopRequiredAsLongAsPeopleAreRiding()
  {
    return false;
  }

  public override float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation, StationController toStation)
  {
    return 0f;
  }

  /// <summary>
  /// Land colliders and render meshes from the listed layers are collected with area 1 forced on,
  /// so they become obstacles. A flat box slightly under the water fills the whole square. Two 2.5
  /// by 1 by 2.5 modifier boxes mark the StationEnd area at the stopping position and at the
  /// station's far end.
  /// </summary>
  private List<NavMeshBuildSource> collectSources()
  {
    var sources = new List<NavMeshBuildSource>();
    var markups = new List<NavMeshBuildMarkup>();
    var boatGameObject = getVehicleInstantiator().getVehicleGO() as Boat;

    var center = getNavigationCenter();
    var bounds = new Bounds(center, new Vector3(navigationRadius * 2, 1f, navigationRadius * 2));
    // Unlike updateNavMesh, these bounds stay in world space, which CollectSources expects.
    bounds.min = gameController.park.clampToValidPosition(bounds.min, 0.25f + boatGameObject.obstacleCollisionRadius);
    bounds.max = gameController.park.clampToValidPosition(bounds.max, 0.25f + boatGameObject.obstacleCollisionRadius);

    var landBorderSources = new List<NavMeshBuildSource>();
    var pillarBorderSources = new List<NavMeshBuildSource>();

    var mark = new NavMeshBuildMarkup()
    {
      area = 1, //non walkable for land
      overrideArea = true,
      root = GameController.Instance.park.landChunksParent.transform
    };
    markups.Add(mark);

    //get land patches that must set to be non-walkable
    NavMeshBuilder.CollectSources(bounds, LayerMasks.TERRAIN, NavMeshCollectGeometry.PhysicsColliders, 0, markups, landBorderSources);

    mark.root = GameController.Instance.park.transform;
    NavMeshBuilder.CollectSources(bounds, 67150336, NavMeshCollectGeometry.RenderMeshes, 0, markups, pillarBorderSources);
    sources.AddRange(landBorderSources);
    sources.AddRange(pillarBorderSources);


    var waterSource = new NavMeshBuildSource();
    var waterCenter = getNavigationCenter();
    // The water surface sits 0.05 below the water height.
    waterCenter.y = gameController.park.getTerrain(waterCenter).WaterHeight - 0.05f;
    var waterMatrix = new Matrix4x4();
    waterMatrix.SetTRS(waterCenter, transform.rotation, Vector3.one);
    waterSource.transform = waterMatrix;
    waterSource.shape = NavMeshBuildSourceShape.Box;
    waterSource.size = new Vector3(navigationRadius * 2f, 0, navigationRadius * 2f);
    sources.Add(waterSource);

    var leaveSource = new NavMeshBuildSource();
    var leaveCenter = getBoatStoppingPosition();
    leaveCenter.y = gameController.park.getTerrain(leaveCenter).WaterHeight - 0.05f;
    var leaveMatrix = new Matrix4x4();
    leaveMatrix.SetTRS(leaveCenter, transform.rotation, Vector3.one);
    leaveSource.area = NavMesh.GetAreaFromName("StationEnd");
    leaveSource.transform = leaveMatrix;
    leaveSource.shape = NavMeshBuildSourceShape.ModifierBox;
    leaveSource.size = new Vector3(2.5f, 1f, 2.5f);
    sources.Add(leaveSource);

    var entranceSource = new NavMeshBuildSource();
    // The centre lies stationLength - 0.5 units behind the ride; for a station of 3 that is 2.5
    // units back.
    var entranceCenter = transform.position - transform.forward * (stationLength - 0.5f);
    entranceCenter.y = gameController.park.getTerrain(entranceCenter).WaterHeight - 0.05f;
    var entranceMatrix = new Matrix4x4();
    entranceMatrix.SetTRS(entranceCenter, transform.rotation, Vector3.one);
    entranceSource.area = NavMesh.GetAreaFromName("StationEnd");
    entranceSource.transform = entranceMatrix;
    entranceSource.shape = NavMeshBuildSourceShape.ModifierBox;
    entranceSource.size = new Vector3(2.5f, 1f, 2.5f);
    sources.Add(entranceSource);

    return sources;
  }

  private Vector3 getNavigationCenter()
  {
    // The midpoint of the station: for a length of 4, two units behind the ride.
    return transform.position - transform.forward * (stationLength / 2f);
  }

  public float getDuration()
  {
    return durationSettings.duration;
  }

  void onDurationChanged(int newDuration)
  {
    duration = newDuration;
  }

  public override List<RectTransform> getSettingsUIPanels()
  {
    var panelList = base.getSettingsUIPanels();

    // The colors panel goes first in the list and the boat settings panel last.
    panelList.Insert(0, Instantiate(ScriptableSingleton<UIAssetManager>.Instance.boatRideColorsSettingsPanelGO));
    panelList.Add(Instantiate(ScriptableSingleton<UIAssetManager>.Instance.boatRideBoatSettingsPanelGO));

    return panelList;
  }

  public override void addHappyBots()
  {
    foreach (var boat in boats)
    {
      foreach (var seat in boat.seats)
      {
        seat.addHappyBot();
      }
    }
  }

  public override void removeHappyBots()
  {
    foreach (var boat in boats)
    {
      foreach (var seat in boat.seats)
      {
        seat.removeHappyBot();
      }
    }
  }

  /// <summary>
  /// Explicit implementations give both tile listener interfaces access to the ride's gameObject.
  /// </summary>
  GameObject ITileListenerTerraformingChange.gameObject { get { return gameObject; } }
  GameObject ITileListenerObjectChanged.gameObject { get { return gameObject; } }
}
