/*
 * Places scenery pieces at the mouse, and stays active after each piece so that several can be
 * placed in a row. Each time a deco is chosen, the builder takes its grid settings and the layers
 * it may be built on. The terrain grid projector is switched with the builder. The deco's flags
 * decide which hit surfaces count. On walls, the piece is pushed off the surface and turned to
 * face along the wall's normal. On a grid, the build position snaps to the grid lines or to the
 * cell centres.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds scenery (Deco). The ghost follows the mouse over the layers the deco can be built on (terrain, other
/// objects' surfaces or water); decos on a grid snap to its lines or cells, decos that stick to walls turn to face
/// away from them. Several pieces can be placed one after the other.
/// </summary>
public class DecoBuilder : Builder
{
    /// <summary>
    /// Taken from the chosen deco in setBuiltObject and used by the projector and snapToGrid.
    /// </summary>
    private float gridSubdivision = 1f;
    private bool snapToGridCenter = true;

    protected Deco deco
    {
        get { return builtObjectGO as Deco; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        onlyBuildOne = false;
        if (deco != null)
        {
            hitLayerMask = deco.buildOnLayerMask;
        }

        updateGridProjector(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // While the game quits, the projector is left alone.
        if (GameController.Instance.isQuittingGame)
        {
            return;
        }

        updateGridProjector(false);
    }

    public override void setBuiltObject(BuildableObject builtObjectGO)
    {
        base.setBuiltObject(builtObjectGO);

        if (deco != null)
        {
            // A subdivision of zero or less falls back to 1, because snapToGrid divides by it.
            gridSubdivision = deco.defaultGridSubdivision > 0 ? deco.defaultGridSubdivision : 1f;
            snapToGridCenter = deco.defaultSnapToGridCenter;
            hitLayerMask = deco.buildOnLayerMask;
        }

        // Passing enabled shows the grid only while this builder is active.
        updateGridProjector(enabled);
    }

    private void updateGridProjector(bool show)
    {
        if (gameController == null || gameController.terrainGridBuilderProjector == null)
        {
            return;
        }

        gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
        gameController.terrainGridBuilderProjector.setCurrentlyEnabled(show && deco != null && deco.buildOnGrid);
    }

    protected override float getHeightChangeDelta()
    {
        return deco != null ? deco.heightChangeDelta : base.getHeightChangeDelta();
    }

    protected override bool isValidMouseCollisionSurface(MouseCollider.HitInfo hitInfo)
    {
        // stickToAnySurface accepts every hit. Otherwise the deco's flag for vertical or
        // horizontal surfaces decides.
        if (deco == null || deco.stickToAnySurface)
        {
            return true;
        }

        if (isVerticalSurface(hitInfo.hitNormal))
        {
            return deco.stickToVerticalSurfaces;
        }

        return deco.stickToHorizontalSurfaces;
    }

    private static bool isVerticalSurface(Vector3 normal)
    {
        // A normal with |y| below 0.3 counts as a wall. A wall normal (1,0,0) has y = 0; a slope
        // normal with y = 0.5 counts as horizontal.
        return Mathf.Abs(normal.y) < 0.3f;
    }

    private bool isOnVerticalSurface()
    {
        return currentMousePositionInfo.hitSomething && isVerticalSurface(currentMousePositionInfo.hitNormal) &&
               deco != null && deco.stickToVerticalSurfaces;
    }

    protected override Vector3 makeValidPreviewPosition(Vector3 position)
    {
        Vector3 result = base.makeValidPreviewPosition(position);

        // keep pieces on walls off the wall surface
        if (isOnVerticalSurface() && !deco.buildOnGrid)
        {
            Vector3 normal = currentMousePositionInfo.hitNormal;
            // The normal is flattened, so the offset moves the piece only sideways, never up or
            // down.
            normal.y = 0;
            result += normal.normalized * deco.stickToSurfaceForwardOffset;
        }

        return result;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        position = base.makeValidBuildPosition(position);

        if (deco != null && deco.buildOnGrid)
        {
            // With subdivision 1, centre snapping and gridSnapOffset 0, the offset is 0.5. Then x
            // = 2.3 gives round(1.8) = 2, which maps back to 2.5, a cell centre. Without centre
            // snapping, x = 2.3 rounds to the line at 2.
            float offset = (snapToGridCenter ? gridSubdivision / 2f : 0f) + deco.gridSnapOffset;
            position.x = snapToGrid(position.x, offset);
            position.z = snapToGrid(position.z, offset);
        }

        return position;
    }

    private float snapToGrid(float value, float offset)
    {
        return Mathf.Round((value - offset) / gridSubdivision) * gridSubdivision + offset;
    }

    protected override Vector3 getAutoRotation()
    {
        if (isOnVerticalSurface())
        {
            Vector3 normal = currentMousePositionInfo.hitNormal;
            normal.y = 0;
            // The piece faces along the flattened wall normal, away from the wall. Everywhere else
            // the result is zero.
            return normal.normalized;
        }

        return Vector3.zero;
    }

    protected override void instantiateBuildIndicator()
    {
        GameObject snapIndicatorGO = ScriptableSingleton<AssetManager>.Instance.builderSnapIndicatorGO;
        if (deco != null && deco.buildOnGrid && snapIndicatorGO != null)
        {
            buildIndicator = Instantiate(snapIndicatorGO);
        }
    }

    protected override void instantiateNoBuildIndicator()
    {
        // the ghost shows with the can't-build material; there is no extra indicator
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        BuildableObject instance = Instantiate(builtObjectGO);
        instance.transform.position = position;
        instance.transform.rotation = Quaternion.LookRotation(forward);
        instance.Initialize();

        yield return instance;
    }

    protected override void onAfterBuild(BuildableObject builtObjectInstance)
    {
        base.onAfterBuild(builtObjectInstance);

        if (deco != null && deco.randomRotation)
        {
            // After each placement the builder turns to a new random yaw, so the next piece
            // differs.
            snapRotation(Quaternion.Euler(0, Random.Range(0f, 360f), 0) * Vector3.forward);
        }
    }

    protected override void startAnimateSpawn(BuildableObject builtObjectInstance)
    {
        Deco builtDeco = builtObjectInstance as Deco;
        if (builtDeco == null)
        {
            base.startAnimateSpawn(builtObjectInstance);
            return;
        }

        // The velocity is copied now, because the spawn animation starts only when the deco raises
        // OnStarted, and by then the ghost may have moved.
        Vector3 velocity = ghostVelocity;
        builtDeco.OnStarted += () =>
        {
            builtDeco.startAnimateSpawn(velocity);
            playSpawnSound(builtDeco);
        };
    }
}
