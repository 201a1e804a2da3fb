public class SplashBattle : TrackedRide
{
}
