/*
 * Leads a staff member to a staff room: the tree paths to the room's entrance and then steps to a
 * point just inside it. On arrival the room counts them as served and TakeBreakBehaviour starts
 * with this room. On failure they roam, think that they can't reach the room and get a 120
 * cooldown on heading to a staff room.
 */
using UnityEngine;
using UnityEngine.Events;

public class WalkToStaffRoomBehaviour : TreeBehaviour
{
    [SerializedReference]
    public StaffRoom staffRoom;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new FindBlockPathAction("staffRoomPosition", "path", true),
            new FollowBlockPathAction("path"),
            new WalkToPositionAction("staffRoomInsidePosition", 0.1f)
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        if (this.staffRoom == null)
        {
            this.onFailed();
            return;
        }

        this.dataContext.set("staffRoomPosition", this.staffRoom.entrance.centerPosition);
        // The final target is the point one unit from the entrance center, opposite the entrance's
        // forward direction.
        this.dataContext.set("staffRoomInsidePosition", this.staffRoom.entrance.centerPosition - staffRoom.entrance.cachedTransform.forward);
    }

    protected override void onFinished()
    {
        // Replaces the base handling, so no OnFinished handlers run and roaming is not entered.
        this.staffRoom.increaseStaffServedCount();

        TakeBreakBehaviour behaviour = this.person.getBehaviour<TakeBreakBehaviour>();
        behaviour.staffRoom = this.staffRoom;
        this.person.changeBehaviour(behaviour);
    }

    protected override void onFailed()
    {
        base.onFailed();

        if (this.staffRoom != null)
        {
            this.person.think(new Thought(GlobalStrings.getCantReachString(staffRoom.getCustomizedName()), Thought.Emotion.NEUTRAL, this.staffRoom));
        }

        this.person.setCooldownOn(Person.COOLDOWN_GO_TO_STAFFROOM, 120);
    }

    public override PersonStatus getStatus()
    {
        var status = base.getStatus();
        status.buttons = new PersonStatusButton[]
        {
            new PersonStatusButton(
                ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO,
                new UnityAction(this.panToStaffRoom)
            )
        };
        return status;
    }

    void panToStaffRoom()
    {
        this.gameController.cameraController.panTo(this.staffRoom.entrance.centerPosition);
    }

    public override string getDescription()
    {
        return I18N.GetString("Heading for {0}", this.staffRoom.getCustomizedName());
    }
}
