/*
 * Singleton asset holding an array of baked preview textures.
 */
using UnityEngine;

public class BakedPreviewsManager : ScriptableSingleton<BakedPreviewsManager>
{
	public Texture[] bakedPreviews;
}
