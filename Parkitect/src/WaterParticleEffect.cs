using System.Collections;
using UnityEngine;

/// <summary>
/// A short particle effect on water (a rain splash, a storm wave). It comes from a pool, plays its particle
/// systems once and goes back to the pool when they are done.
/// </summary>
public class WaterParticleEffect : MonoBehaviour
{
    private ParticleSystem[] particleSystems;

    private void Awake()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
    }

    private void OnEnable()
    {
        foreach (ParticleSystem particles in particleSystems)
        {
            particles.Play();
        }

        StartCoroutine(recycleWhenDone());
    }

    private IEnumerator recycleWhenDone()
    {
        yield return null;

        bool playing = true;
        while (playing)
        {
            playing = false;
            foreach (ParticleSystem particles in particleSystems)
            {
                playing |= particles.isPlaying;
            }

            yield return null;
        }

        this.Recycle();
    }
}
