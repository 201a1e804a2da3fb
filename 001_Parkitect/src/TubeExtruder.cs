public class TubeExtruder : Extruder
{
}
