public class TrackOptionAvailability
{
}
