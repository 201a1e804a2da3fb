public class Track4 : SerializedMonoBehaviour
{
}
