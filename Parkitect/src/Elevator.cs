/*
 * Moves a car between a bottom station (index 0) and a top station (index 1) of a tower whose
 * height can change. Each start reverses the direction. tick, which runs only for the bottom
 * station, accelerates the car, caps its speed by the distance left and clamps it at height 0 or
 * getHeight() - 1. shouldLetGuestsIn and shouldLetGuestsOut compare the station against the one
 * the car departed from. The building code keeps the top station's waypoints, platform tiles,
 * entrance and exit in line with the tower height and the surrounding terrain.
 */
using UnityEngine;

public class Elevator : TowerRide, ITerraformListener
{
	public Waypoints topStationWaypoints;

	/// <summary>
	/// Speed magnitude only; the direction is applied separately through currentDirection.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float currentSpeed;

	/// <summary>
	/// Car height above the base, kept within 0 to getHeight() - 1 and written to the car's local
	/// position each tick.
	/// </summary>
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float currentHeight;

	/// <summary>
	/// Section used instead of the normal one wherever terrain rises above it.
	/// </summary>
	[SerializeField]
	private GameObject undergroundSectionGO;

	private const float targetSpeed = 5.555556f;

	private const float acceleration = 1.388889f;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private int currentDirection = -1;

	public override void Initialize()
	{
		base.Initialize();
		// Previews skip wiring the top station to its waypoints.
		if (!isPreview)
		{
			(this.stationControllers[1] as FlatRideStationController).waypoints = this.topStationWaypoints;
		}
	}

	public override void onStartRide()
	{
		base.onStartRide();
		currentDirection *= -1;
		currentSpeed = 0f;
		triggerAccelerateSound(car.transform);
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
		{
			return;
		}
		// Motion runs only when the bottom station ticks, so the car moves once per frame even
		// though both stations tick; a STUCK breakdown freezes it.
		if (stationController != this.stationControllers[0] || this.triggerIsBroken(Attraction.BreakReason.STUCK))
		{
			return;
		}
		this.currentSpeed += 1.388889f * Time.deltaTime;
		float remainingDistance=0f;
		if (currentDirection > 0)
		{
			// Going up, the distance left is the gap to the top stop; going down, it is the
			// current height.
			remainingDistance=getHeight() - 1f - currentHeight;
		}
		else
		{
			remainingDistance=currentHeight;
		}
		// The cap shrinks near the end: with 1 unit left it is 1 * 2 + 0.34722224 = 2.347, below
		// the top speed of 5.555556, and the added constant keeps it above zero on arrival.
		float maxSpeed = Mathf.Min(5.555556f, remainingDistance * 2f + 0.34722224f);
		this.currentSpeed = Mathf.Clamp(this.currentSpeed, -maxSpeed, maxSpeed);
		// The speed is scaled by a third before it moves the car.
		this.currentHeight += this.currentSpeed * this.currentDirection * 0.33333334f * Time.deltaTime;
		// An overshoot past either end is clamped and the speed zeroed, which shouldLetGuestsOut
		// requires.
		if (currentHeight < 0f)
		{
			currentSpeed = 0f;
			currentHeight = 0f;
			this.triggerDecelerateSound();
		}
		if (currentHeight >= getHeight() - 1f)
		{
			currentSpeed = 0f;
			currentHeight = getHeight() - 1f;
			this.triggerDecelerateSound();
		}
		this.car.localPosition = new Vector3(0f, this.currentHeight, 0f);
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		// The station just left is index 1 when heading down and 0 when heading up; guests leave
		// only at the other station, once the car has stopped at the end it was heading for.
		int previousStationIndex = (this.currentDirection <= 0) ? 1 : 0;
		return currentSpeed <= 0f && stationController != stationControllers[previousStationIndex] && ((this.currentDirection < 0 && this.currentHeight <= 0f) || (this.currentDirection > 0 && this.currentHeight>= this.getHeight() - 1f));
	}

	public override bool shouldLetGuestsIn(StationController stationController)
	{
		// Same mapping: boarding is refused at the station the car last departed from.
		int previousStationIndex = (this.currentDirection > 0) ? 0 : 1;
		return stationController != this.stationControllers[previousStationIndex] && base.shouldLetGuestsIn(stationController);
	}

	public override bool requiresEntrance()
	{
		// Any station without an entrance means one is still required; requiresExit does the same
		// for exits.
		foreach (StationController stationController in stationControllers)
		{
			if (stationController.getEntrance() == null)
			{
				return true;
			}
		}
		return false;
	}

	public override bool requiresExit()
	{
		foreach (StationController stationController in stationControllers)
		{
			if (stationController.getExit() == null)
			{
				return true;
			}
		}
		return false;
	}

	public override bool canBeUsedForTransportation()
	{
		return true;
	}

	public override void setHeight(float height)
	{
		// A height that would put the top stop at or above the park's vertical limit is rejected
		// with an error, and nothing changes.
		if (transform.position.y + height - 1f >= this.gameController.park.ySize)
		{
			ErrorMessageController.showErrorMessage(GlobalStrings.NO_BUILDING_RIGHTS_FOR_LOCATION);
			return;
		}
		base.setHeight(height);
		// The top station moves with the new height, so its existing entrance and exit are
		// removed.
		if (this.stationControllers[1].getEntrance() != null)
		{
			this.stationControllers[1].getEntrance().Kill();
		}
		if (this.stationControllers[1].getExit() != null)
		{
			this.stationControllers[1].getExit().Kill();
		}
	}

	protected override void spawnSections()
	{
		base.spawnSections();
		Vector3 position = transform.position;
		// Top waypoints go to the top stop height, getHeight() - 1 above the base, and the cached
		// transform is re-synced before the platform tiles are rebuilt.
		position.y += getHeight() - 1f;
		topStationWaypoints.transform.position = position;
		this.topStationWaypoints.cachedTransform.syncRead(false);
		this.spawnPlatformTiles();
	}

	protected override GameObject getSectionGO(int sectionIndex, float sectionHeight)
	{
		int xSizeReal = this.getXSizeReal();
		int zSizeReal = this.getZSizeReal();
		for (int i = 0; i < xSizeReal; i++)
		{
			for (int j = 0; j < zSizeReal; j++)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				LandPatch land = this.gameController.park.getTerrain(tilePos);
				if (!(land == null))
				{
					// Any footprint tile whose terrain peaks above the top of this section
					// switches the section to the underground version.
					if (land.getHighestHeight() > transform.position.y + sectionHeight)
					{
						return this.undergroundSectionGO;
					}
				}
			}
		}
		return base.getSectionGO(sectionIndex, sectionHeight);
	}

	public void onTerraformed()
	{
		float highestTerrainHeight = 0f;
		int xSizeReal = this.getXSizeReal();
		int zSizeReal = this.getZSizeReal();
		for (int i = 0; i < xSizeReal; i++)
		{
			for (int j = 0; j < zSizeReal; j++)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				LandPatch terrain = this.gameController.park.getTerrain(tilePos);
				if (!(terrain == null))
				{
					highestTerrainHeight = Mathf.Max(highestTerrainHeight, terrain.getHighestHeight());
				}
			}
		}
		// Sections are respawned only when the highest terrain in the footprint lies between the
		// base and the top of the tower.
		if (highestTerrainHeight > transform.position.y && highestTerrainHeight < transform.position.y + getHeight())
		{
			this.spawnSections();
		}
	}

	protected override void addNewStationControllers()
	{
		base.addNewStationControllers();
		// The top station is added already set to ACTIVE.
		StationController newStationControllerInstance = this.getNewStationControllerInstance();
		newStationControllerInstance.changeState(StationController.State.ACTIVE);
		this.addStationController(newStationControllerInstance);
	}

	protected override void spawnPlatformTiles()
	{
		base.spawnPlatformTiles();
		if (this.isPreview)
		{
			return;
		}
		int xSizeReal = this.getXSizeReal();
		int zSizeReal = this.getZSizeReal();
		for (int i = 0; i < xSizeReal; i++)
		{
			for (int j = 0; j < zSizeReal; j++)
			{
				Vector3 tilePos = this.getTilePos(i, j);
				// Tiles are probed at the top stop height; wherever terrain exists there, an
				// invisible fenced platform bound to the top station is created and recorded in
				// platformTiles.
				tilePos.y += getHeight() - 1f;
				LandPatch terrain = this.gameController.park.getTerrain(tilePos);
				if (!(terrain == null))
				{
					FlatRidePlatform flatRidePlatform = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<FlatRidePlatform>(Prefabs.FlatRidePlatformInvisible);
					flatRidePlatform.transform.parent = base.transform;
					flatRidePlatform.transform.position = tilePos;
					flatRidePlatform.attraction = this;
					flatRidePlatform.hasFences = true;
					flatRidePlatform.stationController = stationControllers[1];
					flatRidePlatform.Initialize();
					platformTiles.Add(flatRidePlatform);
				}
			}
		}
	}
}
