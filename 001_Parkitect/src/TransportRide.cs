public class TransportRide : TrackedRide
{
}
