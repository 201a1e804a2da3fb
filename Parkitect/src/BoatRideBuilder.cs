/*
 * Places a boat ride on water tiles, snapping to tile centres and rounding height in half units,
 * with height change and auto-rotation disabled. build creates, initialises and yields one ride,
 * then opens its info window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoatRideBuilder : Builder {

	public GameObject buildIndicatorGO;
	public GameObject buildIndicatorNoBuildGO;

	protected override void OnEnable() {
		base.OnEnable();

		// Unlike BlockBuilder, this replaces the mask, so only water can be hit.
		hitLayerMask = 1 << LayerMasks.ID_WATER;
	}

	protected override float getHeightChangeDelta() {
		return 0;
	}

	protected override float getDefaultRoundToHeight() {
		return 0.5f;
	}

	protected override void instantiateBuildIndicator() {
		buildIndicator = Instantiate( buildIndicatorGO );
		buildIndicator.transform.parent = transform;

		GameObject cellProjectorGO = Instantiate( AssetManager.Instance.gridCellProjectorGO );
		cellProjectorGO.transform.parent = buildIndicator.transform;
		cellProjectorGO.transform.localPosition = new Vector3( 0, 1, 0 );
	}

	protected override void instantiateNoBuildIndicator() {
		buildIndicator = Instantiate( buildIndicatorNoBuildGO );
		buildIndicator.transform.parent = transform;
	}

	protected override Vector3 getAutoRotation() {
		return Vector3.zero;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position) {

		position = gameController.park.clampToValidPosition( position, 0f );
		// Adding 0.0001 before flooring means 2.99995 goes to tile 3, centred at 3.5.
		return new Vector3( Mathf.FloorToInt( position.x + 0.0001f ) + 0.5f, getRoundedHeight( position.y ), Mathf.FloorToInt( position.z + 0.0001f ) + 0.5f );
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position) {

		BoatRide boatRide = Instantiate( builtObjectGO as BoatRide );

		boatRide.transform.position = position;
		boatRide.transform.forward = forward;
		boatRide.Initialize();

		// The info window opens right after Initialize, before the ride is yielded.
		boatRide.onOpenInfoWindow();

		yield return boatRide;
	}
}
