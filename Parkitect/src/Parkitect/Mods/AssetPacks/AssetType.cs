/*
 * Lists the serializable kinds of asset an asset pack entry can have.
 */
using System;
using UnityEngine;

namespace Parkitect.Mods.AssetPacks
{
	[Serializable]
	public enum AssetType
	{
		Deco,
		Wall,
		Trashbin,
		Bench,
		Fence,
		Lamp,
		Sign,
		Tv,
		FlatRide
	}
}
