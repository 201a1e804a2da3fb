/*
 * Attraction exit block that connects only to non-queue paths, registers with the attraction and
 * as the station controller's single exit, and carries a repair box tied to the attraction.
 * spawnGate places the gate, two fences and the repair box and aims them from the path and
 * platform directions. Mirroring the path style also refreshes a flat ride's path tile material.
 * Guests may step onto it only from the attraction platform.
 */
using System.Collections.Generic;
using UnityEngine;

public class Exit : EntranceExit
{
    public GameObject fenceGO;

    private GameObject fenceInstance1;
    private GameObject fenceInstance2;
    private GameObject rampInstance;

    /// <summary>
    /// Created in spawnGate from Awake, so it already exists when Initialize hands it the
    /// attraction.
    /// </summary>
    public AttractionRepairBox attractionRepairBox { get; private set; }

    public override void Initialize()
    {
        base.Initialize();

        if (attraction != null && !isPreview)
        {
            attraction.onAddExit(this);
            attractionRepairBox.setAttraction(attraction);
        }
    }

    protected override void onConnectedToAttractionPlatform()
    {
        // Registers with the station controller before handling the ramp; the ramp is created once
        // and turned away from the platform on every connection.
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

    /// <summary>
    /// Unlike the entrance version, this also runs for previews; any other exit the controller had
    /// is killed before this one is set.
    /// </summary>
    public void assignToStationController()
    {
        if (connectedAttractionPlatform == null)
        {
            Debug.LogError("This exit isn't connected to any AttractionPlatform!");
            return;
        }

        var stationController = connectedAttractionPlatform.getStationController();
        if (stationController == null)
        {
            return;
        }

        var currentExit = stationController.getExit();
        if (currentExit != null && currentExit != this)
        {
            currentExit.Kill();
        }
        stationController.setExit(this);
    }

    protected override void connectWithNeighbours()
    {
        SortedList<int, Path> list = new SortedList<int, Path>(new QueueConnectionOrderComparer<int>());
        foreach (BlockNeighbour blockNeighbour in getAdjacent())
        {
            // Same neighbour filter as the entrance: a sideBit sharing a bit with the mask 240
            // excludes the neighbour.
            if ((blockNeighbour.sideBit & 240) != 0)
                continue;
            if (blockNeighbour.block is AttractionPlatform)
            {
                connectToAttractionPlatform(blockNeighbour.block as AttractionPlatform);
            }
            else if (blockNeighbour.block is Path)
            {
                // Queues are skipped, so an exit never connects to one; each remaining path gets
                // key 0.
                if ((blockNeighbour.block is Queue))
                {
                    continue;
                }
                int order = 0;
                list.Add(order, (Path)blockNeighbour.block);
            }
        }
        foreach (KeyValuePair<int, Path> keyValuePair in list)
            connectWith(keyValuePair.Value);
    }

    protected override void spawnGate()
    {
        base.spawnGate();

        if (attractionGate == null)
        {
            attractionGate = Instantiate(gateGO);
            attractionGate.transform.parent = transform;
            attractionGate.transform.localPosition = Vector3.zero;
        }

        if (fenceInstance1 == null)
        {
            fenceInstance1 = Instantiate(fenceGO);
            fenceInstance1.transform.parent = transform;
            fenceInstance1.transform.localPosition = Vector3.zero;
        }

        if (fenceInstance2 == null)
        {
            fenceInstance2 = Instantiate(fenceGO);
            fenceInstance2.transform.parent = transform;
            fenceInstance2.transform.localPosition = Vector3.zero;
        }

        if (attractionRepairBox == null)
        {
            attractionRepairBox = Instantiate(ScriptableSingleton<AssetManager>.Instance.attractionRepairBoxGO);
            attractionRepairBox.transform.parent = transform;
            attractionRepairBox.transform.localPosition = Vector3.zero;
        }

        // Points toward the connected path, or forward when unconnected; the platform side
        // defaults to backward.
        Vector3 connectionDirection = getPathDirection();

        Vector3 stationDirection = -transform.forward;
        if (connectedAttractionPlatform != null)
        {
            stationDirection = connectedAttractionPlatform.centerPosition - centerPosition;
            stationDirection.y = 0;
            stationDirection.Normalize();
        }

        attractionGate.transform.forward = -connectionDirection;

        // When the directions are within 0.1 of perpendicular, the box and one fence face the
        // station and the other fence faces the path. Otherwise, for example with station (0,0,-1)
        // and path (0,0,1), Cross gives (1,0,0): the box and first fence face +x and the second
        // fence -x.
        bool isAlignedSideways = Mathf.Abs(Vector3.Dot(stationDirection, connectionDirection)) <= 0.1f;
        if (isAlignedSideways)
        {
            attractionRepairBox.transform.forward = stationDirection;
            fenceInstance1.transform.forward = stationDirection;
            fenceInstance2.transform.forward = connectionDirection;
        }
        else
        {
            attractionRepairBox.transform.forward = Vector3.Cross(stationDirection, Vector3.up);
            fenceInstance1.transform.forward = Vector3.Cross(stationDirection, Vector3.up);
            fenceInstance2.transform.forward = -Vector3.Cross(stationDirection, Vector3.up);
        }
    }

    protected override void onKill()
    {
        base.onKill();

        if (attraction != null)
        {
            // Undoes onAddExit from Initialize after the base cleanup.
            attraction.onRemoveExit(this);
        }
    }

    protected override void mirrorBlock(Block changedBlock)
    {
        // After the tile style changes, a flat ride also updates the material of its path tiles.
        base.mirrorBlock(changedBlock);

        updateFlatRidePlatform();
    }

    private void updateFlatRidePlatform()
    {
        if (attraction != null && attraction is FlatRide)
            (attraction as FlatRide).setPathTilesMaterial();
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        // Guests can step onto the exit only from an attraction platform, and the base rule still
        // applies then.
        if (!(fromBlock is AttractionPlatform))
            return false;

        return base.canBeWanderedOn(fromBlock, byPerson);
    }
}
