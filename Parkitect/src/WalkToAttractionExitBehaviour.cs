/*
 * Walks a guest from their seat to the attraction exit as a behaviour-tree sequence: a random
 * 0.1–0.5 delay, then following the waypoint path under "path", then rating the attraction under
 * "attraction". onChangeToThisBehaviour checks the station, its attraction and its exit before the
 * base call. If any is missing it teleports the person and returns, so Initialize never runs.
 * Leaving logs the experience and removes the guest from the ride.
 */
using UnityEngine;

public class WalkToAttractionExitBehaviour : TreeBehaviour
{
    [System.NonSerialized] [SerializedReference] public StationController stationController;
    [System.NonSerialized] [SerializedReference] public Seat fromSeat;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new RandomDelayAction(0.1f, 0.5f),
            new FollowWaypointPathAction("path", 0.15f, false),
            new RateAttractionAction("attraction")
        );
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        if (stationController == null)
        {
            Debug.LogWarning("No StationController assigned!");
            person.teleportToValidPosition();
            return;
        }

        if (stationController.getAttraction() == null)
        {
            Debug.LogWarning("StationController has no Attraction assigned!");
            person.teleportToValidPosition();
            return;
        }

        if (stationController.getExit() == null)
        {
            Debug.LogWarning("StationController has no Exit assigned!");
            person.teleportToValidPosition();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        var attraction = stationController.getAttraction();
        attraction.addGuestOnRide((Guest) person);

        var path = attraction.getPathFromSeatToExit(fromSeat, stationController.getExit());
        if (isDeserialized)
            PathfindingWaypoints.cleanup(path, person);

        // These keys must match the names given to FollowWaypointPathAction and
        // RateAttractionAction in setupTree.
        dataContext.set("path", path);
        dataContext.set("attraction", attraction);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();
        (person as Guest).setPukeCountdown();

        // stationController may still be null here when validation failed, so the experience and
        // ride removal are skipped then.
        if (stationController != null)
        {
            person.experienceLog.addExperience(new LeftAttractionExperience(person.cachedTransform.position,
                stationController));

            Attraction attraction = stationController.getAttraction();
            if (attraction != null)
            {
                stationController.getAttraction().removeGuestOnRide((Guest) person);
                attraction.onGuestLeft((Guest) person);
            }
        }
    }

    public override float getMinWalkingSpeed()
    {
        // With the base default of 0.25 this gives a minimum of 0.4375.
        return base.getMinWalkingSpeed() * 1.75f; // don't walk too slowly
    }

    public override string getDescription()
    {
        return I18N.GetString("Leaving {0}", stationController.getAttraction().getCustomizedColorizedName());
    }
}
