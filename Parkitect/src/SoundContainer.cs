/*
 * Abstract sound asset base with three play overloads: through a prefab, at an object's position,
 * or on an existing AudioSource.
 */
using UnityEngine;

public abstract class SoundContainer : ScriptableObject
{
	public abstract void play(AudioSource audioSourcePrefab, GameObject source);

	public abstract void play(GameObject source);

	public abstract void play(AudioSource source);

	protected SoundContainer()
	{
	}
}
