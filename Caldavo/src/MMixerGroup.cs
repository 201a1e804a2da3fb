using UnityEngine.Audio;
using Caldavo.Assets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Caldavo
{
    ///<summary> Mixer group that controls volume of multiple MVoices /// <para/>Can be used with AudioMixers</summary>
    [System.Serializable]
    [CreateAssetMenu(fileName = "MMixerGroup", menuName = "Caldavo/MMixerGroup", order = 11)]
    public class MMixerGroup : MObject
    {
        /// <summary>
        /// Not serialized, so every load starts unsubscribed and Subscribe registers the group
        /// again.
        /// </summary>
        [System.NonSerialized]
        private bool hasBeenAdded = false;

        ///<summary>Mixer bus to pre-route this group to</summary>
        public AudioMixerGroup UnityBus = null;

        ///<summary>Will mute this group even if its volume is not 0</summary>
        public bool Mute { get { return (MManager.Mixer != null && MManager.Mixer.Mute) ? true : _mute; } set {
                // While MMixer.Mute is on, the getter reports true regardless; the stored flag
                // takes effect once the global mute ends.
                if (_mute == value)
                    return;

                _mute = value;
                _needUpdate = true;
            }
        }
        private bool _mute = false;

        ///<summary>Editor volume value in DB - only updates during runtime</summary> 
        [FormerlySerializedAs("_volume")]
        public float EditorVolumeDb = 0f;

        public MAgeEdgeItem PoolCulling;

        ///<summary>Runtime volume - value mulitiplies volume at volumeDB</summary> 
        public float RuntimeVolume { get { return _runtimeVolume; } set { 
                if (_runtimeVolume == value)
                    return;

                // Compared before clamping, so a repeated out-of-range value still marks the group
                // dirty.
                _runtimeVolume = Mathf.Clamp(value, 0, 1);
                _needUpdate = true;
            } }
        [System.NonSerialized]
        private float _runtimeVolume = 1f;

        ///<summary>Final factor that will be applied to voice volume, does not affect mixer groups parenting to this one</summary> 
        public float ParentVolume { get { return _parentVolume; } internal set {
                if (_parentVolume == value)
                    return;

                _parentVolume = Mathf.Clamp(value, 0, 1);
                _needUpdate = true;
            } }
        [System.NonSerialized]
        private float _parentVolume = 1f;

        /// <summary>True volume factor based on runtime, parent and editor volumes with mute and culling taken into account</summary>
        public float VolumeFactor { get { return _volumeFactor; } internal set {
                if (_volumeFactor == value)
                    return;

                // Changing VolumeFactor does not mark this group dirty; it reaches the children
                // through the loop in UpdateGroup.
                _volumeFactor = Mathf.Clamp(value, 0, 1);
            } }
        [System.NonSerialized]
        private float _volumeFactor = 1f;

        [System.NonSerialized]
        private bool _needUpdate = true;

        ///<summary>Group will only allow this many voices to play from all sounds, including child groups /// <para/>0 = no limit</summary>
        public int MaxVoices { get { return _maxVoices; } set { 
                // Negative limits become 0, which means no limit.
                if (value < 0)
                    value = 0;

                if (_maxVoices == value)
                    return;

                _maxVoices = value;
                _needUpdate = true;
            } }
        [SerializeField]
        private int _maxVoices = 0;

        /// <summary> Current voice count, including childgroups </summary>
        public int VoiceCount { get { return _voiceCount; } }
        [System.NonSerialized]
        private int _voiceCount = 0;

        [System.NonSerialized]
        private List<MMixerGroup> _childGroups = new List<MMixerGroup>();

        [System.NonSerialized]
        private HashedPoolableList<MVoice> _voices = new HashedPoolableList<MVoice>();

        /// <summary>Updates the group, recalculating volume factor and other changable settings</summary>
        public void UpdateGroup(bool forceUpdate = false)
        {
            // The voice count is refreshed on every update, even when the volumes are unchanged.
            _voiceCount = GetVoiceCount();

            if(forceUpdate)
            {
                _needUpdate = true;

                // A forced update pulls the parent's factor directly; MMixer updates parents
                // first, so that value is already current in this pass.
                if (OutputGroup != null)
                    _parentVolume = OutputGroup.VolumeFactor;
            }

            if (_needUpdate || forceUpdate)
            {
                _needUpdate = false;
                
                if (Mute) 
                {
                    VolumeFactor = 0f;
                }
                else
                {
                    // Example: runtime 0.8, parent 0.5 and an editor volume converting to 0.5 give
                    // 0.2. A result below the culling level becomes 0, and the children inherit
                    // that 0.
                    VolumeFactor = _runtimeVolume * _parentVolume * MUtil.DecibelToLinear(EditorVolumeDb);
                    if(VolumeFactor < MManager.Config.CullingVolumeLinear)
                        VolumeFactor = 0f;
                }

                // A child only becomes dirty if the value it receives differs from its current
                // ParentVolume.
                for (int i = _childGroups.Count -1; i >=0 ; i--)
                {
                    _childGroups[i].ParentVolume = VolumeFactor;
                }
            }
        }

        internal void Subscribe()
        {
            // Registration happens once per group, on its first voice, and needs MManager.Mixer to
            // exist.
            if(!hasBeenAdded)
            {
                MManager.Mixer.AddGroup(this);
                hasBeenAdded = true;

                if (OutputGroup != null)
                    OutputGroup.AddChildGroup(this);

                // Forced so the initial factor is computed and pushed to the children immediately.
                UpdateGroup(true);
            }
        }

        /// <summary>Add MVoice to this mixer group</summary>
        /// <param name="voice"></param>
        public void AddVoice(MVoice voice)
        {
            if (voice == null || _voices.Contains(voice))
                return;

            _voices.Add(voice);
            Subscribe();
        }

        /// <summary>Remove MVoice from this mixer group, but does not stop it</summary>
        /// <param name="voice"></param>
        public void RemoveVoice(MVoice voice)
        {
            if (voice != null && _voices.Contains(voice))
                _voices.Remove(voice);
        }

        /// <summary> Stops the oldest voice, starting from non looping voices and moving up to looping ones</summary>
        public bool StopOldestVoice()
        {
            float timeStamp = MTimer.Timestamp;

            MVoice oldestNonLoop = null;
            MVoice oldestLoop = null;

            for (int c = _voices.Count - 1; c >= 0; c--)
            {
                var current = _voices[c];

                // Looping voices are candidates only while no non-looping voice has been seen.
                if (current.Loop)
                {
                    if (oldestNonLoop == null)
                    {
                        if (oldestLoop == null)
                            oldestLoop = current;
                        else if (current.TimeStamp < oldestLoop.TimeStamp)
                            oldestLoop = current;
                    }
                    continue;
                }

                if (oldestNonLoop == null)
                {
                    oldestNonLoop = current;

                    // The first non-looping voice found discards any looping candidate, so a loop
                    // is stopped only when every voice loops.
                    if (oldestLoop != null)
                        oldestLoop = null;

                    continue;
                }

                // The smallest TimeStamp is the oldest; because the loop runs backwards and the
                // comparison is strict, ties go to the higher index.
                if (current.TimeStamp < oldestNonLoop.TimeStamp)
                {
                    oldestNonLoop = current;
                    continue;
                }
            }

            if (oldestNonLoop != null)
            {
                oldestNonLoop.RequestStop(-1);
                return true;
            }
            else if (oldestLoop != null)
            {
                oldestLoop.RequestStop(-1);
                return true;
            }

            // Reached only when the group has no voices.
            return false;
        }

        /// <summary>Adds child group, to be used internally</summary>
        /// <param name="group"></param>
        public void AddChildGroup(MMixerGroup group)
        {
            if (!_childGroups.Contains(group))
                _childGroups.Add(group);

            // A newly attached child gets the current factor at once instead of waiting for the
            // next update.
            group.ParentVolume = VolumeFactor;
        }

        /// <summary>Remove child group, to be used internally</summary>
        public void RemoveChildGroup(MMixerGroup group)
        {
            if (_childGroups.Contains(group))
                _childGroups.Remove(group);
        }

        /// <summary>Gets current unity mixer group from this or its parent</summary>
        public AudioMixerGroup GetGroup()
        {
            // Walks up the output chain to the first group with a UnityBus; null when none has
            // one.
            if (UnityBus != null)
                return UnityBus;

            if (OutputGroup != null)
                return OutputGroup.GetGroup();

            return null;
        }

        /// <summary>Get voice count including child groups</summary>
        public int GetVoiceCount() 
        {
            int vc = _voices.Count;

            for (int i = 0; i < _childGroups.Count; i++)
            {
                vc += _childGroups[i].GetVoiceCount();
            }

            // The recursion also refreshes each child's cached count.
            _voiceCount = vc;
            return vc;
        }
    }
}
