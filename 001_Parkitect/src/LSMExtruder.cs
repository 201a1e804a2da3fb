public class LSMExtruder : Extruder
{
}
