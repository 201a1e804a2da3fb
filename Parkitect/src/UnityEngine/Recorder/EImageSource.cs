/*
 * Image source choices as single-bit flags, which can be combined into one mask.
 */
using System;

namespace UnityEngine.Recorder
{
	[Flags]
	public enum EImageSource
	{
		ActiveCameras = 0x1,
		SceneView = 0x2,
		MainCamera = 0x4,
		TaggedCamera = 0x8,
		RenderTexture = 0x10
	}
}
