/*
 * Adds a clock to the paddleboat station. It is created once and kept out of refunds, saving and
 * player destruction; after each platform respawn it is placed 0.39 to the right of and 0.3 behind
 * the last tile, on that tile's top surface.
 */
using UnityEngine;
using UnityEngine.UI;

public class Paddleboats : BoatRide
{
	// spawn clock above exit
	private Deco clock;

	protected override void spawnStationPlatformTiles() {
		base.spawnStationPlatformTiles();

		if(clock == null) {
			clock = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Deco>(Prefabs.AnalogClock);
			
			clock.canBeRefunded = false;
			clock.dontSerialize = true;
			clock.setCanBeDestroyedByPlayer(false);
			clock.isPreview = isPreview;
			clock.transform.parent = transform;
			clock.Initialize();
		}
		
		AttractionPlatform lastTile = stationPlatformTiles[stationPlatformTiles.Count-1];
		Vector3 pos = lastTile.transform.position + lastTile.transform.right*0.39f - lastTile.transform.forward*0.3f;
		pos.y = lastTile.getTopSideY(pos);

		clock.transform.position = pos;
	}
}
