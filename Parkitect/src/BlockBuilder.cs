/*
 * Places single-tile blocks by snapping the cursor hit to a tile centre and, when that tile is
 * taken, moving it onto the nearest free side neighbour. Hits on the paths layer are first clamped
 * into the hit block's own tile. makeValidBuildPosition then rounds and, over bare terrain, lifts
 * the position. build creates one block, and its price is scaled by the land patch under it.
 * getAutoRotation moves the ghost to ghostPos to find the nearest connectable path neighbour, then
 * puts the ghost back where it was. The spawn hooks render the block at once and animate its
 * supports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlockBuilder : Builder {

	public GameObject buildIndicatorGO;
	public GameObject buildIndicator4WayGO;
	public GameObject buildIndicatorNoBuildGO;

	protected override void OnEnable() {
		base.OnEnable();
		// Water is OR-ed into the inherited mask rather than replacing it, so blocks can be aimed
		// over water as well as everything the base mask already hits.
		hitLayerMask |= 1 << LayerMasks.ID_WATER;
	}

	protected override void onNewGhostInstantiated( BuildableObject buildableObjectInstance ) {
		base.onNewGhostInstantiated( buildableObjectInstance );
		( buildableObjectInstance as Block ).dontRegisterBlock = true;
	}

	public override float calculateBuildingCosts(BuildableObject builtObject) {

		float price = base.calculateBuildingCosts( builtObject );
		LandPatch landPatch = gameController.park.getTerrain( builtObject.transform.position );
		if ( landPatch != null ) { 
			// The base price is multiplied by the patch's factor at the block's position, so a
			// base of 10 with a factor of 1.5 costs 15; with no land patch there, the base price
			// stands.
			price *= landPatch.calculateExtraBuildingCostsMultiplier( builtObject.transform.position );
		}

		return price;
	}

	protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask) {

		BuilderMousePositionInfo baseInfo = base.getHitInfo( mousePosition, layerMask );
		// This runs only when the hit mask is exactly the paths layer. The point is pulled to the
		// block's centre height and kept inside its tile, so a hit at x 6.2 on a block at tile x 5
		// becomes 5.9999 and still floors to tile 5 later.
		if ( baseInfo.hitLayerMask == 1 << LayerMasks.ID_PATHS ) {
			Block block = baseInfo.hitObject.GetComponent<Block>();
			if ( block != null ) {
				baseInfo.hitPosition.y = block.centerPosition.y;
				baseInfo.hitPosition.x = Mathf.Clamp( baseInfo.hitPosition.x, block.tilePosition.x, block.tilePosition.x + 1 - 0.0001f );
				baseInfo.hitPosition.z = Mathf.Clamp( baseInfo.hitPosition.z, block.tilePosition.z, block.tilePosition.z + 1 - 0.0001f );
			}
		}

		return baseInfo;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position) {

		// On an occupied tile, the four side neighbours at the cursor's height are tried from
		// nearest to farthest and the first free one is taken; if all four are occupied, the
		// position is left unchanged.
		Block blockHit = gameController.park.blockData.getBlock( position );
		if ( blockHit != null ) {

			List<Vector3> alternativeSpots = new List<Vector3>();
			Vector3 left = blockHit.centerPosition + Vector3.left;
			Vector3 right = blockHit.centerPosition + Vector3.right;
			Vector3 back = blockHit.centerPosition + Vector3.back;
			Vector3 forwardPos = blockHit.centerPosition + Vector3.forward;
			left.y = position.y;
			right.y = position.y;
			back.y = position.y;
			forwardPos.y = position.y;
			alternativeSpots.Add( left );
			alternativeSpots.Add( right );
			alternativeSpots.Add( back );
			alternativeSpots.Add( forwardPos );

			// Use the one closest to the mouse
			alternativeSpots.Sort( delegate(Vector3 x, Vector3 y) {
				return Vector3.Distance( x, position ).CompareTo( Vector3.Distance( y, position ) );
			} );

			foreach ( Vector3 spot in alternativeSpots ) {
				if ( gameController.park.blockData.getBlock( spot ) == null ) {
					position = spot;
					break;
				}
			}

		}

		// clamp to park
		position = gameController.park.clampToValidPosition( position, 0f );

		// Round to block size
		position = new Vector3( Mathf.FloorToInt( position.x + 0.0001f ) + 0.5f, getRoundedHeight( position.y ), Mathf.FloorToInt( position.z + 0.0001f ) + 0.5f );

		// The rounding before this adds 0.0001 before flooring, so x 3.99995 lands on 4.5 rather
		// than 3.5. Over bare terrain, when height is neither being changed nor fixed, the block
		// sits on the patch's highest height and is clamped again.
		if ( !changeHeight && !useFixedGhostHeight && currentMousePositionInfo.hitLayerMask == 1 << LayerMasks.ID_TERRAIN ) {
			LandPatch patch = gameController.park.getTerrain( position );
			position.y = patch.getHighestHeight();
			position = gameController.park.clampToValidPosition( position, 0f );
		}

		return position;
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position) {

		// Yields exactly one block, initialised after its position and facing are set.
		Block block = Instantiate( builtObjectGO ) as Block;

		block.transform.position = position;
		block.transform.forward = forward;
		block.Initialize();
		yield return block;
	}

	protected override void instantiateBuildIndicator() {

		GameObject buildIndicatorPrefab = buildIndicatorGO;

		Block block = builtObjectGO as Block;
		// Walkable blocks use the four-way indicator when one is assigned; every other case uses
		// buildIndicatorGO.
		if ( block.walkableFlag == Block.WalkableFlagType.WALKABLE && buildIndicator4WayGO != null ) {
			buildIndicatorPrefab = buildIndicator4WayGO;
		}

		buildIndicator = Instantiate( buildIndicatorPrefab );
		buildIndicator.transform.parent = transform;

		// Each indicator gets a grid cell projector one unit above it and a 1x1 build area
		// indicator at its origin.
		GameObject cellProjectorGO = Instantiate( AssetManager.Instance.gridCellProjectorGO );
		cellProjectorGO.transform.parent = buildIndicator.transform;
		cellProjectorGO.transform.localPosition = new Vector3( 0, 1, 0 );


		var indicator = Instantiate( AssetManager.Instance.buildAreaIndicatorGO );
		indicator.transform.parent = buildIndicator.transform;
		indicator.transform.localPosition = Vector3.zero;
		indicator.setSize( 1, 1 );
	}

	protected override void instantiateNoBuildIndicator() {
		buildIndicator = Instantiate( buildIndicatorNoBuildGO );
		buildIndicator.transform.parent = transform;
	}

	protected override void startAnimateSpawn(BuildableObject builtObject) {

		Block block = builtObject as Block;
		// The block renders immediately with dontRenderOnStart set, before the base spawn
		// animation begins.
		block.dontRenderOnStart = true;
		block.render();

		base.startAnimateSpawn( builtObject );
	}

	protected override void onNewGhostTargetPosition( Vector3 landscapePosition ) {
		base.onNewGhostTargetPosition( landscapePosition );
	}

	protected override Vector3 getAutoRotation() {

		// The ghost's position is saved and restored at the end so findAdjacent sees it at
		// ghostPos. Among path neighbours that allow movement and have open connection slots, the
		// one closest to the mouse hit wins. The result is flattened and normalised, and stays
		// zero when no neighbour qualifies.
		Block block = ghost.GetComponentInChildren<Block>();
		Vector3 forwardDir = Vector3.zero;
		Block goalBlock = null;
		Vector3 ghostTransform = ghost.transform.position;
		ghost.transform.position = ghostPos;
		block.onPositionedForPreview();

		foreach ( BlockNeighbour blockNeighbour in block.findAdjacent( ghostPos, gameController.park.blockData, true ) ) {
			if ( blockNeighbour.block is Path ) {
				Vector3 dir = blockNeighbour.block.centerPosition - ghostPos;
				if ( block.canMoveBetweenThisAnd( blockNeighbour.block, dir ) && block.openConnectionSlotsExistBetweenThisAnd( blockNeighbour.block, dir ) ) {
					if ( goalBlock == null || ( blockNeighbour.block.centerPosition - currentMousePositionInfo.hitPosition ).sqrMagnitude < ( goalBlock.centerPosition - currentMousePositionInfo.hitPosition ).sqrMagnitude ) {
						forwardDir = dir;
						goalBlock = blockNeighbour.block;
					}
				}
			}
		}

		ghost.transform.position = ghostTransform;

		forwardDir.y = 0;
		forwardDir.Normalize();

		return forwardDir;
	}

	protected override void onSpawnAnimationStarted( BuildableObject builtObjectInstance ) {
		Block block = builtObjectInstance as Block;
		// Every support starts its spawn animation with a delay of 0.
		if ( block.supports != null ) {
			foreach ( Support support in block.supports ) {
				support.animateSpawn( 0 );
			}
		}
	}

	protected override void playSpawnSound( BuildableObject builtObject ) {
		// Both the object's own sound and the default spawn sound are played.
		builtObject.spawnSound.play2D();
		defaultSpawnSound.play2D();
	}
}
