public abstract class Vehicle : SerializedMonoBehaviour
{
}
