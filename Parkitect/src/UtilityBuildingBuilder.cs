/*
 * Placement builder for utility buildings. It keeps the current ghost as a UtilityBuilding and
 * draws per-tile blueprint sprites and grid projectors plus an entrance or no-build marker. It
 * snaps the cursor position to the tile grid and terrain. On build it instantiates the building,
 * then opens the transport system builder at the connector height for depots and trash chutes.
 * Dust, shake, shock and sounds after placement are derived from the building's tile footprint.
 */
using Parkitect.UI;
using UnityEngine;

public class UtilityBuildingBuilder : Builder
{
    public GameObject blueprintSpriteGO;
    public GameObject blueprintNoBuildSpriteGO;
    public GameObject buildIndicatorGO;
    public GameObject buildIndicator4WayGO;
    public GameObject noBuildIndicatorGO;

    private UtilityBuilding utilityBuilding;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Overrides the base builder's acceleration and drag values each time the component is
        // enabled.
        this.acceleration = 0.04f;
        this.drag = 0.45f;
    }

    protected override Vector3 getAutoRotation()
    {
        return Vector3.zero;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);

        // Every indicator and snapping method below reads this field, so it must hold the current
        // ghost before they run; a ghost that is not a UtilityBuilding leaves it null.
        this.utilityBuilding = buildableObjectInstance as UtilityBuilding;
    }

    void instantiateBuildIndicatorBlueprints(GameObject bluePrintSprite)
    {
        this.buildIndicator = new GameObject("BuildIndicator");
        for (int x = 0; x < this.utilityBuilding.xSize; x++)
        {
            for (int z = 0; z < this.utilityBuilding.zSize; z++)
            {
                var tilePos = this.utilityBuilding.getTilePos(x, z);
                var spriteGO = GameObject.Instantiate(bluePrintSprite);
                spriteGO.transform.parent = this.buildIndicator.transform;
                // Tile positions are world points, converted into the ghost's local space so the
                // sprites follow the footprint; projectors sit one unit higher.
                spriteGO.transform.localPosition = this.utilityBuilding.transform.InverseTransformPoint(tilePos);

                var celProjectorGO = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
                celProjectorGO.transform.parent = this.buildIndicator.transform;
                celProjectorGO.transform.localPosition = this.utilityBuilding.transform.InverseTransformPoint(tilePos + new Vector3(0f, 1f, 0f));
            }
        }

        var buildAreaIndicator = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.buildAreaIndicatorGO);
        buildAreaIndicator.transform.parent = this.buildIndicator.transform;
        buildAreaIndicator.transform.localPosition = Vector3.zero;
        // The area outline covers the full xSize by zSize footprint.
        buildAreaIndicator.setSize(this.utilityBuilding.xSize, this.utilityBuilding.zSize);
    }

    protected override void instantiateBuildIndicator()
    {
        this.instantiateBuildIndicatorBlueprints(blueprintSpriteGO);

        var indicatorTypeGo = this.buildIndicatorGO;
        // Trash chutes use the four-way indicator when one is assigned, otherwise the normal one.
        if (this.utilityBuilding is TrashChute && this.buildIndicator4WayGO != null)
            indicatorTypeGo = this.buildIndicator4WayGO;

        var indicatorGO = GameObject.Instantiate(indicatorTypeGo);

        indicatorGO.transform.parent = this.buildIndicator.transform;

        if (this.utilityBuilding.hasEntrance && !(this.utilityBuilding is TrashChute))
        {
            var tilePos = this.utilityBuilding.getTilePos(this.utilityBuilding.entranceX, this.utilityBuilding.entranceZ);
            indicatorGO.transform.forward = this.utilityBuilding.transform.InverseTransformDirection(this.utilityBuilding.getEntranceForward());
            // Points the marker along the entrance direction in ghost-local terms and moves it
            // half a unit out from the entrance tile center.
            indicatorGO.transform.localPosition =
                this.utilityBuilding.transform.InverseTransformPoint(tilePos) + indicatorGO.transform.forward * 0.5f;
        }
    }

    protected override void instantiateNoBuildIndicator()
    {
        this.instantiateBuildIndicatorBlueprints(blueprintNoBuildSpriteGO);

        var noBuildGO = GameObject.Instantiate(noBuildIndicatorGO);

        noBuildGO.transform.parent = this.buildIndicator.transform;
        noBuildGO.transform.position = Vector3.zero;
        // Scales by the shorter side, so a 2 by 3 building gets a marker twice the prefab size.
        noBuildGO.transform.localScale *= Mathf.Min(this.utilityBuilding.xSize, this.utilityBuilding.zSize);
    }

    protected override System.Collections.Generic.IEnumerable<BuildableObject> build(Vector3 position)
    {
        var utilityBuildingInstance = GameObject.Instantiate(this.builtObjectGO) as UtilityBuilding;

        utilityBuildingInstance.transform.position = position;
        utilityBuildingInstance.transform.forward = this.forward;
        // Position and forward are set before Initialize, so it runs with the final pose.
        utilityBuildingInstance.Initialize();

        TransportSystemConnector connector = null;
        if (utilityBuildingInstance is Depot)
        {
            connector = (utilityBuildingInstance as Depot).transportSystemConnector;
        }
        else if (utilityBuildingInstance is TrashChute)
        {
            connector = (utilityBuildingInstance as TrashChute).transportSystemConnector;
        }

        // Depots and trash chutes with a connector open the builder window on its transport system
        // tab and lock the ghost height to the connector tile's y.
        if (connector != null)
        {
            var uiWindowsController = UIWindowsController.Instance
                .spawnWindowFromPrefab<UtilityBuildingBuilderWindow>(ScriptableSingleton<UIAssetManager>.Instance.utilityBuildingBuilderWindowGO);
            uiWindowsController.windowFrame.unMinimize(true);
            uiWindowsController.windowFrame.openTabByTag(UITabSettings.TabTag.TRANSPORT_SYSTEM_BUILDER);

            var builder = uiWindowsController.GetComponentInChildren<TransportSystemBuilder>(true);
            builder.setFixedGhostHeight(connector.tilePosition.y);
        }

        yield return utilityBuildingInstance;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        var xSize = utilityBuilding.getXSizeReal(this.forward);
        var zSize = utilityBuilding.getZSizeReal(this.forward);

        // Integer division makes the shift 0.5 for odd sizes and 0 for even ones: size 3 gives 1.5
        // - 1, size 2 gives 1 - 1. Odd footprints thus center on a tile, even ones on a grid line.
        float shiftX = (xSize) / 2f - (xSize / 2);
        float shiftZ = (zSize) / 2f - (zSize / 2);

        position = new Vector3
        (
            Mathf.FloorToInt(position.x + 0.0001f) + shiftX,
            this.getRoundedHeight(position.y),
            Mathf.FloorToInt(position.z + 0.0001f) + shiftZ
        );

        // if there is no height change, but the cursor is on terrain, set the position height to the height of the terrain
        if (!this.changeHeight && !this.useFixedGhostHeight && this.currentMousePositionInfo.hitLayerMask == LayerMasks.TERRAIN)
        {
            // Raises y to the highest terrain height under any footprint tile; tiles without
            // terrain are skipped.
            for (int x = 0; x < xSize; x++)
            {
                for (int z = 0; z < zSize; z++)
                {
                    var tilePos = this.utilityBuilding.getTilePos(x, z, this.utilityBuilding.getXSizeReal(this.transform.forward), this.utilityBuilding.getZSizeReal(this.transform.forward), position);
                    LandPatch terrain = this.gameController.park.getTerrain(tilePos);
                    if (terrain != null)
                        position.y = Mathf.Max(position.y, terrain.getHighestHeight());
                }
            }
        }

        return position;
    }

    protected override void spawnDust(BuildableObject builtObjectInstance, UnityEngine.Vector3 position)
    {
        var utilityBuilding = builtObjectInstance as UtilityBuilding;

        // Puffs spawn at every edge tile pointing outward, 2 × (xSize + zSize) in total; corner
        // tiles get two, and a 1 by 1 building gets four from its only tile.
        for (int x = 0; x < utilityBuilding.xSize; x++)
        {
            spawnDustAt(utilityBuilding, x, 0, builtObjectInstance.transform.TransformDirection(Vector3.back));
            spawnDustAt(utilityBuilding, x, utilityBuilding.zSize - 1, builtObjectInstance.transform.TransformDirection(Vector3.forward));
        }
        for (int z = 0; z < utilityBuilding.zSize; z++)
        {
            spawnDustAt(utilityBuilding, 0, z, builtObjectInstance.transform.TransformDirection(Vector3.left));
            spawnDustAt(utilityBuilding, utilityBuilding.xSize - 1, z, builtObjectInstance.transform.TransformDirection(Vector3.right));
        }
    }

    private void spawnDustAt(UtilityBuilding utilityBuildingInstance, int x, int z, Vector3 direction)
    {
        var tilePos = utilityBuildingInstance.getTilePos(x, z);

        var particlesGO = GameObject.Instantiate(this.plopParticlesGO);
        // Half a unit out from the tile center along the given direction.
        particlesGO.transform.position = tilePos + direction / 2f;
        particlesGO.transform.forward = direction;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        var utilityBuilding = builtObjectInstance as UtilityBuilding;
        // 0.005 per tile, so a 4 by 4 building gives 0.08.
        return utilityBuilding.xSize * utilityBuilding.zSize  * 0.005f;
    }

    protected override float getShockAmount(BuildableObject builtObjectInstance)
    {
        var utilityBuilding = builtObjectInstance as UtilityBuilding;
        // Integer division by 20, at least 1: 16 tiles gives 0, raised to 1, and 40 tiles gives 2.
        return Mathf.Max(1, utilityBuilding.xSize * utilityBuilding.zSize / 20);
    }

    protected override void playSpawnSound(BuildableObject builtObject)
    {
        // Plays both the building's own spawn sound and the builder's default one.
        builtObject.spawnSound.play2D(-1);
        this.defaultSpawnSound.play2D(-1);
    }
}
