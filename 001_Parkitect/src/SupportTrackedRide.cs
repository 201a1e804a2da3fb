public class SupportTrackedRide : Support
{
}
