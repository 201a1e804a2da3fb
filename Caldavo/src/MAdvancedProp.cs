using UnityEngine;
using UnityEngine.Serialization;

namespace Caldavo
{
    /// <summary> Parameters for MPlayable, advanced options </summary>
    [System.Serializable]
    public class MAdvancedProp : MProperty
    {
        ///<summary>How many concurrent voices can this MObject create, 0 = can create for unlimited</summary>
        public int MaxVoices = 0;
        ///<summary>Voice behaviour when MaxVoices is reached, non playing voices do not add up to the limit, add 1 to MaxVoices to ignore current playing voice </summary>
        public MUtil.VoiceLimitBehaviour VoiceLimitBehaviour = MUtil.VoiceLimitBehaviour.VirtualizeOldest;

        ///<summary>How many instances of this object can exist at the same time</summary>
        public int MaxInstances = 0;

        /// <summary>
        /// In MTimer.Timestamp units. MPlayable.CheckTrigger adds a fresh random 0 to
        /// RandomCooldown on every check.
        /// </summary>
        public float Cooldown = 0;
        public float RandomCooldown = 0;

        ///<summary>Whether to mute playback when under Cull Point</summary>
        public MUtil.VirtualizationBehaviour VirtualizationBehaviour = MUtil.VirtualizationBehaviour.None;

        public float FadeInTime = 0;
        public float FadeOutTime = 0;
        public MUtil.EasingCurve FadeInCurve = MUtil.EasingCurve.Sine;
        public MUtil.EasingCurve FadeOutCurve = MUtil.EasingCurve.Sine;

        public float MinimumVolume = -80;

        ///<summary> Lower Pass Filter - not yet supported</summary>
        public bool Lpf = false;
        public float LpfFrequency = 22000;
        public float LpfQ = 1.0f;

        ///<summary> Higher Pass Filter - not yet supported</summary>
        public bool Hpf = false;
        public float HpfFrequency = 10;
        public float HpfQ = 1.0f;

        ///<summary> Doppler effect level </summary>
        [Range(0,5)]
        public float DopplerLevel = 1;

        /// <summary>
        /// Upper bound 1.1 matches the range Unity's AudioSource.reverbZoneMix accepts.
        /// </summary>
        [Range(0f, 1.1f)]
        public float ReverbZoneMix = 1;

        ///<summary> Rotation spread for spatial sound sources over 360 degrees</summary>
        [Range(0, 360)]
        public float Spread = 0.0f;

        /// <summary>Bypasses FX on MVoice - not yet supported</summary>
        public bool BypassFx = false;
        /// <summary>Bypasses FX on MListener - not yet supported</summary>
        public bool BypassListenerFx = false;
        /// <summary>Ignores pause of MListener</summary>
        public bool IgnoreListenerPause = false;
        /// <summary>Ignores volume of MListener</summary>
        public bool IgnoreListenerVolume = false;

        /// <summary>
        /// Former serialized names are kept so assets saved under them still load into these
        /// fields.
        /// </summary>
        [FormerlySerializedAs("liAction")]
        public MPlayableItem LeadInAction = null;

        /// <summary>
        /// A FollowAction whose content is the owning MPlayable makes MPlayable.IsLooping report
        /// true.
        /// </summary>
        [FormerlySerializedAs("fAction")]
        public MPlayableItem FollowAction = null;

        public bool MusicTiming = false;
        public float MusicBPM = 120;
        public float PlayOffsetTime = 0;
        public bool OffsetPlayback = false;
        public float PlayOffsetRange = 0;

        public bool Reverse = false;

        public bool Occlusion = false;
        [Range(0.1f, 50)]
        public float OcclusionRadius = 2;

        /// <summary>Values are changed in extended methods</summary>
        public byte Priority = 128;
        [Range(50, 400)]
        public int DetectionSize = 100;
        [Range(1, 5)]
        public int UpdateRate = 3;

        /// <summary> Sets MObject volume in all occlusion updates</summary>
        [Range(0, 1)]
        public float AffectVolume = 0;
    }
}
