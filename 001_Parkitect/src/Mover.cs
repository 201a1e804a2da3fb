public class Mover
{
}
