public class LightSequence : SerializedMonoBehaviour
{
}
