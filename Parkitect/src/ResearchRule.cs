/// <summary>
/// Serialized per-name flags: whether the content can be researched and whether it is unlocked.
/// </summary>
public class ResearchRule : SerializedRawObject
{
	[Serialized]
	public bool canUnlock;

	[Serialized]
	public bool isUnlocked;

	[Serialized]
	public string name;
}
