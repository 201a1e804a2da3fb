public class Extruder
{
}
