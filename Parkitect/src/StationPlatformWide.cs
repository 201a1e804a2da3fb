/*
 * Widens a station platform by spawning two extra StationPlatform tiles one unit to its right and
 * left. The tiles copy its refund, serialization and preview flags and share its attraction and
 * track segment. Killing the wide platform kills both tiles.
 */
using System.Collections.Generic;
using UnityEngine;

public class StationPlatformWide : StationPlatform {
    public StationPlatform stationPlatformTileGO;
    private List<StationPlatform> additionalPlatformTiles = new List<StationPlatform>();

    public override void Initialize() {
        base.Initialize();
        addPlatformTile(1);
        addPlatformTile(-1);
    }

    private void addPlatformTile(int direction) {
        StationPlatform platformTile = Instantiate(stationPlatformTileGO);
        platformTile.transform.parent = transform;
        // Direction -1 flips forward, so the left tile is turned 180 degrees relative to the right
        // one.
        platformTile.transform.forward = transform.TransformDirection(Vector3.forward * direction);
        platformTile.canBeRefunded = canBeRefunded;
        platformTile.dontSerialize = dontSerialize;
        platformTile.isPreview = isPreview;
        // Preview tiles do not register themselves as blocks.
        platformTile.dontRegisterBlock = isPreview;
        
        platformTile.transform.localPosition = Vector3.right * direction;
        platformTile.attraction = attraction;
        platformTile.trackSegment = trackSegment;
        // Initialized only after all fields are copied, so the tile builds with the shared track
        // segment in place.
        platformTile.Initialize();
        
        additionalPlatformTiles.Add(platformTile);
    }

    protected override void onKill() {
        base.onKill();

        foreach (var platformTile in additionalPlatformTiles) {
            platformTile.Kill();
        }
    }
}
