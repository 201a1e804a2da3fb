/*
 * Wraps one serialized sound object and plays it either flat at a transform or in 2D. It keeps the
 * handle from the last play, so stop, pitch, parameter and volume calls act on that playback.
 */
using System;
using UnityEngine;

[Serializable]
public class CaldavoEvent
{
	public MObject mObject;

	private MHandle handle;

	public bool isUnset()
	{
		return mObject == null;
	}

	/// <summary>
	/// True only outside underground view mode, when the transform sits below the park's height at
	/// its position.
	/// </summary>
	public bool isUnderground(Transform transform)
	{
		if (!GameController.Instance.park.isInUndergroundMode())
		{
			Vector3 position = transform.position;
			return position.y < GameController.Instance.park.getHeightAt(position);
		}
		return false;
	}

	public MHandle playFlat(Transform transform, bool playEvenIfUnderground = true, bool replayOneShotIfPlaying = true)
	{
		if (mObject == null)
		{
			return null;
		}
		// With replay off, an event that is still playing returns its current handle instead of
		// starting again.
		if (!replayOneShotIfPlaying && isPlaying())
		{
			return handle;
		}
		if (playEvenIfUnderground || !isUnderground(transform))
		{
			return handle = mObject.PlayFlat(transform, 1f, -1f);
		}
		return null;
	}

	public MHandle play2D(float parameter = -1f)
	{
		if (mObject == null)
		{
			return null;
		}
		return handle = mObject.Play2D(0f, parameter, 1f, 0f);
	}

	public void stop(float fadeTime = -1f)
	{
		// Needs an earlier play call, since the handle is used directly; stop then clears it, so
		// isPlaying reports false.
		handle.Stop(fadeTime);
		handle = null;
	}

	public void setPitch(float pitch)
	{
		handle.SetPitch(pitch);
	}

	public void setParameter(float value)
	{
		handle.SetInputParameter(value);
	}

	public void setVolume(float value)
	{
		handle.SetVolume(value);
	}

	public bool isPlaying()
	{
		if (handle != null)
		{
			return handle.HasInstance;
		}
		return false;
	}
}
