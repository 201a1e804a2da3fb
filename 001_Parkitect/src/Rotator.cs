public class Rotator
{
}
