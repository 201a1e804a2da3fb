using System.Collections;
using UnityEngine;

/// <summary>
/// Gives pooled audio sources back to their pool once the clip they play has finished.
/// </summary>
public class DelayedAudioSourceRecycler : MonoBehaviour
{
    private static DelayedAudioSourceRecycler __instance;

    public static DelayedAudioSourceRecycler Instance
    {
        get
        {
            // Unity's overloaded bool check is also false for an instance destroyed on the native
            // side, so a new one is created then.
            if (!__instance)
            {
                GameObject go = new GameObject("DelayedAudioSourceRecycler");
                __instance = go.AddComponent<DelayedAudioSourceRecycler>();
                DontDestroyOnLoad(go);
            }

            return __instance;
        }
    }

    public void delayedRecycle(AudioSource audioSource, float delay)
    {
        StartCoroutine(recycleAfter(audioSource, delay));
    }

    private IEnumerator recycleAfter(AudioSource audioSource, float delay)
    {
        // audio plays on in real time, whatever the game speed
        yield return new WaitForSecondsRealtime(delay);

        // The source may have been destroyed during the wait; then there is nothing to stop or
        // recycle.
        if (audioSource != null)
        {
            audioSource.Stop();
            audioSource.Recycle();
        }
    }
}
