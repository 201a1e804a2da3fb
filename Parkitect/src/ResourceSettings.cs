/// <summary>
/// Serializable entry pairing a resource with a percentage that starts at 1.
/// </summary>
public class ResourceSettings : SerializedRawObject
{
    public Resource resource;

    [Serialized]
    public float percentage = 1;
}
