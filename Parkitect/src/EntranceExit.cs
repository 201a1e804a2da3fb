/*
 * Shared behaviour of attraction entrance and exit blocks: each holds at most one path connection
 * and one platform connection and shows the path tile and gate between them. Initialize kills the
 * block and throws when, outside preview, it belongs to no attraction, then lets the subclass
 * connectWithNeighbours choose neighbours and subscribes to weather and attraction state.
 * connectWith and connectToAttractionPlatform store the link, notify neighbours, refresh the
 * not-connected pip through onConnectivityChanged and schedule spawnDecorators. spawnDecorators
 * rebuilds the tile, copies the connected path's style and re-aims the gate. onKill undoes the
 * subscriptions.
 */
using Parkitect.UI;
using UnityEngine;

public abstract class EntranceExit : Block
{
    public AttractionGate gateGO;

    /// <summary>
    /// The single path this block is linked to; it is null while unconnected and is cleared when
    /// that path is removed.
    /// </summary>
    [SerializedReference]
    protected Path connection;

    [Serialized]
    public Attraction attraction { get; set; }
    public PathStyle mirroredStyle { get; private set; }

    public AttractionPlatform connectedAttractionPlatform { get; private set; }
    public AttractionGate attractionGate { get; protected set; }
    public GameObject tile { get; private set; }

    /// <summary>
    /// The one marker currently shown; the specific pip fields below record which kind it is, so
    /// each is removed only while it is active.
    /// </summary>
    protected InfoPip activeInfoPip;
    protected InfoPip notConnectedPip;
    protected InfoPip thunderstormPip;
    /// <summary>
    /// When false, the tile keeps the default look and nothing is copied from the connected path.
    /// </summary>
    public bool mirrorConnectedPathTile = true;

    protected override void Awake()
    {
        base.Awake();

        // Gate parts exist from Awake on, before Initialize or any connection, so subclasses can
        // use them; Exit hands its repair box the attraction in Initialize.
        spawnGate();
    }

    public override SerializedMonoBehaviour getRootObject()
    {
        // Root lookup and selection go through the owning attraction; without one there is no root
        // object.
        if (attraction != null)
            return attraction.getRootObject();
        return null;
    }

    public override bool canBeSelected()
    {
        if (attraction != null)
            return attraction.canBeSelected();
        return base.canBeSelected();
    }

    protected override bool canConnectWith(Block otherBlock, Vector3 forward)
    {
        // Only the already chosen path or the connected platform count as connectable, so links
        // are decided by connectWith and connectToAttractionPlatform.
        return (otherBlock == connection || otherBlock == connectedAttractionPlatform) && base.canConnectWith(otherBlock, forward);
    }

    public override void onNeighbouringBlockChanged(Block changedBlock, bool removed)
    {
        // Reconnects when the current path was removed, when any path appears while unconnected,
        // or when a queue appears while the connection is not a queue, so a queue can replace a
        // plain path.
        if ((removed && changedBlock == connection) || (changedBlock is Path && connection == null) || (changedBlock is Queue && !(connection is Queue)))
        {
            if (removed && changedBlock == connection)
            {
                // Cleared before reconnecting, so connectWith doesn't skip a path as already
                // connected and hasOpenSlotForConnectingWith treats this block as unconnected.
                connection = null;
            }
            connectWithNeighbours();
        }
        base.onNeighbouringBlockChanged(changedBlock, removed);

        // Removing a station platform of the same attraction kills this block when its forward
        // points away from that platform; a dot above 0.8 means within about 37 degrees of
        // straight away.
        if (removed && changedBlock is StationPlatform)
        {
            AttractionPlatform platform = (AttractionPlatform)changedBlock;
            if (platform.getStationController().getAttraction() == attraction)
            {
                if (Vector3.Dot(transform.forward, (transform.position - platform.transform.position).normalized) > 0.8f)
                {
                    Kill();
                    return;
                }
            }
        }

        // A newly placed platform is tried directly; connectToAttractionPlatform applies its own
        // checks.
        if (!removed && changedBlock is AttractionPlatform)
            connectToAttractionPlatform(changedBlock as AttractionPlatform);
    }

    protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
    {
        // Reports a slot for the path already connected, or defers to the base while unconnected;
        // once a path is set, every other block is refused.
        if (connection == otherBlock)
            return true;

        if (connection == null)
            return base.hasOpenSlotForConnectingWith(otherBlock, forward);

        return false;
    }

    public override bool isDirectlyCovered()
    {
        if (base.isDirectlyCovered())
            return true;

        Vector3 checkPosition = tilePosition;

        // Besides the base check, asks the park for solid cover at the tile position.
        bool isCovered = gameController.park.hasSolidCover(checkPosition, 5, 1f);
        return isCovered;
    }

    protected void connectWith(Path path)
    {
        // Do not connect if this Entrance already is connected with this Path
        // or if the path is a fence like an employee path.
        if (connection == path || path is EmployeePath)
        {
            return;
        }

        // Check if the path has open connection-slots available.
        if (!openConnectionSlotsExistBetweenThisAnd(path))
        {
            return;
        }

        if (!canMoveBetweenThisAnd(path))
        {
            return;
        }

        // Set before informing neighbours, so their updates already see this link; spawnDecorators
        // is deferred through DelayedExecution instead of run here.
        this.connection = path;
        informNeighboursAboutChange(false);
        onConnectivityChanged();

        DelayedExecution.add(gameObject, spawnDecorators, -1);
    }

    public Vector3 getPathDirection()
    {
        // Horizontal unit vector toward the connected path, falling back to this block's forward.
        // Example: own center (4,0,3) and path center (5,0.5,3) give (1,0.5,0), flattened to
        // (1,0,0).
        Vector3 pathDirection = cachedTransform.forward;
        if (connection != null)
        {
            pathDirection = connection.centerPosition - centerPosition;
            pathDirection.y = 0;
            pathDirection.Normalize();
        }

        return pathDirection;
    }

    protected virtual void spawnGate() { }

    public override void Initialize()
    {
        base.Initialize();

        // Preview blocks may lack an attraction; any other block without one is killed first, then
        // the exception reports it with its debug data.
        if (attraction == null && !isPreview)
        {
            Kill();
            throw new NonFatalException("Entrance/Exit (" + getDebugData() + ") doesn't belong to any attraction! Killed.");
        }

        // Entrance blocks that are built after an Attraction was built
        // should be able to connect with neighbouring paths automatically.
        connectWithNeighbours();

        if (!isPreview)
        {
            // an entrance might connect to a new path.
            ConnectivityMapper.Instance.triggerRemapping();
            // Previews skip remapping and the weather subscription; onKill removes the
            // subscription again.
            EventManager.Instance.OnWeatherChanged += updatePipState;
        }

        registerAttractionStateChangedListener();
    }

    private void registerAttractionStateChangedListener()
    {
        if (attraction != null)
        {
            // Removing first keeps repeated Initialize calls from adding the handler twice.
            attraction.OnStateChanged.mainThreadEvent -= onAttractionStateChanged;
            attraction.OnStateChanged.mainThreadEvent += onAttractionStateChanged;
        }
    }

    private void onAttractionStateChanged(Attraction.State previousState)
    {
        updatePipState();
    }

    /// <summary>
    /// Expects attraction to be set. Shows the no-path pip while the attraction is open and no path
    /// is connected, and removes it only while it is the active pip.
    /// </summary>
    protected virtual void updatePipState()
    {
        // attraction is open, but isn't connected to any paths
        bool needsPip = !isConnectedToPath() && attraction.isOpened();
        if (!needsPip && notConnectedPip != null && activeInfoPip == notConnectedPip)
        {
            activeInfoPip.Kill();
            activeInfoPip = null;
            notConnectedPip = null;
        }
        else if (needsPip && notConnectedPip == null)
        {
            // Whatever pip was active is killed, so only one marker shows at a time.
            activeInfoPip?.Kill();
            activeInfoPip = null;

            notConnectedPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipNoPath);
            notConnectedPip.OnClicked += onOpenInfoWindow;
            notConnectedPip.target = transform;

            activeInfoPip = notConnectedPip;
        }
    }

    public bool isConnectedToPath()
    {
        return connection != null;
    }

    protected override void onConnectivityChanged()
    {
        base.onConnectivityChanged();
        updatePipState();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (notConnectedPip != null)
        {
            Destroy(notConnectedPip.gameObject);
        }
    }

    protected override void onKill()
    {
        base.onKill();
        if (!isPreview)
        {
            // This block leaving can change reachability, so connectivity is remapped as in
            // Initialize.
            ConnectivityMapper.Instance.triggerRemapping();
        }

        if(attraction != null) {
            attraction.OnStateChanged.mainThreadEvent -= onAttractionStateChanged;
        }

        EventManager.Instance.OnWeatherChanged -= updatePipState;
    }

    public override bool TryKill()
    {
        // Removal is refused with a message unless the attraction is closed.
        if (attraction != null && attraction.state != Attraction.State.CLOSED)
        {
            ErrorMessageController.showErrorMessage(I18N.GetString("You need to close \"{0}\" first before you can remove this.", attraction.getCustomizedName()));
            return false;
        }
        return base.TryKill();
    }

    public override void onOpenInfoWindow()
    {
        if (attraction != null)
        {
            attraction.onOpenInfoWindow();
        }
    }

    protected void connectToAttractionPlatform(AttractionPlatform attractionPlatform)
    {
        if (!canMoveBetweenThisAnd(attractionPlatform))
        {
            return;
        }

        if(attractionPlatform.attraction != attraction) {
            return;
        }

        // The platform must lie behind this block: the offset from the platform to this block,
        // projected on forward, must be at least 0.5. Example: a platform one tile straight behind
        // gives 1 and connects, while one beside gives 0 and is skipped.
        if (Vector3.Dot(centerPosition - attractionPlatform.centerPosition, transform.forward) < 0.5f)
            return;

        // Stored before onConnectedToAttractionPlatform, which subclasses use to place the ramp
        // and register with the station controller.
        connectedAttractionPlatform = attractionPlatform;
        onConnectedToAttractionPlatform();

        informNeighboursAboutChange(false);
        onConnectivityChanged();
        DelayedExecution.add(gameObject, spawnDecorators, -1);
    }

    protected abstract void connectWithNeighbours();

    protected abstract void onConnectedToAttractionPlatform();

    public StationController getStationController()
    {
        if (connectedAttractionPlatform == null)
            return null;

        return connectedAttractionPlatform.getStationController();
    }

    /// <summary>
    /// This will spawn the correct Path or Attraction Gate.
    /// </summary>
    protected override void spawnDecorators()
    {
        base.spawnDecorators();

        // Rebuilds the tile for the current neighbour bitmask and copies the path style, then
        // re-aims the gate parts toward the current connection.
        spawnCorrectTile();
        spawnGate();
    }

    public override void onNeighbouringBlockStyleChanged()
    {
        base.onNeighbouringBlockStyleChanged();
        mirrorConnectedBlock();
    }

    public void mirrorConnectedBlock()
    {
        if (!mirrorConnectedPathTile)
            return;
        mirrorBlock(connection);
    }

    protected virtual void mirrorBlock(Block changedBlock)
    {
        if (!mirrorConnectedPathTile || tile == null)
            return;

        // Starts from the default style from getPathStyle(null) and its colors, which are kept
        // whenever the connected block is not mirrored.
        mirroredStyle = ScriptableSingleton<AssetManager>.Instance.pathStyles.getPathStyle(null);

        Color[] colors = mirroredStyle.customColors;
        // Copies only from a connected Path: a plain Path always qualifies, and a Queue only when
        // canMirrorQueueTiles is true, as in Entrance.
        if (changedBlock is Path connectedPath && this.isConnectedTo(changedBlock))
        {
            // avoid mirroring from subclasses of Path, except for Queues
            if (!changedBlock.GetType().IsSubclassOf(typeof(Path))
                || canMirrorQueueTiles() && changedBlock is Queue)
            {
                mirroredStyle = connectedPath.getPathStyleContainer().getPathStyle(connectedPath.pathStyleID);
                colors = connectedPath.customColors.getColors();
            }
        }
        
        tile.GetComponent<Renderer>().sharedMaterial = mirroredStyle.material;

        // Colors are applied only when there are any, and a CustomColors component is added to the
        // tile on first use.
        if (colors != null && colors.Length > 0)
        {
            var customColors = tile.GetComponent<CustomColors>();
            if (customColors == null)
                customColors = tile.AddComponent<CustomColors>();

            customColors.setColors(colors, false);
        }
    }

    protected virtual bool canMirrorQueueTiles()
    {
        return false;
    }

    private void spawnCorrectTile()
    {
        // The previous tile is destroyed first, so at most one tile child exists.
        if (tile != null)
            DestroyPart(tile);

        int bitmask = getTileMappingBitmask();

        tile = ScriptableSingleton<AssetManager>.Instance.pathTileMapper.instantiateTileFor(bitmask);
        tile.transform.parent = transform;
        // Lifted slightly above the block origin.
        tile.transform.localPosition = new Vector3(0, 0.004f, 0);

        // Mirroring needs the new tile, since mirrorBlock returns early while tile is null.
        mirrorConnectedBlock();

        // Registers the tile's colliders with mouse collisions for this block.
        MouseCollisions.Instance.addColliders(this, tile.gameObject, true);
    }

    public override bool enforceGuestYPosition()
    {
        return false;
    }

    public override string getDebugInfo()
    {
        string debugInfo = base.getDebugInfo();
        debugInfo += "\nConnection: " + connection;
        debugInfo += "\nConnected Platform: " + connectedAttractionPlatform;
        return debugInfo;
    }
}
