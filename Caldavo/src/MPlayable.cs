/*
 * Asset that describes how a container plays its items, without producing sound itself. Its four
 * property blocks live in non-serialized fields for runtime access. OnBeforeSerialize copies them
 * into one-element serialized arrays, and OnAfterDeserialize copies them back. CheckTrigger and
 * CheckVoiceLimit decide whether a new trigger may go ahead, and they may record the trigger time
 * or stop an old voice as side effects. The volume, pitch, Length and IsLooping values are derived
 * from the properties and recurse into nested MPlayable items.
 */
using Caldavo.Assets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace Caldavo
{
    /// <summary>Structure that controls playback logic, does not playback itself</summary>
	[CreateAssetMenu(fileName = "MPlayable", menuName = "Caldavo/MPlayable (Container)", order = 3)]
    [System.Serializable]
    public class MPlayable : MObject
    {
        /// <summary>
        /// Unity does not serialize this field directly; _audioPropArray carries its value through
        /// the serialization callbacks below.
        /// </summary>
        [System.NonSerialized]
        private MAudioProp _audioProp;
        
        [System.NonSerialized]
        private MSpatialProp _spatialProp;

        [System.NonSerialized]
        private MAdvancedProp _advancedProp;

        [System.NonSerialized]
        private MRtpcProp _rtpcProp;
        
        public MPlayMode Playmode = MPlayMode.Random;

        /// <summary>
        /// One-element arrays that only carry the properties through serialization. Each is null
        /// when its matching property is null.
        /// </summary>
        [SerializeField]
        protected MAudioProp[] _audioPropArray;
        [SerializeField]
        [FormerlySerializedAs("_spacialPropArray")]
        protected MSpatialProp[] _spatialPropArray;
        [SerializeField]
        protected MAdvancedProp[] _advancedPropArray;
        [SerializeField]
        protected MRtpcProp[] _rtpcPropArray;
        [SerializeField]
        public List<MPlayableItem> PItems = new List<MPlayableItem>();


        public int DontRepeatLast = 0;

        public float LastTrigger 
        { 
            get 
            { 
                return _lastTrigger; 
            } 
        }
        [System.NonSerialized]
        private float _lastTrigger = -1;

        /// <summary>
        /// Reading this property changes state: when it passes, it stores the current timestamp,
        /// and later reads compare against that time. It passes on the first trigger (_lastTrigger
        /// is -1), when there is no advanced block, or once Cooldown plus a fresh random
        /// 0..RandomCooldown has elapsed. Example: with the last trigger at 10, Cooldown 2 and
        /// RandomCooldown 1, the time must reach somewhere between 12 and 13.
        /// </summary>
        public bool CheckTrigger 
        {
            get 
            {
                float time = MTimer.Timestamp;
                if (_lastTrigger == -1 || _advancedProp == null || time >= _lastTrigger + _advancedProp.Cooldown + UnityEngine.Random.Range(0, _advancedProp.RandomCooldown))
                {
                    _lastTrigger = time;
                    return true;
                }

                return false;
            }
        }

        [System.NonSerialized]
        public List<int> LastPlayed = new List<int>();

        /// <summary>
        /// Playback is allowed when there is no advanced block, when MaxVoices is 0, or when the
        /// active voice count is below the limit. At the limit, IgnoreNew refuses. StopOldest stops
        /// the voice with the smallest TimeStamp immediately and then allows the new one. None, and
        /// any behaviour not handled in the switch, allows it.
        /// </summary>
        public bool CheckVoiceLimit
        {
            get
            {
                if (AdvancedProp != null)
                {
                    if (AdvancedProp.MaxVoices == 0 || activeVoices.Count < AdvancedProp.MaxVoices)
                        return true;

                    switch (AdvancedProp.VoiceLimitBehaviour)
                    {
                        case MUtil.VoiceLimitBehaviour.None: return true;

                        case MUtil.VoiceLimitBehaviour.IgnoreNew: return false;

                        case MUtil.VoiceLimitBehaviour.StopOldest:
                            MVoice stopVoice = null;

                            foreach (var item in activeVoices.Elements)
                            {
                                if (stopVoice == null || item.TimeStamp < stopVoice.TimeStamp)
                                    stopVoice = item;
                            }
                            if (stopVoice != null)
                            {
                                stopVoice.RequestStop(0f);
                                return true;
                            }

                            return false;
                    }
                    return true;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns a linear gain converted from decibels. The base value is Volume. When
        /// ParentOverride and RandomizeVolume are both on and the range is nonzero, a random value
        /// between Volume and Volume plus the range is used instead. Example: Volume -6 with range
        /// 3 picks between -6 and -3 dB. With no audio block the result is 0 dB.
        /// </summary>
        public float GenerateVolume 
        { 
            get 
            {
                float vol = 0;
                if (AudioProp != null)
                {
                    vol = AudioProp.Volume;

                    if (AudioProp.ParentOverride && AudioProp.RandomizeVolume && AudioProp.RandomVolumeRange != 0)
                        vol = Random.Range(AudioProp.Volume, AudioProp.Volume + AudioProp.RandomVolumeRange);
                }
                return (MUtil.DecibelToLinear(vol)); 
            } 
        }

        /// <summary>
        /// Pitch is kept in semitones and converted by MUtil.St2pitch. The random offset is drawn
        /// between 0 and the range clamped to ±48, so a negative range can only lower the pitch.
        /// </summary>
        public float GeneratePitch 
        { 
            get 
            {
                float pit = 0;
                if (AudioProp != null)
                {
                    pit = AudioProp.Pitch;

                    if (AudioProp.ParentOverride && AudioProp.RandomizePitch && AudioProp.RandomPitchRange != 0)
                        pit += Random.Range(0, Mathf.Clamp(AudioProp.RandomPitchRange, -48, 48));
                }
                return (MUtil.St2pitch(pit));
            } 
        }


        /// <summary>Finds and returns length of longest MPlayableItem</summary>
        public float Length 
        {
            get
            {
                float length = 0;

                // Only AudioClip and nested MPlayable items count toward the length; any other
                // content adds 0. Example: clips of 2 s and 5 s give 5.
                for (int i = 0; i < PItems.Count; i++)
                {
                    float temp = 0;

                    var obj = PItems[i].Content;

                    if (obj is AudioClip)
                    {
                        temp = (obj as AudioClip).length;
                    }
                    else if(obj is MPlayable)
                    {
                        MPlayable mp = obj as MPlayable;
                        temp = mp.Length;
                    }

                    if (temp > length)
                        length = temp;
                }

                return length;
            }
        }

        /// <summary>Checks if this object will ever stop looping by going through its containers</summary>
        public bool IsLooping
        {
            get
            {
                // This requires AudioProp to be set here and on each nested MPlayable, because it
                // is read without a null check.
                if (AudioProp.Looping)
                    return true;

                // Direct clips never count as looping. A nested MPlayable counts as looping if its
                // Looping flag is set, if its FollowAction points back at itself, or if any of its
                // own items loop. The check recurses down the tree.
                for (int i = 0; i < PItems.Count; i++)
                {
                    switch (PItems[i].Type)
                    {
                        case MPlayableType.NONE:
                        case MPlayableType.AudioClip:
                            continue;

                        case MPlayableType.MObject:
                            MPlayable plc = PItems[i].Content as MPlayable;

                            if (plc == null)
                                continue;

                            if (plc.AudioProp.Looping)
                                return true;

                            if (plc.AdvancedProp != null)
                            {
                                UnityEngine.Object temp = plc.AdvancedProp.FollowAction.Content;
                                if (temp == plc)
                                    return true;
                            }

                            if (plc.IsLooping)
                            {
                                return true;
                            }
                            break;
                    }
                }

                return false;
            }
        }

        public MAudioProp AudioProp
        {
            get 
            {
                return _audioProp; 
            }
            set 
            { 
                _audioProp = value; 
            }
        }

        public MSpatialProp SpatialProp
        {
            get 
            {
                return _spatialProp;
            }
            set 
            {
                _spatialProp = value; 
            }
        }

        public MAdvancedProp AdvancedProp
        {
            get 
            { 
                return _advancedProp; 
            }
            set 
            { 
                _advancedProp = value; 
            }
        }

        public MRtpcProp RtpcProp
        {
            get
            {
                return _rtpcProp;
            }
            set
            {
                _rtpcProp = value;
            }
        }

        public static bool ViewAudio = false;
        public static bool ViewSpatial = false;
        public static bool ViewAdvanaced = false;
        public static bool ViewList = true;
        public static bool ViewRtpc = false;

	    /// <summary>
	    /// A new instance starts in Random mode with new audio and spatial blocks, both with
	    /// ParentOverride on. The advanced and RTPC blocks stay null until they are assigned.
	    /// </summary>
	    public MPlayable()
        {
            this.Playmode = MPlayMode.Random;
            this.AudioProp = new MAudioProp();
            this.AudioProp.ParentOverride = true;
            this.SpatialProp = new MSpatialProp();
            this.SpatialProp.ParentOverride = true;
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();

            if (_audioProp != null)
                _audioPropArray = new MAudioProp[1] { _audioProp };
            else
                _audioPropArray = null;

            if (_spatialProp != null)
                _spatialPropArray = new MSpatialProp[1] { _spatialProp };
            else
                _spatialPropArray = null;

            if (_advancedProp != null)
                _advancedPropArray = new MAdvancedProp[1] { _advancedProp };
            else
                _advancedPropArray = null;

            if (_rtpcProp != null)
                _rtpcPropArray = new MRtpcProp[1] { _rtpcProp };
            else
                _rtpcPropArray = null;
        }

        /// <summary>
        /// Restores each runtime property from element 0 of its carrier array. A null or empty
        /// array leaves the current field as it is, for example a block created by the constructor.
        /// </summary>
        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            if (_audioPropArray != null && _audioPropArray.Length > 0)
                _audioProp = _audioPropArray[0];

            if (_spatialPropArray != null && _spatialPropArray.Length > 0)
                _spatialProp = _spatialPropArray[0];

            if (_advancedPropArray != null && _advancedPropArray.Length > 0)
                _advancedProp = _advancedPropArray[0];

            if (_rtpcPropArray != null && _rtpcPropArray.Length > 0)
                _rtpcProp = _rtpcPropArray[0];
        }
    }
}
