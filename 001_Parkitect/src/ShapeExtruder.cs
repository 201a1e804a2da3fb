public class ShapeExtruder : Extruder
{
}
