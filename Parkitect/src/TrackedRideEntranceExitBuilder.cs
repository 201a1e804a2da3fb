/*
 * Places an entrance or exit for the ride in trackedRide. canBuildAt requires an adjacent
 * StationPlatform of that ride. getAutoRotation points the ghost away from the matching platform
 * nearest the cursor. build links to the platform directly behind the ghost and first kills the
 * station's existing entrance or exit of the same kind.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackedRideEntranceExitBuilder : BlockBuilder
{
	[System.NonSerialized]
	public TrackedRide trackedRide;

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

	protected override BuildableObject.CanBuild canBuildAt()
	{
		Block component = this.ghost.GetComponentInChildren<Block>();
		foreach (BlockNeighbour blockNeighbour in component.findAdjacent(this.ghostPos, this.gameController.park.blockData, false))
		{
			if (blockNeighbour.block is StationPlatform)
			{
				StationPlatform stationPlatform = (StationPlatform)blockNeighbour.block;
				// When a platform disallows inline placement, a neighbour offset more than 0.1
				// along the platform's forward is skipped. That leaves only cells beside the
				// platform, not ahead of it or behind it along the track.
				if (!stationPlatform.allowInlineEntranceExitPlacement && Mathf.Abs(Vector3.Dot(blockNeighbour.block.centerPosition - this.ghostPos, blockNeighbour.block.transform.forward)) > 0.100000001f)
				{
					continue;
				}
				if (stationPlatform.trackSegment.track.TrackedRide == this.trackedRide)
				{
					// The first qualifying platform of this ride hands the decision to the base
					// checks.
					return base.canBuildAt();
				}
			}
		}
		return new BuildableObject.CanBuild
		{
			result = false,
			message = I18N.GetString("This has to be placed next to a station platform of {0}.", this.trackedRide.getCustomizedName())
		};
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		EntranceExit entranceExitInstance = GameObject.Instantiate(builtObjectGO) as EntranceExit;
		StationPlatform neighbourToLinkTo = null;

		// The cell behind the ghost is looked up. Since getAutoRotation points forward away from
		// the platform, this is where the platform sits.
		Block neighbour = this.gameController.park.blockData.getBlock(this.ghostPos - this.forward);

		if (neighbour is StationPlatform)
		{
			StationPlatform station = (StationPlatform)neighbour;
			if (station.trackSegment.track.TrackedRide == this.trackedRide)
			{
				neighbourToLinkTo = station;
			}
		}

		if (neighbourToLinkTo.trackSegment.stationController != null)
		{
			// Existing entrances and exits of the same kind are killed, so the new one replaces
			// the old one.
			if (entranceExitInstance is Entrance && neighbourToLinkTo.trackSegment.stationController.getEntrance() != null)
			{
				neighbourToLinkTo.trackSegment.stationController.getEntrance().Kill();
			}
			else if (entranceExitInstance is Exit && neighbourToLinkTo.trackSegment.stationController.getExit() != null)
			{
				neighbourToLinkTo.trackSegment.stationController.getExit().Kill();
			}
		}
		entranceExitInstance.transform.position = position;
		entranceExitInstance.transform.forward = forward;
		entranceExitInstance.attraction = trackedRide;
		entranceExitInstance.Initialize();
		yield return entranceExitInstance;
	}


	protected override Vector3 getAutoRotation()
	{
		Block component = this.ghost.GetComponentInChildren<Block>();
		Block block = null;
		foreach (BlockNeighbour blockNeighbour in component.findAdjacent(this.ghostPos, this.gameController.park.blockData, false))
		{
			StationPlatform stationPlatform = blockNeighbour.block as StationPlatform;
			if (stationPlatform != null)
			{
				if (!(stationPlatform.trackSegment.track.TrackedRide == this.trackedRide))
				{
					continue;
				}
				if (!(block == null))
				{
					// Among this ride's adjacent platforms, the one whose centre is closest to the
					// cursor hit wins (comparing squared distances).
					if (!((blockNeighbour.block.centerPosition - this.currentMousePositionInfo.hitPosition).sqrMagnitude < (block.centerPosition - this.currentMousePositionInfo.hitPosition).sqrMagnitude))
					{
						continue;
					}
				}
				block = stationPlatform;
			}
		}
		if (block != null)
		{
			// The result is not normalised: a platform at (2,0,5) and a ghost at (3,0,5) give
			// (1,0,0).
			return this.ghostPos - block.centerPosition;
		}
		return this.forward;
	}
}
