public class MiniatureRailwayLeadCar : Car
{
}
