/*
 * Places a flat ride. The ghost instance received in onNewGhostInstantiated is kept in flatRide,
 * and its footprint size drives the tile indicators, grid snapping, terrain height, dust puffs and
 * camera shake. Because of that, a ghost must have been instantiated before any indicator or
 * position method runs. build creates the real ride at the snapped position with the current
 * forward and opens its info window.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlatRideBuilder : Builder
{
    public GameObject blueprintSpriteGO;
    public GameObject blueprintNoBuildSpriteGO;
    public GameObject noBuildIndicatorGO;

    /// <summary>
    /// The ghost cast to FlatRide. It is null when the ghost is not a FlatRide, and then every size
    /// call below throws.
    /// </summary>
    private FlatRide flatRide;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Adds water to the inherited mask so the cursor can also hit water surfaces.
        this.hitLayerMask = this.hitLayerMask | LayerMasks.WATER;
        this.acceleration = 0.04f;
        this.drag = 0.45f;
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        flatRide = buildableObjectInstance as FlatRide;
    }
    protected override bool usesBlueprintRenderer()
    {
        return true;
    }

    private void instantiateBuildIndicatorBlueprints(GameObject bluePrintSprite)
    {
        buildIndicator = new GameObject("BuildIndicator");
        // Sizes are taken for the fixed Vector3.forward rather than this.forward, so the tiles are
        // laid out for the unrotated footprint around the origin.
        int xSize = flatRide.getXSizeReal(Vector3.forward);
        int zSize = flatRide.getZSizeReal(Vector3.forward);
        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                Vector3 tilePos = flatRide.getTilePos(x, z, Vector3.zero, Vector3.forward);
                GameObject projector = GameObject.Instantiate(bluePrintSprite);
                // buildIndicator was just created at the world origin, so the world position set
                // next equals the tile's local offset.
                projector.transform.parent = buildIndicator.transform;
                projector.transform.position = tilePos;

                GameObject gridProjector = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
                gridProjector.transform.parent = buildIndicator.transform;
                // The grid projector sits one unit above its tile.
                gridProjector.transform.localPosition = tilePos + new Vector3(0, 1, 0);
            }
        }
        BuildAreaIndicator buildAreaIndicator = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.buildAreaIndicatorGO);
        buildAreaIndicator.transform.parent = buildIndicator.transform;
        buildAreaIndicator.transform.localPosition = Vector3.zero;
        // The area outline gets the same unrotated footprint as the tiles.
        buildAreaIndicator.setSize(xSize, zSize);
    }

    protected override void instantiateBuildIndicator()
    {
        instantiateBuildIndicatorBlueprints(blueprintSpriteGO);
        GameObject blueprintQuad = blueprintRenderer.getBlueprintQuadInstance();
        blueprintQuad.transform.parent = buildIndicator.transform;
        blueprintQuad.transform.position = Vector3.zero;
        // Turns the quad 90° about X so that it lies in the horizontal plane.
        blueprintQuad.transform.Rotate(90f, 0f, 0f);
    }

    protected override void instantiateNoBuildIndicator()
    {
        instantiateBuildIndicatorBlueprints(blueprintNoBuildSpriteGO);
        GameObject noBuildInstance = GameObject.Instantiate(noBuildIndicatorGO);
        noBuildInstance.transform.parent = buildIndicator.transform;
        noBuildInstance.transform.position = Vector3.zero;
        // Scales by the shorter side of the footprint, so a 3x5 ride scales the no-build marker by
        // 3.
        noBuildInstance.transform.localScale *= Mathf.Min(flatRide.getXSizeReal(), flatRide.getZSizeReal());
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        // build is an iterator, so nothing is created until the caller enumerates it. It yields
        // exactly one ride.
        FlatRide flatRideInstance = GameObject.Instantiate(builtObjectGO) as FlatRide;
        flatRideInstance.transform.position = position;
        flatRideInstance.transform.forward = this.forward;
        flatRideInstance.Initialize();
        flatRideInstance.onOpenInfoWindow();

        yield return flatRideInstance;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        int xSize = this.flatRide.getXSizeReal(this.forward);
        int zSize = this.flatRide.getZSizeReal(this.forward);
        // diff is the fractional part of half the size: 0.5 for odd sizes and 0 for even ones.
        // Width 3 gives 1.5 - 1 = 0.5, so the ride centre lands on a tile centre. Width 4 gives 0,
        // so it lands on a tile corner.
        float diffx = xSize / 2f - (xSize / 2);
        float diffz = zSize / 2f - (zSize / 2);
        // The 0.0001 keeps a coordinate that is a hair below an integer, such as 4.99995, flooring
        // to 5 instead of 4.
        position = new Vector3(Mathf.FloorToInt(position.x + 0.0001f) + diffx, getRoundedHeight(position.y), Mathf.FloorToInt(position.z + 0.0001f) + diffz);
        // This applies only when the cursor hit terrain and the height is neither being changed
        // nor fixed. The ride is lifted to the highest terrain point under any footprint tile so
        // that no tile ends up below ground. Tiles without terrain are skipped.
        if (!changeHeight && !useFixedGhostHeight && this.currentMousePositionInfo.hitLayerMask == LayerMasks.TERRAIN)
        {
            for (int x = 0; x < xSize; x++)
            {
                for (int z = 0; z < zSize; z++)
                {
                    Vector3 tilePos = this.flatRide.getTilePos(x, z, position, this.forward);
                    LandPatch terrain = this.gameController.park.getTerrain(tilePos);
                    if (terrain != null)
                    {
                        position.y = Mathf.Max(position.y, terrain.getHighestHeight());
                    }
                }
            }
        }
        return position;
    }
    protected override void spawnDust(BuildableObject builtObjectInstance, Vector3 position)
    {
        FlatRide flatRideInstance = builtObjectInstance as FlatRide;
        int xSize = flatRideInstance.getXSizeReal();
        int zSize = flatRideInstance.getZSizeReal();

        // Puffs go along all four edges, so a 3x2 ride gets 3*2 + 2*2 = 10. Corner tiles get one
        // puff per outward side, and a one-tile-wide ride gets both opposite puffs on the same
        // tile.
        for (int x = 0; x < xSize; x++)
        {
            spawnDustAt(flatRideInstance, x, 0, Vector3.back);
            spawnDustAt(flatRideInstance, x, zSize - 1, Vector3.forward);
        }

        for (int z = 0; z < zSize; z++)
        {
            spawnDustAt(flatRideInstance, 0, z, Vector3.left);
            spawnDustAt(flatRideInstance, xSize - 1, z, Vector3.right);
        }
    }

    private void spawnDustAt(FlatRide flatRideInstance, int x, int z, Vector3 direction)
    {
        Vector3 vector = flatRideInstance.getTilePos(x, z);
        var dust = GameObject.Instantiate(plopParticlesGO);
        // Each puff is pushed half a tile outward and faces away from the ride.
        dust.transform.position = vector + direction / 2f;
        dust.transform.forward = direction;
    }
    protected override Vector3 getAutoRotation()
    {
        // Keeps the current forward, so the ride does not auto-rotate.
        return forward;
    }

    protected override float getShakeAmount(BuildableObject builtObjectInstance)
    {
        FlatRide flatRideInstance = builtObjectInstance as FlatRide;
        // Shake grows linearly with area: a 4x4 ride gives 16 * 0.005 = 0.08.
        return flatRideInstance.getXSizeReal() * flatRideInstance.getZSizeReal() * 0.005f;
    }

    protected override float getShockAmount(BuildableObject builtObjectInstance)
    {
        FlatRide flatRideInstance = builtObjectInstance as FlatRide;
        // Integer division: 4x4 gives 16 / 20 = 0, which is clamped to 1, while 10x10 gives 5.
        return Mathf.Max(1, flatRideInstance.getXSizeReal() * flatRideInstance.getZSizeReal() / 20);
    }
}
