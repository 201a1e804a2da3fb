/*
 * Base component for placeable park objects. It checks whether an object may be built, through
 * land rights, collisions with other build volumes and any buildable child parts. It handles
 * removal by player click, with a time-based refund, and tracks which tiles the object covers.
 * When an object is started outside preview mode or killed, it registers or removes mouse
 * colliders and notifies tile listeners and nearby supports. It also supplies price, category and
 * localized name data, plus serialization rules for flags that blueprints leave out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

[DisallowMultipleComponent]
public class BuildableObject : SerializedMonoBehaviour, IExtractString {
    private const string UndefinedCategoryTag = "Other";
    /// <summary>
    /// Each build layer's value is the matching LayerMasks layer ID.
    /// </summary>
    public enum BuildLayer { DECO_ONLY_ON_WATER = LayerMasks.ID_WATER, TERRAIN = LayerMasks.ID_TERRAIN, SURFACES_FOR_DECO = LayerMasks.ID_MOUSECOLLIDERS }

    [SerializeField] private string displayName = null;

    [BuildableObjectCategoryTagProperty()]
    public string categoryTag = null;

    [BuildableObjectThemeTagProperty]
    public string themeTag = "Generic";

    [BuildableObjectGroupTagProperty]
    public string groupTag = null;

    public float price = 0;

    [EnumFlagsAttribute]
    public BoundingVolume.Layers collidesWith = BoundingVolume.Layers.Buildvolume;

    public bool canAutoRemove = false;
    public bool canBeBlueprinted = true;
    public bool isStatic = true;
    public Vector3 mouseColliderMargin = Vector3.zero;

    [NonSerialized] public List<MouseCollider> mouseColliders = null;

    public bool isAvailableInParks = true;

    /// <summary>
    /// Written only when true and never into blueprints, so a pasted blueprint does not carry
    /// indestructibility.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(false), DontSerializeIn(SerializationContext.Context.Blueprint)]
    public bool isMarkedIndestructible = false;

    [NonSerialized] public bool canBeRefunded = true;


    public CaldavoEvent spawnSound = new CaldavoEvent();
    public CaldavoEvent despawnSound = new CaldavoEvent();
    /// <summary>
    /// Player-removal flag set through setCanBeDestroyedByPlayer; canBeDestroyedByPlayer combines
    /// it with the other checks.
    /// </summary>
    private bool __canBeDestroyedByPlayer = true;

    /// <summary>
    /// Set for non-preview objects created in the scenario editor; such objects are never refunded
    /// on destruction and, like the indestructible flag, are left out of blueprints.
    /// </summary>
    [Serialized, DontSerializeIfValue(false), DontSerializeIn(SerializationContext.Context.Blueprint)]
    bool hasBeenPlacedInScenarioEditor = false;

    protected CrossedTiles _crossedTiles = null;

    public override void Initialize() {
        base.Initialize();

        if (!isPreview && gameController.isInScenarioEditor)
            hasBeenPlacedInScenarioEditor = true;
    }

    /// <summary>
    /// Context clicks only act inside the building tool. The error message appears only for
    /// indestructible-marked objects outside the scenario editor; other undestroyable objects are
    /// ignored silently.
    /// </summary>
    public virtual void onContextClick(bool isInBuildingTool) {
        if (!isInBuildingTool)
            return;

        if (!this.canBeDestroyedByPlayer()) {
            if (this.isMarkedIndestructible && !gameController.isInScenarioEditor)
                ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);

            return;
        }

        if (!this.requiresDestroyConfirmation())
            this.destruct();
        else
            Parkitect.UI.ConfirmationWindow.launch(I18N.GetString("Are you sure you want to remove this?"),
                getName(), onDestructionConfirmed);
    }

    private void onDestructionConfirmed() {
        this.destruct();
    }

    /// <summary>
    /// Destructs every BuildableObject found by retrieveObjectsBelongingToThis and returns true if
    /// at least one of them was actually killed.
    /// </summary>
    public bool destruct() {
        List<SerializedMonoBehaviour> children = new List<SerializedMonoBehaviour>();
        this.retrieveObjectsBelongingToThis(children);

        bool destructed = false;
        foreach (var child in children) {
            var childBo = child as BuildableObject;
            if (childBo != null)
                destructed |= childBo.executeDestruct();
        }

        return destructed;
    }

    /// <summary>
    /// Refund applies once, since canBeRefunded is cleared, and only for non-preview objects not
    /// placed in the scenario editor. Mathf.Lerp clamps its factor, so the refund is the full price
    /// up to age 300 and 20% from age 2700. Example: price 100 at age 1500 gives factor 0.5 and a
    /// refund of 60. The result is rounded to two decimals.
    /// </summary>
    protected virtual bool executeDestruct() {
        TryKill();

        if (hasBeenKilled) {
            if (this.canBeRefunded && !hasBeenPlacedInScenarioEditor && !isPreview) {
                float price = this.getRealPrice();
                int age = ParkInfo.ParkTime - this.spawnedAtTime;

                float relativeRefund =
                    Mathf.Lerp(price, price * 0.2f,
                        (age - 300) / 2400f);

                float refund = Mathf.RoundToInt(relativeRefund * 100) / 100f;

                this.canBeRefunded = false;
                if (refund != 0) {
                    GameController.Instance.park.parkInfo.moneyTransaction(refund,
                        MonthlyTransactions.Transaction.CONSTRUCTION);
                    MoneyLabelMerger.Instance.AddLabel(new MoneyLabelMerger.MoneyLabel() {
                        money = refund,
                        worldPosition = this.getMoneyLabelPosition(),
                        useWorldPosition = true,
                        speed = MoneyLabelMerger.MoneyLabel.Speed.SLOW
                    });
                }
            }

            InternalEventManager.Instance.RaiseOnObjectDestructed(this);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Only colliding objects flagged canAutoRemove are destructed; other colliders are left alone.
    /// </summary>
    public void destructCollidingObjects() {
        List<GameObject> gameObjects = getCollidingGameObjects();

        foreach (GameObject go in gameObjects) {
            BuildableObject buildableObject = go.GetComponent<BuildableObject>();
            if (buildableObject != null && buildableObject.canAutoRemove)
                buildableObject.destruct();
        }
    }

    public void setCanBeDestroyedByPlayer(bool canBeDestructedByPlayer) {
        this.__canBeDestroyedByPlayer = canBeDestructedByPlayer;
    }

    /// <summary>
    /// When the park limits build positions to certain tiles, objects on a land patch outside that
    /// set cannot be removed, whatever the other flags say.
    /// </summary>
    public virtual bool canBeDestroyedByPlayer() {
        if (gameController.park.limitedBuildPositionsTileIDs.Count > 0) {
            LandPatch landPatch = this.getRegisteredAtLandPatch();
            if (landPatch != null && !gameController.park.limitedBuildPositionsTileIDs.Contains(landPatch.getID()))
                return false;
        }

        return this.__canBeDestroyedByPlayer &&
               !this.isMarkedIndestructible &&
               this.canBeDestroyed() &&
               belongsToPark();
    }

    /// <summary>
    /// In the scenario editor, or with building outside park bounds enabled, every object counts as
    /// inside the park.
    /// </summary>
    public virtual bool belongsToPark() {
        return gameController.isInScenarioEditor || Global.CAN_BUILD_OUTSIDE_PARKBOUNDS || this.isValidBuildPosition();
    }

    /// <summary>
    /// ReferenceEquals skips Unity's overloaded null check so colliders are removed even for an
    /// already destroyed object. Destroy is deferred until the end of the frame, so the object
    /// still compares non-null and is detached from its parent at once.
    /// </summary>
    public void DestroyPart(GameObject gameObject) {
        if (!ReferenceEquals(gameObject, null)) {
            MouseCollisions.Instance.removeColliders(this, gameObject);
        }

        Destroy(gameObject);

        if (gameObject != null) {
            gameObject.transform.parent = null;
        }
    }

    protected virtual LandPatch getRegisteredAtLandPatch() {
        return GameController.Instance.park.getTerrain(transform.position);
    }

    protected virtual Vector3 getMoneyLabelPosition() {
        return this.transform.position;
    }

    public virtual void onPositionedForPreview() {
    }

    /// <summary>
    /// Collects objects hit by each of this object's build-volume bounding volumes, tested with the
    /// layers in collidesWith at the current position and rotation; an object hit by several
    /// volumes appears once.
    /// </summary>
    public List<GameObject> getCollidingGameObjects() {
        List<GameObject> gameObjects = new List<GameObject>();
        List<GameObject> collidingGameObjects = new List<GameObject>();

        foreach (BoundingVolume boundingVolume in GetComponents<BoundingVolume>()) {
            if (!boundingVolume.hasMask(BoundingVolume.Layers.Buildvolume))
                continue;

            Collisions.Instance.getColliding(collidingGameObjects, boundingVolume, this.collidesWith,
                this.transform.position, this.transform.rotation);

            for (int j = 0; j < collidingGameObjects.Count; j++) {
                if (!gameObjects.Contains(collidingGameObjects[j])) {
                    gameObjects.Add(collidingGameObjects[j]);
                }
            }
        }

        return gameObjects;
    }

    /// <summary>
    /// Outcome of a build check: whether building is allowed, whether it would remove
    /// auto-removable objects, and an optional message.
    /// </summary>
    public struct CanBuild {
        public bool result;
        public bool removesObjects;
        public string message;

        /// <summary>
        /// Combines checks: building is allowed only if both allow it, objects are removed if
        /// either removes them, and a non-null message from other replaces this one.
        /// </summary>
        public void merge(CanBuild other) {
            result = result && other.result;
            removesObjects = removesObjects || other.removesObjects;

            if (other.message != null)
                message = other.message;
        }

        /// <summary>
        /// Compares outcome only; messages are ignored.
        /// </summary>
        public bool isEquivalent(CanBuild other) {
            return result == other.result && removesObjects == other.removesObjects;
        }
    }

    /// <summary>
    /// Checks run in order: land rights first, then colliding objects, then buildable child parts.
    /// Colliding objects that are auto-removable and not indestructible only set removesObjects.
    /// Any other collision, or the first failing child check, ends the check with its result.
    /// </summary>
    public virtual CanBuild canBuild() {
        CanBuild canBuild = new CanBuild();
        canBuild.result = true;

        if (!isValidBuildPosition()) {
            canBuild.result = false;
            canBuild.message = GlobalStrings.NO_BUILDING_RIGHTS_FOR_LOCATION;
            return canBuild;
        }

        // Check collisions for all colliders:
        List<GameObject> gameObjects = this.getCollidingGameObjects();

        for (int i = 0; i < gameObjects.Count; i++) {
            GameObject go = gameObjects[i];

            BuildableObject bo = go.GetComponent<BuildableObject>();
            if (bo != null && bo.canAutoRemove && !bo.isMarkedIndestructible) {
                canBuild.removesObjects = true;
                continue;
            }

            canBuild.result = false;
            canBuild.message = GlobalStrings.LOCATION_OCCUPIED;
            return canBuild;
        }

        if (canBuild.result) {
            //some objects are made up of parts that are Buildable Objects as well, so check them as well.
            foreach (BuildableObject component in GetComponentsInChildren<BuildableObject>()) {
                if (component == this)
                    continue;

                canBuild.merge(component.canBuild());

                if (!canBuild.result)
                    break;
            }
        }

        return canBuild;
    }

    /// <summary>
    /// The cached tile set is rebuilt when the Y rotation has changed by 1° or more since it was
    /// made. The default covers just the single tile (0, 0) relative to the offset.
    /// </summary>
    protected virtual CrossedTiles getCrossedTilesInstance() {
        if (this._crossedTiles != null) {
            if (Mathf.Abs(transform.eulerAngles.y - this._crossedTiles.rotationY) >= 1.0f)
                this._crossedTiles = null;
        }

        if (this._crossedTiles == null) {
            this._crossedTiles = new CrossedTiles();
            this._crossedTiles.addCrossedTile(new CrossedTileInfo(0, 0));
            this._crossedTiles.rotationY = transform.eulerAngles.y;
        }

        return this._crossedTiles;
    }

    /// <summary>
    /// X and Z offsets are floored to whole tiles; Y keeps the exact height.
    /// </summary>
    protected virtual void setCrossedTilesOffset(CrossedTiles crossedTiles) {
        crossedTiles.offsetX = Mathf.FloorToInt(transform.position.x);
        crossedTiles.offsetY = transform.position.y;
        crossedTiles.offsetZ = Mathf.FloorToInt(transform.position.z);
    }

    public virtual CrossedTiles getCrossedTiles() {
        CrossedTiles crossedTiles = this.getCrossedTilesInstance();
        setCrossedTilesOffset(crossedTiles);

        return crossedTiles;
    }

    /// <summary>
    /// Counts as on water when within 0.1 of the water height of the terrain under it.
    /// </summary>
    public virtual bool isPlacedOnWater() {
        return Mathf.Abs(gameController.park.getTerrain(transform.position).WaterHeight - transform.position.y) <
               0.1f;
    }

    public virtual bool isUnderground() {
        return gameController.park.shouldEnableUndergroundMode(transform.position);
    }

    public virtual bool needsUndergroundViewEnabled() {
        return isUnderground();
    }

    protected virtual bool canBuildAboveTerrainHeightLimit() {
        return false;
    }

    /// <summary>
    /// Every crossed tile must be a valid build position, checked at the lower of the object height
    /// and the tile's minimum Y. Objects allowed above the terrain height limit are checked no
    /// higher than the park's top level, ySize − 1.
    /// </summary>
    protected virtual bool isValidBuildPosition() {
        var cT = getCrossedTiles();
        var yPos = transform.position.y;
        var cTi = cT.crossedTilesInfo;

        if (canBuildAboveTerrainHeightLimit())
            yPos = Mathf.Min(yPos, gameController.park.ySize - 1);

        foreach (CrossedTileInfo c in cTi) {
            if (!GameController.Instance.park.isValidBuildPosition(new Vector3(c.getWorldX(),
                    Mathf.Min(yPos, c.getMinY()), c.getWorldZ()))
                   )
                return false;
        }

        return true;
    }

    /// <summary>
    /// A CustomSize component scales the configured price by its value; otherwise the price is used
    /// as is.
    /// </summary>
    public virtual float getBasePrice() {
        float multiplier = 1;

        CustomSize customSize = GetComponent<CustomSize>();

        if (customSize != null)
            multiplier *= customSize.getValue();

        return price * multiplier;
    }

    public virtual float getRealPrice() {
        return getBasePrice();
    }

    public virtual bool isAvailable() {
        return isAvailableInParks;
    }

    /// <summary>
    /// Null or empty tags report as "Other".
    /// </summary>
    public string getCategoryTag() {
        if (isUncategorized())
            return UndefinedCategoryTag;

        return categoryTag;
    }

    public bool isUncategorized() {
        return string.IsNullOrEmpty(categoryTag);
    }

    /// <summary>
    /// Supports whose Support-layer volumes overlap any of this object's build volumes are told
    /// that a possibly colliding object has appeared or vanished.
    /// </summary>
    private void notifyCollidingSupports() {
        List<GameObject> collidingObjects = new List<GameObject>();

        foreach (BoundingVolume boundingVolume in GetComponents<BoundingVolume>()) {
            if (!boundingVolume.hasMask(BoundingVolume.Layers.Buildvolume))
                continue;

            Collisions.Instance.getColliding(collidingObjects, boundingVolume, BoundingVolume.Layers.Support);

            for (int j = 0; j < collidingObjects.Count; j++) {
                Support support = collidingObjects[j].GetComponentInParent<Support>(true);

                if(support != null)
                    support.onNewPossiblyCollidingObjectBuilt();
            }
        }
    }

    public virtual void onBuild() {
    }

    /// <summary>
    /// Colliders are always removed and bounding volumes unregistered; listeners, supports and the
    /// despawn sound are handled only for non-preview objects.
    /// </summary>
    protected override void onKill() {
        base.onKill();

        MouseCollisions.Instance.removeColliders(this);
        foreach (var collider in GetComponents<BoundingVolume>()) {
            collider.unregister();
        }

        if (!isPreview) {
            this.notifyObjectChangeListeners();
            this.notifyCollidingSupports();
            this.despawnSound.play2D(-1);
        }
    }

    /// <summary>
    /// Non-preview objects are queued for batching, get mouse colliders and notify neighbours
    /// before the base start logic runs.
    /// </summary>
    public override void eventStart() {
        if (!isPreview) {
            RuntimeBatcher.Instance.addToBatchQueue(gameObject);
            MouseCollisions.Instance.addColliders(this);

            this.notifyObjectChangeListeners();
            this.notifyCollidingSupports();
        }

        base.eventStart();
    }

    /// <summary>
    /// Notifies listeners registered at the tile holding this object's floored X and Z position;
    /// null entries are skipped.
    /// </summary>
    private void notifyObjectChangeListeners() {
        foreach (ITileListenerObjectChanged listener in gameController.park.tileObjectPlacedRegistry.getObjects(
                     Mathf.FloorToInt(this.transform.position.x),
                     Mathf.FloorToInt(this.transform.position.z))) {
            if (listener == null)
                continue;

            listener.onTileObjectChanged();
        }
    }

    public void setDisplayName(string displayName) {
        this.displayName = displayName;
    }

    public string getUnlocalizedName() {
        return displayName;
    }

    public override string getName() {
        return I18N.GetParticularString("BuildableObject", getUnlocalizedName());
    }

    public virtual Builder instantiateBuilder() {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Yields the context and display name as a pair, then each part of the category path split at
    /// '/'.
    /// </summary>
    public virtual IEnumerable<object> extractString() {
        yield return new[] { "BuildableObject", displayName };

        if (categoryTag != null)
            foreach (var categoryPathPart in categoryTag.Split('/')) yield return categoryPathPart;
    }

    /// <summary>
    /// Returns the centre of tile (x, z) in a grid of xSize × zSize tiles centred on position.
    /// Example: xSize 3 gives x offsets −1, 0, 1; xSize 2 gives −0.5 and 0.5.
    /// </summary>
    public Vector3 getTilePos(int x, int z, int xSize, int zSize, Vector3 position) {
        int xOffset = xSize / 2;
        int zOffset = zSize / 2;

        float xPositionOffset = 0.5f - (xSize / 2f - (xSize / 2));
        float zPositionOffset = 0.5f - (zSize / 2f - (zSize / 2));

        return new Vector3((float) x - xOffset + xPositionOffset, 0.0f, (float) z - zOffset + zPositionOffset) +
               position;
    }

    /// <summary>
    /// For savegames and scenarios whose header version is below 36, the scenario-editor flag is
    /// taken to be true for objects spawned at park time 0.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        if (context.isContext(SerializationContext.Context.Savegame) ||
            context.isContext(SerializationContext.Context.Scenario)) {
            if (context.header.savegameVersion < 36)
                hasBeenPlacedInScenarioEditor = (this.spawnedAtTime == 0);
        }
    }
}
