public class TrackedRideStationController : StationController
{
}
