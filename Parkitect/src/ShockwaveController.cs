/*
 * Tracks at most eight short-lived shockwaves and writes them to global shader properties every
 * frame. addShockwave records the position, strength and start time, dropping the oldest wave when
 * the list is full. Update removes expired waves, then writes the rest as vectors whose strength
 * fades over their lifetime. Instance creates the controller's GameObject on first use.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ground shockwaves (when something is built or lands): keeps the recent ones and hands them to the shaders
/// (grass and scenery bend away from them) as _Shockwave0.. (position and strength) and _ShockwaveCount.
/// </summary>
public class ShockwaveController : MonoBehaviour
{
    private const int maxShockwaves = 8;
    /// <summary>
    /// Lifetime in seconds, measured in unscaled time, so waves keep fading while the game is
    /// paused or sped up.
    /// </summary>
    private const float duration = 1.5f;

    private struct Shockwave
    {
        public Vector3 position;
        public float strength;
        public float startTime;
    }

    private static ShockwaveController __instance;

    private readonly List<Shockwave> shockwaves = new List<Shockwave>();
    private int[] shockwavePropertyIDs;
    private int shockwaveCountPropertyID;

    public static ShockwaveController Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new GameObject("ShockwaveController").AddComponent<ShockwaveController>();
            }

            return __instance;
        }
    }

    private void Awake()
    {
        // Property IDs are looked up once in Awake, which Unity runs before the first Update.
        shockwavePropertyIDs = new int[maxShockwaves];
        for (int i = 0; i < maxShockwaves; i++)
        {
            shockwavePropertyIDs[i] = Shader.PropertyToID("_Shockwave" + i);
        }

        shockwaveCountPropertyID = Shader.PropertyToID("_ShockwaveCount");
    }

    public void addShockwave(Vector3 position, float strength)
    {
        if (shockwaves.Count >= maxShockwaves)
        {
            // Waves are appended in order, so index 0 is always the oldest one.
            shockwaves.RemoveAt(0);
        }

        Shockwave shockwave = new Shockwave();
        shockwave.position = position;
        shockwave.strength = strength;
        shockwave.startTime = Time.unscaledTime;
        shockwaves.Add(shockwave);
    }

    private void Update()
    {
        shockwaves.RemoveAll(shockwave => Time.unscaledTime - shockwave.startTime > duration);

        for (int i = 0; i < shockwaves.Count; i++)
        {
            Shockwave shockwave = shockwaves[i];
            // age goes from 0 to 1 over the lifetime. For example, a wave of strength 2 that is
            // 0.75 s old has age 0.5, so w = 2 × (1 − 0.5) = 1.
            float age = (Time.unscaledTime - shockwave.startTime) / duration;
            Shader.SetGlobalVector(shockwavePropertyIDs[i], new Vector4(shockwave.position.x, shockwave.position.y,
                shockwave.position.z, shockwave.strength * (1 - age)));
        }

        // Slots past the count are not cleared and still hold old values, so shaders must read
        // only _ShockwaveCount entries.
        Shader.SetGlobalFloat(shockwaveCountPropertyID, shockwaves.Count);
    }
}
