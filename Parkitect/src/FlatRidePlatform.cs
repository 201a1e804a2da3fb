/*
 * Decorates one platform tile of a flat ride. It places a floor tile mesh chosen by the tile
 * mapping bitmask and adds fences on sides whose bit is clear. The tile takes its path style and
 * colours from the station exit. Spawning again replaces earlier decorations instead of adding
 * more, and non-preview platforms are queued for runtime batching after decorating.
 */
using UnityEngine;
using System.Collections.Generic;

[DontSerialize]
public class FlatRidePlatform : AttractionPlatform
{
	public StationController stationController {
		get;
		set;
	}

	public GameObject tile { get; protected set; }

	public bool hasTiles = true;
	public bool hasFences = true;

	private List<GameObject> fences;

	protected override void Reset()
	{
		base.Reset();
		// Flat ride platforms sit at ground level by default.
		platformHeight = 0f;
	}

	protected override void spawnDecorators()
	{
		base.spawnDecorators();
		spawnCorrectTile();
		spawnFences();
		if(!isPreview)
			RuntimeBatcher.Instance.addToBatchQueue(this.gameObject);
	}

	public void spawnFences()
	{
		if(!hasFences)
			return;

		// Old fences are destroyed first, so repeated calls don't stack fences and blueprints end
		// up with none.
		if (fences != null)
		{
			foreach (GameObject o in fences)
				DestroyPart(o);
			fences.Clear();
		}

		if (isBlueprint) return;

		if (fences == null) fences = new List<GameObject>();
		
		int index = getTileMappingBitmask();

		// Bits 0x1 to 0x8 stand for sides 0 to 3, and a clear bit gets a fence. For example, a
		// mask of 0x5 fences sides 1 and 3.
		if ((index & 0x1) <= 0) spawnFenceAt(0, -1, 0);
		if ((index & 0x2) <= 0) spawnFenceAt(1, 0, 1);
		if ((index & 0x4) <= 0) spawnFenceAt(0, 1, 2);
		if ((index & 0x8) <= 0) spawnFenceAt(-1, 0, 3);
	}

	protected virtual void spawnFenceAt(int dx, int dz, int side)
	{
		FlatRide flatRide = attraction as FlatRide;
		// Assumes the attraction is a FlatRide.
		if (flatRide.disableFences)
		{
			return;
		}

		RideFenceStyle fenceStyle =
			ScriptableSingleton<AssetManager>.Instance.rideFenceStyles.getRideFenceStyle(
				flatRide.fenceStyle);

		if (fenceStyle == null || fenceStyle.fenceGO == null)
			return;

		List<Wall> walls = gameController.park.walls.getWallsForSide(tilePosition.x, tilePosition.z, side);
		
		// A wall on this side that removes adjacent handrails and might block at this tile's
		// height suppresses the fence.
		foreach (Wall wall in walls)
			if (wall.removeAdjacentHandrails && wall.mightBlockAtHeight(tilePosition.y))
				return;
		
		GameObject fence = Instantiate(fenceStyle.fenceGO);
		setTopSidePosition(fence, 0.4875f, side);
		fences.Add(fence);
	}

	protected virtual void spawnCorrectTile()
	{
		if (!hasTiles)
			return;		

		int index = getTileMappingBitmask();

		MeshRenderer myRenderer;
		MeshFilter myFilter;

		// The tile object is created once and reused on later refreshes.
		if (tile == null)
		{
			tile = new GameObject("Tile");
			myRenderer = tile.AddComponent<MeshRenderer>();
			myFilter = tile.AddComponent<MeshFilter>();
		}
		else
		{
			myRenderer = tile.GetComponent<MeshRenderer>();
			myFilter = tile.GetComponent<MeshFilter>();
		}

		GameObject tileModel = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.getTileFor(index);
		// Mesh, shadow mode and material are copied from the mapper's model for this bitmask.
		// mirrorStyle then replaces the material.
		myFilter.sharedMesh = tileModel.GetComponent<MeshFilter>().sharedMesh;
		myRenderer.shadowCastingMode = tileModel.GetComponent<MeshRenderer>().shadowCastingMode;
		myRenderer.sharedMaterial = tileModel.GetComponent<MeshRenderer>().sharedMaterial;
		tile.transform.parent = transform;

		// The tile is placed 0.004 above the platform and turned to the mapper's facing for the
		// mask.
		tile.transform.localPosition = new Vector3(0f, 0.004f, 0f);
		tile.transform.forward = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.getTileForwardFor(index);
		mirrorStyle();
	}

	public void mirrorStyle()
	{
		if (tile == null)
			return;

		// Starts from the style returned for null and its custom colours. If the station exit has
		// a mirrored style, that style is used instead, along with the colours of the exit tile's
		// CustomColors when it has that component. Needs stationController to be set.
		PathStyle myStyle = ScriptableSingleton<AssetManager>.Instance.pathStyles.getPathStyle(null);
		Color[] myColors = myStyle.customColors;
		
		Exit exit = stationController.getExit();
		
		if(exit != null && exit.mirroredStyle != null)
		{
			myStyle = exit.mirroredStyle;

			CustomColors exitCustomColors = exit.tile.GetComponent<CustomColors>();
			if(exitCustomColors != null)
			{
				myColors = exitCustomColors.getColors();
			}
		}

		tile.GetComponent<MeshRenderer>().sharedMaterial = myStyle.material;
		
		// Colours are applied only when there are some; a CustomColors component is added the
		// first time it is needed.
		if(myColors != null && myColors.Length > 0)
		{
			CustomColors myCustomColors = tile.GetComponent<CustomColors>();
			
			if(myCustomColors == null)
				myCustomColors = tile.AddComponent<CustomColors>();
		
			myCustomColors.setColors(myColors, false);
		}
	}

	public override StationController getStationController()
	{
		return stationController;
	}

	protected override bool alwaysSpawnPlatform()
	{
		return true;
	}
}
