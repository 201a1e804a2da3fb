/*
 * Single-clip SoundContainer that plays its clip through AudioUtility with a prefab, at the
 * source's position at full volume, or as a one-shot.
 */
using UnityEngine;

public class SoundEffect : SoundContainer
{
	public AudioClip soundEffect;

	public SoundEffect()
	{
	}

	public override void play(AudioSource audioSourcePrefab, GameObject source)
	{
		AudioUtility.playAtPoint(audioSourcePrefab, this.soundEffect, source.transform.position);
	}

	public override void play(GameObject source)
	{
		float volume = 1f;
		AudioSource.PlayClipAtPoint(this.soundEffect, source.transform.position, volume);
	}

	public override void play(AudioSource source)
	{
		source.PlayOneShot(this.soundEffect);
	}
}
