/*
 * A station track segment. It is a straight that spawns a platform block child on Initialize and
 * forwards object retrieval and kill to that block. Adding or removing a non-preview station makes
 * the track reassign station controllers, except when a deserialized station is added. For trains
 * it is a block and spawn segment of maximum size 1, with no banking, no supports and no speed
 * cap. It pushes trains up to the ride's lift speed in their direction of travel.
 */
using UnityEngine;
using System.Collections.Generic;
using Parkitect.UI;

public class Station : Straight4
{
    public StationPlatform stationPlatformBlock
	{
		get;
		private set;
	}
    
    [SerializedReference]
    public TrackedRideStationController stationController
    {
        get;
        set;
    }

	public override void onAddedToTrack ()
	{
		base.onAddedToTrack ();   
        if(!isDeserialized && !isPreview)
        {
            track.assignStationControllers();
        }
	}

    public override void onRemovedFromTrack()
    {
        base.onRemovedFromTrack();
        if(!isPreview)
        {
            track.assignStationControllers();
        }        
    }

	public override void retrieveObjectsBelongingToThis (List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis (objectsBelongingToThis);
		// The platform may not exist yet if this runs before Initialize, hence the null check.
		if (this.stationPlatformBlock != null) {
			this.stationPlatformBlock.retrieveObjectsBelongingToThis (objectsBelongingToThis);
		}
	
	}

    public override void Initialize()
    {
        base.Initialize();
        addStationPlatformBlock();
        // The block is parented only after its own Initialize has run in addStationPlatformBlock.
        stationPlatformBlock.transform.parent = transform;
    }

    private void addStationPlatformBlock()
    {
        stationPlatformBlock = Object.Instantiate<StationPlatform>(track.TrackedRide.meshGenerator.stationPlatformGO);
        // The platform sits at the segment's midpoint and faces along its tangent there.
        Vector3 position = this.getPoint(0.5f, 0);
        Vector3 forward = this.getTangentPoint(0.5f);

        stationPlatformBlock.transform.forward = forward;
        // x and z snap to tile centres, so 3.7 becomes 3.5. y is rounded to tile height.
        stationPlatformBlock.transform.position = new Vector3(Mathf.FloorToInt(position.x) + 0.5f, MathUtility.roundToTileY(position.y), Mathf.FloorToInt(position.z) + 0.5f);
        stationPlatformBlock.canBeRefunded = false;
        // The platform is never saved and cannot be refunded. Preview stations create a preview
        // platform that registers no block.
        stationPlatformBlock.dontSerialize = true;
        stationPlatformBlock.isPreview = isPreview;
        stationPlatformBlock.dontRegisterBlock = isPreview;
        stationPlatformBlock.trackSegment = this;
        stationPlatformBlock.attraction = track.TrackedRide;
        stationPlatformBlock.Initialize();
        
    }

	protected override void onKill()
	{
		base.onKill ();
		if (stationPlatformBlock != null) {
			stationPlatformBlock.Kill ();
		}
	}

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();
        // GetComponentsInChildren includes this component itself, which is skipped because the
        // base call already handled it.
        foreach (BuildableObject child in GetComponentsInChildren<BuildableObject>())
        {
            if(child == this)
            {
                continue;
            }
            child.onPositionedForPreview();
        }
    }

    public override float getAcceleration(Train train)
    {
        float d;
        // A stopped train has no velocity sign, so its driving direction picks which way to push.
        if (train.velocity == 0)
        {
            d = train.getDrivingDirection();
        }
        else
        {
            d = Mathf.Sign(train.velocity);
        }
        // The return value is the signed lift speed while isVelocityBelow reports the train under
        // it, and 0 otherwise.
        float limit = track.TrackedRide.liftSpeed * d;
        if (train.isVelocityBelow(limit))
        {
            return limit;
        }

        return 0;
    }

    public override bool canBeBanked()
    {
        return false;
    }

    public override bool canHaveSupports()
    {
        return false;
    }

    public override bool isBlockSegment()
    {
        return true;
    }

    public override bool isSpawnSegment()
    {
        return true;
    }

    public override float getMaxSpeed(Train train, int trackSegmentIndex)
    {
        return Mathf.Infinity;
    }

    public override int getMaximumSize()
    {
        return 1;
    }
}
