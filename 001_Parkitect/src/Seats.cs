public class Seats : SerializedRawObject
{
}
