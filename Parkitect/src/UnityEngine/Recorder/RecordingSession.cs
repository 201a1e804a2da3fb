/*
 * Recording session enums: duration modes, variable or constant frame rate, and named stages
 * running from session creation through to the end of recording.
 */
using UnityEngine.Recorder.Input;

namespace UnityEngine.Recorder
{
	public enum DurationMode
	{
		Manual,
		SingleFrame,
		FrameInterval,
		TimeInterval
	}

	public enum FrameRateMode
	{
		Variable,
		Constant
	}

	public enum ERecordingSessionStage
	{
		BeginRecording,
		NewFrameStarting,
		NewFrameReady,
		FrameDone,
		EndRecording,
		SessionCreated
	}
}
