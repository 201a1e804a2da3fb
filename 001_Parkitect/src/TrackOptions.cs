public class TrackOptions
{
}
