/*
 * Manages three families of pooled objects (children, instances and voices), each with an
 * available pool plus active and, for instances and voices, inactive pools. The constructor builds
 * the pools from MManager.Config, and EnsureBuffers tops up the available pools. The Put methods
 * move one object between states by removing it from the other pools of its family before adding
 * it to the target pool. Update drives instance state handling only for active and inactive
 * instances. Quit drops every pool, so no other member may be called afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace Caldavo
{
    /// <summary>
    /// Sound pools for instances & voices
    /// </summary>
    public class MPoolManager
    {
        /// <summary>
        /// Children come from _cAvailable; once handed out they sit in _cActive, which is a
        /// stealable pool so GetChild and EnsureBuffers can reclaim them by priority.
        /// </summary>
        internal MGenericPool _cAvailable;
        internal MStealablePool _cActive;

        /// <summary>
        /// Instance pools: new instances come only from _iAvailable, and the other two only hold
        /// instances moved into them.
        /// </summary>
        internal MGenericPool _iAvailable;
        internal MGenericPool _iActive;
        internal MGenericPool _iInactive;

        /// <summary>
        /// Voice pools follow the same layout as the instance pools.
        /// </summary>
        internal MGenericPool _vAvailable;
        internal MGenericPool _vActive;
        internal MGenericPool _vInactive;

        /// <summary>
        /// MManager.Config must already be readable here, because EnsurePools reads the voice
        /// counts from it.
        /// </summary>
        public MPoolManager()
        {
            // Handle pool setup
            if (EnsurePools() == false)
                Debug.LogError("MPoolManager attempted creating pools but could not get a config file!");
        }



        // AUDIO SYSTEM FUNCTIONS

        internal void Quit()
        {
            // Every pool reference becomes null, so later Update, EnsureBuffers or Get calls would
            // throw NullReferenceException.
            _cAvailable = null;
            _cActive = null;
            _iAvailable = _iActive = _iInactive = null;
            _vAvailable = _vActive = _vInactive = null;
        }


        /// <summary>
        /// This will handle MInstance-level transitions
        /// </summary>
        public void Update()
        {
            // This returns before touching any pool, so disabling the flag freezes all instance
            // transitions.
            if (MManager.Config.EnableInstanceUpdates == false)
            {
                return;
            }

            // Available instances are idle and are left out, so only active and inactive ones are
            // advanced.
            _iActive.UpdatePoolables();
            _iInactive.UpdatePoolables();
        }

        /// <summary>
        /// Each pool is built only when its field is null, so a repeated call keeps existing pools
        /// and their contents. Only the three available pools get a create function; the active and
        /// inactive pools are passed null and zero counts.
        /// </summary>
        private bool EnsurePools()
        {
            int minVoices = MManager.Config.MinVoiceCount;
            int maxVoices = MManager.Config.MaxVoiceCount;

            // --- CHILDREN
            // Create children pools
            if (_cAvailable == null)
            {
                // Children grow in steps of MinVoiceCount, capped at MaxVoiceCount.
                _cAvailable = new MGenericPool
                (
                    extendCount: minVoices,
                    maxCount: maxVoices,
                    createFunction: MChild.CreateInstance,
                    isVerbose: MConfig.VerboseLogging
                );
            }
            if (_cActive == null)
            {
                // No create function here: this pool only holds children moved in by
                // PutChildActive.
                _cActive = new MStealablePool(extendCount: 0, maxCount: 0, createFunction: null, isVerbose: false);
            }


            //  --- INSTANCES
            // Create Instance pools
            if (_iAvailable == null)
            {
                // Instances and voices grow in steps of MinVoiceCount, with maxCount passed as 0.
                _iAvailable = new MGenericPool(
                    extendCount: minVoices,
                    maxCount: 0,
                    createFunction: MInstance.CreateInstance,
                    isVerbose: MConfig.VerboseLogging);
            }
            if (_iActive == null)
            {
                _iActive = new MGenericPool(extendCount: 0, maxCount: 0, createFunction: null, isVerbose: false);
            }
            if (_iInactive == null)
            {
                _iInactive = new MGenericPool(extendCount: 0, maxCount: 0, createFunction: null, isVerbose: false);
            }

            // --- VOICES
            // Create voice pools
            if (_vAvailable == null)
            {
                _vAvailable = new MGenericPool(extendCount: minVoices, maxCount: 0, createFunction: MVoice.CreateInstance, isVerbose: MConfig.VerboseLogging);
            }
            if (_vActive == null)
            {
                _vActive = new MGenericPool(extendCount: 0, maxCount: 0, createFunction: null, isVerbose: false);
            }
            if (_vInactive == null)
            {
                _vInactive = new MGenericPool(extendCount: 0, maxCount: 0, createFunction: null, isVerbose: false);
            }


            return true;
        }

        /// <summary>
        /// Children are buffered to VoiceBuffer, while instances and voices are buffered to twice
        /// that. For example, VoiceBuffer 4 asks for 4 children and 8 each of instances and voices.
        /// </summary>
        public void EnsureBuffers()
        {
            // Buffer for children
            int childBuffer = MManager.Config.VoiceBuffer;
            // childDif is the shortfall that EnsureBuffer could not fill. If it is 3, three active
            // children are stolen and returned to the available pool.
            int childDif = _cAvailable.EnsureBuffer(childBuffer);
            for (int i = 0; i < childDif; ++i)
            {
                // Steals at priority 2 without taking same-priority children, then runs the
                // child's VoiceUnsubscription so its old voice drops it before reuse.
                var child = _cActive.StealObject(2, false);
                var stolenChild = child as MChild;
                if (stolenChild != null && stolenChild.VoiceUnsubscription != null) stolenChild.VoiceUnsubscription(); // the robbed voice lets go of it
                _cAvailable.PutObject(child);
            }

            // Buffer for instances
            int instanceBuffer = MManager.Config.VoiceBuffer * 2;
            int iDif = _iAvailable.EnsureBuffer(instanceBuffer);
            // For instances and voices a shortfall is only logged; nothing is stolen to cover it.
            if (iDif > 0)
            {
                Debug.LogError("Caldavo: MInstance pool could not ensure buffer!");
            }

            // Buffer for voices
            int voiceBuffer = MManager.Config.VoiceBuffer * 2;
            int difference = _vAvailable.EnsureBuffer(voiceBuffer);
            if (difference > 0)
            {
                Debug.LogError("Caldavo: MVoice pool could not ensure buffer!");
            }
        }

        /// <summary>
        /// Voice counts are read from the child pools, not from the voice pools.
        /// </summary>
        public int AvailableVoiceCount
        {
            get { return _cAvailable.Count; }
        }

        public int ActiveVoiceCount
        {
            get { return _cActive.Count; }
        }



        // INSTANCE POOL


        // Get pure instance
        internal MInstance GetInstance()
        {
            MInstance instance;

            // When the available pool yields nothing, the method returns null, so callers must
            // handle a missing instance.
            instance = (MInstance)_iAvailable.GetObject();

            if (instance == null)
            {
                if (MConfig.DebugMode)
                {
                    Debug.LogWarning("Instance stealing not implemented!");
                }

                return null;
            }
            return instance;
        }

        /// <summary>
        /// An MQuadInstance is taken out of the active and inactive pools but never re-enters the
        /// available pool; the method still reports true.
        /// </summary>
        internal bool PutInstanceAvailable(MInstance input)
        {
            _iActive.RemoveObject(input);
            _iInactive.RemoveObject(input);

            if (input is MQuadInstance)
            {
                return true;
            }
            else
            {
                return _iAvailable.PutObject(input);
            }

        }

        /// <summary>
        /// Removing from both other pools first keeps an instance in one state pool at a time.
        /// </summary>
        internal bool PutInstanceActive(MInstance input)
        {
            _iAvailable.RemoveObject(input);
            _iInactive.RemoveObject(input);

            return _iActive.PutObject(input);
        }

        internal bool PutInstanceInactive(MInstance input)
        {
            _iActive.RemoveObject(input);
            _iAvailable.RemoveObject(input);

            return _iInactive.PutObject(input);
        }

        internal bool StopAllSounds(float fadeTime = 0f, List<MPoolable> excluded = null)
        {
            // The copy lets the loop walk a fixed snapshot even if stopping an instance moves it
            // between pools.
            List<MPoolable> Actives = new List<MPoolable>(_iActive.GetObjects());

            for (int i = 0; i < Actives.Count; i++)
            {
                var pool = Actives[i];

                if (excluded != null && excluded.Contains(pool))
                {
                    continue;
                }

                (pool as MInstance).RequestStop(fadeTime);
            }


            // Voices
            List<MPoolable> ActiveVoices = new List<MPoolable>(_vActive.GetObjects());
            for (int i = 0; i < ActiveVoices.Count; i++)
            {
                var poolable = ActiveVoices[i];

                var voice = poolable as MVoice;
                // A voice is skipped if it or its owning instance is in the excluded list. After
                // both loops the method returns true unconditionally.
                if (excluded != null && (excluded.Contains(voice) || excluded.Contains(voice.Instance)))
                {
                    continue;
                }

                voice.RequestStop(fadeTime);
            }


            return true;
        }



        // VOICE POOL

        internal MVoice GetVoice()
        {
            MVoice voice;

            voice = (MVoice)_vAvailable.GetObject();

            if (voice == null)
            {
                if (MConfig.DebugMode)
                {
                    Debug.LogWarning("Voice stealing not implemented!");
                }

                return null;
            }
            return voice;
        }

        internal bool PutVoiceAvailable(MVoice input)
        {
            _vInactive.RemoveObject(input);
            _vActive.RemoveObject(input);

            return _vAvailable.PutObject(input);
        }

        internal bool PutVoiceActive(MVoice input)
        {
            _vInactive.RemoveObject(input);
            _vAvailable.RemoveObject(input);

            return _vActive.PutObject(input);
        }

        internal bool PutVoiceInactive(MVoice input)
        {
            _vAvailable.RemoveObject(input);
            _vActive.RemoveObject(input);

            return _vInactive.PutObject(input);
        }



        // CHILD POOL
        internal MChild GetChild(byte priority, bool stealSamePriority)
        {
            // An available child is used first. Otherwise an active one is stolen by priority, and
            // null comes back only when neither works.
            MChild child = (MChild)_cAvailable.GetObject();

            if (child == null)
            {
                child = (MChild)_cActive.StealObject(priority, stealSamePriority);
                if (child == null)
                {
                    return null;
                }
                if (child.VoiceUnsubscription != null) child.VoiceUnsubscription(); // the robbed voice lets go of it
            }
            return child;
        }

        /// <summary>
        /// Removing from the active pool first keeps a child in one pool at a time.
        /// </summary>
        internal bool PutChildAvailable(MChild input)
        {
            _cActive.RemoveObject(input);
            return _cAvailable.PutObject(input);
        }

        internal bool PutChildActive(MChild input)
        {
            _cAvailable.RemoveObject(input);
            return _cActive.PutObject(input);
        }
    }
}
