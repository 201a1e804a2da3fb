/*
 * Holds two settings structs: SourceData holds per-source playback, spatial, filter, detection,
 * mixer, fade and bypass settings, and VoiceData holds per-voice RTPC values and cached results.
 * Each has a constructor and an implicit conversion from string that fill defaults. The string
 * value itself is never read. The two paths differ in a few fields, so the choice of path changes
 * some starting values.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Caldavo
{
    public struct SourceData
    {
        // Main
        public AudioClip Clip;
        public bool Loop;
        /// <summary>
        /// A byte, so priority runs from 0 to 255; both creation paths set 128.
        /// </summary>
        public byte Priority;
        public float SpatialBlend;
        public bool Hrtf;
        public float Pan;
        public float PanDepth;
        public float Spread;
        public float Doppler;

        // Attenuation
        public MAttenuation.Rolloff Rolloff;
        public AnimationCurve RolloffCurve;
        /// <summary>
        /// Both creation paths set 1 and 50.
        /// </summary>
        public double MinDistance;
        public double MaxDistance;

        // Filters
        public float LpfFreq;
        public float LpfQ;
        public float HpfFreq;
        public float HpfQ;

        // Detection
        /// <summary>
        /// Enables internal Caldavo occlusion and open-ears helpers
        /// </summary>
        public bool Occlusion;
        /// <summary>
        /// The radius of our emitter while performing raycasts
        /// </summary>
        public float OcclusionRadius;

        /// <summary>
        /// The noise this emitter makes
        /// </summary>
        public float AffectVolume;
        /// <summary>
        /// Determines what distance AI can hear
        /// </summary>
        public int DetectionSize;
        /// <summary>
        /// Determines how quickly we can be heard
        /// </summary>
        public int UpdateRate;

        // Effect
        public float ReverbZoneMix;
        public AudioMixerGroup MixerGroup;
        public MMixerGroup Group;

        // FADE
        public float FadeInTime;
        public float FadeOutTime;
        public MUtil.EasingCurve FadeInCurve;
        public MUtil.EasingCurve FadeOutCurve;

        // BYPASS
        public bool BypassFx;
        public bool BypassEarFx;
        public bool BypassEarPause;
        public bool BypassEarVolume;

        /// <summary>
        /// Both creation paths start at zero.
        /// </summary>
        public float PlayOffsetTime;
        public float PlayOffsetRange;

        /// <summary>
        /// The constructor fills these from its volume and pitch arguments, which default to 1.
        /// </summary>
        public float TriggerVolume;
        public float TriggerPitch;


        public bool Reverse;

        /// <summary>
        /// Every field is assigned here, as a C# struct constructor must do before it returns. With
        /// default arguments this yields Doppler 0, and Group comes from mMixerGroup.
        /// </summary>
        public SourceData(AudioClip clip = null,
            float volume = 1f, float pitch = 1f,
            bool loop = false, float spatialBlend = 1f,
            AudioMixerGroup group = null, MMixerGroup mMixerGroup = null, bool reverse = false, bool occlusion = false)
        {
            TriggerVolume = volume;
            TriggerPitch = pitch;

            Clip = clip;
            Loop = loop;
            Reverse = reverse;
            Priority = 128;

            // 3D Settings
            SpatialBlend = spatialBlend;
            Hrtf = false;
            Pan = 0;
            PanDepth = 1;
            Spread = 0;
            Doppler = 0;

            // Attenuation
            Rolloff = MAttenuation.Rolloff.Linear;
            RolloffCurve = null;
            MinDistance = 1;
            MaxDistance = 50;

            // Filters
            LpfFreq = 22000;
            LpfQ = 1;
            HpfFreq = 10;
            HpfQ = 1;

            // Detection
            Occlusion = occlusion;
            OcclusionRadius = 2;

            AffectVolume = 0;
            DetectionSize = 100;

            UpdateRate = 3;

            // FX
            ReverbZoneMix = 1;

            // Mixer hookup
            MixerGroup = group;
            Group = mMixerGroup;

            // Fades
            FadeInTime = 0f;
            FadeOutTime = 0f;
            FadeInCurve = MUtil.EasingCurve.linear;
            FadeOutCurve = MUtil.EasingCurve.linear;

            // Bypass
            BypassFx = false;
            BypassEarFx = false;
            BypassEarPause = false;
            BypassEarVolume = false;

            // Play offset
            PlayOffsetTime = 0;
            PlayOffsetRange = 0;
        }

        /// <summary>
        /// Any string, including null, gives the same defaults. Unlike the constructor, Doppler is
        /// 1 here and Group is left at its default, null.
        /// </summary>
        public static implicit operator SourceData(string value)
        {
            return new SourceData()
            {
                TriggerVolume = 1f,
                TriggerPitch = 1f,

                Clip = null,
                Loop = false,
                Reverse = false,
                Priority = 128,

                SpatialBlend = 1f,
                Hrtf = false,
                Pan = 0f,
                PanDepth = 1f,
                Spread = 0f,
                Doppler = 1f,

                Rolloff = MAttenuation.Rolloff.Linear,
                RolloffCurve = null,
                MinDistance = 1.0f,
                MaxDistance = 50.0f,

                LpfFreq = 22000f,
                LpfQ = 1f,
                HpfFreq = 10f,
                HpfQ = 1f,

                Occlusion = false,
                OcclusionRadius = 2f,

                AffectVolume = 0f,

                DetectionSize = 100,

                UpdateRate = 3,

                ReverbZoneMix = 1,

                MixerGroup = null,

                FadeInTime = 0,
                FadeOutTime = 0,
                FadeInCurve = MUtil.EasingCurve.linear,
                FadeOutCurve = MUtil.EasingCurve.linear,

                BypassFx = false,
                BypassEarFx = false,
                BypassEarPause = false,
                BypassEarVolume = false,

                PlayOffsetTime = 0,
                PlayOffsetRange = 0,
            }; ;
        }
    }

    /// <summary>
    /// The Rtpc fields hold per-voice parameter values, and the Cached fields hold values derived
    /// for the voice.
    /// </summary>
    public struct VoiceData
    {
        // RTPC
        public float RtpcVolume;
        public float RtpcPitch;
        public float RtpcLpf;
        public float RtpcHpf;

        // Voice Cache
        public float CachedVolume;
        public float CachedPitch;
        public float CachedLpf;
        public float CachedHpf;
        public double Distance;
        public float DistanceVolume;
        public float PlaybackPosition;

        /// <summary>
        /// Distance starts at -1, below any real distance. The volume and pitch fields start at 1,
        /// and the filters start at 22000 and 10.
        /// </summary>
        public VoiceData(bool reset)
        {
            RtpcVolume = 1;
            RtpcPitch = 1;
            RtpcLpf = 22000;
            RtpcHpf = 10;

            DistanceVolume = 1;

            CachedVolume = 1;
            CachedPitch = 1;
            CachedLpf = 22000;
            CachedHpf = 10;
            Distance = -1;

            PlaybackPosition = 0;
        }

        /// <summary>
        /// Unlike the constructor, this leaves CachedLpf, CachedHpf, DistanceVolume and
        /// PlaybackPosition at 0.
        /// </summary>
        public static implicit operator VoiceData(string value)
        {
            return new VoiceData()
            {
                // RTPC
                RtpcVolume = 1,
                RtpcPitch = 1,
                RtpcLpf = 22000,
                RtpcHpf = 10,

                // Voice Cache
                CachedVolume = 1,
                CachedPitch = 1,
                Distance = -1,
            };
        }
    };
}
