/*
 * Places an entrance or exit next to a station platform of boatRide, with height and rotation
 * fixed. canBuildAt defers to the base check only when such a platform is beside the ghost. build
 * finds that platform again to kill the station's existing entrance or exit of the same kind.
 * getAutoRotation faces away from the platform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoatRideEntranceExitBuilder : BlockBuilder {

	/// <summary>
	/// All three overrides compare platforms against this ride, so it must be set before the ghost
	/// is used.
	/// </summary>
	[System.NonSerialized] public BoatRide boatRide;

	protected override bool canChangeHeight() {
		return false;
	}

	protected override bool forceUseHeightMarker() {
		return true;
	}

	protected override bool canManuallyRotate() {
		return false;
	}

	protected override BuildableObject.CanBuild canBuildAt() {

		Block block = ghost.GetComponentInChildren<Block>();
		foreach ( BlockNeighbour blockNeighbour in block.findAdjacent( ghostPos, gameController.park.blockData, false ) ) {

			// Neighbours lying along a platform's own forward axis are skipped; only those offset
			// sideways, with a dot product within 0.1 of zero, can count.
			if ( Mathf.Abs( Vector3.Dot( blockNeighbour.block.centerPosition - ghostPos, blockNeighbour.block.transform.forward ) ) > 0.1f ) {
				continue;
			}

			if ( blockNeighbour.block is BoatRidePlatform ) {
				BoatRidePlatform stationPlatform = (BoatRidePlatform)blockNeighbour.block;
				if ( stationPlatform.attraction == boatRide ) {
					return base.canBuildAt();
				}
			}
		}

		// No matching platform means refusal, with the ride's customised name in the message.
		return new BuildableObject.CanBuild() { result = false, message = I18N.GetString( "This has to be placed next to a station platform of {0}.", boatRide.getCustomizedName() ) };
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position) {

		var entranceExit = Instantiate( builtObjectGO ) as EntranceExit;

		Block ghostBlock = ghost.GetComponentInChildren<Block>();
		BoatRidePlatform stationPlatform = null;
		// Unlike canBuildAt, this takes the first adjacent platform of the ride without the
		// sideways check.
		foreach ( BlockNeighbour blockNeighbour in ghostBlock.findAdjacent( ghostPos, gameController.park.blockData, false ) ) {

			if ( blockNeighbour.block is BoatRidePlatform ) {

				var station = (BoatRidePlatform)blockNeighbour.block;
				if ( (Attraction)station.attraction == boatRide ) {

					stationPlatform = station;
					break;
				}
			}
		}

		// Destroy existing entrances and exits if a new one of the same type is being placed
		if ( stationPlatform.getStationController() != null ) {
			// Placing an Entrance kills the station's current entrance, and placing an Exit kills
			// its current exit, so each station keeps one of each.
			if ( entranceExit is Entrance && stationPlatform.getStationController().getEntrance() != null ) {
				stationPlatform.getStationController().getEntrance().Kill();
			} else if ( entranceExit is Exit && stationPlatform.getStationController().getExit() != null ) {
				stationPlatform.getStationController().getExit().Kill();
			}
		}

		entranceExit.transform.position = position;
		entranceExit.transform.forward = forward;
		// The ride is assigned before Initialize runs.
		entranceExit.attraction = boatRide;
		entranceExit.Initialize();
		yield return entranceExit;
	}

	protected override Vector3 getAutoRotation() {

		Block ghostBlock = ghost.GetComponentInChildren<Block>();

		BoatRidePlatform boatRidePlatform = null;
		foreach ( BlockNeighbour blockNeighbour in ghostBlock.findAdjacent( ghostPos, gameController.park.blockData, false ) ) {
			BoatRidePlatform platform = blockNeighbour.block as BoatRidePlatform;
			if ( platform != null && platform.attraction == boatRide ) {
				boatRidePlatform = platform;
				break;
			}
		}

		if ( boatRidePlatform != null ) {
			// The direction points from the platform to the ghost: a platform at (3,0,5) and a
			// ghost at (4,0,5) give (1,0,0). It is not normalised.
			return ghostPos - boatRidePlatform.centerPosition;
		}

		// With no platform of this ride adjacent, the current facing is kept.
		return forward;
	}
}
