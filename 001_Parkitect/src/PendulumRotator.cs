public class PendulumRotator
{
}
