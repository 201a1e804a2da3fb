// Part of the stand-in for the Unity engine: AudioSource. Nothing reaches a device; the playback state is
// real and follows the audio clock (AudioSettings.dspTime, the loop's unscaled time): a sound plays until
// its clip's length (divided by the pitch) has passed, unless it loops.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public int priority = 128;
        public float spatialBlend;
        public float panStereo;
        public float dopplerLevel = 1f;
        public float spread;
        public float reverbZoneMix = 1f;
        public bool spatialize;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool ignoreListenerPause;
        public bool ignoreListenerVolume;
        public AudioMixerGroup outputAudioMixerGroup;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Auto;

        private float m_Pitch = 1f;
        private bool m_Playing;
        private double m_AnchorTime;    // clock time at which the clip stands at m_Position (later than now while scheduled)
        private float m_Position;       // seconds into the clip at m_AnchorTime, or where it stands when not playing
        private readonly List<double> m_OneShots = new List<double>();  // end times

        private static double Now
        {
            get { return AudioSettings.dspTime; }
        }

        private float Length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                Anchor();
                m_Pitch = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                for (int i = m_OneShots.Count - 1; i >= 0; i--)
                {
                    if (m_OneShots[i] > Now)
                    {
                        return true;
                    }
                }
                return m_Playing && !Finished();
            }
        }

        // playback position in seconds
        public float time
        {
            get
            {
                if (!m_Playing)
                {
                    return m_Position;
                }
                if (Finished())
                {
                    return 0f;
                }
                float position = Unwrapped();
                float length = Length;
                if (length > 0f && (position >= length || position < 0f))
                {
                    position = ((position % length) + length) % length;
                }
                return position;
            }
            set
            {
                float position = Mathf.Clamp(value, 0f, Length);
                if (m_Playing && !Finished())
                {
                    m_AnchorTime = System.Math.Max(m_AnchorTime, Now);
                }
                m_Position = position;
            }
        }

        public void Play()
        {
            if (m_Playing)
            {
                m_Position = 0f;
            }
            Start(Now);
        }

        public void PlayScheduled(double time)
        {
            Start(System.Math.Max(time, Now));
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            m_OneShots.Add(Now + clip.length / System.Math.Max(System.Math.Abs(m_Pitch), 0.0001f));
        }

        public void Stop()
        {
            m_Playing = false;
            m_Position = 0f;
            m_OneShots.Clear();
        }

        // a temporary object plays the clip in 3D and is destroyed when it has played
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
        }

        private void Start(double at)
        {
            if (clip == null)
            {
                m_Playing = false;
                return;
            }
            if (m_Pitch < 0f && m_Position <= 0f)
            {
                m_Position = Length;
            }
            m_Playing = true;
            m_AnchorTime = at;
        }

        // position with the clock as it is, not yet wrapped into the clip
        private float Unwrapped()
        {
            double elapsed = System.Math.Max(0d, Now - m_AnchorTime);
            return m_Position + (float)(elapsed * m_Pitch);
        }

        private bool Finished()
        {
            if (!m_Playing || loop)
            {
                return false;
            }
            float position = Unwrapped();
            return position >= Length || position < 0f || clip == null;
        }

        // the position reached becomes the new anchor (before the pitch changes)
        private void Anchor()
        {
            if (!m_Playing || Finished() || Now < m_AnchorTime)
            {
                return;
            }
            m_Position = time;
            m_AnchorTime = Now;
        }
    }
}
