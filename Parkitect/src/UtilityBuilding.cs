using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// A building for the park's staff and logistics (staff room, training room, depot, trash chute, deliveries building,
/// park entrance). It covers xSize by zSize tiles, counted from its front row (z = 0) backwards, and stands on
/// UtilityBuildingPlatform blocks; employees walk in on the entrance tile at entranceX, entranceZ.
/// It costs a monthly maintenance fee.
/// </summary>
[SerializedPosition]
[SerializedRotation]
public class UtilityBuilding : BuildableObject, ICustomizableName, IBuildingMaintenance, IVisibilityGridEntry
{
    public int xSize = 1;
    public int zSize = 1;

    public bool hasEntrance = true;
    public int entranceX = 0;
    public int entranceZ = 0;

    public string description;

    [SerializeField]
    private float maintenanceCost;

    [Serialized]
    private BuildingMaintenancePaymentProcessor maintenancePaymentProcessor;

    [Serialized]
    private string customizedName;

    public event EventHandlers.OnCustomizedNameChangedHandler OnCustomizedNameChanged;

    protected List<UtilityBuildingPlatform> platformTiles = new List<UtilityBuildingPlatform>();

    /// <summary>
    /// The platform tile employees enter the building on, if it has one.
    /// </summary>
    public UtilityBuildingPlatform entrance { get; private set; }

    protected InfoPip activeInfoPip;
    protected InfoPip noPathConnectionInfoPip;

    public override void Initialize()
    {
        base.Initialize();

        // Preview ghosts get no platforms, park registration or maintenance.
        if (!isPreview)
        {
            spawnPlatformTiles();

            gameController.park.addUtilityBuilding(this);
            gameController.park.visibilityGrid.add(this);

            // A processor restored from a save is kept; only a freshly built building gets a new
            // one. The back reference is set again either way.
            if (maintenancePaymentProcessor == null)
            {
                maintenancePaymentProcessor = new BuildingMaintenancePaymentProcessor();
            }

            maintenancePaymentProcessor.building = this;
            maintenancePaymentProcessor.initialize();

            // Remapping runs after the tiles exist, so the new entrance is part of the map.
            ConnectivityMapper.Instance.triggerRemapping();
        }
    }

    public override void eventStart()
    {
        base.eventStart();

        updatePipState();
    }

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();

        // the blocks it carries (a transport system connector, a deliveries pad) follow the preview
        foreach (BuildableObject child in GetComponentsInChildren<BuildableObject>())
        {
            if (child != this)
            {
                child.onPositionedForPreview();
            }
        }
    }

    #region Tiles

    public int getXSizeReal()
    {
        return getXSizeReal(transform.forward);
    }

    public int getXSizeReal(Vector3 forward)
    {
        // A facing mostly along world x (|dot| < 0.5) swaps the sides. A 3 by 2 building turned 90
        // degrees covers 2 tiles along world x and 3 along world z.
        return Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f ? zSize : xSize;
    }

    public int getZSizeReal()
    {
        return getZSizeReal(transform.forward);
    }

    public int getZSizeReal(Vector3 forward)
    {
        return Mathf.Abs(Vector3.Dot(forward, Vector3.forward)) < 0.5f ? xSize : zSize;
    }

    /// <summary>
    /// The center of tile x, z of the building in the world; x counts from left to right, z from the front row backwards.
    /// </summary>
    public Vector3 getTilePos(int x, int z)
    {
        float right = x + 0.5f - xSize / 2f;
        float back = z + 0.5f - zSize / 2f;

        return transform.position + transform.right * right - transform.forward * back;
    }

    /// <summary>
    /// The direction employees leave the building in from the entrance tile: out of the side of the building it lies on.
    /// </summary>
    public Vector3 getEntranceForward()
    {
        // The order of the checks settles corner tiles: a front-row corner faces forward, and a
        // back-row corner faces back, before the left and right sides are tried. A building one
        // row deep always gets forward.
        if (entranceZ <= 0)
        {
            return transform.forward;
        }
        if (entranceZ >= zSize - 1)
        {
            return -transform.forward;
        }
        if (entranceX <= 0)
        {
            return -transform.right;
        }

        return transform.right;
    }

    /// <summary>
    /// Spawns the platform blocks the building stands on: one on each tile, the entrance tile walkable towards the outside.
    /// </summary>
    protected virtual void spawnPlatformTiles()
    {
        // Old tiles are killed first, so respawning never stacks a second set of platforms.
        foreach (UtilityBuildingPlatform tile in platformTiles)
        {
            tile.Kill();
        }

        platformTiles.Clear();

        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                if (hasEntrance && x == entranceX && z == entranceZ)
                {
                    // The entrance tile is turned to face out of the building, so walking FORWARD
                    // on it leads outside.
                    spawnPlatformTile(x, z, Block.WalkableFlagType.FORWARD);
                }
                else
                {
                    spawnPlatformTile(x, z);
                }
            }
        }
    }

    protected UtilityBuildingPlatform spawnPlatformTile(int x, int z, Block.WalkableFlagType walkableFlag = Block.WalkableFlagType.NOT_WALKABLE)
    {
        // The entrance test is repeated here instead of read from walkableFlag, so entrance is set
        // only for the real entrance tile.
        bool isEntrance = hasEntrance && x == entranceX && z == entranceZ;

        UtilityBuildingPlatform tile = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<UtilityBuildingPlatform>(Prefabs.UtilityBuildingPlatform);
        tile.transform.position = getTilePos(x, z);
        tile.transform.forward = isEntrance ? getEntranceForward() : transform.forward;
        // Parenting comes after the world position and facing are set, so the tile keeps them.
        tile.transform.parent = transform;
        tile.walkableFlag = walkableFlag;
        tile.utilityBuilding = this;
        // Initialize runs last, so the tile already knows its flag and its building.
        tile.Initialize();

        platformTiles.Add(tile);

        if (isEntrance)
        {
            entrance = tile;
        }

        return tile;
    }

    public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
    {
        base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

        foreach (UtilityBuildingPlatform tile in platformTiles)
        {
            tile.retrieveObjectsBelongingToThis(objectsBelongingToThis);
        }
    }

    #endregion

    #region Info pips

    /// <summary>
    /// Called by the entrance tile when its connections to paths changed.
    /// </summary>
    public void onEntranceConnectivityChanged()
    {
        updatePipState();
    }

    /// <summary>
    /// Any connected neighbour that is a Path counts.
    /// </summary>
    private bool isEntranceConnectedToPath()
    {
        if (entrance == null)
        {
            return false;
        }

        foreach (BlockNeighbour neighbour in entrance.getConnected())
        {
            if (neighbour.block is Path)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows a pip above the building while employees can't walk in because its entrance isn't connected to a path.
    /// </summary>
    protected virtual void updatePipState()
    {
        // Without an entrance tile there is no path to check, which also covers a killed building.
        if (isPreview || !hasEntrance || entrance == null)
        {
            return;
        }

        bool needsPip = !isEntranceConnectedToPath();
        // Only one pip is shown at a time. Clearing the no-path pip frees activeInfoPip only if
        // that pip was the one showing; showing it replaces any other active pip.
        if (!needsPip && noPathConnectionInfoPip != null)
        {
            if (activeInfoPip == noPathConnectionInfoPip)
            {
                activeInfoPip = null;
            }

            noPathConnectionInfoPip.Kill();
            noPathConnectionInfoPip = null;
        }
        else if (needsPip && noPathConnectionInfoPip == null)
        {
            if (activeInfoPip != null)
            {
                activeInfoPip.Kill();
            }

            noPathConnectionInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoPath);
            noPathConnectionInfoPip.target = entrance.transform;
            noPathConnectionInfoPip.OnClicked += onOpenInfoWindow;
            activeInfoPip = noPathConnectionInfoPip;
        }
    }

    #endregion

    #region Info window

    public virtual RectTransform[] getStatsUIPanels()
    {
        return new RectTransform[]
        {
            Instantiate(ScriptableSingleton<UIAssetManager>.Instance.utilityBuildingStatsPanelGO),
            Instantiate(ScriptableSingleton<UIAssetManager>.Instance.utilityBuildingFinancePanelGO)
        };
    }

    public virtual string getAdditionalStatsString()
    {
        return string.Empty;
    }

    public void setCustomizedName(string customizedName)
    {
        this.customizedName = customizedName;

        if (OnCustomizedNameChanged != null)
        {
            OnCustomizedNameChanged();
        }
    }

    public string getCustomizedName()
    {
        // Only null falls back to the default name; an empty custom name is kept.
        return customizedName ?? getName();
    }

    #endregion

    #region Maintenance

    public float getMaintenanceCost()
    {
        return maintenanceCost;
    }

    public void onMaintenancePaid(float amount)
    {
        // the park's monthly transactions already hold the payment; utility buildings keep no finances of their own
    }

    #endregion

    public override Builder instantiateBuilder()
    {
        Builder builder = Instantiate(ScriptableSingleton<AssetManager>.Instance.utilityBuildingBuilderGO);
        builder.setBuiltObject(this);
        return builder;
    }

    protected override void onKill()
    {
        base.onKill();

        foreach (UtilityBuildingPlatform tile in platformTiles)
        {
            tile.Kill();
        }

        platformTiles.Clear();
        // Cleared so later pip updates return early.
        entrance = null;

        if (maintenancePaymentProcessor != null)
        {
            maintenancePaymentProcessor.kill();
        }

        if (noPathConnectionInfoPip != null)
        {
            noPathConnectionInfoPip.Kill();
            noPathConnectionInfoPip = null;
        }

        // Unregistering mirrors Initialize, which registers only non-preview buildings.
        if (!isPreview)
        {
            gameController.park.removeUtilityBuilding(this);
            gameController.park.visibilityGrid.remove(this);
            ConnectivityMapper.Instance.triggerRemapping();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // onKill already kills and clears the pip; this covers a building destroyed without being
        // killed.
        if (noPathConnectionInfoPip != null)
        {
            Destroy(noPathConnectionInfoPip.gameObject);
        }
    }

    // VISIBILITY GRID
    public VisibilityGridEntryData visibilityGridData { get; set; }

    public virtual VoxelizeInstruction getVoxelizeInstruction()
    {
        return new VoxelizeInstruction
        {
            flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
            obj = this,
            localToWorldMatrix = transform.localToWorldMatrix
        };
    }

    public virtual VisualScoreInfo getVisualScore()
    {
        return new VisualScoreInfo(0.05f);
    }
}
