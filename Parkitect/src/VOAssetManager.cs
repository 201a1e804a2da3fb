/// <summary>
/// Singleton asset holding separate VOContainer arrays for male and female.
/// </summary>
public class VOAssetManager : ScriptableSingleton<VOAssetManager>
{
	public VOContainer[] maleVOs;

	public VOContainer[] femaleVOs;
}
