/*
 * Extension methods that pass playback commands (play, stop, pause) and live changes from an
 * MHandle to the instance it wraps: panning, input parameter, parameter sets, parent, position,
 * volume and pitch. Each method first checks that the handle is non-null and HasInstance. A call
 * on a null or empty handle therefore does nothing, and Play returns null in that case.
 */
using UnityEngine;
using Caldavo.Extended;
using Caldavo;

public static class HandleExtension
{
	/// <summary>
	/// Reports only that a non-null handle holds an instance; it does not look at the instance's
	/// playback state.
	/// </summary>
	public static bool IsPlaying(this MHandle handle)
	{
		return handle != null && handle.HasInstance;
	}

	//Play, stop, pause MHandle
	public static MHandle Play(this MHandle handle, float fadeTime = -1f, double scheduledTime = 0)
	{
		if (handle == null || !handle.HasInstance)
		{
			return null;
		}
		// Returning the same handle lets calls be chained; fadeTime and scheduledTime are passed
		// through unchanged.
		handle._instance.RequestPlay(fadeTime, scheduledTime);
		return handle;
	}

	public static void Stop(this MHandle handle, float fadeTime = -1f)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		handle._instance.RequestStop(fadeTime);
	}

	public static void Pause(this MHandle handle, float fadeTime = -1f)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		handle._instance.RequestPause(fadeTime);
	}

	//Accessors for live-runtime manipulation
	public static void SetPanning(this MHandle handle, float pan)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		handle._instance.Pan = pan;
	}

	public static void SetInputParameter(this MHandle target, float value)
	{
		if (target == null || !target.HasInstance)
		{
			return;
		}
		target._instance.InputParameter = value;
	}

	public static void SetParameters(this MHandle handle, MInstanceParameters parameters)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		// Unlike the setters around it, this routes the whole parameter set through MRtpcManager
		// instead of writing one instance property.
		MRtpcManager.SetInstanceParameters(handle._instance, parameters);
	}

	public static void SetParent(this MHandle handle, Transform parent)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		handle._instance.Parent = parent;
	}

	public static void SetPosition(this MHandle handle, Vector3 position)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		handle._instance.Position = position;
	}

	public static void SetVolume(this MHandle handle, float volume)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		handle._instance.Volume = volume;
	}

	public static void SetPitch(this MHandle handle, float pitch)
	{
		if (handle == null || !handle.HasInstance)
		{
			return;
		}
		handle._instance.Pitch = pitch;
	}
}
