/*
 * Leads an employee to a free training slot. Initialize picks and reserves a slot and plans a
 * waypoint path inside the room. The tree walks to the entrance over blocks and then along the
 * waypoints, and on arrival TrainingBehaviour takes over with the same room and slot. Failing
 * sends the employee roaming with a can't-reach thought and a 180 cooldown on training-room trips,
 * and leaving releases the reservation.
 */
using UnityEngine;
using UnityEngine.Events;

public class WalkToTrainingRoomBehaviour : TreeBehaviour
{
    [SerializedReference]
    public TrainingRoom trainingRoom = null;

    private int trainingSlotIndex;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("trainingRoomPosition", "path", true),
            new FollowBlockPathAction("path"),
            new FollowWaypointPathAction("pathInRoom", 0.15f)
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        if (this.trainingRoom == null)
        {
            onFailed();
            return;
        }

        this.trainingSlotIndex = this.trainingRoom.getAvailableTrainingSlotIndex();

        // A negative index is treated as no slot and fails.
        if (trainingSlotIndex < 0)
        {
            this.onFailed();
            return;
        }

        this.trainingRoom.reserveTrainingSlotIndex(this.trainingSlotIndex, this.person as Employee);

        this.dataContext.set("trainingRoomPosition", this.trainingRoom.entrance.centerPosition);
        // The in-room path runs from the waypoint nearest the entrance to the one nearest the
        // slot; TrainingBehaviour does the final step onto the slot.
        this.dataContext.set("pathInRoom", PathfindingWaypoints.Instance.findPath(
            this.trainingRoom.waypoints,
            this.trainingRoom.waypoints.getClosestWaypointTo(this.trainingRoom.entrance.centerPosition),
            this.trainingRoom.waypoints.getClosestWaypointTo(this.trainingRoom.getPositionForTrainingSlot(trainingSlotIndex))
        ));
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        if (this.trainingRoom != null)
        {
            trainingRoom.releaseTrainingSlotIndex(this.trainingSlotIndex, this.person as Employee);
        }

        base.onChangeAwayFromThisBehaviour();
    }

    protected override void onFinished()
    {
        // Copies the room and slot into TrainingBehaviour, which reserves the same slot on entry;
        // no OnFinished handlers run here.
        TrainingBehaviour behaviour = this.person.getBehaviour<TrainingBehaviour>();
        behaviour.trainingRoom = this.trainingRoom;
        behaviour.trainingSlotIndex = trainingSlotIndex;
        this.person.changeBehaviour(behaviour);
    }

    protected override void onFailed()
    {
        base.onFailed();

        if (this.trainingRoom != null)
        {
            this.person.think(new Thought(GlobalStrings.getCantReachString(trainingRoom.getCustomizedName()), Thought.Emotion.NEUTRAL, this.trainingRoom));
        }

        this.person.setCooldownOn(Person.COOLDOWN_GO_TO_TRAININGROOM, 180);
    }

    public override PersonStatus getStatus()
    {
        var status = base.getStatus();
        status.buttons = new PersonStatusButton[]
        {
            new PersonStatusButton(
                ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO,
                new UnityAction(this.panToTrainingRoom)
            )
        };
        return status;
    }

    void panToTrainingRoom()
    {
        this.gameController.cameraController.panTo(this.trainingRoom.entrance.centerPosition);
    }

    public override string getDescription()
    {
        return I18N.GetString("Heading for {0}", this.trainingRoom.getCustomizedName());
    }
}
