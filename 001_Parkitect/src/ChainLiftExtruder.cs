public class ChainLiftExtruder : Extruder
{
}
