/*
 * An abstract park entrance that, once really placed, spawns its own path tiles on both sides of
 * the park border, registers itself with the park, and keeps its sign text in step with the park
 * name. Subclasses supply the path offsets. Those offsets are built from towardsPark, which
 * decides once, from the terrain half a unit ahead, whether forward or backward points into the
 * park. canBuild checks every footprint tile against the park border, and deserialize repairs
 * position, paths and facing for older saves. onKill undoes Initialize: it kills the tiles,
 * deregisters the entrance and unsubscribes from name changes.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ParkEntranceBuilding : UtilityBuilding
{
    protected abstract IEnumerable<Vector3> getInsideParkPathOffets();
    protected abstract IEnumerable<Vector3> getOutsideParkPathOffets();

    /// <summary>
    /// Cache for towardsPark. It is null until the first read and then never recomputed, so a later
    /// rotation does not change it.
    /// </summary>
    private Vector3? _towardsPark;

    public Vector3 towardsPark
    {
        get
        {
            if (_towardsPark.HasValue)
            {
                return _towardsPark.Value;
            }

            // Samples the tile half a unit in front of the entrance. If that land belongs to the
            // park, forward points inward; otherwise the reverse of forward is used.
            var middlePos = (transform.position + transform.forward * 0.5f).RoundToTile();
            var land = gameController.park.getTerrain(middlePos);
            // Null terrain, such as off the map, counts as not belonging to the park, so the
            // direction flips to -forward.
            _towardsPark = land != null && land.BelongsToPark ? transform.forward : -transform.forward;
            return _towardsPark.Value;
        }
    }

    /// <summary>
    /// Because this list is restored from saves, the Count check in Initialize can tell a loaded
    /// entrance, which already has tiles, from a new one.
    /// </summary>
    [SerializedReference]
    protected readonly List<Path> pathTiles = new List<Path>();

    public override void Initialize()
    {
        base.Initialize();

        if (!isPreview)
        {
            // Spawns tiles only when none exist, so a loaded entrance does not get duplicates.
            // Outside offsets get plain Path tiles; inside offsets get GuestEntrance tiles.
            if (pathTiles.Count <= 0)
            {
                foreach (var pathOffset in getOutsideParkPathOffets())
                {
                    pathTiles.Add(addPathTile(Prefabs.Path, pathOffset));
                }

                foreach (var pathOffset in getInsideParkPathOffets())
                {
                    pathTiles.Add(addPathTile(Prefabs.GuestEntrance, pathOffset));
                }
            }

            // Registration and the name subscription happen only for non-preview entrances; onKill
            // removes both.
            gameController.park.parkEntrances.Add(this);

            gameController.park.OnNameChanged += setParkName;
            // Called once here so the sign shows the current name right away; after this the
            // handler runs only when OnNameChanged fires.
            setParkName(gameController.park.parkName, gameController.park.parkName);
        }

        // Runs for previews too. It locks every tile so it cannot be destroyed or blueprinted
        // apart from the entrance.
        foreach (var pathTile in pathTiles)
        {
            pathTile.setCanBeDestroyed(false);
            pathTile.canBeBlueprinted = false;
        }
    }

    /// <summary>
    /// Places a path tile at the entrance position plus the offset. The position is rounded to the
    /// tile grid, then moved half a unit on x and z. The tile copies the entrance's forward, which
    /// DIRECTIONAL tiles in the big entrance depend on.
    /// </summary>
    protected virtual Path addPathTile(Prefabs prefab, Vector3 offset)
    {
        var pathTile = AssetManager.Instance.instantiatePrefab<Path>(prefab);
        pathTile.transform.forward = transform.forward;

        var position = transform.position + offset;
        position = position.RoundToTile();
        position.x += 0.5f;
        position.z += 0.5f;

        pathTile.transform.position = position;
        // Initialize runs only after the position is set, so the tile initializes at its final
        // place.
        pathTile.Initialize();
        return pathTile;
    }

    /// <summary>
    /// Starts at a random index and steps by a random prime stride modulo Count, up to Count times.
    /// It returns the first tile whose terrain belongs to the park, or null if none is found or the
    /// list is empty. Example: Count 6, start 2, prime 5 visits 1, 0, 5, 4, 3, 2.
    /// </summary>
    public Path getRandomPathTileInsidePark()
    {
        var randomStart = RandomGenerator.Range(0, pathTiles.Count);
        var prime = Utility.getRandomListTraversalPrime();

        for (var delta = 0; delta < pathTiles.Count; delta++)
        {
            // The stride is added before the first check, so the first tile looked at is start +
            // prime, not start.
            randomStart = (randomStart + prime) % pathTiles.Count;
            var pathTile = pathTiles[randomStart];
            var terrainBelowPathTile = gameController.park.getTerrain(pathTile.tilePosition.x, pathTile.tilePosition.z);

            if (terrainBelowPathTile != null && terrainBelowPathTile.BelongsToPark)
            {
                return pathTile;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the live list rather than a copy; changes made by callers change this entrance's
    /// tiles.
    /// </summary>
    public List<Path> getPathTiles()
    {
        return pathTiles;
    }

    public override bool canBeDestroyed()
    {
        // Destruction is allowed only inside the scenario editor, and only when the base class
        // also allows it.
        return base.canBeDestroyed() && gameController.isInScenarioEditor;
    }

    public override void onOpenInfoWindow()
    {
        Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.ParkInfoWindow>(UIAssetManager.Instance.parkInfoWindowGO);
    }

    /// <summary>
    /// Path tiles are killed first, then the entrance leaves the park's list and the name event,
    /// and base teardown runs last.
    /// </summary>
    protected override void onKill()
    {
        foreach (var pathTile in pathTiles)
        {
            pathTile.Kill();
        }

        gameController.park.parkEntrances.Remove(this);
        gameController.park.OnNameChanged -= setParkName;

        base.onKill();
    }

    protected bool isValidBuildPosition(Vector3 blockPosition)
    {
        return gameController.park.isValidPosition(blockPosition);
    }

    public override Builder instantiateBuilder()
    {
        var gameObject = UnityEngine.Object.Instantiate((Builder)AssetManager.Instance.parkEntranceBuilderGO);
        // Binds the new builder to this entrance instance.
        gameObject.setBuiltObject(this);
        return gameObject;
    }

    public override bool isAvailable()
    {
        // Offered for building only inside the scenario editor.
        return GameController.Instance.isInScenarioEditor && base.isAvailable();
    }

    /// <summary>
    /// oldName is ignored. Every ScrollingSignText under this object gets the new name.
    /// </summary>
    private void setParkName(string oldName, string newName)
    {
        foreach (var text in GetComponentsInChildren<ScrollingSignText>())
        {
            text.setText(newName);
        }
    }

    /// <summary>
    /// After the base checks pass, walks every footprint tile. It rejects tiles with no terrain,
    /// tiles for sale, and park-owned tiles lying ahead along forward. It then requires the first
    /// half of the rows (z &lt; zSize/2) to have one ownership and the other rows the opposite one,
    /// with tile (0,0) setting the reference. The first failure returns its message at once.
    /// </summary>
    public override BuildableObject.CanBuild canBuild()
    {
        var baseCanBuild = base.canBuild();
        if (!baseCanBuild.result)
        {
            return baseCanBuild;
        }

        bool outsideSet = false;
        bool should_be_park_outside = false;
        for (var x = 0; x < xSize; x++)
        {
            for (var z = 0; z < zSize; z++)
            {
                //for all blocks we need to :
                //1. check if it is on terrain
                //2. check if it has same spacing (belongsToPark, belongs to other side of street)
                var blockPosition = getTilePos(x, z);
                var currentTerrain = GameController.Instance.park.getTerrain(blockPosition);
                if (currentTerrain == null)
                {
                    baseCanBuild.result = false;
                    baseCanBuild.message = I18N.GetString("This needs to be placed on the border of the park.");
                    return baseCanBuild;
                }

                var block_is_park_outside = currentTerrain.BelongsToPark;

                if (block_is_park_outside)
                {
                    // The dot product of the tile's offset with forward is positive when the tile
                    // lies in front of the entrance; a park-owned tile there is rejected.
                    var blockOffset = blockPosition - transform.position;
                    var parkDirSign = Vector3.Dot(blockOffset, transform.forward);

                    if (parkDirSign > 0)
                    {
                        baseCanBuild.result = false;
                        baseCanBuild.message = I18N.GetString("The outside of the entrance needs to be placed outside the park.");
                        return baseCanBuild;
                    }
                }

                // Integer division: zSize 4 marks rows 0 and 1 as the first half; zSize 3 marks
                // only row 0.
                var should_be_outside = z < zSize/2;

                if (currentTerrain.Ownership == LandPatch.OwnershipState.FOR_SALE)
                {
                    baseCanBuild.result = false;
                    baseCanBuild.message = I18N.GetString("This cannot be placed on purchasable terrain.");
                    return baseCanBuild;
                }

                // Example with zSize 4: if tile (0,0) belongs to the park, the flag is true, rows
                // 0–1 must be park land and rows 2–3 must not be. If tile (0,0) is not park land,
                // the flag is false and the requirement is reversed.
                if (outsideSet)
                {
                    if (should_be_outside && block_is_park_outside!=should_be_park_outside ||
                        !should_be_outside && block_is_park_outside==should_be_park_outside)
                    {
                        baseCanBuild.result = false;
                        baseCanBuild.message = I18N.GetString("This needs to be placed on the border of the park.");
                        return baseCanBuild;
                    }
                }
                else
                {
                    outsideSet = true;
                    // Only the first tile visited, (0,0), reaches this branch; its result becomes
                    // the reference for every later tile.
                    should_be_park_outside = block_is_park_outside && should_be_outside;
                }
            }
        }

        return baseCanBuild;
    }

    /// <summary>
    /// For saves at version 5 or older, moves the entrance half a unit on x and spawns three Path
    /// tiles. For saves below version 26, flips forward when the park-owned side turns out to be in
    /// front.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // fix ParkEntrance not being snapped from savegame
        if (context.header.savegameVersion <= 5)
        {
            var p = transform.position;
            p.x -= 0.5f;
            transform.position = p;
        }

        // add missing path from savegame
        if (context.header.savegameVersion <= 5)
        {
            var path = AssetManager.Instance.instantiatePrefab<Path>(Prefabs.Path);
            // Places a tile two units ahead along forward after the same half-unit x shift. path2
            // and path3 add and subtract transform.right. These tiles are standalone objects, not
            // entries in pathTiles.
            var pos = transform.position - new Vector3(0.5f, 0, 0) + transform.forward * 2;
            path.transform.position = pos.RoundToTile();
            path.Initialize();

            var path2 = AssetManager.Instance.instantiatePrefab<Path>(Prefabs.Path);
            pos = transform.position - new Vector3(0.5f, 0, 0) + transform.forward*2 + transform.right;
            path2.transform.position = pos.RoundToTile();
            path2.Initialize();

            var path3 = AssetManager.Instance.instantiatePrefab<Path>(Prefabs.Path);
            pos = transform.position - new Vector3(0.5f, 0, 0) + transform.forward*2 - transform.right;
            path3.transform.position = pos.RoundToTile();
            path3.Initialize();
        }

        // fix ParkEntrance forward vectors
        if (context.header.savegameVersion < 26)
        {
            // for parks created before scenario creation,
            // we cannot guarantee that the rotation is correct.
            // Therefore we check it.

            var middle = getTilePos(0, 0);
            var middleLand = GameController.Instance.park.getTerrain(middle);
            var middleBelongsToPark = middleLand.BelongsToPark;

            // Flips forward when tile (0,0) is park land and lies ahead, or is not park land and
            // lies behind. Either way, forward ends up pointing away from the park-owned side.
            var middleOffset = middle - transform.position;
            if (middleBelongsToPark && Vector3.Dot(middleOffset, transform.forward) > 0 ||
                !middleBelongsToPark && Vector3.Dot(middleOffset, transform.forward) < 0
                )
            {
                transform.forward = -transform.forward;
            }
        }
    }

    public override VisualScoreInfo getVisualScore()
    {
        // A fixed visual score of 0.1 for every entrance.
        return new VisualScoreInfo(0.1f);
    }
}
