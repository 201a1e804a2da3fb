/*
 * Places an entrance or exit for the flat ride stored in flatRide. That field must be assigned
 * before Start, because Start reads it. Height and rotation are locked. The cursor is projected
 * onto a horizontal plane at the ride's height, except for rides with more than one station
 * controller when the normal hit already lies next to one of the ride's platforms.
 * isNextToStationBlock is shared by the cursor test and canBuildAt, and getAutoRotation turns the
 * ghost to face away from the ride's footprint.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlatRideEntranceExitBuilder : BlockBuilder
{
    /// <summary>
    /// Not serialized by Unity, so whatever creates this builder has to set it.
    /// </summary>
    [System.NonSerialized]
    public FlatRide flatRide;

    protected override void Start()
    {
        base.Start();
        if (flatRide.needsUndergroundViewEnabled())
        {
            gameController.park.forceEnableUndergroundMode();
        }
    }
    protected override bool canChangeHeight()
    {
        return false;
    }

    protected override bool forceUseHeightMarker()
    {
        return true;
    }

    protected override bool canManuallyRotate()
    {
        return false;
    }

    protected override IEnumerable<BuildableObject> build(Vector3 position)
    {
        EntranceExit entranceExitInstance = GameObject.Instantiate(builtObjectGO) as EntranceExit;
        entranceExitInstance.transform.position = position;
        entranceExitInstance.transform.forward = forward;
        // The ride is linked before Initialize runs.
        entranceExitInstance.attraction = flatRide;
        entranceExitInstance.Initialize();
        yield return entranceExitInstance;
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        // With several station controllers, the ordinary hit is kept only when its snapped
        // position touches one of this ride's platforms. Otherwise the plane fallback below is
        // used.
        if (flatRide.getStationControllersCount() > 1)
        {
            BuilderMousePositionInfo builderMousePositionInfo = base.getHitInfo(mousePosition);
            Vector3 validBuildPos = makeValidBuildPosition(builderMousePositionInfo.hitPosition);
            if (builderMousePositionInfo.hitSomething && isNextToStationBlock(validBuildPos))
            {
                return builderMousePositionInfo;
            }
        }
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        float r;
        BuilderMousePositionInfo builderMousePositionInfo2 = new BuilderMousePositionInfo();
        // The plane passes through the ride's origin and has an upward normal. If the ray does not
        // reach it, Raycast returns false and the returned info keeps its default, hitSomething
        // false.
        if (new Plane(Vector3.up, flatRide.transform.position).Raycast(ray, out r))
        {
            builderMousePositionInfo2.hitSomething = true;
            builderMousePositionInfo2.hitPosition = ray.GetPoint(r);
        }
        return builderMousePositionInfo2;
    }

    protected override BuildableObject.CanBuild canBuildAt()
    {
        BuildableObject.CanBuild canBuild = base.canBuildAt();
        if (!canBuild.result)
        {
            return canBuild;
        }

        // After the base checks pass, placement is still refused unless the ghost touches this
        // ride's platform.
        if (isNextToStationBlock(ghostPos))
        {
            return canBuild;
        }

        canBuild.result = false;
        canBuild.message = I18N.GetString("This has to be placed next to {0}.", flatRide.getCustomizedName());
        return canBuild;
    }

    private bool isNextToStationBlock(Vector3 atPosition)
    {
        // Neighbours are found from the ghost's Block at atPosition. A platform counts only if its
        // station controller's attraction is this very ride, so platforms of other rides are
        // ignored.
        Block component = ghost.GetComponentInChildren<Block>();
        foreach (BlockNeighbour blockNeighbour in component.findAdjacent(atPosition, gameController.park.blockData, false))
        {
            if (blockNeighbour.block is FlatRidePlatform)
            {
                FlatRidePlatform flatRidePlatform = (FlatRidePlatform)blockNeighbour.block;
                if (flatRidePlatform.getStationController().getAttraction() == flatRide)
                {
                    return true;
                }
            }
        }
        return false;
    }
    protected override Vector3 getAutoRotation()
    {
        Vector3 bottomLeft = flatRide.getBottomLeft();
        Vector3 topRight = flatRide.getTopRight();
        // The ghost is compared with the footprint bounds, and sideways placement is tested first.
        // With bottomLeft (0,0,0) and topRight (3,0,3), a ghost at (-0.5,0,1.5) faces left and one
        // at (1.5,0,3.5) faces forward. A ghost diagonally outside both ranges keeps the current
        // forward.
        if (ghostPos.z <= topRight.z && ghostPos.z >= bottomLeft.z)
        {
            if (ghostPos.x < bottomLeft.x)
            {
                return Vector3.left;
            }
            if (ghostPos.x > topRight.x)
            {
                return Vector3.right;
            }
        }
        if (ghostPos.x >= bottomLeft.x && ghostPos.x <= topRight.x)
        {
            if (ghostPos.z > topRight.z)
            {
                return Vector3.forward;
            }
            if (ghostPos.z < bottomLeft.z)
            {
                return Vector3.back;
            }
        }
        return forward;
    }
}
