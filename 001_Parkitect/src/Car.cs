public class Car : Vehicle
{
}
