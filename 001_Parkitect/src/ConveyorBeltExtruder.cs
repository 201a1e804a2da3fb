public class ConveyorBeltExtruder : Extruder
{
}
