public class RotateBetween
{
}
