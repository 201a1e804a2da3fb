using System;

namespace Parkitect.Mods.AssetPacks
{
	/// <summary>
	/// One object of an asset pack: its name, the name of its game object in the pack's asset bundle and what kind
	/// of object the decorators turn it into.
	/// </summary>
	[Serializable]
	public class Asset
	{
		public string Name;
		public string Guid;
		public AssetType Type;
	}
}
