/// <summary>
/// A tracked ride that carries guests between its stations (monorails, trains, ...): guests may stay on until the
/// station they want to get off at (Person.shouldLeaveTrackedRide), riding it is restful rather than thrilling.
/// </summary>
public class TransportRide : TrackedRide
{
    protected override void Reset()
    {
        base.Reset();
        categoryTag = "Attractions/Transport Rides";
    }

    // guests' ways (Pathfinding) lead over it from one of its stations to another
    public override bool canBeUsedForTransportation()
    {
        // A single station leads nowhere else, so at least two are needed.
        return getStationControllersCount() > 1;
    }
}
