/*
 * Base for a one-tile piece that sits on the tile grid and that people walk on. Initialize snaps
 * the transform to a tile centre and derives the tile and centre positions. It then registers the
 * block, clears its cached neighbour arrays and makes adjacent blocks reset theirs, and defers
 * building the platform, supports and tunnel frames. Adjacency comes from BlockData and is cached.
 * Connections are the adjacent blocks that pass a two-way check of walls and walkable flags, and
 * their side bitmask picks platform tiles and support spots. Terrain, water and neighbour changes
 * rebuild those parts, and onKill unregisters the block and notifies its neighbours.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using JetBrains.Annotations;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Serialization;
using Object = System.Object;

[SerializedPosition] [SerializedRotation]
public abstract class Block : BuildableObject, ITerraformListener, IWaterChangedListener, IExtractDebugInfo, ISurface
{
    /// <summary>
    /// Read by canMoveFromThisTo. NOT_WALKABLE rejects every move and WALKABLE allows any move.
    /// DIRECTIONAL allows moves along the forward axis in either direction (|dot| &gt; 0.5).
    /// FORWARD allows moves only ahead of forward (dot &gt; 0.5).
    /// </summary>
    public enum WalkableFlagType
    {
        NOT_WALKABLE = 0,
        WALKABLE = 1,

        DIRECTIONAL = 2,
        FORWARD = 3
    }

    /// <summary>
    /// Distance from the block centre toward a side at which support pillars are placed, just
    /// inside the 0.5 tile edge.
    /// </summary>
    protected const float pillarDistance = 0.425f;
    [NonSerialized] public bool dontRenderOnStart = false;
    [NonSerialized] public bool dontRegisterBlock = false;
    [NonSerialized] public ushort connectivityIDGuests = 0;
    [NonSerialized] public ushort connectivityIDStaff = 0;
    /// <summary>
    /// Assigned in Awake from the park. Initialize swaps it for the ghost block data on previews,
    /// and registration and all adjacency lookups go through it.
    /// </summary>
    [NonSerialized] public BlockData blockData;
    [NonSerialized] public List<Support> supports;
    private List<GameObject> tunnelFrames;
    public float slopeDistanceMultiplier { get; protected set; } = 1.0f;
    public WalkableFlagType walkableFlag = WalkableFlagType.WALKABLE;
    public bool hasPlatform = true;
    public bool hasSupports = true;
    public bool hasTunnelFrames = true;
    

    /// <summary>
    /// Raised on every assignment to PeopleOnBlock, even when the value is unchanged or was
    /// clamped.
    /// </summary>
    public MainThreadEvent OnPeopleOnBlockChanged = new MainThreadEvent();

    private int peopleOnBlock;
    /// <summary>
    /// Lazy caches where null means stale. getConnected and getAdjacent rebuild them, and
    /// Initialize and onConnectivityChanged reset them.
    /// </summary>
    private BlockNeighbour[] connected;
    private BlockNeighbour[] adjacent;

    public GameObject platform { get; protected set; }

    /// <summary>
    /// Indexed by side and used as the facing of attached objects; each entry is the negation of
    /// the matching attachmentDirections entry, so attachments face inward.
    /// </summary>
    static protected Vector3[] attachmentForwards = new Vector3[]
    {
        Vector3.forward, Vector3.left, Vector3.back, Vector3.right
    };

    /// <summary>
    /// Outward direction from the centre for each side index: 0 is -z, 1 is +x, 2 is +z and 3 is
    /// -x. The corner checks in getTileMappingBitmask rely on this order.
    /// </summary>
    public static Vector3[] attachmentDirections = new Vector3[]
    {
        Vector3.back, Vector3.right, Vector3.forward, Vector3.left
    };

    /// <summary>
    /// tilePosition plus 0.5 on x and z; y equals the tile y.
    /// </summary>
    public Vector3 centerPosition { get; private set; }
    public TileVector3 tilePosition { get; private set; }
    public CachedTransform cachedTransform;

    protected bool isRegistered = false;

    public int PeopleOnBlock
    {
        get { return this.peopleOnBlock; }
        // Negative values clamp to zero, so decrementing from 0 stores 0 rather than -1.
        set
        {
            this.peopleOnBlock = value;
            if (this.peopleOnBlock < 0)
            {
                this.peopleOnBlock = 0;
            }

            OnPeopleOnBlockChanged.raise();
        }
    }

    protected Block()
    {
    }

    /// <summary>
    /// cachedTransform is created here, and updatePositionData reads it, so Awake must run before
    /// Initialize, onPositionedForPreview or deserialize.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        blockData = gameController.park.blockData;
        this.cachedTransform = new CachedTransform(this.transform);
    }

    /// <summary>
    /// The order matters. render snaps the transform before updatePositionData reads it, and the
    /// ghost data swap comes before registerBlock so a preview registers into ghost data. The
    /// caches are cleared before neighbours are informed so adjacency is looked up again with this
    /// block now present.
    /// </summary>
    public override void Initialize()
    {
        if (!dontRenderOnStart)
        {
            render();
        }

        updatePositionData();

        // Swaps only while the block still holds the park's main data, so a block given other data
        // before Initialize keeps it.
        if (isPreview && blockData == gameController.park.blockData)
        {
            blockData = gameController.park.ghostBlockData;
        }

        registerBlock();
        connected = null;
        adjacent = null;
        informNeighboursAboutChange(false);

        DelayedExecution.add(this.gameObject, spawnDecorators);

        base.Initialize();
    }

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();

        updatePositionData();
    }

    /// <summary>
    /// A block covers one tile. The entry at offset (0,0) is created once and moved to the tile by
    /// setCrossedTilesOffset.
    /// </summary>
    protected override CrossedTiles getCrossedTilesInstance()
    {
        if (_crossedTiles == null)
        {
            _crossedTiles = new CrossedTiles();
            this._crossedTiles.addCrossedTile(new CrossedTileInfo(0, 0));
        }

        return _crossedTiles;
    }

    protected override void setCrossedTilesOffset(CrossedTiles crossedTiles)
    {
        crossedTiles.offsetX = this.tilePosition.x;
        crossedTiles.offsetY = this.tilePosition.y;
        crossedTiles.offsetZ = this.tilePosition.z;
    }

    protected override bool isValidBuildPosition()
    {
        return GameController.Instance.park.isValidBuildPosition(new Vector3(tilePosition.x, tilePosition.y, tilePosition.z));
    }

    /// <summary>
    /// Example: position (3.5, 2, 7.5) gives tile x 3 and z 7 with y from roundToTileY, and centre
    /// (3.5, y, 7.5). syncRead first refreshes the cached transform that getTopSideY and
    /// getBottomSideY later use.
    /// </summary>
    private void updatePositionData()
    {
        this.cachedTransform.syncRead();
        this.tilePosition = new TileVector3(
            Mathf.FloorToInt(this.transform.position.x),
            MathUtility.roundToTileY(this.transform.position.y),
            Mathf.FloorToInt(this.transform.position.z));
        this.centerPosition = new Vector3(
            tilePosition.x + 0.5f,
            tilePosition.y,
            tilePosition.z + 0.5f);
    }

    public override Builder instantiateBuilder()
    {
        Builder instanceGO =
            Instantiate(ScriptableSingleton<AssetManager>.Instance.blockBuilderGO);
        instanceGO.setBuiltObject(this);

        return instanceGO;
    }

    /// <summary>
    /// Runs deferred through DelayedExecution from Initialize, recalculateConnections and neighbour
    /// changes, so it sees the connectivity in place at that time.
    /// </summary>
    protected virtual void spawnDecorators()
    {
        spawnPlatformAndSupports();

        if (!isPreview) MouseCollisions.Instance.addColliders(this);
    }

    /// <summary>
    /// dontRegisterBlock skips registration entirely. Previews are added to their block data but
    /// kept out of the park's block registry, and isRegistered lets unregisterBlock undo only what
    /// was actually done.
    /// </summary>
    protected virtual void registerBlock()
    {
        if (!dontRegisterBlock)
        {
            this.isRegistered = true;
            blockData.addBlock(this);

            if (!this.isPreview) gameController.park.blockRegistry.addObject(this, tilePosition.x, tilePosition.z);
        }
    }

    protected virtual void unregisterBlock()
    {
        if (this.isRegistered)
        {
            this.isRegistered = false;
            if (blockData != null) blockData.removeBlock(this);

            if (!this.isPreview) gameController.park.blockRegistry.removeObject(this, tilePosition.x, tilePosition.z);
        }
    }

    public virtual void onTerraformed()
    {
        spawnPlatformAndSupports();
    }

    /// <summary>
    /// Only the tunnel frames depend on water level, so the platform and supports are left as they
    /// are.
    /// </summary>
    public void onWaterChanged()
    {
        if (!this.hasTunnelFrames || isBlueprint) return;

        if (this.tunnelFrames != null)
        {
            foreach (GameObject tunnelFrame in this.tunnelFrames)
            {
                DestroyPart(tunnelFrame.gameObject);
            }

            this.tunnelFrames.Clear();
        }

        spawnTunnel();
    }

    /// <summary>
    /// Old parts are destroyed before new ones are built, so repeated calls do not stack
    /// duplicates. When no terrain exists at the centre, the parts are removed but nothing is
    /// rebuilt.
    /// </summary>
    protected virtual void spawnPlatformAndSupports()
    {
        if (!hasPlatform && !hasSupports && !hasTunnelFrames) return;
        
        // remove existing platform
        if (this.hasPlatform && this.platform != null)
        {
            DestroyPart(this.platform);
            this.platform = null;
        }

        // remove existing supports
        if (this.hasSupports && this.supports != null)
        {
            foreach (Support support in this.supports)
            {
                DestroyPart(support.gameObject);
            }

            this.supports.Clear();
        }
        
        // remove existing tunnel frames
        if (this.hasTunnelFrames && this.tunnelFrames != null)
        {
            foreach (GameObject tunnelFrame in this.tunnelFrames)
            {
                DestroyPart(tunnelFrame.gameObject);
            }
            
            this.tunnelFrames.Clear();
        }

        LandPatch landPatch = gameController.park.getTerrain(this.centerPosition);
        if (landPatch == null) return;
        // The bottom is measured at the block centre from tile y. Example: tile y 2 with a local
        // bottom of 0 gives bottomY 2.
        float bottomY = this.centerPosition.y + getLocalBottomSideY(Vector3.zero);

        if (!this.isPreview)
        {
            // Ground decorators are cleared when the block bottom reaches down to or below the
            // highest terrain point of the patch; previews leave them alone.
            if (bottomY <= landPatch.getHighestHeight())
            {
                landPatch.removeGroundDecorators();
            }
        }

        float lowestHeight = landPatch.getLowestHeight();
        // Example: with bottomY 2, a lowest terrain height of 1.5 builds the platform and
        // supports, while a lowest height of 2 skips them unless alwaysSpawnPlatform is true.
        if (bottomY > lowestHeight || alwaysSpawnPlatform())
        {
            // Also carries the corner bits 4–7. instantiateSupports reads only bits 0–3.
            int mapTilesBitmask = this.getTileMappingBitmask();
            if (this.hasPlatform) this.instantiatePlatform(mapTilesBitmask);
            if (this.hasSupports) this.instantiateSupports(landPatch, mapTilesBitmask);
        }
        
        if (this.hasTunnelFrames && !isBlueprint)
        {
            spawnTunnel();
        }

        MouseCollisions.Instance.addColliders(this);
    }

    /// <summary>
    /// Applies only to blocks whose top is under terrain or water. Each connected side whose
    /// neighbour is above both gets an opening frame, and a null neighbour block counts as open.
    /// The frame is glass when this block is underwater.
    /// </summary>
    protected virtual void spawnTunnel()
    {
        bool isUnderground = this.isUnderground();
        bool isUnderwater = this.isUnderwater();
        if (isUnderground || isUnderwater)
        {
            foreach (BlockNeighbour connected in this.getConnected())
            {
                bool connectedUnderground = false;
                bool connectedUnderwater = false;

                if (connected.block != null)
                {
                    connectedUnderground = connected.block.isUnderground();
                    connectedUnderwater = connected.block.isUnderwater();
                }

                // An underwater block that is above ground but joins an underground neighbour gets
                // a glass transition frame on that side.
                bool transitionOutOfGround = isUnderwater && !isUnderground && connectedUnderground;

                // Parsed as (!a && !b) || transition, so a transition side gets a frame even
                // though its neighbour is underground.
                if (!connectedUnderground && !connectedUnderwater || transitionOutOfGround)
                {
                    GameObject original = ScriptableSingleton<AssetManager>.Instance.pathTunnelFrameGO;
                    if (isUnderwater) original = ScriptableSingleton<AssetManager>.Instance.glassPathTunnelFrameGO;
                    if (transitionOutOfGround)
                        original = ScriptableSingleton<AssetManager>.Instance.glassPathTunnelTransitionFrameGO;
                    instantiateTunnelFrame(original, connected.side);
                }
            }

            // A glass tunnel with exactly one connection ends in a cap on the opposite side.
            // Example: connected side 1 gives a cap on side (1 + 2) % 4 = 3.
            if (isUnderwater && !isUnderground && this.getConnected().Length == 1)
            {
                instantiateTunnelFrame(
                    ScriptableSingleton<AssetManager>.Instance.glassPathTunnelEndCapGO,
                    (this.getConnected()[0].side + 2) % 4
                );
            }
        }
    }

    /// <summary>
    /// Adds a pillar on each side whose bit is clear, meaning the sides without a connection.
    /// Example: bitmask 0b0101 (sides 0 and 2 connected) places pillars on sides 1 and 3.
    /// </summary>
    protected virtual void instantiateSupports(LandPatch landPatch, int connectedSides)
    {
        if ((connectedSides & 1 << 0) == 0)
        {
            spawnSupportAt(landPatch, 0);
        }

        if ((connectedSides & 1 << 1) == 0)
        {
            spawnSupportAt(landPatch, 1);
        }

        if ((connectedSides & 1 << 2) == 0)
        {
            spawnSupportAt(landPatch, 2);
        }

        if ((connectedSides & 1 << 3) == 0)
        {
            spawnSupportAt(landPatch, 3);
        }
    }

    /// <summary>
    /// The frame is parented to the block, faces inward (the negated side direction) and sits on
    /// the top surface at the side edge (distance 0.5). The list is created on first use.
    /// </summary>
    private GameObject instantiateTunnelFrame(GameObject frameGO, int side)
    {
        GameObject tunnelFrame = Instantiate(frameGO, this.transform);
        tunnelFrame.transform.forward = -attachmentDirections[side];
        tunnelFrame.transform.localPosition = getTopSideLocalPosition(this.transform, 0.5f, side);

        if (this.tunnelFrames == null) this.tunnelFrames = new List<GameObject>();
        this.tunnelFrames.Add(tunnelFrame);

        return tunnelFrame;
    }

    protected virtual bool alwaysSpawnPlatform()
    {
        return false;
    }

    protected virtual PathTileMapper getPlatformTileMapper()
    {
        return ScriptableSingleton<AssetManager>.Instance.platformTileMapper;
    }

    /// <summary>
    /// The tile model is chosen from the connection bitmask, including corner bits. It is placed at
    /// the block origin, lifted by 0.001, and given the block's layer.
    /// </summary>
    protected virtual void instantiatePlatform(int connectedSides)
    {
        this.platform =
            getPlatformTileMapper().instantiateTileFor(connectedSides);
        this.platform.transform.position = this.transform.position;
        this.platform.transform.parent = this.transform;
        this.platform.transform.localPosition = new Vector3(0, 0.001f, 0);
        this.platform.SetLayerRecursively(this.gameObject.layer);
    }

    protected virtual GameObject getSupportPrefab()
    {
        return getPlatformTileMapper().supportPillarGO;
    }

    /// <summary>
    /// Builds a pillar only when the bottom point on that side is more than 0.25 above the terrain
    /// beneath it. Example: bottom 3.0 over terrain 2.8 leaves a gap of 0.2 and no pillar, while
    /// terrain 2.5 gives 0.5 and a pillar. The pillar is lowered 0.04 and its bottom is set to the
    /// terrain point.
    /// </summary>
    protected virtual void spawnSupportAt(LandPatch landPatch, int side)
    {
        if (landPatch == null) return;
        Vector3 position = getBottomSideWorldPosition(pillarDistance, side);
        Vector3 point = landPatch.getPoint(position);

        if (position.y - point.y > 0.25f)
        {
            if (this.supports == null) this.supports = new List<Support>();
            SupportPillar pillar = Instantiate(this.getSupportPrefab()).GetComponent<SupportPillar>();
            this.setBottomSidePosition(pillar.gameObject, pillarDistance, side);
            pillar.transform.Translate(0, -0.04f, 0);
            pillar.setBottom(point);
            pillar.Initialize();
            if (this.isPreview) pillar.gameObject.SetLayerRecursively(this.gameObject.layer);

            this.supports.Add(pillar);
        }
    }

    /// <summary>
    /// True when the top surface at the centre lies below the highest terrain point of the patch.
    /// Unlike bottomY it uses the transform's y; with no terrain the result is false.
    /// </summary>
    public override bool isUnderground()
    {
        bool underground = false;

        LandPatch landPatch = gameController.park.getTerrain(this.centerPosition);
        if (landPatch == null) return underground;
        float topY = this.transform.position.y + getLocalTopSideY(Vector3.zero);
        float terrainHeight = landPatch.getHighestHeight();
        underground = topY < terrainHeight;
        return underground;
    }

    /// <summary>
    /// True when the top surface at the centre lies below the water height. It is false when the
    /// patch is missing or has no water.
    /// </summary>
    public virtual bool isUnderwater()
    {
        bool underground = false;

        LandPatch landPatch = gameController.park.getTerrain(this.centerPosition);
        if (landPatch == null || !landPatch.hasWater()) return underground;
        float topY = this.transform.position.y + getLocalTopSideY(Vector3.zero);
        underground = topY < landPatch.WaterHeight;
        return underground;
    }
    
    public virtual bool isDirectlyCovered()
    {
        return false;
    }

    protected Vector3 getTopSideLocalPosition(float distance, int side)
    {
        return getTopSideLocalPosition(this.transform, distance, side);
    }

    /// <summary>
    /// The side direction is converted into local space so the side index stays a world direction
    /// on rotated blocks. The y then comes from the subclass's top surface at that local point.
    /// </summary>
    protected Vector3 getTopSideLocalPosition(Transform transform, float distance, int side)
    {
        Vector3 result = transform.InverseTransformDirection(attachmentDirections[side]) * distance;
        result.y = getLocalTopSideY(result);
        return result;
    }

    protected Vector3 getTopSideWorldPosition(float distance, int side)
    {
        return this.transform.TransformPoint(getTopSideLocalPosition(distance, side));
    }

    protected Vector3 getBottomSideLocalPosition(float distance, int side)
    {
        return getBottomSideLocalPosition(this.transform, distance, side);
    }

    /// <summary>
    /// Same as the top-side version but reads the bottom surface, which supports use.
    /// </summary>
    protected Vector3 getBottomSideLocalPosition(Transform transform, float distance, int side)
    {
        Vector3 result = transform.InverseTransformDirection(attachmentDirections[side]) * distance;
        result.y = getLocalBottomSideY(result);
        return result;
    }

    protected Vector3 getBottomSideWorldPosition(float distance, int side)
    {
        return this.transform.TransformPoint(getBottomSideLocalPosition(distance, side));
    }

    /// <summary>
    /// Virtual so subclasses can change how attachments on a side face. setTopSidePosition and
    /// setBottomSidePosition use it.
    /// </summary>
    public virtual Vector3 getAttachmentForward(int side)
    {
        return attachmentForwards[side];
    }

    protected void setTopSidePosition(GameObject attachmentInstance, float distance, int side)
    {
        attachmentInstance.transform.parent = this.transform;
        attachmentInstance.transform.localPosition = getTopSideLocalPosition(distance, side);
        attachmentInstance.transform.forward = getAttachmentForward(side);
    }

    protected void setBottomSidePosition(GameObject attachmentInstance, float distance, int side)
    {
        attachmentInstance.transform.parent = this.transform;
        attachmentInstance.transform.localPosition = getBottomSideLocalPosition(distance, side);
        attachmentInstance.transform.forward = getAttachmentForward(side);
    }

    public virtual bool isSideSloped(int side)
    {
        return false;
    }

    public virtual bool isFlat()
    {
        return true;
    }

    /// <summary>
    /// World point at the middle of that side's edge, on the top surface.
    /// </summary>
    public Vector3 getSideCenterPosition(int side)
    {
        return getTopSideWorldPosition(0.5f, side);
    }

    /// <summary>
    /// The side index is not used. This only projects worldPosition onto the top surface.
    /// </summary>
    public Vector3 getSideSlopePosition(int side, Vector3 worldPosition)
    {
        return getPoint(worldPosition);
    }

    /// <summary>
    /// Gets the surface normal of the top of the block in the center of the block.
    /// </summary>
    public virtual Vector3 getNormal()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Keeps the local x and z of worldPosition and replaces its local y with the top surface
    /// height there, then converts back to world space.
    /// </summary>
    public Vector3 getPoint(Vector3 worldPosition)
    {
        Vector3 result = this.transform.InverseTransformPoint(worldPosition);
        result.y = getLocalTopSideY(result);
        return this.transform.TransformPoint(result);
    }

    /// <summary>
    /// Corners 0–3 are (-x,-z), (+x,-z), (+x,+z) and (-x,+z), offset from the transform position.
    /// Any other index projects the position itself.
    /// </summary>
    public Vector3 getCornerPoint(int cornerIndex)
    {
        Vector3 result = this.transform.position;
        if (cornerIndex == 0)
        {
            result = result + new Vector3(-0.5f, 0, -0.5f);
        }
        else if (cornerIndex == 1)
        {
            result = result + new Vector3(0.5f, 0, -0.5f);
        }
        else if (cornerIndex == 2)
        {
            result = result + new Vector3(0.5f, 0, 0.5f);
        }
        else if (cornerIndex == 3)
        {
            result = result + new Vector3(-0.5f, 0, 0.5f);
        }

        return getPoint(result);
    }

    /// <summary>
    /// Unregistering first keeps this block out of the data that neighbours consult once their
    /// caches are cleared. removed = true tells them it is going away.
    /// </summary>
    protected override void onKill()
    {
        base.onKill();
        unregisterBlock();
        informNeighboursAboutChange(true);
    }

    /// <summary>
    /// Called once after creating instance.
    /// The object is still placed at it's preview position when this method is called.
    /// </summary>
    public virtual void render()
    {
        if (this.transform.parent == null)
        {
            this.transform.parent = gameController.park.gameObject.transform;
        }

        this.transform.position =
            new Vector3(
                Mathf.FloorToInt(this.transform.position.x) + 0.5f,
                MathUtility.roundToTileY(this.transform.position.y),
                Mathf.FloorToInt(this.transform.position.z) + 0.5f);
    }

    public virtual UnityEngine.Vector3 makeValidWalkToPosition(UnityEngine.Vector3 walkFrom,
        UnityEngine.Vector3 walkTo)
    {
        // Only y changes; x and z are kept and may lie outside the tile.
        walkTo.y = getTopSideY(walkTo);

        return walkTo;
    }

    public virtual UnityEngine.Vector3 makeValidItemTossPosition(UnityEngine.Vector3 position)
    {
        return position;
    }

    /// <summary>
    /// Moves toPoint onto the square of half-width borderDistance around the centre, leaving y
    /// untouched. A point outside on both axes is clamped to the nearest corner.
    /// </summary>
    public Vector3 getClosestBorderPoint(Vector3 toPoint, float borderDistance = 0.499f)
    {
        float minX = this.centerPosition.x - borderDistance;
        float maxX = this.centerPosition.x + borderDistance;

        float minZ = this.centerPosition.z - borderDistance;
        float maxZ = this.centerPosition.z + borderDistance;

        Vector3 result = toPoint;
        bool pointWasValid = false;

        if (toPoint.x < minX)
            result.x = minX;
        else if (toPoint.x > maxX)
            result.x = maxX;
        else
            pointWasValid = true;

        if (toPoint.z < minZ)
            result.z = minZ;
        else if (toPoint.z > maxZ)
            result.z = maxZ;
        else
            pointWasValid = true;

        // Reached when either axis is within range. The strictly smallest signed distance picks
        // the edge, and a negative distance on an outside axis keeps that clamp. Example: centre
        // (3.5, 7.5) and point (3.6, 7.9) give distances x 0.599/0.399 and z 0.899/0.099, so z
        // becomes 7.999. With a tie, no branch matches and an inside point is returned unchanged.
        if (pointWasValid)
        {
            //toPoint must be outside of this block -> find closest border

            float minDistX = toPoint.x - minX;
            float maxDistX = maxX - toPoint.x;
            float minDistZ = toPoint.z - minZ;
            float maxDistZ = maxZ - toPoint.z;

            if (minDistX < minDistZ && minDistX < maxDistZ && minDistX < maxDistX)
                result.x = minX;
            else if (maxDistX < minDistZ && maxDistX < maxDistZ && maxDistX < minDistX)
                result.x = maxX;
            else if (minDistZ < minDistX && minDistZ < maxDistX && minDistZ < maxDistZ)
                result.z = minZ;
            else if (maxDistZ < minDistZ && maxDistZ < minDistX && maxDistZ < maxDistX)
                result.z = maxZ;
        }

        return result;
    }

    /// <summary>
    /// The base block is flat with its top at the origin height. Subclasses override this for
    /// slopes and raised surfaces.
    /// </summary>
    public virtual float getLocalTopSideY(Vector3 atLocalPosition)
    {
        return 0;
    }

    /// <summary>
    /// Built on tilePosition.y and cachedTransform, so it is only correct after updatePositionData
    /// has run for the current position.
    /// </summary>
    public virtual float getTopSideY(Vector3 atGlobalPosition)
    {
        return tilePosition.y + getLocalTopSideY(this.cachedTransform.InverseTransformPoint(atGlobalPosition));
    }

    public virtual float getLocalBottomSideY(Vector3 atLocalPosition)
    {
        return 0;
    }

    public virtual float getBottomSideY(Vector3 atGlobalPosition)
    {
        return tilePosition.y + getLocalBottomSideY(this.cachedTransform.InverseTransformPoint(atGlobalPosition));
    }

    public bool canMoveFromThisTo(Block otherBlock)
    {
        return canMoveFromThisTo(otherBlock, this.cachedTransform.forward);
    }

    /// <summary>
    /// otherBlock must share x or z with this block, so diagonal neighbours are rejected, while one
    /// directly above or below passes. Example: with forward +z, a neighbour at +x gives dot 0 and
    /// fails both DIRECTIONAL and FORWARD. A neighbour at -z gives dot -1, which passes DIRECTIONAL
    /// but fails FORWARD.
    /// </summary>
    protected virtual bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
    {
        if (otherBlock == null ||
            (!Mathf.Approximately(otherBlock.cachedTransform.position.x, this.cachedTransform.position.x) &&
             !Mathf.Approximately(otherBlock.cachedTransform.position.z, this.cachedTransform.position.z)))
            return false;
        // A wall on this tile blocks the move when it might block at this height and covers the
        // side the neighbour is on. A side outside 0–3, as for a block that is not adjacent, skips
        // the wall check.
        if (this.canBeSplitByWalls() && otherBlock.canBeSplitByWalls())
        {
            int side = this.getAdjacentSide(otherBlock);
            if (side >= 0 && side < 4)
            {
                List<Wall> walls = gameController.park.walls.getWalls(this.tilePosition.x, this.tilePosition.z);
                for (int i = 0; i < walls.Count; i++)
                {
                    Wall wall = walls[i];
                    if (wall.mightBlockAtHeight(this.tilePosition.y) && wall.isSideBlocked(side)) return false;
                }
            }
        }

        if (walkableFlag == WalkableFlagType.DIRECTIONAL)
        {
            Vector3 dir = (otherBlock.cachedTransform.position - this.cachedTransform.position).normalized;

            return Mathf.Abs(Vector3.Dot(forward, dir)) > 0.5f;
        }
        else if (walkableFlag == WalkableFlagType.FORWARD)
        {
            Vector3 dir = (otherBlock.cachedTransform.position - this.cachedTransform.position).normalized;

            return Vector3.Dot(forward, dir) > 0.5f;
        }
        else if (walkableFlag == WalkableFlagType.WALKABLE)
        {
            return true;
        }

        return false;
    }

    public bool canMoveBetweenThisAnd(Block toBlock)
    {
        return canMoveBetweenThisAnd(toBlock, this.cachedTransform.forward);
    }

    /// <summary>
    /// The move must be allowed both ways. The given forward applies only to this block, and the
    /// reverse check uses the other block's own forward.
    /// </summary>
    public bool canMoveBetweenThisAnd(Block toBlock, Vector3 forward)
    {
        return canMoveFromThisTo(toBlock, forward) &&
               toBlock.canMoveFromThisTo(this);
    }

    protected bool canConnectWith(Block toBlock)
    {
        return canConnectWith(toBlock, this.cachedTransform.forward);
    }

    /// <summary>
    /// By default a connection needs only a one-way move from this block;
    /// canCreateConnectionBetweenThisAnd makes it mutual.
    /// </summary>
    protected virtual bool canConnectWith(Block toBlock, Vector3 forward)
    {
        return canMoveFromThisTo(toBlock, forward);
    }

    protected bool canCreateConnectionBetweenThisAnd(Block toBlock)
    {
        return canCreateConnectionBetweenThisAnd(toBlock, this.cachedTransform.forward);
    }

    protected bool canCreateConnectionBetweenThisAnd(Block toBlock, Vector3 forward)
    {
        return canConnectWith(toBlock, forward) &&
               toBlock.canConnectWith(this);
    }

    protected bool hasOpenSlotForConnectingWith(Block toBlock)
    {
        return hasOpenSlotForConnectingWith(toBlock, this.cachedTransform.forward);
    }

    /// <summary>
    /// The base block never runs out of slots; openConnectionSlotsExistBetweenThisAnd needs both
    /// blocks to report one.
    /// </summary>
    protected virtual bool hasOpenSlotForConnectingWith(Block toBlock, Vector3 forward)
    {
        return true;
    }

    public bool openConnectionSlotsExistBetweenThisAnd(Block toBlock)
    {
        return openConnectionSlotsExistBetweenThisAnd(toBlock, this.cachedTransform.forward);
    }

    public bool openConnectionSlotsExistBetweenThisAnd(Block toBlock, Vector3 forward)
    {
        return hasOpenSlotForConnectingWith(toBlock, forward) &&
               toBlock.hasOpenSlotForConnectingWith(this);
    }

    public virtual bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        return true;
    }

    /// <summary>
    /// Can an agent wander from this block to <paramref name="fromBlock"/>.
    /// </summary>
    /// <param name="fromBlock">The block from which the agent wandered.</param>
    /// <param name="byPerson">The agent wandering.</param>
    /// <returns></returns>
    public virtual bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        return canBeSteppedOn(fromBlock, byPerson);
    }

    protected virtual bool canBeSplitByWalls()
    {
        return true;
    }

    /// <summary>
    /// Filters the cached adjacency. Entries with a negative side are skipped, and the remaining
    /// ones need a mutual connection check.
    /// </summary>
    protected virtual List<BlockNeighbour> findConnected()
    {
        List<BlockNeighbour> neighbours = new List<BlockNeighbour>();

        foreach (BlockNeighbour blockNeighbour in this.getAdjacent())
        {
            if (blockNeighbour.side >= 0 && canCreateConnectionBetweenThisAnd(blockNeighbour.block))
            {
                neighbours.Add(blockNeighbour);
            }
        }


        return neighbours;
    }

    /// <summary>
    /// Cached until onConnectivityChanged resets it, so later changes are invisible until
    /// neighbours or recalculateConnections clear it.
    /// </summary>
    public BlockNeighbour[] getConnected()
    {
        if (connected == null)
        {
            connected = findConnected().ToArray();
        }

        return connected;
    }

    public bool isConnectedTo(Block block)
    {
        foreach (BlockNeighbour neighbour in this.getConnected())
        {
            if (neighbour.block == block)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Example: side 2 tests mask 1 &lt;&lt; 2 = 4 against the connected sides.
    /// </summary>
    public bool isConnectedOnSide(int side)
    {
        int sideBitmask = 1 << side;
        return (this.getConnectedSidesBitmask() & sideBitmask) > 0;
    }

    public List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, bool includeDiagonal = true)
    {
        return this.findAdjacent(relativeToPosition, blockData, includeDiagonal);
    }

    /// <summary>
    /// A null BlockData yields an empty list rather than failing.
    /// </summary>
    public virtual List<BlockNeighbour> findAdjacent(Vector3 relativeToPosition, BlockData blockData,
        bool includeDiagonal = true)
    {
        if (blockData == null) return new List<BlockNeighbour>();
        return blockData.findAdjacent(relativeToPosition, includeDiagonal);
    }

    /// <summary>
    /// Looked up around centerPosition with diagonals included and cached like getConnected.
    /// </summary>
    public BlockNeighbour[] getAdjacent()
    {
        if (adjacent == null)
        {
            adjacent = findAdjacent(centerPosition).ToArray();
        }

        return adjacent;
    }

    /// <summary>
    /// ORs the sideBit of every connection; with no connections the result is 0.
    /// </summary>
    protected int getConnectedSidesBitmask()
    {
        int bitmask = 0;
        foreach (BlockNeighbour blockNeighbour in getConnected())
        {
            bitmask |= blockNeighbour.sideBit;
        }

        return bitmask;
    }

    /// <summary>
    /// Returns -1 when the block is not connected, and getAdjacentSide does the same for a block
    /// that is not adjacent.
    /// </summary>
    protected int getConnectedSide(Block block)
    {
        foreach (BlockNeighbour blockNeighbour in getConnected())
        {
            if (blockNeighbour.block == block)
                return blockNeighbour.side;
        }

        return -1;
    }

    protected int getAdjacentSide(Block block)
    {
        foreach (BlockNeighbour blockNeighbour in this.getAdjacent())
        {
            if (blockNeighbour.block == block)
                return blockNeighbour.side;
        }

        return -1;
    }

    protected int getAdjacentSideBit(Block block)
    {
        foreach (BlockNeighbour blockNeighbour in this.getAdjacent())
        {
            if (blockNeighbour.block == block)
                return blockNeighbour.sideBit;
        }

        return 0;
    }

    /// <summary>
    /// Returns a bitmask of all connected sides, but also takes block connections over corners into account.
    /// This bitmask can be used to pick a different tile model and rotation based on what is connected.
    /// </summary>
    /// <returns></returns>
    protected int getTileMappingBitmask()
    {
        int connectedSides = getConnectedSidesBitmask();

        if (blockData == null)
        {
            return connectedSides;
        }

        if ((connectedSides & (1 << 3)) != 0 && (connectedSides & (1 << 0)) != 0)
        {
            Block block = blockData.getBlock(this.centerPosition, -1, 0, -1);
            if (block != null)
            {
                int otherSides = block.getConnectedSidesBitmask();
                if ((otherSides & (1 << 1)) != 0 && (otherSides & (1 << 2)) != 0)
                {
                    connectedSides |= 1 << 4;
                }
            }
        }

        if ((connectedSides & (1 << 1)) != 0 && (connectedSides & (1 << 0)) != 0)
        {
            Block block = blockData.getBlock(this.centerPosition, 1, 0, -1);
            if (block != null)
            {
                int otherSides = block.getConnectedSidesBitmask();
                if ((otherSides & (1 << 3)) != 0 && (otherSides & (1 << 2)) != 0)
                {
                    connectedSides |= 1 << 5;
                }
            }
        }

        if ((connectedSides & (1 << 3)) != 0 && (connectedSides & (1 << 2)) != 0)
        {
            Block block = blockData.getBlock(this.centerPosition, -1, 0, 1);
            if (block != null)
            {
                int otherSides = block.getConnectedSidesBitmask();
                if ((otherSides & (1 << 1)) != 0 && (otherSides & (1 << 0)) != 0)
                {
                    connectedSides |= 1 << 7;
                }
            }
        }

        if ((connectedSides & (1 << 1)) != 0 && (connectedSides & (1 << 2)) != 0)
        {
            Block block = blockData.getBlock(this.centerPosition, 1, 0, 1);
            if (block != null)
            {
                int otherSides = block.getConnectedSidesBitmask();
                if ((otherSides & (1 << 3)) != 0 && (otherSides & (1 << 0)) != 0)
                {
                    connectedSides |= 1 << 6;
                }
            }
        }

        return connectedSides;
    }

    public virtual bool canPathThrough()
    {
        return true;
    }

    public virtual float getMinWalkRange()
    {
        return 0.2f;
    }

    public virtual float getMaxWalkRange()
    {
        return 0.8f;
    }

    /// <summary>
    /// Resets this block's caches, then its neighbours' caches, triggers connectivity remapping and
    /// reschedules the decorator rebuild.
    /// </summary>
    public virtual void recalculateConnections()
    {
        onConnectivityChanged();
        informNeighboursAboutChange(false);
        
        ConnectivityMapper.Instance.triggerRemapping();
        DelayedExecution.add(this.gameObject, spawnDecorators);
    }

    /// <summary>
    /// Every neighbour clears its caches before any neighbour gets onNeighbouringBlockChanged, so
    /// handlers see fresh connectivity on all sides. The list is this block's adjacency, diagonals
    /// included.
    /// </summary>
    protected virtual void informNeighboursAboutChange(bool removed = false)
    {
        if (dontRegisterBlock) return;
        foreach (BlockNeighbour blockNeighbour in this.getAdjacent())
        {
            blockNeighbour.block.onConnectivityChanged();
        }

        foreach (BlockNeighbour blockNeighbour in this.getAdjacent())
        {
            blockNeighbour.block.onNeighbouringBlockChanged(this, removed);
        }
    }

    protected virtual void onConnectivityChanged()
    {
        this.connected = null;
        this.adjacent = null;
    }

    /// <summary>
    /// Platform tiles and supports depend on neighbouring connections, so a neighbour change
    /// schedules a rebuild for later rather than doing it now.
    /// </summary>
    public virtual void onNeighbouringBlockChanged(Block changedBlock, bool removed)
    {
        DelayedExecution.add(this.gameObject, spawnDecorators);
    }

    /// <summary>
    /// Called when changed block property (colors, text, ...) of a neighbouring block via a <see cref="ModifyBlockAction"/>.
    /// </summary>
    public virtual void onNeighbouringBlockStyleChanged()
    {
    }

    public virtual bool enforceGuestYPosition()
    {
        return true;
    }

    /// <summary>
    /// The terrain multiplier scales the base price; example: 100 with a multiplier of 1.5 gives
    /// 150. Without terrain the multiplier stays 1.
    /// </summary>
    public override float getRealPrice()
    {
        float multiplier = 1;
        LandPatch terrain = GameController.Instance.park.getTerrain(this.transform.position);
        if (terrain != null)
        {
            multiplier = terrain.calculateExtraBuildingCostsMultiplier(this.transform.position);
        }

        return base.getRealPrice() * multiplier;
    }

    /// <summary>
    /// Compares the tile height above the highest terrain point with the park's height limit.
    /// Example: terrain 2 with a limit of 10 rejects tile y 13 (11 &gt; 10) but passes y 12 on to
    /// the base checks.
    /// </summary>
    public override CanBuild canBuild()
    {
        LandPatch terrain = GameController.Instance.park.getTerrain(tilePosition.x, tilePosition.z);
        if (terrain != null)
        {
            if (tilePosition.y - terrain.getHighestHeight() >
                gameController.park.settings.globalHeightRestriction)
            {
                return new CanBuild()
                {
                    result = false,
                    message = I18N.GetString("It is not allowed to build this high.")
                };
            }
        }

        return base.canBuild();
    }

    /// <summary>
    /// tilePosition and centerPosition are derived again after the base restores the object, so
    /// they follow the loaded transform.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        updatePositionData();
    }

    public override string ToString()
    {
        return getReferenceName() + " at " + tilePosition;
    }

    /// <summary>
    /// Lists the adjacent and connected neighbours with their side indices, both connectivity IDs,
    /// and any walls on this tile that might block at its height.
    /// </summary>
    public virtual string getDebugInfo()
    {
        string str = "Adjacent:";
        foreach (BlockNeighbour neighbour in this.getAdjacent())
        {
            str += "\n - " + neighbour.block + " (" + neighbour.side + ")";
        }

        str += "\nConnected:";
        foreach (BlockNeighbour neighbour in this.getConnected())
                {
                    str += "\n - " + neighbour.block + " (" + neighbour.side + ")";
                }

        str += "\nConnectivity ID (Guests): " + this.connectivityIDGuests;
        str += "\nConnectivity ID (Staff): " + this.connectivityIDStaff;
        List<Wall> walls = gameController.park.walls.getWalls(tilePosition.x, tilePosition.z);
        for (int i = 0; i < walls.Count; i++)
        {
            Wall wall = walls[i];
            if (wall.mightBlockAtHeight(tilePosition.y))
            {
                str += "\nWall: " + wall.transform.position + ", Side: " + wall.getBuiltOnSide();
            }
        }

        return str;
    }
}
