/*
 * Image aspect ratio choices, each named by its width and height.
 */
namespace UnityEngine.Recorder
{
	public enum EImageAspect
	{
		x16_9,
		x16_10,
		x19_10,
		x5_4,
		x4_3
	}
}
