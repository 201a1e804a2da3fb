/*
 * Recorder output image format choices: PNG, JPEG or EXR.
 */
using UnityEngine.Recorder.Input;

namespace UnityEngine.Recorder
{
	public enum PNGRecordeOutputFormat
	{
		PNG,
		JPEG,
		EXR
	}
}
