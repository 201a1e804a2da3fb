/*
 * Walks a guest from the station entrance to an assigned seat along a waypoint path, then seats
 * them and hands over to OnAttractionBehaviour. Assigning Seat reserves it at once.
 * onChangeToThisBehaviour checks the station, attraction, entrance and seat. On failure it
 * teleports to the exit, or to any valid position, without calling the base, so Initialize runs
 * only for a complete setup. If the behaviour ends before the guest sits, the reservation is
 * released.
 */
using UnityEngine;

public class WalkToSeatBehaviour : TreeBehaviour
{
    private Seat __seat;
    [SerializedReference]
    public Seat Seat
    {
        get { return __seat; }
        set
        {
            // Every non-null assignment reserves the seat, so a seat set here stays held until the
            // guest sits or it is freed on leaving.
            __seat = value;
            if(__seat != null)
                __seat.reserve();
        }
    }

    private StationController __stationController;
    [SerializedReference]
    public StationController StationController
    {
        get { return __stationController; }
        set { __stationController = value; }
    }

    protected override BehaviourTree.Node setupTree()
    {
        return new FollowWaypointPathAction("path", 0.15f, false);
    }

    public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
    {
        if (StationController == null)
        {
            Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - No StationController assigned!");
            person.teleportToValidPosition();
            return;
        }

        if (StationController.getAttraction() == null)
        {
            Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - StationController has no Attraction assigned!");
            if (StationController.getExit() != null)
                person.teleportToPosition(StationController.getExit().centerPosition);
            else
                person.teleportToValidPosition();

            return;
        }

        if (StationController.getEntrance() == null)
        {
            Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - StationController has no Entrance assigned!");
            if (StationController.getExit() != null)
                person.teleportToPosition(StationController.getExit().centerPosition);
            else
                person.teleportToValidPosition();

            return;
        }

        if (Seat == null)
        {
            Debug.LogWarning("Person (" + person.getDebugData() + ") can't walk to seat - No seat assigned!");
            if (StationController.getExit() != null)
                person.teleportToPosition(StationController.getExit().centerPosition);
            else
                person.teleportToValidPosition();
            return;
        }

        base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        var attraction = StationController.getAttraction();
        // Entry is logged and reported to the attraction only when isDeserialized is false;
        // addGuestOnRide runs in both cases.
        if (!isDeserialized)
        {
            var guest = (Guest) person;
            guest.experienceLog.addExperience(new EnteredAttractionExperience(person.cachedTransform.position,
                StationController));

            attraction.onGuestEntered(guest);
        }

        attraction.addGuestOnRide((Guest) person);

        var path = attraction.getPathFromEntranceToSeat(StationController.getEntrance(), Seat);
        if (isDeserialized)
            PathfindingWaypoints.cleanup(path, person);
        // "path" is the key FollowWaypointPathAction reads from the data context.
        dataContext.set("path", path);
    }

    protected override void onFinished()
    {
        // The guest is seated before OnAttractionBehaviour takes over with this station's
        // attraction.
        person.sitDownOn(Seat);
        OnAttractionBehaviour behaviour = person.getBehaviour<OnAttractionBehaviour>();
        behaviour.attraction= StationController.getAttraction();
        person.changeBehaviour(behaviour);
    }

    public override void onChangeAwayFromThisBehaviour()
    {
        base.onChangeAwayFromThisBehaviour();

        // If the person still has an empty reference to the seat, free it again
        if (Seat != null && Seat.occupiedByPerson == null)
            Seat.beFreed();
    }

    public override float getMinWalkingSpeed()
    {
        // With the base default of 0.25 this gives a minimum of 0.4375.
        return base.getMinWalkingSpeed() * 1.75f; // don't walk too slowly
    }

    public override string getDescription()
    {
        return I18N.GetString("Entering {0}", StationController.getAttraction().getCustomizedColorizedName());
    }
}
