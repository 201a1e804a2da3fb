/*
 * Runs a building on the park border that owns three child pieces: a transport system connector, a
 * deliveries pad and a trash dump. Initialize creates each of them, or adopts a pad that is
 * already set, and parents them to the building. A delivery goes straight to its target depot when
 * ConnectivityMapper reports that employees can get from that depot's connector to this building's
 * connector. This is checked when the delivery lands on the pad and again during a sweep every ten
 * seconds; otherwise a delivery job is started and the delivery waits on the pad. Trash bags
 * arriving here are tossed out of a chute or dropped onto the dump. Placing and removing the
 * building is limited to the scenario editor.
 */
using System.Collections;
using UnityEngine;

public class DeliveriesBuilding : UtilityBuilding
{
    public Vector3 transportSystemConnectorLocalPosition;
    public GameObject transportSystemConnectorPiece;

    public Vector3 deliveriesPlatformLocalPosition;

    public Transform trashSpawnPoint;
    
    /// <summary>
    /// Reused when it is already set before Initialize; only a missing pad is instantiated there.
    /// It is killed together with the building in onKill.
    /// </summary>
    [Serialized]
    private DeliveriesPad deliveriesPlatform;
    /// <summary>
    /// Flagged dontSerialize, so Initialize creates a fresh dump every time instead of restoring
    /// one.
    /// </summary>
    private TrashDump trashDumpPlatform;

    public TransportSystemConnector transportSystemConnector { get; private set; }

    private RestraintController trashChuteRestraintController;
    private Renderer meshRenderer;

    /// <summary>
    /// The pending chute-closing timer, kept so that a newer toss can cancel it and restart the
    /// one-second delay.
    /// </summary>
    private Coroutine closeTrashChuteCoroutine;

    public override void Initialize()
    {
        base.Initialize();

        trashChuteRestraintController = GetComponent<RestraintController>();
        meshRenderer = GetComponent<MeshRenderer>();

        //transport system connector
        transportSystemConnector = AssetManager.Instance.instantiatePrefab<TransportSystemConnector>(Prefabs.TransportSystemConnector);
        transportSystemConnector.transform.parent = transform;
        transportSystemConnector.transform.localPosition = transportSystemConnectorLocalPosition;

        // Preview instances inherit isPreview and set dontRegisterBlock, the same pairing used for
        // the pad and the dump below.
        transportSystemConnector.isPreview = isPreview;
        transportSystemConnector.dontRegisterBlock = isPreview;
        // The connector cannot be destroyed on its own; onKill removes it together with the
        // building.
        transportSystemConnector.setCanBeDestroyed(false);

        transportSystemConnector.Initialize();

        //deliveries platform
        if (!deliveriesPlatform)
        {
            // Only a missing pad is created, at tile (2, 0) of the footprint (Unity's bool
            // conversion also treats a destroyed one as missing). A pad that is already set keeps
            // its own position.
            deliveriesPlatform = AssetManager.Instance.instantiatePrefab<DeliveriesPad>(Prefabs.DeliveriesPadDeliveriesBuilding);
            deliveriesPlatform.transform.position = getTilePos(2, 0);

            deliveriesPlatform.isPreview = isPreview;
            deliveriesPlatform.dontRegisterBlock = isPreview;

            deliveriesPlatform.Initialize();
        }

        // These steps run for both new and reused pads, so a reused pad is also protected, hooked
        // up and re-parented.
        deliveriesPlatform.setCanBeDestroyed(false);

        // New arrivals are dispatched at once; the handler is detached again in onKill before the
        // pad is killed.
        deliveriesPlatform.OnDeliveryReceived += dispatchDelivery;
        deliveriesPlatform.transform.parent = transform;


        //trash dump platform
        trashDumpPlatform = AssetManager.Instance.instantiatePrefab<TrashDump>(Prefabs.TrashDump);
        trashDumpPlatform.transform.position = getTilePos(3, 0);

        trashDumpPlatform.isPreview = isPreview;
        trashDumpPlatform.dontRegisterBlock = isPreview;
        trashDumpPlatform.canBeRefunded = false;

        trashDumpPlatform.dontSerialize = true;
        trashDumpPlatform.setCanBeDestroyed(false);

        trashDumpPlatform.Initialize();
        trashDumpPlatform.transform.parent = transform;

        if (!isPreview)
        {
            // Preview ghosts are not listed in the park; onKill removes the entry again.
            gameController.park.deliveriesBuildings.Add(this);
        }
    }

    public override void eventStart()
    {
        base.eventStart();

        // The sweep loop never ends by itself; it stops only when Unity stops this component's
        // coroutines.
        StartCoroutine(dispatchDeliveries());
    }

    private IEnumerator dispatchDeliveries()
    {
        while (true)
        {
            foreach (ResourceDelivery delivery in deliveriesPlatform.getDeliveries())
            {
                dispatchDelivery(delivery);
            }

            // Retrying every ten seconds means a delivery whose depot becomes reachable later is
            // still handed over without a new arrival event.
            yield return new WaitForSeconds(10);
        }
    }

    private void dispatchDelivery(ResourceDelivery delivery)
    {
        // A delivery is handed straight over only if it has a target with a depot and employees
        // can get between that depot's connector and this building's connector. For example, a
        // depot on a path network that is cut off from this building fails the check.
        if (delivery.deliverTo != null && delivery.deliverTo.depot != null &&
            ConnectivityMapper.Instance.canReachEmployees(delivery.deliverTo.depot.transportSystemConnector, transportSystemConnector))
        {
            deliveriesPlatform.removeDelivery(delivery);

            delivery.stopDeliveryJob();
            delivery.deliverTo.depot.receiveDelivery(delivery);
        }
        else
        {
            // The delivery stays on the pad, so the next sweep calls this again and either hands
            // it over or starts the job again.
            delivery.startDeliveryJob();
        }
    }

    protected override void spawnPlatformTiles()
    {
        // Existing tiles are killed and cleared first, so calling this again rebuilds the tiles
        // rather than duplicating them.
        foreach (UtilityBuildingPlatform platform in platformTiles)
        {
            platform.Kill();
        }

        platformTiles.Clear();

        //building tiles
        for (int x = 0; x < xSize; x++)
        {
            // Row z = 0 is skipped here; only the two tiles at its far end are added below. For
            // example, xSize 4 gives tiles (3, 0) and (2, 0).
            for (int z = 1; z < zSize; z++)
            {
                spawnPlatformTile(x, z);
            }
        }

        //deliveries tile
        spawnPlatformTile(xSize-1, 0);
        spawnPlatformTile(xSize-2, 0);
    }

    public void receiveTrashBag(TrashBag trashBag)
    {
        // One Random.value per axis places the bag anywhere in a one-unit square starting at the
        // dump's tilePosition. For example, values 0.3 and 0.8 give tilePosition + (0.3, 0, 0.8).
        Vector3 dropPosition = trashDumpPlatform.tilePosition +
                               new Vector3(UnityEngine.Random.value, 0, UnityEngine.Random.value);

        //instantly drop the trash bag when not rendered
        if (meshRenderer.isVisible)
        {
            StartCoroutine(tossTrashBag(trashBag, dropPosition));
        }
        else
        {
            trashBag.drop(dropPosition);
        }
    }

    private IEnumerator tossTrashBag(TrashBag trashBag, Vector3 dropPosition)
    {
        // While the bag is hidden at the spawn point for half a second it is excluded from saving;
        // it is re-enabled when it is tossed.
        trashBag.dontSerialize = true;
        trashBag.gameObject.SetActive(false);
        trashBag.transform.position = trashSpawnPoint.position;

        trashChuteRestraintController.isOpen();

        yield return new WaitForSeconds(0.5f);

        trashBag.gameObject.SetActive(true);
        trashBag.toss(dropPosition, false);
        trashBag.dontSerialize = false;

        // Each toss cancels the pending close and starts a new one. When bags arrive in quick
        // succession, the chute therefore stays open until one second after the latest toss.
        if (closeTrashChuteCoroutine != null)
        {
            StopCoroutine(closeTrashChuteCoroutine);
        }

        closeTrashChuteCoroutine = StartCoroutine(closeTrashChute());
    }

    private IEnumerator closeTrashChute()
    {
        yield return new WaitForSeconds(1);

        trashChuteRestraintController.isClosed();
    }

    protected override void onKill()
    {
        base.onKill();

        transportSystemConnector.Kill();

        deliveriesPlatform.OnDeliveryReceived -= dispatchDelivery;
        deliveriesPlatform.Kill();

        gameController.park.deliveriesBuildings.Remove(this);
    }

    public override bool isAvailable()
    {
        return GameController.Instance.isInScenarioEditor && base.isAvailable();
    }

    public override bool canBeDestroyed()
    {
        // Outside the scenario editor the building can never be destroyed.
        return base.canBeDestroyed() && GameController.Instance.isInScenarioEditor;
    }

    public override BuildableObject.CanBuild canBuild()
    {
        BuildableObject.CanBuild result = base.canBuild();
        if (!result.result)
        {
            return result;
        }

        //the last two rows need to be outside the park and not purchasable
        for (int z = zSize - 2; z < zSize; z++)
        {
            for (int x = 0; x < xSize; x++)
            {
                Vector3 tilePos = getTilePos(x, z);
                LandPatch land = gameController.park.getTerrain(tilePos);

                switch (land.Ownership)
                {
                    case LandPatch.OwnershipState.FOR_SALE:
                        result.message = I18N.GetString("This cannot be placed on purchasable terrain.");
                        result.result = false;
                        return result;
                    case LandPatch.OwnershipState.OWNED:
                        result.message = I18N.GetString("This should be placed on the border of the park.");
                        result.result = false;
                        return result;
                }
            }
        }

        //the first two rows need to be on owned land
        for (int z = 0; z < 2; z++)
        {
            for (int x = 0; x < xSize; x++)
            {
                Vector3 tilePos = getTilePos(x, z);
                LandPatch land = gameController.park.getTerrain(tilePos);

                // Anything but OWNED in rows 0 and 1 fails with the same border message used for
                // owned land in the back rows.
                if (land.Ownership != LandPatch.OwnershipState.OWNED)
                {
                    result.message = I18N.GetString("This should be placed on the border of the park.");
                    result.result = false;
                    return result;
                }
            }
        }

        return result;
    }
}
