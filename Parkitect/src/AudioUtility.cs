using UnityEngine;
// ReSharper disable ParameterHidesMember

/// <summary>
/// This contains a handful of provided functions for basic audio manipulation.
/// </summary>
public abstract class AudioUtility
{
    /// <summary>
    /// Plays a componentClip at a specific position
    /// </summary>
    public static void playAtPoint(AudioSource audioSourcePrefab, AudioClip clip, Vector3 position)
    {
        //spawn new audiosource at position
        AudioSource audioSource = audioSourcePrefab.Spawn(position);
        audioSource.PlayOneShot(clip);

        // The source is recycled only after the clip's full length, so playback is not cut short
        // by reuse.
        DelayedAudioSourceRecycler.Instance.delayedRecycle(audioSource, clip.length);
    }
}
