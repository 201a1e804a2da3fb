public class BoxExtruder : Extruder
{
}
