/*
 * Plays one clip from an array through the three SoundContainer routes, each time picking a random
 * index that differs from the last one played.
 */
using System;
using UnityEngine;

public class SoundCollection : SoundContainer
{
	public AudioClip[] soundEffects;

	private int lastPlayedIndex;

	public SoundCollection()
	{
	}

	public override void play(AudioSource audioSourcePrefab, GameObject source)
	{
		this.lastPlayedIndex = this.getRandomClipIndex();
		AudioUtility.playAtPoint(audioSourcePrefab, this.soundEffects[this.lastPlayedIndex], source.transform.position);
	}

	public override void play(GameObject source)
	{
		this.lastPlayedIndex = this.getRandomClipIndex();
		float volume = 1f;
		AudioSource.PlayClipAtPoint(this.soundEffects[this.lastPlayedIndex], source.transform.position, volume);
	}

	public override void play(AudioSource source)
	{
		this.lastPlayedIndex = this.getRandomClipIndex();
		source.PlayOneShot(this.soundEffects[this.lastPlayedIndex]);
	}

	private int getRandomClipIndex()
	{
		// Adding an offset of 1 to Length-1 and wrapping never repeats the last index. With 4
		// clips and last 2, the result is 3, 0 or 1. With one clip, Range(1,1) returns 1 and the
		// result is 0.
		return (UnityEngine.Random.Range(1, this.soundEffects.Length) + this.lastPlayedIndex) % this.soundEffects.Length;
	}
}
