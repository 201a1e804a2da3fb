/*
 * Yields each frame until the given real-time seconds pass, unaffected by Time.timeScale.
 */
using System.Collections;

using UnityEngine;

public abstract class CoroutineUtility
{
	public static IEnumerator WaitForSecondsUnscaled(float time)
	{
		float start = Time.realtimeSinceStartup;
		while( Time.realtimeSinceStartup < start + time )
		{
			yield return null;
		}
	}
}
