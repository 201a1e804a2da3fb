/*
 * Supersampling counts whose values equal their sample counts; x2 takes the value 2 implicitly.
 */
namespace UnityEngine.Recorder.Input
{
	public enum ESuperSamplingCount
	{
		x1 = 1,
		x2,
		x4 = 4,
		x8 = 8,
		x16 = 16
	}
}
