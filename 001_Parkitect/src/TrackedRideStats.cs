public class TrackedRideStats : SerializedRawObject
{
}
