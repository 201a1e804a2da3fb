public class BrakeExtruder : Extruder
{
}
