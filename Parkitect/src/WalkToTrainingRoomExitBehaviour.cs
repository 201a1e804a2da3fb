/*
 * Walks an employee from inside a training room back to its entrance along the room's waypoints,
 * then uses the default TreeBehaviour finish into RoamingBehaviour. Initialize fails unless the
 * person stands on a UtilityBuildingPlatform belonging to a TrainingRoom.
 */
using UnityEngine;
using UnityEngine.Events;

public class WalkToTrainingRoomExitBehaviour : TreeBehaviour
{
    private TrainingRoom trainingRoom;

    protected override BehaviourTree.Node setupTree()
    {
        return new FollowWaypointPathAction("pathInRoom", 0.15f);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        var platform = this.person.currentBlock as UtilityBuildingPlatform;
        if (platform == null)
        {
            onFailed();
            return;
        }

        this.trainingRoom = platform.utilityBuilding as TrainingRoom;
        if (this.trainingRoom == null)
        {
            onFailed();
            return;
        }

        // The path starts at the waypoint nearest the person's current position, so it works from
        // any slot.
        this.dataContext.set("pathInRoom", PathfindingWaypoints.Instance.findPath(
            this.trainingRoom.waypoints,
            this.trainingRoom.waypoints.getClosestWaypointTo(this.person.cachedTransform.position),
            this.trainingRoom.waypoints.getClosestWaypointTo(this.trainingRoom.entrance.centerPosition)
        ));
    }

    public override PersonStatus getStatus()
    {
        var status = base.getStatus();
        // Adds a status button that pans the camera to the room's entrance.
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
        return I18N.GetString("Training");
    }
}
