/*
 * Runs an abstract ride that fills a rectangular grid of tiles and takes guests through a seated
 * cycle. Initialize sets the duration, the light colors and the first station controller. It then
 * spawns one platform tile for each grid cell that has terrain and, outside preview, adds one
 * visibility-grid listener per tile that feeds the decoration score. Entrance or exit changes pick
 * the waypoints nearest each, and the path methods route guests between those waypoints and the
 * seats. Subclasses drive the cycle through tick and the virtual hooks, and a 90 degree turn swaps
 * the x and z extents used by every tile-position calculation.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Waypoints))]
[SerializedRotation]
[SerializedPosition]
public abstract class FlatRide : Attraction {
	/// <summary>
	/// Filled in Awake from child components; restraintsOpened and restraintsClosed both return
	/// true when there are none.
	/// </summary>
	protected RestraintController[] restraintControllers;
	public FlatRideEntranceExitBuilder entranceExitBuilderGO;
	/// <summary>
	/// Starts with one default configuration, which initializeSeats applies to the seats.
	/// </summary>
	public AttractionSeatConfiguration[] seatConfigurations = new AttractionSeatConfiguration[] { new AttractionSeatConfiguration() };
	/// <summary>
	/// Serialized but left out of blueprints; initializeSeats may replace it with SeatsRabbitHole,
	/// and letGuestsOut checks for that type to pace unloading.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	[DontInstantiateNewWhenDeserializing]
	protected Seats seats = new Seats();
	/// <summary>
	/// Changed only through setDisableFences, which asks each platform tile to respawn its fences.
	/// </summary>
	[Serialized]
	public bool disableFences { get; private set; }
	/// <summary>
	/// Filled only in preview, where the ride places its own edge fences instead of the platform
	/// tiles doing it.
	/// </summary>
	private List<GameObject> fences = new List<GameObject>();
	[RideFenceStyle]
	public string fenceStyle = "generic";

	/// <summary>
	/// Rebuilt by spawnPlatformTiles, with one tile for each terrain-backed cell; killed together
	/// with the ride.
	/// </summary>
	protected List<FlatRidePlatform> platformTiles = new List<FlatRidePlatform>();
	/// <summary>
	/// Holds one cell per platform tile, and the decoration score is computed over all of them
	/// together.
	/// </summary>
	readonly private List<VisibilityGridCell> visibilityGridTrackers = new List<VisibilityGridCell>();

	/// <summary>
	/// The getters below scale these base ratings by how far the measured duration differs from
	/// approximateRideDuration.
	/// </summary>
	[Range(0f, 1f)]
	public float excitementRating;
	[Range(0f, 1f)]
	public float intensityRating;
	[Range(0f, 1f)]
	public float nauseaRating;
	
	/// <summary>
	/// Footprint in tiles for the unrotated ride; getXSizeReal and getZSizeReal swap them when the
	/// ride faces sideways.
	/// </summary>
	public int xSize = 0;
	public int zSize = 0;

	/// <summary>
	/// Sets the starting duration of a newly placed ride and is the reference for the duration
	/// rating multiplier.
	/// </summary>
	public float approximateRideDuration;

	/// <summary>
	/// Copy of the LightSequence custom colors, kept apart from the sequencer's own array.
	/// </summary>
	[Serialized]
	public Color[] lightColors { get; private set; }
	[Serialized]
	public bool disableLights { get; private set; }

	public CaldavoEvent startSound;
	public CaldavoEvent stopSound;
	public CaldavoEvent runloopSound;

	/// <summary>
	/// Seconds left before letGuestsOut may release the next guest from rabbit-hole seats.
	/// </summary>
	float letGuestOutDelay = 0;

	private object __debugCurrentStateValue;

	public abstract void tick(StationController stationController);

	/// <summary>
	/// Builds the seats from child transforms and caches the restraints so both exist before
	/// Initialize and the ride cycle use them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		initializeSeats();
		restraintControllers = GetComponentsInChildren<RestraintController>();
	}

	override protected void Reset()
	{
		base.Reset();
		despawnSound = new CaldavoEvent() { mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideDestroy.mObject };
		startSound = new CaldavoEvent() { mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideStart.mObject };
		stopSound = new CaldavoEvent() { mObject = ScriptableSingleton<SoundAssetManager>.Instance.rideStop.mObject };
		// New rides collide with build volumes and terrain.
		collidesWith = BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Terrain;
		// remove BreakReason.ON_FIRE from default break reasons
		possibleBreakReasons &= ~BreakReason.ON_FIRE;
		categoryTag = "Attractions/Thrill Rides";
		isStatic = false;
	}

	public override Builder instantiateBuilder()
	{
		// Every flat ride uses the same builder prefab, bound to this ride instance.
		Builder builder = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.flatRideBuilderGO);
		builder.setBuiltObject(this);
		return builder;
	}

	override public void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

		// Platform tiles are separate objects, so their own dependents are gathered too.
		foreach (FlatRidePlatform tile in platformTiles)
		{
			tile.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		}
	}

	public void initializeSeats()
	{
		// The search includes inactive children; the seat collection is swapped before initialize
		// so it reads seats in the rabbit-hole way.
		if (this.gameObject.GetComponentInChildren<RabbitHole>(true) != null)
		{
			seats = new SeatsRabbitHole();
		}

		seats.initialize(transform, true);
		seats.applySeatConfigurations(seatConfigurations);
	}

	public override StationController getNewStationControllerInstance()
	{
		return new FlatRideStationController();
	}

	override public Builder getNewEntranceBuilderInstance()
	{
		// Entrance and exit builders come from one prefab; the flatRide reference tells the
		// builder which ride it attaches to.
		FlatRideEntranceExitBuilder builder = Object.Instantiate(entranceExitBuilderGO);
		builder.setBuiltObject(entranceGO);
		builder.flatRide = this;

		return builder;
	}

	override public Builder getNewExitBuilderInstance()
	{
		FlatRideEntranceExitBuilder builder = Object.Instantiate(entranceExitBuilderGO);
		builder.setBuiltObject(exitGO);
		builder.flatRide = this;

		return builder;
	}

	override public List<RectTransform> getSettingsUIPanels()
	{
		List<RectTransform> uiPanelsList = base.getSettingsUIPanels();
		// Inserted at index 0, so the color panel comes before the base panels.
		uiPanelsList.Insert(0, Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.flatRideColorSettingsPanelGO));

		return uiPanelsList;
	}

	public override void Initialize()
	{
		base.Initialize();

		LightSequence lightSequence = GetComponent<LightSequence>();

		// For a new ride the duration starts at the designed estimate. Cloning the colors means
		// later edits change only this ride's array, because Color is a value type.
		if (!isDeserialized)
		{
			duration = approximateRideDuration;

			if (lightSequence != null)
			{
				lightColors = (Color[])lightSequence.customColors.Clone();
			}
		}
		else if (lightSequence != null)
		{
			// Saved colors are kept unless their count no longer matches the sequence; in that
			// case they reset to the sequence defaults before being pushed to the sequencers.
			if (lightColors == null || lightColors.Length != lightSequence.customColors.Length)
			{
				lightColors = (Color[])lightSequence.customColors.Clone();
			}

			setLightColors(lightColors);
		}

		// Deserialized rides already bring their station controllers from the save, and previews
		// need none.
		if (!isDeserialized && !isPreview)
		{
			addNewStationControllers();
		}

		// Waypoints is a required component, so the first station always gets one here.
		if(!isPreview)
			(stationControllers[0] as FlatRideStationController).waypoints = GetComponent<Waypoints>();

		// Tiles must exist before the decoration trackers, which create one cell per tile.
		spawnPlatformTiles();
		spawnDecorators();
		if (!isPreview)
			spawnDecoScoreTrackers();
	}

	protected virtual void addNewStationControllers()
	{
		addStationController(getNewStationControllerInstance());
	}

	private void spawnDecoScoreTrackers()
	{
		for (int i = 0; i < platformTiles.Count; i++)
		{
			// Moves the cell to the tile's center and lifts it; for example, tile (3,0,5) gives
			// cell (3.5,0.75,5.5).
			var offset = new Vector3(0.5f, 0.75f, 0.5f);
			var pos = (Vector3)platformTiles[i].tilePosition;

			var cell = new VisibilityGridCell(pos + offset); 
			lock (visibilityGridTrackers)
			{
				visibilityGridTrackers.Add(cell);
			}
			gameController.park.visibilityGrid.addScoreChangedListener(cell, onDecoScoreChanged);
		}
	}

	private void removeDecoScoreTrackers()
	{
		for (int i = 0; i < visibilityGridTrackers.Count; i++)
		{
			gameController.park.visibilityGrid.removeScoreChangedListener(visibilityGridTrackers[i], onDecoScoreChanged);
		}
	}

	/// <summary>
	/// Whichever cell changed, the score is recomputed over all tracked cells of this ride.
	/// </summary>
	private void onDecoScoreChanged(VisibilityGridCell cell)
	{
		decoAttractionScore = gameController.park.visibilityGrid.getScore(visibilityGridTrackers);
	}

	override protected void onKill()
	{
		// Listeners are removed before the tiles are killed, matching the non-preview case in
		// which they were added.
		base.onKill();

		if (!isPreview)
			removeDecoScoreTrackers();

		foreach (FlatRidePlatform platformTile in platformTiles)
		{
			platformTile.Kill();
		}
	}

	virtual protected void spawnDecorators()
	{
		spawnFences();
	}

	/// <summary>
	/// Existing tiles are killed and cleared first, so calling this again rebuilds instead of
	/// duplicating. Cells with no terrain are skipped, so there can be fewer tiles than
	/// xSize*zSize. Previews spawn no tiles.
	/// </summary>
	protected virtual void spawnPlatformTiles()
	{
		if (isPreview)
			return;

		foreach (FlatRidePlatform platformTile in platformTiles)
		{
			platformTile.Kill();
		}
		
		platformTiles.Clear();
		int maxX = getXSizeReal();
		int maxZ = getZSizeReal();
		for (int x = 0; x < maxX; x++)
		{
			for (int z = 0; z < maxZ; z++)
			{
				Vector3 pos = getTilePos(x, z);

				LandPatch landPatch = gameController.park.getTerrain(pos);
				if (landPatch == null)
					continue;

				FlatRidePlatform tile = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<FlatRidePlatform>(Prefabs.FlatRidePlatform);
				tile.transform.parent = transform;
				tile.transform.position = pos;

				tile.attraction = this;
				// Every tile is bound to the first station controller.
				tile.stationController = stationControllers[0];

				tile.Initialize();

				platformTiles.Add(tile);
			}
		}
	}

	/// <summary>
	/// Does nothing until some station has an exit; otherwise each tile copies the style through
	/// mirrorStyle.
	/// </summary>
	public void setPathTilesMaterial()
	{
		Exit exit = null;
		foreach(StationController stationController in stationControllers)
		{
			if(stationController.getExit() != null)
			{
				exit = stationController.getExit();
				break;
			}
		}

		if (exit == null)
			return;

		foreach (FlatRidePlatform platformTile in platformTiles)
		{
			platformTile.mirrorStyle();
		}
	}

	override public float getRealPrice()
	{
		// The base price is split evenly per tile, and each tile is weighted by its terrain
		// multiplier. For example, a base of 1200 on 3x4 tiles gives 100 each; with one tile at
		// 1.5 and the rest at 1, the result is 11*100+150 = 1250.
		float pricePerTile = base.getRealPrice() / (xSize * zSize);

		float price = 0f;
		for (int x = 0; x < getXSizeReal(); x++)
		{
			for (int z = 0; z < getZSizeReal(); z++)
			{
				Vector3 pos = getTilePos(x, z);
				LandPatch landPatch = gameController.park.getTerrain(pos);

				// terrain might have been bulldozed
				float paintPrice = 1f;
				if (landPatch != null)
				{
					// apply extra price for more complex terrain
					paintPrice = landPatch.calculateExtraBuildingCostsMultiplier(pos);
				}

				price += pricePerTile * paintPrice;
			}
		}

		return price;
	}

	override public float calculateRequiredTimeForTransportationBetweenStations(StationController fromStation, StationController toStation)
	{
		// Travel time equals the ride duration, whichever stations are given.
		return duration;
	}

	/// <summary>
	/// For each station, picks the waypoint nearest a point half a unit behind the entrance or exit
	/// center, along that object's forward. The waypoint fields are not cleared first, so with an
	/// empty waypoint list an earlier choice stays, and the warnings fire only when none was ever
	/// set.
	/// </summary>
	private void updateEntranceExitWaypoints()
	{
		foreach (var stationController in stationControllers)
		{
			var flatRideStationController = stationController as FlatRideStationController;
			if (flatRideStationController.waypoints == null)
			{
				Debug.LogWarning("Flat Ride \"" + getReferenceName() + "\" has no waypoints set for a station");
				continue;
			}

			float minDistanceFromEntrance = float.MaxValue;
			float minDistanceFromExit = float.MaxValue;
			foreach (Waypoint waypoint in flatRideStationController.waypoints.waypoints)
			{
				Vector3 waypointPos = waypoint.getWorldPosition(transform);

				if (stationController.getEntrance() != null)
				{
					Vector3 entrancePosition = stationController.getEntrance().centerPosition - stationController.getEntrance().transform.forward * 0.5f;
					float entranceWaypointDistance = Vector3.Distance(waypointPos, entrancePosition);
					if (entranceWaypointDistance < minDistanceFromEntrance)
					{
						minDistanceFromEntrance = entranceWaypointDistance;
						flatRideStationController.entranceWaypoint = waypoint;
					}
				}

				if (stationController.getExit() != null)
				{
					Vector3 exitPosition = stationController.getExit().centerPosition - stationController.getExit().transform.forward * 0.5f;
					float exitWaypointDistance = Vector3.Distance(waypointPos, exitPosition);
					if (exitWaypointDistance < minDistanceFromExit)
					{
						minDistanceFromExit = exitWaypointDistance;
						flatRideStationController.exitWaypoint = waypoint;
					}
				}
			}

			if (stationController.getEntrance() != null && flatRideStationController.entranceWaypoint == null)
			{
				Debug.LogWarning("Flat Ride \"" + getReferenceName() + "\" has no entrance waypoint set for a station");
			}

			if (stationController.getExit() != null && flatRideStationController.exitWaypoint == null)
			{
				Debug.LogWarning("Flat Ride \"" + getReferenceName() + "\" has no exit waypoint set for a station");
			}
		}
	}

	/// <summary>
	/// Each add or remove lets the base update the station first, then recomputes the nearest
	/// waypoints.
	/// </summary>
	override public void onAddEntrance(Entrance entrance)
	{
		base.onAddEntrance(entrance);
		onChangeEntrance();
	}

	override public void onAddExit(Exit exit)
	{
		base.onAddExit(exit);
		onChangeExit();
	}

	override public void onRemoveEntrance(Entrance entrance)
	{
		base.onRemoveEntrance(entrance);
		onChangeEntrance();
	}

	override public void onRemoveExit(Exit exit)
	{
		base.onRemoveExit(exit);
		onChangeExit();
	}

	private void onChangeEntrance()
	{
		updateEntranceExitWaypoints();
	}

	private void onChangeExit()
	{
		updateEntranceExitWaypoints();
	}

	/// <summary>
	/// The new style shows immediately only in preview, because spawnFences returns early
	/// otherwise.
	/// </summary>
	public void setFenceStyle(string fenceStyleIdentifier)
	{
		fenceStyle = fenceStyleIdentifier;
		spawnFences();
	}

	public void setDisableFences(bool disableFences)
	{
		if (this.disableFences == disableFences)
			return;

		this.disableFences = disableFences;
		foreach (FlatRidePlatform platform in platformTiles)
		{
			platform.spawnFences();
		}
	}

	/// <summary>
	/// Destroys the previous fences, then places one along each outer edge of the border tiles, so
	/// corner tiles get two. A 3x2 ride gets 3*2 + 2*2 = 10 fences.
	/// </summary>
	private void spawnFences()
	{
		// fences are currently not saved and taken care of by the platforms when not in preview
		if (!isPreview)
			return;

		foreach (GameObject fence in fences)
		{
			DestroyPart(fence);
		}
		fences.Clear();

		int maxX = getXSizeReal();
		int maxZ = getZSizeReal();

		for (int x = 0; x < maxX; x++)
		{
			spawnFence(x, 0, Vector3.back);
			spawnFence(x, maxZ - 1, Vector3.forward);
		}

		for (int z = 0; z < maxZ; z++)
		{
			spawnFence(0, z, Vector3.left);
			spawnFence(maxX - 1, z, Vector3.right);
		}
	}

	private void spawnFence(int x, int z, Vector3 direction)
	{
		// The style is looked up on every call; an unknown style or one without a prefab places
		// nothing.
		RideFenceStyle fenceStyle = ScriptableSingleton<AssetManager>.Instance.rideFenceStyles.getRideFenceStyle(this.fenceStyle);

		if (fenceStyle == null || fenceStyle.fenceGO == null)
			return;

		Vector3 pos = getTilePos(x, z);
		GameObject fence = Object.Instantiate(fenceStyle.fenceGO);
		// 0.4875 from the tile center puts the fence just inside the half-tile edge at 0.5.
		fence.transform.position = pos + direction * 0.4875f;
		fence.transform.forward = direction;
		fence.transform.parent = transform;

		fences.Add(fence);
	}
	
	/// <summary>
	/// The returned list starts with the point 0.55 out from the exit center, then the point at
	/// 0.25, then the waypoint path from the waypoint nearest the seat to the exit waypoint.
	/// Without a seat only the two exit points remain. The random sideways offsets spread guests
	/// across the exit width.
	/// </summary>
	override public List<Vector3> getPathFromSeatToExit(Seat seat, Exit exit)
	{
		List<Vector3> path;

		// flat rides might not have seats (e.g. toilet)
		if (seat != null)
		{
			var controller = exit.getStationController() as FlatRideStationController;

			Waypoint startWaypoint = controller.waypoints.getClosestWaypointTo(seat.transform.position);
			path = PathfindingWaypoints.Instance.findPath(controller.waypoints, startWaypoint, controller.exitWaypoint);
		}
		else
		{
			path = new List<Vector3>();
		}

		// build path from exit up to waypoint
		Vector3 exitLookingDirection = exit.getPathDirection();
		Vector3 exitPerpendicularDirection = Vector3.Cross(exitLookingDirection, Vector3.up).normalized;
		path.Insert(0, exit.centerPosition + exitLookingDirection * 0.25f + exitPerpendicularDirection * RandomGenerator.Range(-0.1f, 0.1f));
		path.Insert(0, exit.centerPosition + exitLookingDirection * 0.55f + exitPerpendicularDirection * RandomGenerator.Range(-0.15f, 0.15f));

		return path;
	}

	override public List<Vector3> getPathFromEntranceToSeat(Entrance entrance, Seat seat)
	{
		// Runs from the station's entrance waypoint to the waypoint nearest the seat, then appends
		// the entrance center.
		var flatRideStationController = entrance.getStationController() as FlatRideStationController;
		Waypoint endWaypoint = flatRideStationController.waypoints.getClosestWaypointTo(seat.transform.position);
		List<Vector3> path = PathfindingWaypoints.Instance.findPath(flatRideStationController.waypoints, (entrance.getStationController() as FlatRideStationController).entranceWaypoint, endWaypoint);

		// add entrance center position as last pos
		path.Add(entrance.centerPosition);

		return path;
	}

	override public bool canLetMoreGuestsIn()
	{
		// Capacity is limited by the number of seats, on top of the base conditions.
		return base.canLetMoreGuestsIn() && guestsOnRide.Count < seats.Count;
	}
	
	public float getFillAmountPercentage()
	{
		// Fraction of seats taken; with zero seats, float division gives NaN or infinity instead
		// of throwing.
		return (float)guestsOnRide.Count / (float)seats.Count;
	}

	/// <summary>
	/// Cached covered fraction and the park time it was computed at, used by getCoveredPercentage.
	/// </summary>
	private float __coveredPercentageCached;
	private int __coveredPercentageCachedTime;
	/// <summary>
	/// Protection is full underground; otherwise it is the larger of the base value and the share
	/// of covered tiles.
	/// </summary>
	override public float getRainProtection()
	{
		float baseProtection = base.getRainProtection();

		// no need to recalculate it if base protection is 100%
		if (baseProtection >= 1)
			return baseProtection;

		// if its underground, the guests are protected
		if (isUnderground())
			return 1;

		return Mathf.Max(getCoveredPercentage(), baseProtection);
	}

	override public bool canBeStruckByLightning()
	{
		// Only rides above ground with less than 75% of their tiles covered can be struck.
		return !isUnderground() && getCoveredPercentage() < 0.75f;
	}

	private float getCoveredPercentage()
	{
		// Recomputes at most once per 15 units of park time. For example, 4 covered tiles out of 6
		// cache 0.667 until the next refresh.
		if (ParkInfo.ParkTime > __coveredPercentageCachedTime + 15)
		{
			var height = cachedTransform.position.y;
			var coverCount = 0;
			for (int x = 0; x < xSize; x++)
			{
				for (int z = 0; z < zSize; z++)
				{
					var pos = getTilePos(x, z);
					if (gameController.park.hasSolidCover(pos, 15))
					{
						coverCount++;
					}
				}
			}
			__coveredPercentageCached = (float)coverCount / (float)(xSize * zSize);
			__coveredPercentageCachedTime = ParkInfo.ParkTime;
		}

		return __coveredPercentageCached;
	}

	/// <summary>
	/// Returns true only if every tile has terrain whose highest point is above the ride's height;
	/// any missing patch or any tile at or below the ride returns false.
	/// </summary>
	override public bool isUnderground()
	{
		for (int x = 0; x < xSize; x++)
		{
			for (int z = 0; z < zSize; z++)
			{
				Vector3 pos = getTilePos(x, z);
				LandPatch landPatch = gameController.park.getTerrain(pos);
				if(landPatch == null)
					return false;

				float minBuildingPos = landPatch.getHighestHeight();
				if (cachedTransform.position.y >= minBuildingPos)
					return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Returns true if any tile has terrain rising above the ride; tiles without terrain are
	/// skipped.
	/// </summary>
	override public bool needsUndergroundViewEnabled()
	{
		for (int x = 0; x < xSize; x++)
		{
			for (int z = 0; z < zSize; z++)
			{
				Vector3 pos = getTilePos(x, z);
				LandPatch landPatch = gameController.park.getTerrain(pos);
				if (landPatch == null)
					continue;
				
				float minBuildingPos = landPatch.getHighestHeight();

				if (cachedTransform.position.y < minBuildingPos)
					return true;
			}
		}

		return false;
	}

	virtual public bool shouldLetGuestsOut(StationController stationController)
	{
		return true;
	}

	virtual public bool isCycleFinished()
	{
		return true;
	}

	/// <summary>
	/// The start time is recorded only when the previous cycle has finished, so a restart mid-cycle
	/// keeps the original start.
	/// </summary>
	public override void onStartRide()
	{
		base.onStartRide();

		if (isCycleFinished())
		{
			startedRunningAtTime = Time.time;
		}
	}

	/// <summary>
	/// The measured run time replaces duration, which changes the duration rating multiplier; the
	/// positive start time shows that a start was recorded.
	/// </summary>
	virtual public void onStopRide()
	{
		if (startedRunningAtTime > 0 && isCycleFinished())
		{
			duration = Time.time - startedRunningAtTime;
			statsAreOutdated = false;
			triggerOnStatsChanged();
		}
	}
	
	protected void triggerAccelerateSound()
	{
		triggerAccelerateSound(transform);
	}

	/// <summary>
	/// Plays the run loop at the given transform; previews stay silent.
	/// </summary>
	protected void triggerAccelerateSound(Transform transform)
	{
		if (isPreview)
			return;

		runloopSound.playFlat(transform);
	}
	
	protected void triggerDecelerateSound()
	{
		if (isPreview)
			return;

		runloopSound.stop();
	}

	virtual public void letGuestIn(StationController stationController, Guest guest)
	{
		// getFreeSeat may return null, and then makePersonWalkToSeat logs an error and does
		// nothing.
		Seat freeSeat = seats.getFreeSeat();
		makePersonWalkToSeat(guest, stationController, freeSeat);
	}

	protected void makePersonWalkToSeat(Person person, StationController stationController, Seat seat)
	{
		if (seat == null)
		{
			Debug.LogError("Can't make guest walk to flat ride seat - seat is null. " + getUnlocalizedName());
			return;
		}

		var walkToSeatBehaviour = person.getBehaviour<WalkToSeatBehaviour>();

		walkToSeatBehaviour.StationController = stationController;
		// The seat is reserved before it is handed to the behaviour and the person switches to
		// walking.
		seat.reserve();
		walkToSeatBehaviour.Seat = seat;
		
		person.changeBehaviour(walkToSeatBehaviour);
	}

	/// <summary>
	/// Adds the seatCount of each rabbit hole, including inactive ones, to the number of transforms
	/// whose names start with "Seat".
	/// </summary>
	public override int getSeatCount()
	{
		int seatCount = 0;
		foreach(var rabbitHole in this.gameObject.GetComponentsInChildren<RabbitHole>(true))
		{
			seatCount += rabbitHole.seatCount;
		}

		// load seats if they are normal seat transforms
		var standardSeats = new List<Transform>();
		Utility.recursiveFindTransformsStartingWith("Seat", transform, standardSeats);
		seatCount += standardSeats.Count;
		return seatCount;
	}

	/// <summary>
	/// Returns true once unloading is complete. Rabbit-hole seats release one guest per call and
	/// then wait 1/3 second: with three occupied seats, the first call releases one and returns
	/// false, and later calls count the delay down. Freed seats are skipped after that, until a
	/// call finds nobody left, frees every seat and returns true. Normal seats release everyone in
	/// one call.
	/// </summary>
	virtual public bool letGuestsOut(StationController stationController)
	{
		bool seatsAreRabbitHole = seats is SeatsRabbitHole;

		// give the guests the chance to actually get off the ride
		if (seatsAreRabbitHole && letGuestOutDelay > 0)
		{
			letGuestOutDelay -= Time.deltaTime;
			return false;
		}

		foreach (Seat seat in seats)
		{
			if (makePersonOnSeatWalkToExit(seat, stationController))
			{
				if (seatsAreRabbitHole)
				{
					letGuestOutDelay = 1f / 3f;
					return false;
				}
			}
		}

		// free any seats that are still occupied (i.e. being entered)
		foreach (Seat seat in seats)
		{
			seat.beFreed();
		}

		return true;
	}

	protected bool makePersonOnSeatWalkToExit(Seat seat, StationController stationController)
	{
		if (seat.occupiedByPerson == null)
			return false;

		Person person = seat.occupiedByPerson;
		// The seat is freed before the behaviour check, so a person not riding still loses the
		// seat but does not count as released.
		seat.beFreed();
		
		if (person == null || !(person.currentBehaviour is OnAttractionBehaviour))
			return false;

		var walkToAttractionExitBehaviour = person.getBehaviour<WalkToAttractionExitBehaviour>();
		walkToAttractionExitBehaviour.stationController = stationController;
		walkToAttractionExitBehaviour.fromSeat = seat;
		
		person.changeBehaviour(walkToAttractionExitBehaviour);

		return true;
	}

	virtual public bool rideIsReadyForNewGuests()
	{
		return true;
	}

	virtual public bool isReadyToStart()
	{
		return true;
	}

	virtual public bool restraintsOpened()
	{
		// Checks every controller without stopping early; any that is not open makes the result
		// false.
		bool openedCompletely = true;
		foreach (RestraintController controller in restraintControllers)
		{
			if (!controller.isOpen())
				openedCompletely = false;
		}

		return openedCompletely;
	}

	virtual public bool restraintsClosed()
	{
		bool closedCompletely = true;
		foreach (RestraintController controller in restraintControllers)
		{
			if (!controller.isClosed())
				closedCompletely = false;
		}

		return closedCompletely;
	}

	/// <summary>
	/// Counts guests as out once nobody is walking to this station's exit.
	/// </summary>
	virtual public bool guestsAreOut(StationController stationController)
	{
		return !guestsAreWalkingToExit(stationController.getExit());
	}

	virtual public bool shouldLetGuestsIn(StationController stationController)
	{
		return guestsAreOut(stationController);
	}

	public Attraction getAttraction()
	{
		return this;
	}

	public string getDebugInfo()
	{
		string debug = "FlatRide";
		return debug;
	} 

	public override float getExcitementRating()
	{
		// With duration multiplier m, the base is scaled by 1-(1-m)*0.75. For example, 0.8 at
		// m=0.5 gives 0.8*0.625 = 0.5 before the bonus; m=3 gives 2.5 times. The decoration
		// contribution is added after that.
		return excitementRating * (1 - ((1 - getDurationRatingMultiplicator()) * 0.75f)) * getExcitementBonusMultiplier() + maxDecorationContributionExcitement * getDecoResultScore();
	}

	public override float getIntensityRating()
	{
		// Same shape as excitement, with weight 0.5, so duration sways intensity less.
		return intensityRating * (1 - ((1 - getDurationRatingMultiplicator()) * 0.5f));
	}

	public override float getNauseaRating()
	{
		// Weight 0.25 makes nausea the rating least affected by duration.
		return nauseaRating * (1 - ((1 - getDurationRatingMultiplicator()) * 0.25f));
	}

	/// <summary>
	/// Ratio of measured to designed duration, clamped to 0..3; if either is unset it is 1, leaving
	/// the ratings unscaled.
	/// </summary>
	private float getDurationRatingMultiplicator()
	{
		if (approximateRideDuration <= 0 || duration <= 0)
			return 1;

		return Mathf.Clamp(duration / approximateRideDuration, 0, 3);
	}

	public int getXSizeReal()
	{
		return getXSizeReal(cachedTransform.forward);
	}

	public int getXSizeReal(Vector3 forward)
	{
		// A forward vector less than 60 degrees from world forward or back counts as unrotated;
		// otherwise the extents swap. For example, xSize 3 and zSize 2 facing right give real
		// sizes 2 and 3.
		if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
		{
			return zSize;
		}

		return xSize;
	}

	public int getZSizeReal()
	{
		return getZSizeReal(cachedTransform.forward);
	}

	public int getZSizeReal(Vector3 forward)
	{
		if (Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f)
		{
			return xSize;
		}

		return zSize;
	}

	public Vector3 getTilePos(int x, int z)
	{
		return getTilePos(x, z, cachedTransform.position, cachedTransform.forward);
	}

	/// <summary>
	/// Centers the grid on position. A size of 3 gives mid 1 and offset 0, so x runs -1..1; a size
	/// of 4 gives mid 2 and offset 0.5, so x runs -1.5..1.5. Both place tile centers on half units,
	/// and y stays at the ride's height.
	/// </summary>
	public Vector3 getTilePos(int x, int z, Vector3 position, Vector3 forward)
	{
		int xSizeReal = getXSizeReal(forward);
		int zSizeReal = getZSizeReal(forward);

		int xMid = xSizeReal / 2;
		int zMid = zSizeReal / 2;

		float xPartialTileOffset = 0.5f - (xSizeReal / 2f - xSizeReal / 2);
		float zPartialTileOffset = 0.5f - (zSizeReal / 2f - zSizeReal / 2);
		
		return new Vector3(x - xMid + xPartialTileOffset, 0, z - zMid + zPartialTileOffset) + position;
	}

	public Vector3 getBottomLeft(Vector3 position, Vector3 forward)
	{
		return getTilePos(0, 0, position, forward);
	}

	public Vector3 getBottomRight(Vector3 position, Vector3 forward)
	{
		return getTilePos(getXSizeReal(forward) - 1, 0, position, forward);
	}

	public Vector3 getTopLeft(Vector3 position, Vector3 forward)
	{
		return getTilePos(0, getZSizeReal(forward) - 1, position, forward);
	}

	public Vector3 getTopRight(Vector3 position, Vector3 forward)
	{
		return getTilePos(getXSizeReal(forward) - 1, getZSizeReal(forward) - 1, position, forward);
	}

	/// <summary>
	/// These overloads read transform directly instead of cachedTransform.
	/// </summary>
	public Vector3 getBottomLeft()
	{
		return getBottomLeft(transform.position, transform.forward);
	}

	public Vector3 getBottomRight()
	{
		return getBottomRight(transform.position, transform.forward);
	}

	public Vector3 getTopLeft()
	{
		return getTopLeft(transform.position, transform.forward);
	}

	public Vector3 getTopRight()
	{
		return getTopRight(transform.position, transform.forward);
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);

		// Saves at version 4 or earlier get their station controllers replaced with one fresh
		// controller.
		if (context.header.savegameVersion <= 4)
		{
			clearStationControllers();
			addStationController(getNewStationControllerInstance());
		}
	}

	/// <summary>
	/// Adds a happy bot to every seat; removeHappyBots undoes it seat by seat.
	/// </summary>
	public override void addHappyBots()
	{
		foreach (var seat in seats)
		{
			seat.addHappyBot();
		}
	}

	public override void removeHappyBots()
	{
		foreach (var seat in seats)
		{
			seat.removeHappyBot();
		}
	}

	public override CrossedTiles getCrossedTiles()
	{
		var crossedTiles = base.getCrossedTiles();

		// the flat ride might have been deserialized as non-preview, thus it wasn't saved in a preview, thus this overriden will return an empty list.
		// to fix this, we create copies
		for (int x = 0; x < getXSizeReal(); x++)
		{
			for (int z = 0; z < getZSizeReal(); z++)
			{
				if (!crossedTiles.isCrossedLocal(x, z))
				{
					crossedTiles.addCrossedTile(new CrossedTileInfo(x, z));
				}
			}
		}
		// The offsets are the floored bottom-left tile center; for example, (10.5,2,7.5) gives 10,
		// 2 and 7.
		var offset = getBottomLeft();
		crossedTiles.offsetX = Mathf.FloorToInt(offset.x);
		crossedTiles.offsetY = Mathf.FloorToInt(offset.y);
		crossedTiles.offsetZ = Mathf.FloorToInt(offset.z);
		return crossedTiles;
	}

	public override Dictionary<BreakReason, float> getRandomBreakReasonProbabilities()
	{
		// Flat rides add control failure at 0.05 and getting stuck at 0.1 to the base break
		// reasons.
		var baseProbs = base.getRandomBreakReasonProbabilities();
		baseProbs.Add(BreakReason.CONTROL_FAILURE, 0.05f);
		baseProbs.Add(BreakReason.STUCK, 0.1f);
		return baseProbs;
	}

	/// <summary>
	/// Only a real change triggers a refresh of the light effects.
	/// </summary>
	public void setDisableLights(bool disableLights)
	{
		if (this.disableLights == disableLights)
			return;

		this.disableLights = disableLights;

		updateLightEffectsState();
	}

	protected override void updateLightEffectsState()
	{
		base.updateLightEffectsState();

		foreach (var sequencer in GetComponentsBySMB<LightSequence>())
		{
			// Runs after the base refresh; a sequencer stays on only if it was already on and
			// lights are not disabled.
			sequencer.setEnabled(sequencer.getEnabled() && !disableLights);
		}
	}

	/// <summary>
	/// Copies up to the shorter of the two lengths into lightColors, while the sequencers receive
	/// the passed array itself, even when it is null.
	/// </summary>
	public void setLightColors(Color[] newColors)
	{
		if(newColors != null)
		{
			for (int i = 0; i < newColors.Length && i < this.lightColors.Length; i++)
			{
				lightColors[i] = newColors[i];
			}
		}

		foreach (var sequencer in GetComponentsBySMB<LightSequence>())
		{
			sequencer.setCustomColors(newColors);
		}
	}
}
