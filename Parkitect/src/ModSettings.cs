/// <summary>
/// Serializable settings object holding one flag, active, which is true by default.
/// </summary>
public class ModSettings : SerializedRawObject
{
	[Serialized]
	public bool active = true;
}
