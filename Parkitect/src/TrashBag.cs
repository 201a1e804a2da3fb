/*
 * A trash bag switches between a carried model and one of several dropped models, and hands itself
 * to any ITrashBagReceiver on the block it lands on. It is killed 600 park-time units after being
 * dropped in a trash dump. A fresh bag posts a job to carry it out of the park; deserialized bags
 * instead look up or create that job when their drop time is refreshed. A droppedAtTime of 0 means
 * no disappearance timer is running.
 */
using UnityEngine;

[SerializedPosition, SerializedRotation]
public class TrashBag : Item, CarriedItem, IUpdateEvent, IEventedObject {

    private const int disappearAfterTime = 600;

    public Transform carriedState;
    public Transform[] droppedStates;

    public CaldavoEvent dropSound;

    [Serialized]
    private int droppedAtTime = 0;

    public TransportTrashOutOfParkJob transportJob { get; private set; }
    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    protected override void Awake() {
        base.Awake();
        enablePickedupState();
    }

    public override void Initialize() {
        base.Initialize();
        if (!isDeserialized) {
            addTransportJob();
        }
    }
    
    public override void eventStart() {
        base.eventStart();

        // Saves with header version 3 recompute the drop time once events start.
        if (isDeserialized && deserializedFromContext.header.savegameVersion == 3) {
            updateDroppedAtTime();
        }
    }

    private void addTransportJob() {
        transportJob = new TransportTrashOutOfParkJob(this);
        gameController.park.jobAgency.addJob(transportJob);
    }

    public void eventUpdate() {
        if (droppedAtTime > 0 && ParkInfo.ParkTime > droppedAtTime + disappearAfterTime) {
            Kill();
        }
    }

    protected override void onPickup() {
        base.onPickup();
        droppedAtTime = 0;
        enablePickedupState();
    }

    protected override void onDrop() {
        base.onDrop();
        enableDroppedState();
        updateDroppedAtTime();

        Block block = gameController.park.blockData.getBlock(transform.position);

        if (block != null) {
            ITrashBagReceiver trashBagReceiver = block.GetComponentInParent<ITrashBagReceiver>();
            if (trashBagReceiver != null) {
                trashBagReceiver.onTrashBagReceived(this);
            }

            dropSound.playFlat(transform, replayOneShotIfPlaying: false);
        }

        transform.up = Vector3.up; // bag stops swinging when it drops
    }

    private void enablePickedupState() {
        carriedState.gameObject.SetActive(true);
        foreach (Transform droppedState in droppedStates) {
            droppedState.gameObject.SetActive(false);
        }
    }

    private void enableDroppedState() {
        carriedState.gameObject.SetActive(false);
        foreach (Transform droppedState in droppedStates) {
            droppedState.gameObject.SetActive(false);
        }

        // Random.Range with ints excludes the upper bound, so any variant can be picked;
        // droppedStates must not be empty.
        droppedStates[Random.Range(0, droppedStates.Length)].gameObject.SetActive(true);
    }

    private void updateDroppedAtTime() {
        bool isInTrashDump = gameController.park.blockData.getBlock(transform.position) is TrashDump;
        // Only a bag in a dump without a timer gets one. A bag elsewhere with no timer and no job
        // reuses an existing job for this item before creating a new one.
        if (isInTrashDump && droppedAtTime <= 0) {
            droppedAtTime = ParkInfo.ParkTime;
        }
        
        if (!isInTrashDump && droppedAtTime == 0 && transportJob == null) {
            transportJob = gameController.park.jobAgency.findItemJob<TransportTrashOutOfParkJob>(this);

            if (transportJob == null) {
                addTransportJob();
            }
        }
    }

    protected override bool isValidLandingBlock(Block block) {
        // && binds tighter than ||, so this accepts a utility platform with a receiver above it,
        // or anything the base accepts.
        return block is UtilityBuildingPlatform && block.GetComponentInParent<ITrashBagReceiver>() != null || base.isValidLandingBlock(block);
    }
}
