public class Pendulum
{
}
