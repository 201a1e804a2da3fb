/*
 * Tracks one playback of a sound as a pooled, state-driven object. The overridden state handlers
 * start, update, virtualize, pause and stop the voices listed in its context, and move the
 * instance between the manager's active, inactive and available pools. Each playing update runs
 * UpdateVoices, which refreshes the position, applies pending seek and HRTF requests, and starts
 * voices either on the first play or once a lead-in wait ends. An instance limit on the parent
 * playable can push this instance or its farthest sibling into the virtual state. Reset clears the
 * context, handle, voices and modulation entries so the object can be reused, and CreateInstance
 * registers each new object under a numeric ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using Caldavo;
using Caldavo.Extended;
using System;

namespace Caldavo
{
    /// <summary>
    /// Kept by value in _context, so writes through _context change the instance's own copy, while
    /// the Context property hands out a copy; Rtpcs and Voices are reference types and stay shared
    /// between copies.
    /// </summary>
    public struct InstanceContext
    {
        public MHandle Handle;
        public MObject ParentObject;
        public bool HasPosition;
        public bool IsParented;
        public Transform Transform;
        public Vector3 Position;
        public Dictionary<MVoice, List<MModulationItem>> Rtpcs; // List of RTPCs being used by this instance
        public List<MVoice> Voices;

        /// <summary>
        /// The string's content is ignored; any string converts to an empty context with no
        /// position, parent or handle, and with fresh modulation and voice collections.
        /// </summary>
        public static implicit operator InstanceContext(string value)
        {
            return new InstanceContext
            {
                Handle = null,
                ParentObject = null,
                Transform = null,
                Position = MUtil.VectorZero,
                HasPosition = false,
                IsParented = false,
                Rtpcs = new Dictionary<MVoice, List<MModulationItem>>(),
                Voices = new List<MVoice>()
            };
        }

        /// <summary>
        /// Copies every field; the dictionary and list are copied by reference, so both contexts
        /// then work on the same Rtpcs and Voices.
        /// </summary>
        public void Set(InstanceContext context)
        {
            Handle = context.Handle;
            ParentObject = context.ParentObject;
            Transform = context.Transform;
            Position = context.Position;
            HasPosition = context.HasPosition;
            IsParented = context.IsParented;
            Rtpcs = context.Rtpcs;
            Voices = context.Voices;
        }
    }

    public class MInstance : MStatefulPoolable
    {
        /// <summary>
        /// ERROR from UpdatePosition makes the state handlers return false; UpdateRequested marks a
        /// moved parent or a pending HRTF change; NoActionNeeded is the idle value.
        /// </summary>
        public enum FunctionResult
        {
            ERROR = -1,
            NONE,
            NoActionNeeded,
            UpdateRequested
        }

        /// <summary>
        /// Signature of PositioningOverride, which UpdatePosition calls with the current context
        /// position and whose result it returns instead of its own.
        /// </summary>
        public delegate FunctionResult PositionAction(MInstance inst, Vector3 position);
        
        /// <summary>
        /// Incremented in CreateInstance before each construction, so the first ID handed out is 1
        /// and 0 stays free as the no-instance ID that GetInstance rejects.
        /// </summary>
        protected static uint _instanceCounter = 0;
        /// <summary>
        /// Maps each ID to the instance made by CreateInstance; Dictionary.Add throws on a repeated
        /// key, so each ID must be new.
        /// </summary>
        protected static Dictionary<uint, MInstance> IDLookup = new Dictionary<uint, MInstance>();
        protected uint _instanceID = _instanceCounter;
        /// <summary>
        /// Starts as the default struct with null collections; the constructor's Reset call creates
        /// the Rtpcs dictionary and the Voices list.
        /// </summary>
        protected InstanceContext _context = new InstanceContext();
        bool _requestedHrtfState = false;
        /// <summary>
        /// -1 means no seek is pending; any other value is written to every voice on the next
        /// UpdateVoices pass and then set back to -1.
        /// </summary>
        float _requestedSeekPosition = -1f;
        /// <summary>
        /// Set to UpdateRequested by the Hrtf setter; UpdateVoices copies _requestedHrtfState to
        /// every voice once and then sets it back.
        /// </summary>
        FunctionResult _hrtfUpdateNeeded = FunctionResult.NoActionNeeded;
        /// <summary>
        /// When set, its result replaces the one UpdatePosition would return; Reset clears it.
        /// </summary>
        internal PositionAction PositioningOverride = null;
        public List<MPlayableItem> LeadInActions = new List<MPlayableItem>();
        public List<MPlayableItem> FollowActions = new List<MPlayableItem>();
        /// <summary>
        /// While true, UpdateVoices only runs voices flagged as lead-in voices; it is cleared once
        /// TimeStamp + _leadinWait is reached.
        /// </summary>
        bool _leadinActive = false;
        /// <summary>
        /// Seconds after TimeStamp before the other voices start; PlayAction raises it to the
        /// longest trimmed lead-in length.
        /// </summary>
        float _leadinWait = 0;

        /// <summary>
        /// Protected so instances come from CreateInstance, which also registers the ID. Setting
        /// the previous state to NONE keeps StateToPlay on its fresh-start path rather than the
        /// resume path.
        /// </summary>
        protected MInstance()
        {
            _instanceID = _instanceCounter;
            Reset();
            SetState(MPoolableState.Stopped);
            mPreviousState = MPoolableState.NONE;
        }

        /// <summary>
        /// Returns null for ID 0 and for IDs not in the lookup, logging a warning for the latter
        /// only in debug mode.
        /// </summary>
        public static MInstance GetInstance(uint id)
        {
            if (id == 0)
                return null;

            MInstance obj = null;
            if (!IDLookup.TryGetValue(id, out obj))
            {
                if (MConfig.DebugMode)
                    Debug.LogWarning("No MInstance with ID " + id + " found!");

                return null;
            }

            return obj;
        }

        // Getters
        public uint InstanceID { get { return _instanceID; } }
        internal InstanceContext Context { get { return _context; } }

        /// <summary>
        /// Used as a PositioningOverride that hides position changes; UpdatePosition still returns
        /// ERROR before reaching it when no position is set or the parent transform is gone.
        /// </summary>
        public static FunctionResult FakePositionOverride(MInstance inst, Vector3 position)
        {
            return FunctionResult.NoActionNeeded;
        }

        /// <summary>
        /// The counter is raised before construction because the constructor copies it into the ID;
        /// the object comes back already reset and Stopped.
        /// </summary>
        public static MInstance CreateInstance()
        {
            _instanceCounter++;
            var newInstance = new MInstance();
            IDLookup.Add(newInstance.InstanceID, newInstance);
            return newInstance;
        }

        /// <summary>
        /// The scheduledTime argument is not passed on; the base call always gets 0.
        /// </summary>
        public override void RequestPlay(float fadeTime = -1f, double scheduledTime = 0)
        {
            base.RequestPlay(fadeTime, 0);
        }

        #region PAUSE_CODE
        public override void RequestPause(float fadeTime = -1f)
        {
            base.RequestPause(fadeTime);
        }
        #endregion // PAUSE_CODE

        #region STOP_CODE
        public override void RequestStop(float fadeTime = -1f)
        {
            base.RequestStop(fadeTime);
        }
        #endregion // STOP_CODE

        internal override void Update()
        {
            base.Update();
        }

        #region OVERRIDE_STATE_FUNCTIONS

        /// <summary>
        /// Resuming from Paused or Virtual re-requests play on the existing voices and keeps the
        /// old TimeStamp, so Age keeps counting. A fresh start stamps the time, joins the active
        /// pool, starts the lead-in actions and then runs the first voice pass. Returning false
        /// reports that playback could not start.
        /// </summary>
        protected override bool StateToPlay()
        {
            if (mPreviousState == MPoolableState.Paused || mPreviousState == MPoolableState.Virtual)
            {
                if (VoiceCount <= 0)
                {
                    Debug.LogError("Can't un-pause MInstance without voices \"" + _context.ParentObject.name + "\"");
                    return false;
                }

                // Check instance limit for IPs with vocal limit of 0
                if (CheckInstanceLimit())
                    return false;

                // Backward walk over the list; null entries are skipped here and removed later by
                // UpdateVoices.
                for (int i = _context.Voices.Count - 1; i >= 0; i--)
                {
                    if (_context.Voices[i] == null)
                        continue;

                    _context.Voices[i].RequestPlay(_requestedFadeTime, _scheduledTime);
                }

                if (!PutPoolActive())
                {
                    Debug.LogError("Could not set MInstance to active state");
                    return false;
                }
                return true;
            }

            // True only when this instance is the farthest one over its playable's limit, so it
            // does not start; a farther sibling is virtualized inside the check instead.
            if (CheckInstanceLimit())
                return false;
                
            // Stamped before the lead-ins run because UpdateVoices measures the lead-in wait from
            // this value.
            TimeStamp = MTimer.Timestamp;
            if (!PutPoolActive())
            {
                Debug.LogError("Could not set MInstance to active state");
				return false;
            }
            // Runs while still in ToPlay, which PlayLeadinActions requires, and before
            // UpdateVoices so _leadinActive and _leadinWait are set for the first pass. If
            // _leadinWait stays 0, for example when all lead-ins are clips, that first pass
            // already counts the wait as over.
            PlayLeadinActions();
            // With playCall true, PlayVoice goes to each voice that is not held back by an active
            // lead-in.
            return UpdateVoices(true);
        }

        protected override bool StatePlaying()
        {
            // The limit is checked on every playing update; when this instance loses, it switches
            // to Virtualizing and runs Update at once so its voices are virtualized in the same
            // frame.
            if (CheckInstanceLimit())
            {
                SetState(MPoolableState.Virtualizing);
                Update();
                return true;
            }
            return UpdateVoices();
        }

        protected override bool StateVirtualizing()
        {
            // Leaves the active pool first, so with culling on the parent's lists also move this
            // instance to the inactive list.
            if (!PutPoolInactive())
            {
                Debug.LogError("Could not put MInstance into Virtual pool!");
                return false;
            }

            // Each voice is switched and updated right away rather than waiting for its own
            // update.
            for (int i = _context.Voices.Count - 1; i >= 0; i--)
            {
                if (_context.Voices[i] != null)
                {
                    var voice = _context.Voices[i];
                    voice.SetState(MPoolableState.Virtualizing);
                    voice.Update();
                }
            }

            // No more voices left, this is a desperate situation that should be avoided that usually means you have too little voices
            if (_context.Voices.Count == 0)
                return false; // Destroy this MInstance instead of maintaining its virtual state
            
            return true; // Continue the virtual state
        }

        protected override bool StateVirtual()
        {
            // Position keeps being tracked while virtual so the distance used by
            // CheckInstanceLimit stays current.
            FunctionResult positionResult = UpdatePosition();
            if (positionResult == FunctionResult.ERROR)
                return false;

            // Once the limit no longer holds this instance back, it requests play again with the
            // default fade.
            if (!CheckInstanceLimit())
            {
                RequestPlay();
                return true; // Update() when back in action	
            }

            for (int i = _context.Voices.Count - 1; i >= 0; i--)
            {
                var voice = _context.Voices[i];
                if (voice != null)
                    voice.Update();
            }

            // No more voices left, this is a desperate situation that should be avoided that usually means you have too little voices
            if (_context.Voices.Count == 0)
                return false; // Destroy this MInstance instead of maintaining its virtual state

            return true;
        }

        protected override bool StateStopping()
        {
            // Stop requests carry the stored fade time.
            var voices = _context.Voices;
            for (int i = voices.Count - 1; i >= 0; i--)
            {
                if (voices[i] != null)
                    voices[i].RequestStop(_requestedFadeTime);
            }

            // Without a fade, follow actions run now; if any voice is still listed afterwards, for
            // example one a follow action added, the instance goes back to Playing and returns
            // false instead of resetting. With a fade, it resets straight away.
            if (_requestedFadeTime < 0)
            {
                PlayFollowActions();
                if (voices.Count > 0)
                {
                    SetState(MPoolableState.Playing);
                    return false;
                }
            }
            Reset();
            // The pool transfer is skipped while the application quits.
            if (!MManager.ApplicationIsQuitting && !PutPoolAvailable())
            {
                Debug.LogError("MInstance had a stopping error");
            }
            return true;
        }

        protected override bool StatePausing()
        {
            // Voices get the pause request with the stored fade, and the instance itself moves to
            // the inactive pool.
            for (int i = _context.Voices.Count - 1; i >= 0; i--)
            {
                if (_context.Voices[i] != null)
                    _context.Voices[i].RequestPause(_requestedFadeTime);
            }
            if (!PutPoolInactive())
                Debug.LogError("Could not put MInstance into Virtual pool!");

            return true; // Update again next frame to clean up
        }
        #endregion // OVERRIDE_STATE_FUNCTIONS

        /// <summary>
        /// Compares the parent playable's active count with AdvancedProp.MaxInstances; a limit of 0
        /// or below, or a parent that is not an MPlayable, means no limit. Returns true only when
        /// this instance should be the one held back.
        /// </summary>
        internal bool CheckInstanceLimit()
        {
            MPlayable playable = ParentObject as MPlayable;
            if (playable == null)
                return false;

            // Check instance limit
            if (playable != null && playable.AdvancedProp != null && playable.AdvancedProp.MaxInstances > 0)
            {
                // The active list is filled by PutPoolActive only when culling is enabled.
                int activeInstCount = playable.activeInstances.Count;

                // An instance in ToPlay or Virtual is not yet in the active list, so it is counted
                // on top. Example: limit 3 with three active and this one in ToPlay gives 4 > 3,
                // over the limit.
                if (State == MPoolableState.ToPlay || State == MPoolableState.Virtual)
                    activeInstCount++;

                bool isOverLimit = activeInstCount > playable.AdvancedProp.MaxInstances;
                if (!isOverLimit)
                    return false;

                // If too many instances, either use the farthest away instance of the playable or this one (Virtual)
                // Start with the context of playing now
                double highDist = Distance;
                // Starts with this instance as the candidate; only a strictly greater distance
                // replaces it, so on a tie this instance is the one held back.
                MInstance highObj = this;
                var instances = playable.activeInstances.Elements;
                for (int i = instances.Count - 1; i >= 0; i--)
                {
                    var inst = instances[i];
                    if (inst == null)
                        continue;

                    double iDist = inst.Distance;
                    if (iDist > highDist)
                    {
                        highDist = iDist;
                        highObj = inst;	
                    }
                }

                // This instance is the one that we need to virtualize
                if (highObj == this)
                    return true;

                // Virtualize that instance and toggle off a voice (we are taking its place)
                highObj.SetState(MPoolableState.Virtualizing);
                // The farther sibling is virtualized at once and false is returned, so this
                // instance goes on to play in its place.
                highObj.Update();
            }
            return false;
        }

        protected override bool PutPoolActive()
        {
            // With culling on, the parent's active and inactive lists are kept in step with the
            // pool; the Contains checks keep each instance listed at most once.
            if (MManager.Config.EnableCulling && ParentObject != null)
            {
                if (ParentObject.inActiveInstances.Contains(this))
                    ParentObject.inActiveInstances.Remove(this);
                if (!ParentObject.activeInstances.Contains(this))
                    ParentObject.activeInstances.Add(this);
            }
            return MManager.Pool.PutInstanceActive(this);
        }
        protected override bool PutPoolAvailable()
        {
            return MManager.Pool.PutInstanceAvailable(this);
        }
        protected override bool PutPoolInactive()
        {
            // Mirror of PutPoolActive: moves this instance from the parent's active list to its
            // inactive list.
            if (MManager.Config.EnableCulling && ParentObject != null)
            {
                if (!ParentObject.inActiveInstances.Contains(this))
                    ParentObject.inActiveInstances.Add(this);
                if (ParentObject.activeInstances.Contains(this))
                    ParentObject.activeInstances.Remove(this);
            }
            return MManager.Pool.PutInstanceInactive(this);
        }

        // Add back to available pool when removing voices but keep instance when empty for reuse
        protected override void Reset()
        {
            base.Reset();
            // Detaches the outside handle so it no longer refers to this pooled object once it is
            // reused.
            if (_context.Handle != null)
            {
                _context.Handle.SetInstance(null);
                _context.Handle = null;
            }

            // Removes this from the parent's lists before ParentObject is cleared below, since the
            // lists are reached through it; Config is also checked for null here.
            if (MManager.Config != null && MManager.Config.EnableCulling && (_context.ParentObject != null))
            {
                // Remove from inActive pool
                if (ParentObject.inActiveInstances.Contains(this))
                    ParentObject.inActiveInstances.Remove(this);
                if (ParentObject.activeInstances.Contains(this))
                    ParentObject.activeInstances.Remove(this);
            }

            _context.ParentObject = null;
            _context.Transform = null;
            _context.Position = MUtil.VectorZero;
            _context.HasPosition = false;
            _context.IsParented = false;
            PositioningOverride = null;
            _leadinActive = false;
            _leadinWait = 0;
            _hrtfUpdateNeeded = FunctionResult.NoActionNeeded;

            // The first Reset, from the constructor, meets null collections and creates them;
            // later ones clear them for reuse.
            if (_context.Rtpcs == null)
                _context.Rtpcs = new Dictionary<MVoice, List<MModulationItem>>();
            else
                _context.Rtpcs.Clear();

            // RTPC manager cleanup is skipped while quitting or when there is no manager.
            if (!MManager.ApplicationIsQuitting && MRtpcManager.Instance != null)
                MRtpcManager.Instance.RemoveInstance(this);

            if (_context.Voices == null)
                _context.Voices = new List<MVoice>();
            else
            {
                // RemoveVoice clears each voice's unsubscription callback and removes it from the
                // list; the backward walk keeps indices valid as items go. Clear then drops any
                // null entries that were skipped.
                for (int i = _context.Voices.Count - 1; i >= 0; i--)
                {
                    if (_context.Voices[i] != null)
                        RemoveVoice(_context.Voices[i]);
                }

                _context.Voices.Clear();
            }

            // Lead-in and follow lists are emptied so a reused instance does not replay them.
            LeadInActions.Clear();
            FollowActions.Clear();
        }

        bool UpdateVoices(bool playCall = false)
        {
            // A lost position ends the update with false before any voice is touched.
            FunctionResult positionResult = UpdatePosition();
            if (positionResult == FunctionResult.ERROR)
                return false;

            // The instance's RTPC parameters, passed to each voice's context; a null value is
            // handled by UpdateVoiceContext.
            var instanceParam = MRtpcManager.GetInstanceParameter(this);

            bool leadinReady = false;
            if (_leadinActive)
            {
                // Example: TimeStamp 10 and _leadinWait 2.5 end the wait on the first update at
                // timestamp 12.5 or later; only that update starts the other voices.
                leadinReady = TimeStamp + _leadinWait <= MTimer.Timestamp;
                if (leadinReady)
                    _leadinActive = false;
            }

            for (int i = _context.Voices.Count - 1; i >= 0; i--)
            {
                var voice = _context.Voices[i];
                // Null entries are dropped here; walking backward keeps RemoveAt from shifting
                // entries still to be visited.
                if (voice == null)
                {
                    _context.Voices.RemoveAt(i);
                    continue;
                }

                // Seek and HRTF requests reach every voice, including those still held back by a
                // lead-in, because they are applied before the skip below.
                if (_requestedSeekPosition != -1f)
                    voice.PlaybackPosition = _requestedSeekPosition;
                if (_hrtfUpdateNeeded == MInstance.FunctionResult.UpdateRequested)
                    _context.Voices[i].Hrtf = _requestedHrtfState;

                if (_leadinActive && !voice.IsLeadinVoice)
                    continue;

                // Position and distance are refreshed before a voice is started or updated.
                UpdateVoiceContext(voice, ref instanceParam);

                // First Play call of this MInstance
                if (playCall || (leadinReady && !voice.IsLeadinVoice))
                    PlayVoice(voice);
                else
                    voice.Update();
            }

            // Pending requests are cleared after the loop, so each applies once.
            _requestedSeekPosition = -1f;
            _hrtfUpdateNeeded = FunctionResult.NoActionNeeded;

            // No more voices left, we can now destroy this MInstance
            if (_context.Voices.Count == 0)
                return false;

            return true;
        }

        private void PlayVoice(MVoice voice)
        {
            List<MModulationItem> mods = null;
            // TryGetValue leaves mods null for a voice without a modulation list.
            _context.Rtpcs.TryGetValue(voice, out mods);
            voice.TimeStamp = TimeStamp;
            // The voice is registered with the RTPC manager under this instance's ID before it is
            // asked to play with the stored fade and scheduled time.
            MRtpcManager.Instance.AddVoice(voice, ref mods, InstanceID);
            voice.RequestPlay(_requestedFadeTime, _scheduledTime);
        }

        private FunctionResult UpdatePosition()
        {
            // ERROR when no position has been set since the last Reset.
            if (!_context.HasPosition)
                return FunctionResult.ERROR;

            FunctionResult returnResult = FunctionResult.NoActionNeeded;
            if (_context.IsParented)
            {
                // A parent transform that is gone also clears HasPosition, so every later call
                // returns ERROR until a position is set again.
                if (_context.Transform == null)
                {
                    _context.HasPosition = false; // No transform assigned anymore
                    return FunctionResult.ERROR;
                }

                if (_context.Transform.position != _context.Position)
                {
                    _context.Position = _context.Transform.position;
                    returnResult = FunctionResult.UpdateRequested;
                }
            }

            // The override decides the result, but only after the checks above have passed.
            if (PositioningOverride != null)
                return PositioningOverride(this, _context.Position);

            return returnResult;
        }

        private void UpdateVoiceContext(MVoice voice, ref MInstanceParameters param)
        {
            // MQuadInstance voices keep their own positions.
            if (!(this is MQuadInstance)) // quad voices keep their places around the listener
                voice.Position = _context.Position;

            if (param == null)
                return;

            // -1 means no distance was set; only a set value overrides the voice's distance.
            if (param.Distance != -1)
                voice.Distance = param.Distance;
        }

        internal void AddLeadinAction(MPlayableItem action)
        {
            LeadInActions.Add(action);
        }

        internal void AddFollowAction(MPlayableItem action)
        {
            FollowActions.Add(action);
        }

        private void PlayLeadinActions()
        {
            // Only acts in ToPlay, the state StateToPlay calls it in.
            if (State != MPoolableState.ToPlay)
                return;
            
            List<MPlayableItem> actions = LeadInActions;
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                PlayAction(actions[i]);
                // _leadinActive becomes true only if there is at least one lead-in action.
                _leadinActive = true;
            }
        }

        private void PlayFollowActions()
        {
            // Only acts in Stopping; each action is removed after it plays, so it runs once.
            if (State != MPoolableState.Stopping)
                return;

            List<MPlayableItem> actions = FollowActions;
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                PlayAction(actions[i]);
                FollowActions.RemoveAt(i);
            }
        }

        private void PlayAction(MPlayableItem action)
        {
            // A clip is triggered as one more voice of this instance, using the instance's RTPC
            // volume and pitch and the parent's spatial blend.
            var clip = action.Content as AudioClip;
            if (clip != null)
            {
                MPlayable parentInst = ParentObject as MPlayable;
                // The output group's mixer group is used when it yields one; otherwise the group
                // from the audio properties.
                AudioMixerGroup group = parentInst.OutputGroup.GetGroup();
                if (group == null)
                    group = parentInst.AudioProp.MixerGroup;
                MInstanceParameters param = MRtpcManager.GetInstanceParameter(this);
                MVoice newVoice = clip.Trigger(param.Volume, param.Pitch, false, parentInst.SpatialProp.SpatialBlend, group);
                AddVoice(newVoice);
                return;
            }

            // A playable is triggered as its own instance, at the parent transform when there is
            // one and otherwise at this instance's position, and is given this instance's RTPC
            // parameters.
            MPlayable playable = action.Content as MPlayable;
            if (playable != null)
            {
                MInstance inst = null;
                if (Parent != null)
                    inst = MCoreLogic.Trigger(playable, Parent, new MInstanceParameters());
                else
                    inst = MCoreLogic.Trigger(playable, Position, new MInstanceParameters());

                if (inst == null)
                    return;

                MRtpcManager.SetInstanceParameters(inst, MRtpcManager.GetInstanceParameter(this));
                // It counts as a lead-in when this instance is still in ToPlay, that is when
                // called from PlayLeadinActions.
                bool isLead = State == MPoolableState.ToPlay;

                if (isLead)
                {
                    // Lead-in wait: the new instance's longest clip length minus the larger of its
                    // fade-out and this instance's longest-voice fade-in, never adding to it.
                    // Example: 4 s clip, fade-out 0.5 s, fade-in 1 s gives 3 s, which replaces
                    // _leadinWait if larger. With no voice on this instance, the full clip length
                    // is used.
                    MVoice newVoice = inst.GetLongestVoice();
                    MVoice thisVoice = this.GetLongestVoice();
                    float longestClip = newVoice.ClipLength;
                    float newFadeout = newVoice.FadeOut;

                    if (thisVoice != null)
                        longestClip -= Mathf.Max(0, Mathf.Max(newFadeout, thisVoice.FadeIn));
                        
                    // Longer than previous longest lead-in-clip, set the new lead-in timer to match
                    if (longestClip > _leadinWait)
                        _leadinWait = longestClip;
                }
                else
                    inst.RequestPlay();
                // Follow actions are requested to play before being merged; lead-ins are merged
                // without a play request.
                this.MergeInstance(inst, isLead);
                return;
            }
        }

        #region PROPERTIES
        internal MHandle Handle { get { return _context.Handle; } set { _context.Handle = value; } }
        internal MObject ParentObject { get { return _context.ParentObject; } set { _context.ParentObject = value; } }
        public float Age { get { return MTimer.Timestamp - TimeStamp; } }
        /// <summary>
        /// The getter prefers a distance of 0 or more stored in the RTPC parameters and otherwise
        /// asks the listener for the distance to the context position; the setter stores it there
        /// and marks it dirty.
        /// </summary>
        internal double Distance { private get { MInstanceParameters param = MRtpcManager.GetInstanceParameter(this); if (param != null && param.Distance >= 0d) return param.Distance; return MListener.GetDistance(_context.Position); } set { MInstanceParameters param = MRtpcManager.GetInstanceParameter(this); param.Distance = value; param.IsDirty = true; }}
        /// <summary>
        /// These setters write into the instance's RTPC parameter object and mark it dirty; there
        /// are no getters here.
        /// </summary>
        public float InputParameter { set { MInstanceParameters param = MRtpcManager.GetInstanceParameter(this); param.InputParameter = value; param.IsDirty = true; } }
        public float Velocity { set { MInstanceParameters param = MRtpcManager.GetInstanceParameter(this); param.Velocity = value; param.IsDirty = true; } }
        internal byte Priority { get { return _priority; } set { _priority = value; } }
        public float Volume { set { MInstanceParameters param = MRtpcManager.GetInstanceParameter(this); param.Volume = value; param.IsDirty = true; } }
        internal float Pitch { set { MInstanceParameters param = MRtpcManager.GetInstanceParameter(this); param.Pitch = value; param.IsDirty = true; } }
        internal float Pan { set { MInstanceParameters param = MRtpcManager.GetInstanceParameter(this); param.Pan = value; param.IsDirty = true; } }
        internal Transform Parent
        {
            get { return _context.Transform; }
            // A non-null transform sets IsParented and copies its position, which also sets
            // HasPosition; null only clears IsParented and keeps the last position.
            set
            {
                _context.Transform = value;
                if (_context.Transform != null)
                {
                    _context.IsParented = true;
                    Position = value.position;
                }
                else
                    _context.IsParented = false;
            }
        }
        public Vector3 Position
        {
            get { return _context.Position; }
            set
            {
                // HasPosition is set before the equality check, so assigning the current value,
                // including the initial zero vector, still makes the position valid.
                _context.HasPosition = true;
                if (value == _context.Position)
                    return;
                _context.Position = value;
            }
        }
        /// <summary>
        /// Only recorded here; UpdateVoices applies it to all voices on its next pass.
        /// </summary>
        public bool Hrtf { set { _requestedHrtfState = value; _hrtfUpdateNeeded = FunctionResult.UpdateRequested; } }
        #endregion // PROPERTIES

        #region VOICES
        internal virtual void AddVoice(MVoice voice, List<MModulationItem> mods = null)
        {
            // A voice already listed is ignored, so its modulation list is not merged again.
            if (_context.Voices.Contains(voice))
                return;

            // The callback lets the voice remove itself from this instance later.
            voice.InstanceUnsubscription = RemoveVoice;
            voice.Instance = this;	

            // A new voice keeps the passed list itself; for a voice already in the dictionary only
            // the items it lacks are appended.
            if (mods != null)
            {
                List<MModulationItem> voiceMods;
                if (!_context.Rtpcs.TryGetValue(voice, out voiceMods))
                {
                    _context.Rtpcs.Add(voice, mods);
                }
                else
                {
                    for (int i = 0; i < mods.Count; i++)
                    {
                        if (!voiceMods.Contains(mods[i]))
                            voiceMods.Add(mods[i]);
                    }
                }
            }

            // A running instance registers the voice with the RTPC manager at once; a Stopped or
            // NONE one leaves that to PlayVoice when it starts.
            if (State != MPoolableState.Stopped && State != MPoolableState.NONE)
                MRtpcManager.Instance.AddVoice(voice, ref mods, InstanceID);

            _context.Voices.Add(voice);
        }
        internal int VoiceCount { get { return _context.Voices.Count; } }
        internal void RemoveVoice(MVoice voice)
        {
            // The callback is cleared first, and a voice not held here leaves the collections
            // untouched.
            voice.InstanceUnsubscription = null;
            if (_context.Voices.Contains(voice))
                _context.Voices.Remove(voice);

            if (_context.Rtpcs.ContainsKey(voice))
                _context.Rtpcs.Remove(voice);
        }
        /// <summary>
        /// Stored as a request; UpdateVoices writes it to every voice on its next pass.
        /// </summary>
        internal float PlaybackPosition { set { _requestedSeekPosition = value; } }
        #endregion // VOICES
    }
}
