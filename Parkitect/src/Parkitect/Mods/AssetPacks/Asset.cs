namespace Parkitect.Mods.AssetPacks
{
	/// <summary>
	/// One object of an asset pack, handed to the decorators that turn its game object into a kind of park object.
	/// </summary>
	public class Asset
	{
	}
}
