public class PlaneExtruder : Extruder
{
}
