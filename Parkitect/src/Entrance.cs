/*
 * Attraction entrance block that links a walkable path, where a queue can take over from a plain
 * path, to the attraction's station platform. Awake spawns the gate, booth and fence and seeds
 * pathToAttractionTiles with the entrance itself. Initialize registers with the attraction and
 * starts watching its condition. connectWithNeighbours and the inherited connection logic pick the
 * path and platform, and the station controller is then told this is its entrance. updatePipState
 * layers broken and thunderstorm markers over the base not-connected marker, and onKill undoes the
 * attraction registration and removes those markers.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entrance : EntranceExit, PathToAttraction
{
    public GameObject boothGO;
    public GameObject fenceGO;

    private GameObject boothInstance;
    private GameObject fenceInstance;
    private GameObject rampInstance;

    private Parkitect.UI.InfoPip brokenInfoPip;

    /// <summary>
    /// Not serialized, so it is rebuilt at runtime; resetPathToAttractionTilesList keeps the
    /// entrance itself as its first element.
    /// </summary>
    [System.NonSerialized]
    public List<Block> pathToAttractionTiles = new List<Block>();

    /// <summary>
    /// Guarded by locking the list itself in add and remove; the list never holds the same guest
    /// twice.
    /// </summary>
    protected List<Guest> guestsHeadingForEntrance = new List<Guest>();

    public int distanceToEntrance => 0;

    protected override void Awake()
    {
        base.Awake();
        resetPathToAttractionTilesList();
    }

    protected override void connectWithNeighbours()
    {
        // Candidates are keyed by an order value and visited in the comparer's order, so which
        // path ends up connected depends on that order rather than on neighbour enumeration order.
        SortedList<int, Path> list = new SortedList<int, Path>(new QueueConnectionOrderComparer<int>());
        foreach (BlockNeighbour blockNeighbour in getAdjacent())
        {
            // Skips any neighbour whose sideBit shares a bit with the mask 240.
            if ((blockNeighbour.sideBit & 240) != 0)
                continue;
            if (blockNeighbour.block is AttractionPlatform)
            {
                connectToAttractionPlatform(blockNeighbour.block as AttractionPlatform);
            }
            else if (blockNeighbour.block is Path)
            {
                // Order key: 0 for a plain path, 1 for a queue with both connections set, and 2
                // for a queue with an unset connection; for example, a queue with connection2 null
                // gets 2.
                int order = 0;
                Queue queue = blockNeighbour.block as Queue;
                if (queue != null)
                {
                    order++;
                    if (queue.connection1 == null || queue.connection2 == null)
                        order++;
                }
                list.Add(order, (Path)blockNeighbour.block);
            }
        }
        // Each connectWith call rechecks open slots. hasOpenSlotForConnectingWith below still
        // reports a slot for a queue while the current connection isn't a queue, so a queue
        // visited after a plain path can take over the connection.
        foreach (KeyValuePair<int, Path> keyValuePair in list)
            connectWith(keyValuePair.Value);
    }

    public override void Initialize()
    {
        base.Initialize();
        if (attraction != null && !isPreview)
        {
            // Registration and the subscription are skipped for previews; the direct call after
            // subscribing sets the pip for the current condition instead of waiting for the first
            // event.
            attraction.onAddEntrance(this);
            attraction.OnConditionChanged.mainThreadEvent += onAttractionConditionChanged;
            onAttractionConditionChanged();
        }
    }

    private void onAttractionConditionChanged()
    {
        updatePipState();
    }

    /// <summary>
    /// Marker precedence: the broken pip wins, the base not-connected pip is updated only while no
    /// broken pip exists, and the thunderstorm pip is considered only when nothing else is active
    /// or it is the active pip itself.
    /// </summary>
    protected override void updatePipState()
    {
        if (attraction == null)
            return;

        bool isBroken = attraction.isBroken();

        // The broken pip is removed only while it is the active pip, and a new one is created only
        // when the attraction is broken and none exists yet.
        if (!isBroken && brokenInfoPip != null && activeInfoPip == brokenInfoPip)
        {
            activeInfoPip.Kill();
            activeInfoPip = null;
            brokenInfoPip = null;
        }
        else if (isBroken && brokenInfoPip == null)
        {
            activeInfoPip?.Kill();
            activeInfoPip = null;

            brokenInfoPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipBroken);
            brokenInfoPip.worldOffset = Vector3.up * 0.75f;
            brokenInfoPip.target = transform;
            brokenInfoPip.OnClicked += onOpenInfoWindow;

            activeInfoPip = brokenInfoPip;
        }

        // Skipping the base while broken keeps the not-connected check from replacing the broken
        // pip.
        if (brokenInfoPip == null)
        {
            base.updatePipState();
        }

        if (activeInfoPip == null || activeInfoPip == thunderstormPip)
        {
            bool needsToStop = attraction.needsToStopDueToThunderstorm();
            if (!needsToStop && thunderstormPip != null && activeInfoPip == thunderstormPip)
            {
                thunderstormPip?.Kill();
                thunderstormPip = null;
                activeInfoPip = null;
            }
            else if (needsToStop && thunderstormPip == null)
            {
                activeInfoPip?.Kill();
                activeInfoPip = null;

                thunderstormPip = Instantiate(ScriptableSingleton<AssetManager>.Instance.infoPipThunderstorm);
                thunderstormPip.OnClicked += onOpenInfoWindow;
                thunderstormPip.target = transform;

                activeInfoPip = thunderstormPip;
            }

        }
    }

    protected override void onConnectedToAttractionPlatform()
    {
        // Registers as the station's entrance first. The ramp is created once per entrance and
        // reoriented on each later connection, facing away from the platform in the horizontal
        // plane.
        assignToStationController();

        if (rampInstance == null && connectedAttractionPlatform.platformRampGO != null)
        {
            rampInstance = Instantiate(connectedAttractionPlatform.platformRampGO);

            rampInstance.transform.parent = transform;
            rampInstance.transform.localPosition = Vector3.zero;
        }

        if (rampInstance != null)
        {
            Vector3 directionToOtherBlock = connectedAttractionPlatform.centerPosition - centerPosition;
            directionToOtherBlock.y = 0;
            directionToOtherBlock.Normalize();

            rampInstance.transform.forward = -directionToOtherBlock;
        }
    }

    public void assignToStationController()
    {
        if (isPreview)
            return;

        if (connectedAttractionPlatform == null)
        {
            Debug.LogError("This entrance isn't connected to any AttractionPlatform!");
            return;
        }

        // A station controller holds one entrance, so any other entrance it had is killed before
        // this one is set.
        var stationController = connectedAttractionPlatform.getStationController();
        if (stationController == null)
        {
            return;
        }

        var currentEntrance = stationController.getEntrance();
        if (currentEntrance != null && currentEntrance != this)
        {
            currentEntrance.Kill();
        }

        stationController.setEntrance(this);
    }

    /// <summary>
    /// Runs from Awake before any connection exists and again from spawnDecorators after
    /// connecting; each part is instantiated once and only reoriented later. Without a connection,
    /// the path side defaults to forward and the station side to backward.
    /// </summary>
    protected override void spawnGate()
    {
        base.spawnGate();

        if (attractionGate == null)
        {
            attractionGate = Instantiate(gateGO);
            attractionGate.transform.parent = transform;
            attractionGate.transform.localPosition = Vector3.zero;
        }

        if (boothInstance == null)
        {
            boothInstance = Instantiate(boothGO);
            boothInstance.transform.parent = transform;
            boothInstance.transform.localPosition = Vector3.zero;
        }

        if (fenceInstance == null)
        {
            fenceInstance = Instantiate(fenceGO);
            fenceInstance.transform.parent = transform;
            fenceInstance.transform.localPosition = Vector3.zero;
        }

        Vector3 connectionDirection = transform.forward;
        if (connection != null)
        {
            connectionDirection = connection.centerPosition - centerPosition;
            connectionDirection.y = 0;
            connectionDirection.Normalize();
        }

        Vector3 stationDirection = -transform.forward;
        if (connectedAttractionPlatform != null)
        {
            stationDirection = connectedAttractionPlatform.centerPosition - centerPosition;
            stationDirection.y = 0;
            stationDirection.Normalize();
        }

        attractionGate.transform.forward = -connectionDirection;

        // Sideways means the station and path directions are within 0.1 of perpendicular. Example:
        // station (0,0,-1) and path (0,0,1) give a dot of -1, so not sideways, and Cross((0,0,-1),
        // up) = (1,0,0), so the booth faces +x and the fence -x. Station (1,0,0) with path (0,0,1)
        // gives 0, so the booth faces the station and the fence the path.
        bool isAlignedSideways = Mathf.Abs(Vector3.Dot(stationDirection, connectionDirection)) <= 0.1f;
        if (isAlignedSideways)
        {
            boothInstance.transform.forward = stationDirection;
            fenceInstance.transform.forward = connectionDirection;
        }
        else
        {
            boothInstance.transform.forward = Vector3.Cross(stationDirection, Vector3.up);
            fenceInstance.transform.forward = -Vector3.Cross(stationDirection, Vector3.up);
        }
    }

    public void resetPathToAttractionTilesList()
    {
        pathToAttractionTiles.Clear();
        pathToAttractionTiles.Add(this);
    }

    protected override void onKill()
    {
        base.onKill();

        if (attraction != null)
        {
            // Mirrors the registration and subscription made in Initialize; the broken and
            // thunderstorm pips created by this class are killed with the block.
            attraction.onRemoveEntrance(this);
            attraction.OnConditionChanged.mainThreadEvent -= onAttractionConditionChanged;
        }

        if (brokenInfoPip != null)
        {
            brokenInfoPip.Kill();
            brokenInfoPip = null;
        }

        if (thunderstormPip != null)
        {
            thunderstormPip.Kill();
            thunderstormPip = null;
        }
    }

    protected override bool canMirrorQueueTiles()
    {
        return true;
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        return false;
    }

    /// <summary>
    /// When the move points away from the connected path, the target's coordinate on the path's
    /// dominant axis is pinned 0.475 from the center toward the path. Example: path direction
    /// (0,0,-1) and center z 8 give walkTo.z = 7.525.
    /// </summary>
    public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
    {
        Vector3 pathDirection = getPathDirection();

        if (Vector3.Dot(walkTo - walkFrom, pathDirection) < 0)
        {
            if (Mathf.Abs(pathDirection.x) > 0.5f)
                walkTo.x = centerPosition.x + 0.475f * pathDirection.x;
            else
                walkTo.z = centerPosition.z + 0.475f * pathDirection.z;
        }
        return base.makeValidWalkToPosition(walkFrom, walkTo);
    }

    public override float getMinWalkRange()
    {
        return 0.4f;
    }

    public override float getMaxWalkRange()
    {
        return 0.6f;
    }

    public void addGuestHeadingForEntrance(Guest guest)
    {
        // Checking Contains inside the lock makes repeated calls for the same guest harmless.
        lock (guestsHeadingForEntrance)
        {
            if (!guestsHeadingForEntrance.Contains(guest))
                guestsHeadingForEntrance.Add(guest);
        }
    }

    public void removeGuestHeadingForEntrance(Guest guest)
    {
        lock (guestsHeadingForEntrance)
        {
            guestsHeadingForEntrance.Remove(guest);
        }
    }

    public int getGuestsHeadingForEntranceCount()
    {
        return guestsHeadingForEntrance.Count;
    }

    protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
    {
        // The base reports a slot only for the current connection or while unconnected; this
        // override adds the queue case below.
        bool originalResult = base.hasOpenSlotForConnectingWith(otherBlock, forward);
        if (originalResult)
            return originalResult;

        // If we are trying to connect a Queue after a Path,
        // but the entrance already has a Path connected,
        // tell ConnectionController that the Entrance has
        // an open connection-slot available.
        if (otherBlock is Queue && !(connection is Queue))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Appends each block of pathToAttractionTiles on its own line after the base debug text.
    /// </summary>
    public override string getDebugInfo()
    {
        string debugInfo = base.getDebugInfo();
        debugInfo += "\n\nPath to entrance: ";
        foreach (Block b in pathToAttractionTiles)
            debugInfo += "\n" + b;

        return debugInfo;
    }
}
