/*
 * A spawn point that must sit on a flat path tile whose terrain Ownership is 0, with at most one
 * per tile. Placed instances register with the park and unregister in Kill. They also kill
 * themselves when the path beneath them is killed. Tile and centre positions are recomputed on
 * initialize, on preview placement and on deserialize. The indicator shows on a fresh placement;
 * for loaded spawns it appears only when play starts in the scenario editor.
 */
using UnityEngine;

[SerializedPosition]
public class Spawn : BuildableObject {
    [SerializeField]
    private GameObject spawnIndicatorGO;

    [SerializeField]
    private Vector3 spawnIndicatorOffset;
    private GameObject spawnIndicator;

    private Vector3 __centerPosition;
    private TileVector3 __tilePosition;
    private bool __cachedCenterPosition = false;
    private bool __cachedTilePosition = false;
    public Vector3 centerPosition { get; private set; }
    public TileVector3 tilePosition { get; private set; }

    public override bool canBeDestroyed() {
        // Spawns can be removed only in the scenario editor.
        return base.canBeDestroyed() && gameController.isInScenarioEditor;
    }

    public override void Kill() {
        base.Kill();

        if (spawnIndicator != null) {
            DestroyPart(spawnIndicator);
        }

        if (!isPreview) {
            gameController.park.removeSpawn(this);
        }
    }

    public override void Initialize() {
        base.Initialize();

        updatePositionData();

        if (!isDeserialized) {
            showSpawnIndicator();
        } else {
            // Loaded spawns wait for the park to start before showing the indicator, and only if
            // the scenario editor is open at that point.
            EventManager.Instance.OnStartPlayingPark += delegate 
            {
                if (gameController.isInScenarioEditor) {
                    showSpawnIndicator();
                }
            };
        }

        if (!isPreview) {
            // The spawn follows the lifetime of the path block found at its position, when there
            // is one.
            Path path = gameController.park.blockData.getBlock(transform.position) as Path;
            if (path != null) {
                path.OnKilled += PathOnKilled;
            }
            gameController.park.addSpawn(this);
        }
    }

    public override void onPositionedForPreview() {
        base.onPositionedForPreview();

        updatePositionData();
    }

    private void updatePositionData() {
        // For example, position (3.7, y, -1.2) gives tile x 3 and z -2, because floor rounds down,
        // and a centre of (3.5, tileY, -1.5).
        tilePosition = new TileVector3(Mathf.FloorToInt(transform.position.x), MathUtility.roundToTileY(transform.position.y), Mathf.FloorToInt(transform.position.z));
        centerPosition = new Vector3(tilePosition.x + 0.5f, tilePosition.y, tilePosition.z + 0.5f);
    }

    private void showSpawnIndicator() {
        spawnIndicator = Instantiate(spawnIndicatorGO);
        spawnIndicator.transform.parent = transform;
        spawnIndicator.transform.forward = transform.forward;
        spawnIndicator.transform.localPosition = spawnIndicatorOffset;
    }

    public override CanBuild canBuild() {
        Block block = gameController.park.blockData.getBlock(transform.position);
        if (block is Path) {
            if (gameController.park.getTerrain(transform.position).Ownership != 0) {
                return new CanBuild {
                    message = I18N.GetString("This has to be placed on unobtainable terrain."),
                    result = false
                };
            }

            if(((Path)block).slopeHeight > 0f) {
                return new CanBuild {
                    message = I18N.GetString("This has to be placed on a flat path."),
                    result = false
                };
            }

            // This check is what limits the tile to a single spawn.
            bool occupied = gameController.park.isSpawnTile(block.tilePosition);
            return new CanBuild {
                result = !occupied,
                message = (!occupied) ? null : I18N.GetString("This location is already occupied.")
            };
        }

        return new CanBuild { 
            message = I18N.GetString("This has to be placed on a path."), 
            result = false 
        };
    }
    private void PathOnKilled() {
        Kill();
    }

    public override void deserialize(SerializationContext context, System.Collections.Generic.Dictionary<string, object> values) {
        base.deserialize(context, values);

        updatePositionData();
    }
}
