using UnityEngine;

/// <summary>
/// Plays a sound once when the audio listener comes within triggerDistance of this object
/// (for example a car passing by the camera on the campaign map).
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioTrigger : MonoBehaviour
{
    public AudioClip[] clips;
    public float volume = 1f;
    public float triggerDistance = 10f;

    private AudioSource audioSource;
    private AudioListener audioListener;
    private bool triggered;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        // The listener is searched again only when it is missing or disabled, for example after
        // the camera changes, because FindObjectOfType is costly.
        if (audioListener == null || !audioListener.isActiveAndEnabled)
        {
            audioListener = FindObjectOfType<AudioListener>();
            if (audioListener == null)
            {
                return;
            }
        }

        // Squared distances avoid a square root: a triggerDistance of 10 is compared against 100.
        bool inRange = (audioListener.transform.position - transform.position).sqrMagnitude <= triggerDistance * triggerDistance;
        if (inRange && !triggered)
        {
            play();
        }

        // leaving the range arms the trigger again
        triggered = inRange;
    }

    private void play()
    {
        if (audioSource == null || clips == null || clips.Length == 0)
        {
            return;
        }

        // The int overload of Random.Range excludes its upper bound, so every index from 0 to
        // Length - 1 can be picked.
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip != null)
        {
            audioSource.PlayOneShot(clip, volume);
        }
    }
}
