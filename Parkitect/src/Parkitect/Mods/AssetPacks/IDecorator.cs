/*
 * Contract for decorating an asset's GameObject using its asset definition and asset bundle.
 */
using UnityEngine;

namespace Parkitect.Mods.AssetPacks
{
	internal interface IDecorator
	{
		void Decorate(GameObject assetGO, Asset asset, AssetBundle assetBundle);
	}
}
