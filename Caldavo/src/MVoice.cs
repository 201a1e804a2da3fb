/*
 * A pooled playback voice that drives at most one MChild through the state machine it inherits
 * from MStatefulPoolable, with each Update dispatching to one of the State* methods below. While
 * it has a child, it turns source settings, real-time parameters and listener distance into cached
 * volume, pitch and filter values and pushes them onto the child. When no child can be acquired,
 * or output falls to the culling thresholds, the voice releases its child, becomes virtual and
 * advances its own playback position so it can later resume in step. With culling enabled, it
 * moves itself between its parent object's activeVoices and inActiveVoices lists alongside the
 * matching MManager.Pool calls. SetVoiceContext and SetSourceProperty supply its data before play,
 * and Reset clears everything per play.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Caldavo
{
    /// <summary>
    /// Construction goes only through CreateInstance because the constructor is private; a voice is
    /// reused across plays, with Reset wiping per-play data between them.
    /// </summary>
    public class MVoice : MStatefulPoolable
    {
        //Recieve notifications on the voices unsubscription
        public delegate void VoiceUnsubscription(MVoice input);
        /// <summary>
        /// Reset calls this once with this voice and then sets it to null, so a subscriber only
        /// hears about the end of the play it subscribed to.
        /// </summary>
        public VoiceUnsubscription InstanceUnsubscription;

        /// <summary>
        /// Reset sets this back to false, so it never carries over into the next use of the pooled
        /// voice.
        /// </summary>
        public bool IsLeadinVoice { get; internal set; }

        /// <summary>
        /// Holds the child, parent instance, parent object and position; Reset replaces it with a
        /// fresh VoiceContext, dropping those links.
        /// </summary>
        VoiceContext _context = new VoiceContext();
        /// <summary>
        /// Per-play settings given by SetSourceProperty (clip, fades, loop, group, filters,
        /// distances); replaced on Reset.
        /// </summary>
        SourceData _sourceData = new SourceData();
        /// <summary>
        /// Runtime values: playback position, RTPC inputs and the cached volume, pitch and filter
        /// results that UpdateValues writes each update.
        /// </summary>
        VoiceData _voiceData = new VoiceData();

        #region PUBLIC
        /// <summary>
        /// Last position set through Position, reapplied in GetChild to a newly acquired child;
        /// VectorZero counts as unset, so a voice placed exactly at the origin does not push it.
        /// </summary>
        Vector3 preCachedPosition = MUtil.VectorZero;
        /// <summary>
        /// Forcing the previous state to NONE after Reset makes the first ToPlay count as a first
        /// play, which is what makes SetChildProperties pick a random start offset.
        /// </summary>
        MVoice()
        {
            Reset();
            SetState(MPoolableState.Stopped);
            mPreviousState = MPoolableState.NONE;
        }
        //MObject/Instance
        public MInstance Instance { get { return _context.ParentInstance; } set { _context.ParentInstance = value; } }
        /// <summary>
        /// Looping voices report -1; otherwise clip length minus position, for example a 3 s clip
        /// at 1.2 s gives 1.8. This reads the clip's length, so a clip must be assigned.
        /// </summary>
        public float TimeRemaining { get { return Loop ? -1f : _sourceData.Clip.length - PlaybackPosition; } }

        public static MVoice CreateInstance()
        {
            return new MVoice();
        }

        public override void RequestPlay(float fadeTime = -1, double scheduledTime = 0)
        {
            // The scheduledTime argument is not forwarded; the base always receives 0.
            base.RequestPlay(fadeTime, 0);

        }
        public override void RequestPause(float fadeTime = -1)
        {
            base.RequestPause(fadeTime);
        }
        public override void RequestStop(float fadeTime = -1)
        {
            base.RequestStop(fadeTime);
        }
        internal override void Update()
        {
            base.Update();
        }
        #endregion

        #region NON-PUBLIC
        /// <summary>
        /// Order matters: the child must exist before values and properties can be pushed, and the
        /// voice joins the active pool only after the child is configured. The larger of the
        /// requested fade and the source fade-in wins, and a negative request means use the source
        /// default: request 0.1 with FadeIn 0.5 gives 0.5.
        /// </summary>
        protected override bool StateToPlay()
        {
            // if get child fails - try to play a child on the next update
            if (!CheckChildNeeds())
                return false;
            // Computed before SetChildProperties so the child starts with this frame's volume,
            // pitch and filter values.
            UpdateValues();
            // try to set all the child properties on play
            if (!SetChildProperties())
                return false;
            if (!PutPoolActive())
                return false;
            if (_requestedFadeTime < 0 || _sourceData.FadeInTime > _requestedFadeTime)
                _requestedFadeTime = _sourceData.FadeInTime;
            if (_sourceData.Occlusion)
                Child.AddOcclusion(_sourceData.OcclusionRadius, _sourceData.AffectVolume, _sourceData.DetectionSize, _sourceData.UpdateRate);
            Child.TimeStamp = TimeStamp;
            // Resumes from the stored position: the offset chosen on first play, or the position
            // kept while virtual or paused.
            Child.UnPause(_voiceData.PlaybackPosition, 0, _requestedFadeTime, _sourceData.FadeInCurve);
            // Resetting the request to -1 makes later fades fall back to the source defaults
            // unless a new time is requested.
            _requestedFadeTime = -1;
            return true;
        }

        /// <summary>
        /// Each frame syncs the position from the child, recalculates values, then either culls the
        /// voice or pushes all output values onto the child.
        /// </summary>
        protected override bool StatePlaying()
        {
            if (!AdvancePlaybackPosition(MTimer.DeltaTime))
                return false;
            UpdateValues();
            // Assuming we have a valid child here
            MChild child = _context.Child;
            if (child == null)
            {
                Debug.LogError("Child Error");
                return false;
            }
            child.Volume = _voiceData.CachedVolume;
            // Culling test: volume at or below the linear culling threshold, or pitch magnitude at
            // or below the culling pitch. Running Update at once executes StateVirtualizing in
            // this same frame, so the child is released without waiting a frame; pitch and filters
            // are not pushed in that case.
            if (_voiceData.CachedVolume <= MManager.Config.CullingVolumeLinear || Mathf.Abs(_voiceData.CachedPitch) <= MManager.Config.CullingPitch)
            {
                // Do not error here, early out
                SetState(MPoolableState.Virtualizing);
                Update();   // Try to clean up straight away
                return true;
            }

            child.Pitch = _voiceData.CachedPitch;
            child.Reverse = _sourceData.Reverse;
            child.Pan = Pan;
            child.LpfFreq = _voiceData.CachedLpf;
            child.LpfQ = _sourceData.LpfQ;
            child.HpfFreq = _voiceData.CachedHpf;
            child.HpfQ = _sourceData.HpfQ;
            return true;
        }
        /// <summary>
        /// Distance volume comes first because CalculateOutputVolume multiplies by it. Reverse
        /// forces a negative pitch, so 1.2 becomes -1.2. The filters take the more restrictive
        /// cutoff: RTPC low-pass 8000 against source 12000 gives 8000, and RTPC high-pass 10
        /// against source 200 gives 200.
        /// </summary>
        void UpdateValues()
        {
            _voiceData.DistanceVolume = CalculateDistanceVolume();
            _voiceData.CachedVolume = CalculateOutputVolume();
            _voiceData.CachedPitch = CalculateOutputPitch();
            if (_sourceData.Reverse && _voiceData.CachedPitch > 0) _voiceData.CachedPitch *= -1;

            _voiceData.CachedLpf = _voiceData.RtpcLpf < _sourceData.LpfFreq ? _voiceData.RtpcLpf : _sourceData.LpfFreq;
            _voiceData.CachedHpf = _voiceData.RtpcHpf > _sourceData.HpfFreq ? _voiceData.RtpcHpf : _sourceData.HpfFreq;
        }

        /// <summary>
        /// Releases the child with the resolved fade-out while keeping the playback position that
        /// Pause writes back, and with culling enabled moves the voice from the active to the
        /// inactive list.
        /// </summary>
        protected override bool StatePausing()
        {
            SetFadeOutTime();
            RemoveChild(_requestedFadeTime);

            if (MManager.Config.EnableCulling && _context.ParentObject != null)
            {
                if (ParentObject.activeVoices.Contains(this))
                    ParentObject.activeVoices.Remove(this);
                if (!ParentObject.inActiveVoices.Contains(this))
                    ParentObject.inActiveVoices.Add(this);
            }
            return true;
        }

        /// <summary>
        /// Audible voices get a 0.2 s fade so the cut is not abrupt; voices already at or below the
        /// threshold are cut at once. The parent's VirtualizationBehaviour then decides: Stop
        /// always returns false, StopIfNotLooping returns false for one-shots, and Virtualize
        /// continues. Without advanced properties only looping voices continue.
        /// </summary>
        protected override bool StateVirtualizing()
        {
            if (_voiceData.CachedVolume > MManager.Config.CullingVolumeLinear)
            {
                // Fade out time is 0 by default for culling, this prevents it from cutting off.
                RemoveChild(0.2f);
            }
            else
                RemoveChild(0);

            // Early out to reduce number of virtual voices
            if (_context.ParentObject != null && _context.ParentObject.AdvancedProp != null)
            {
                switch (_context.ParentObject.AdvancedProp.VirtualizationBehaviour)
                {
                    case MUtil.VirtualizationBehaviour.StopIfNotLooping:
                        if (!_sourceData.Loop)
                            return false;
                        break;

                    case MUtil.VirtualizationBehaviour.Stop:
                        return false;

                    case MUtil.VirtualizationBehaviour.Virtualize:
                        break;

                    default:
                        Debug.LogError("Caldavo - " + _context.ParentObject + " has un-supported VirtualizationBehaviour: " + _context.ParentObject.AdvancedProp.VirtualizationBehaviour.ToString());
                        return false;
                }
            }
            else
            {
                if (!_sourceData.Loop)
                    return false;
            }

            // If the intention is to virtualize, try to
            if (!PutPoolInactive())
                Debug.LogError("Unable to move voice to virtual pool");
            return true;
        }

        /// <summary>
        /// With no child, the position advances by the frame delta and wraps at clip length. When
        /// the parent instance is playing again, the voice attempts ToPlay in this same frame.
        /// </summary>
        protected override bool StateVirtual()
        {
            if (!AdvancePlaybackPosition(MTimer.DeltaTime))
                return false;
            if (_context.Child != null)
                Debug.LogError("MVoice has a child in virtual state!");
            if (_context.ParentInstance == null)
            {
                Debug.LogError("Virtual MVoice is not aasigned to an MInstance!");
                return false;
            }

            // Revert check
            if (_context.ParentInstance.State == MPoolableState.Playing)
            {
                SetState(MPoolableState.ToPlay);
                Update();
                // Re-entering Virtual instead of staying in Virtualizing keeps StateVirtualizing
                // from running its release and stop logic again on the next update.
                if (State == MPoolableState.Virtualizing)
                    SetState(MPoolableState.Virtual); // still no child: stays virtual, its time running on
            }

            return true;
        }

        /// <summary>
        /// The fade is resolved before Reset, because Reset releases the child using
        /// _requestedFadeTime. While the application is quitting the voice is not returned to the
        /// pool.
        /// </summary>
        protected override bool StateStopping()
        {
            SetFadeOutTime();
            Reset();
            if (!MManager.ApplicationIsQuitting && !PutPoolAvailable())
                Debug.LogError("Could not put MVoice back into Pool!");
            return true;
        }

        /// <summary>
        /// Returns true to deny a child. There is no limit without a parent object, with culling
        /// disabled, or when MaxVoices is 0 or less. Exceeding means active count plus this voice
        /// is above the maximum: 4 active with max 4 gives 5 &gt; 4. A voice that is not in ToPlay
        /// is denied outright. For one in ToPlay: None allows, IgnoreNew and VirtualizeNew deny,
        /// and StopOldest and VirtualizeOldest both virtualize the oldest playing voice and then
        /// allow.
        /// </summary>
        bool CheckVoiceLimit()
        {
            MPlayable parentObject = ParentObject;

            // The intention of this function is to return true if voice was denied
            if (parentObject == null || (MManager.Config != null && !MManager.Config.EnableCulling))
                return false;

            if (parentObject != null && parentObject.AdvancedProp != null)
            {
                if (parentObject.AdvancedProp.MaxVoices > 0)
                {
                    bool exceeding = parentObject.activeVoices.Count + 1 > parentObject.AdvancedProp.MaxVoices;

                    if (exceeding)
                    {
                        bool refusingNew = State == MPoolableState.ToPlay;
                        if (refusingNew == false)
                            return true;

                        switch (parentObject.AdvancedProp.VoiceLimitBehaviour)
                        {
                            case MUtil.VoiceLimitBehaviour.None:
                                return false;

                            case MUtil.VoiceLimitBehaviour.IgnoreNew:
                                return true;

                            case MUtil.VoiceLimitBehaviour.VirtualizeNew:
                                return true;

                            case MUtil.VoiceLimitBehaviour.StopOldest:
                            case MUtil.VoiceLimitBehaviour.VirtualizeOldest:
                                // We should stop/virtualize oldest
                                // Find and stop oldest

                                // Evaluating results
                                MVoice oldest = null;
                                // Lower TimeStamp means older; voices already Virtual or Paused
                                // are skipped because they hold no child to free.
                                for (int i = parentObject.activeVoices.Count - 1; i >= 0; i--)
                                {
                                    MVoice vox = parentObject.activeVoices[i];

                                    if (oldest == null || vox != null && vox.TimeStamp < oldest.TimeStamp)
                                    {
                                        if (vox.State != MPoolableState.Virtual && vox.State != MPoolableState.Paused)
                                        {
                                            oldest = vox;
                                        }
                                    }
                                }
                                oldest.SetState(MPoolableState.Virtualizing);
                                oldest.Update();
                                return false;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The culling lists are updated first; the returned result is only the pool move's.
        /// </summary>
        protected override bool PutPoolActive()
        {
            if (MManager.Config.EnableCulling && ParentObject != null)
            {
                if (ParentObject.inActiveVoices.Contains(this))
                    ParentObject.inActiveVoices.Remove(this);
                if (!ParentObject.activeVoices.Contains(this))
                    ParentObject.activeVoices.Add(this);
            }

            return MManager.Pool.PutVoiceActive(this);
        }

        protected override bool PutPoolAvailable()
        {
            return MManager.Pool.PutVoiceAvailable(this);
        }

        protected override bool PutPoolInactive()
        {
            if (MManager.Config.EnableCulling && ParentObject != null)
            {
                if (!ParentObject.inActiveVoices.Contains(this))
                    ParentObject.inActiveVoices.Add(this);
                if (ParentObject.activeVoices.Contains(this))
                    ParentObject.activeVoices.Remove(this);
            }
                
            return MManager.Pool.PutVoiceInactive(this);
        }
        /// <summary>
        /// With a child or a nonzero request: a negative request takes the source FadeOutTime
        /// (request -1 with FadeOut 0.3 gives 0.3), and a zero request with a child becomes 0.05 s
        /// to avoid a click. A positive request is kept. Zero with no child stays 0.
        /// </summary>
        void SetFadeOutTime()
        {
            if (_requestedFadeTime != 0f || _context.Child != null)
            {
                if (_requestedFadeTime < 0 && _sourceData.FadeOutTime > _requestedFadeTime)
                    _requestedFadeTime = _sourceData.FadeOutTime;
                else if (_requestedFadeTime <= 0f)
                    _requestedFadeTime = 0.05f;
            }
            else
                _requestedFadeTime = 0f;
        }

        /// <summary>
        /// The child is released before anything else so it can fade with the pending request. The
        /// culling lists are cleaned while _context still holds the parent object, because _context
        /// is replaced at the end. MManager.Config is checked for null here because the constructor
        /// also runs this method.
        /// </summary>
        protected override void Reset()
        {
            preCachedPosition = MUtil.VectorZero;
            RemoveChild(_requestedFadeTime);
            base.Reset();
            // Clean up lists
            if (MManager.Config != null && MManager.Config.EnableCulling && _context.ParentObject != null)
            {
                if (ParentObject.inActiveVoices.Contains(this))
                    ParentObject.inActiveVoices.Remove(this);
                if (ParentObject.activeVoices.Contains(this))
                    ParentObject.activeVoices.Remove(this);
            }
            if (InstanceUnsubscription != null)
                InstanceUnsubscription(this);
            InstanceUnsubscription = null;
            IsLeadinVoice = false;
            // Clean up group
            if (_sourceData.Group != null)
                _sourceData.Group.RemoveVoice(this);

            // Deregisters from the RTPC manager so real-time parameter updates stop targeting this
            // recycled voice.
            MRtpcManager.Instance.RemoveVoice(this);
            // Clean up struct temp data
            _sourceData = new SourceData();
            _voiceData = new VoiceData();
            _context = new VoiceContext();
        }
        /// <summary>
        /// With a child, the child owns the position and a stopped child ends the advance; without
        /// one, the frame delta is added. A playing one-shot returns false once it enters its
        /// fade-out tail: a 4 s clip with 0.5 s fade-out stops after 3.5 s, and a negative fade-out
        /// counts as 0. Virtual states wrap once, so 4.3 on a 4 s clip becomes 0.3, and the clamp
        /// keeps an overshoot beyond a full length inside the clip.
        /// </summary>
        bool AdvancePlaybackPosition(float advancement = 0)
        {
            // The child has control over this value if it is assigned
            if (Child != null)
            {
                if (!Child.IsPlaying)
                    return false;
                _voiceData.PlaybackPosition = Child.PlaybackPosition;
            }
            else
            {
                _voiceData.PlaybackPosition += advancement;
            }

            // Voice needs/has been removed when playing
            switch (State)
            {
                case MPoolableState.Playing:
                    // If voice is to be virtualized
                    if (!_sourceData.Loop && _voiceData.PlaybackPosition > _sourceData.Clip.length - Mathf.Clamp(_sourceData.FadeOutTime, 0, float.MaxValue))
                        return false;
                    break;

                // While voice is not playing
                case MPoolableState.Virtualizing:
                case MPoolableState.Virtual:
                    float length = _sourceData.Clip.length;
                    if (_voiceData.PlaybackPosition > length)
                        _voiceData.PlaybackPosition = Mathf.Clamp(_voiceData.PlaybackPosition - length, 0, length);
                    break;

                case MPoolableState.Loading:
                case MPoolableState.ToPlay:
                case MPoolableState.Pausing:
                case MPoolableState.Paused:
                case MPoolableState.Stopping:
                case MPoolableState.Stopped:
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only ToPlay, Playing and Virtual may request a child. Volume and pitch are computed
        /// first so inaudible voices never take a child from the pool and stay virtual until they
        /// become audible.
        /// </summary>
        bool CheckChildNeeds()
        {
            if (_context.Child != null)
                return true;

            switch (State)
            {
                case MPoolableState.ToPlay:
                case MPoolableState.Playing:
                case MPoolableState.Virtual:
                    _voiceData.DistanceVolume = CalculateDistanceVolume();
                    _voiceData.CachedVolume = CalculateOutputVolume();
                    _voiceData.CachedPitch = CalculateOutputPitch();
                    break;

                default:
                    return false;
            }

            if (_voiceData.CachedVolume <= MManager.Config.CullingVolumeLinear || _voiceData.CachedPitch <= MManager.Config.CullingPitch)
                return false;

            if (GetChild())
                return true;
            return false;
        }

        /// <summary>
        /// Under culling, a muted or near-silent mixer group refuses the child. A full group either
        /// refuses (Newest policy) or must succeed in stopping its oldest voice. The voice limits
        /// are checked next, with a second CheckVoiceLimit call when the instance's parent object
        /// differs from the voice's own.
        /// </summary>
        bool GetChild()
        {
            // The below is only evaluated if culling is enabled
            if (MManager.Config.EnableCulling)
            {
                if (_sourceData.Group != null)
                {
                    MMixerGroup group = _sourceData.Group;
                    float volume = group.VolumeFactor;
                    if (group.Mute || volume <= MManager.Config.CullingVolumeLinear)
                        return false;
                    // Check for stop oldest
                    if (group.MaxVoices > 0 && group.MaxVoices <= group.VoiceCount)
                    {
                        if (group.PoolCulling == MAgeEdgeItem.Newest)
                            return false;
                        else if (!group.StopOldestVoice())
                            return false;
                    }
                }

                MPlayable parentObject = _context.ParentObject;
                MInstance parentInstance = _context.ParentInstance;
                MObject parentParent = parentInstance != null ? parentInstance.ParentObject : null;

                if (CheckVoiceLimit())
                    return false;

                if (parentParent != null && parentObject != parentParent)
                {
                    if (CheckVoiceLimit())
                        return false;
                }
            }

            bool isNew = State == MPoolableState.ToPlay && mPreviousState != MPoolableState.Virtual; // a virtual voice coming back does not rob its equals
            // The pool picks a child by this voice's priority; isNew tells it whether this is a
            // fresh play or a virtual voice resuming.
            _context.Child = MManager.Pool.GetChild(GetPriority(), isNew);
            if (_context.Child == null)
                return false;
            if (preCachedPosition != MUtil.VectorZero)
                _context.Child.Position = preCachedPosition;

            _context.Child.Voice = this;
            // Lets the child drop this voice through the parameterless RemoveChild, which also
            // virtualizes a playing voice.
            _context.Child.VoiceUnsubscription = new MManager.Action(RemoveChild);
            return true;
        }
        /// <summary>
        /// Releases with a fade of -1; a voice that was playing is moved to Virtualizing so it
        /// keeps time without a child.
        /// </summary>
        void RemoveChild()
        {
            RemoveChild(-1);
            if (State == MPoolableState.Playing)
                SetState(MPoolableState.Virtualizing);
        }
        /// <summary>
        /// The callback is cleared before Pause, so the released child holds no link back to this
        /// voice. Pause writes the child's final position into _voiceData, which virtual time then
        /// continues from.
        /// </summary>
        void RemoveChild(float fadeOutTime)
        {
            if (Child != null)
            {
                Child.VoiceUnsubscription = null;
                Child.Pause(out _voiceData.PlaybackPosition, fadeOutTime, _sourceData.FadeOutCurve);
                if (_sourceData.Occlusion)
                    Child.RemoveOcclusion();
                _context.Child = null;
            }
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Assigning a different child while one is present logs an error and releases the old one
        /// with no fade; assigning the same child only logs.
        /// </summary>
        internal MChild Child
        {
            get { return _context.Child; }
            set
            {
                if (Child != null)
                {
                    if (Child != value)
                    {
                        Debug.LogError("Setting MVoice.Child while child already present!");
                        RemoveChild(0);
                    }
                    else
                        Debug.LogError("MVoice.Child already set");
                }
                _context.Child = value;
            }
        }

        public float FadeIn { get { return _sourceData.FadeInTime; } set { _sourceData.FadeInTime = value; } }    //Shortcuts
        public float FadeOut { get { return _sourceData.FadeOutTime; } set { _sourceData.FadeOutTime = value; } }  //Shortcuts
        /// <summary>
        /// The setter clamps to the clip length only when a clip is assigned, so 5 on a 3 s clip
        /// becomes 3, and then forwards the value to any child.
        /// </summary>
        public float PlaybackPosition
        {
            get
            {
                return _voiceData.PlaybackPosition;
            }
            set
            {
                if (_sourceData.Clip != null)
                    value = Mathf.Clamp(value, 0, _sourceData.Clip.length);
                _voiceData.PlaybackPosition = value;
                if (Child != null)
                    Child.PlaybackPosition = _voiceData.PlaybackPosition;

            }
        }

        #endregion
        #region CALCULATIONS
        // All calculations done per update
        // Handles determining at what speed and volume the voice is playing
        float CalculateOutputVolume()
        {
            // Product of trigger, RTPC, distance and group factors clamped to 0..1: 0.8 × 0.5 ×
            // 0.5 × 1 gives 0.2.
            return Mathf.Clamp01(_sourceData.TriggerVolume * _voiceData.RtpcVolume * _voiceData.DistanceVolume * (_sourceData.Group != null ? _sourceData.Group.VolumeFactor : 1));
        }
        // Returns the volume modifier on distance efect
        float CalculateDistanceVolume()
        {
            // A 2D source (spatial blend 0.01 or less) with no explicit distance is not
            // attenuated. An explicit Distance (-1 means unset) is used, optionally scaled by the
            // listener factor; otherwise the listener distance to the context position is used.
            // The normalized distance is eased from 1 down to 0, and a Custom rolloff without a
            // curve falls back to Logarithmic.
            if (_sourceData.SpatialBlend <= 0.01f && _voiceData.Distance == -1d)
                return 1;

            double distance = -1;

            if (_voiceData.Distance != -1d)
            {
                distance = _voiceData.Distance;
                if (MManager.Config.DistanceOverrideManipulation)
                    distance *= MListener.DistanceFactor;       // Emitters override this if OverrideRollOffScale is set - this is to track listeners user side manipulation
            }
            else
                distance = MListener.GetDistance(_context.Position);

            float distanceToVolume = MMath.InverseLerp(distance, _sourceData.MinDistance, _sourceData.MaxDistance);
            var rolloff = _sourceData.Rolloff;
            var curve = rolloff == MAttenuation.Rolloff.Custom ? _sourceData.RolloffCurve : null;
            if (rolloff == MAttenuation.Rolloff.Custom && curve == null)
                rolloff = MAttenuation.Rolloff.Logarithmic;
            switch (rolloff)
            {
                case MAttenuation.Rolloff.Linear:
                    return Mathf.Clamp01((float)MUtil.Ease(MUtil.EasingCurve.linear, distanceToVolume, 1, 0));

                case MAttenuation.Rolloff.Logarithmic:
                    return Mathf.Clamp01((float)MUtil.Ease(MUtil.EasingCurve.easeOutSine, distanceToVolume, 1, 0));

                case MAttenuation.Rolloff.Custom:
                    return Mathf.Clamp01(curve.Evaluate(distanceToVolume));
            }
            return 1;
        }

        float CalculateOutputPitch()
        {
            // Clamped to 0.125..4, so 3 × 2 gives 4; the result is never negative here, and a
            // negative pitch comes only from the Reverse step in UpdateValues.
            return Mathf.Clamp(_sourceData.TriggerPitch * _voiceData.RtpcPitch, 0.125f, 4);
        }

        /// <summary>
        /// Source pan plus instance pan, scaled by source depth and the global factor, then
        /// clamped: 0.6 + 0.6 with both factors at 1 gives 1.
        /// </summary>
        internal float Pan { get { MInstanceParameters instanceParams = MRtpcManager.GetInstanceParameter(_context.ParentInstance); return Mathf.Clamp((_sourceData.Pan + (instanceParams != null ? instanceParams.Pan : 0)) * _sourceData.PanDepth * MManager.Config.PanDebth, -1, 1); } }
        #endregion
        #region SETTERS
        /// <summary>
        /// The defaults pitch 1, low-pass 22000 and high-pass 10 leave pitch and filtering
        /// unchanged unless a caller supplies other values.
        /// </summary>
        internal void SetRealTimeParameters(float volume, float pitch = 1f, float lpf = 22000f, float hpf = 10f) { _voiceData.RtpcVolume = volume; _voiceData.RtpcPitch = pitch; _voiceData.RtpcLpf = lpf; _voiceData.RtpcHpf = hpf; }
        /// <summary>
        /// The value -1 makes CalculateDistanceVolume fall back to measuring from the listener.
        /// </summary>
        internal double Distance { set { if (_voiceData.Distance == value) return; _voiceData.Distance = value; } }
        /// <summary>
        /// Also stored in preCachedPosition so a child acquired later starts at this position.
        /// </summary>
        internal Vector3 Position { set { if (_context.Position == value) return; _context.Position = preCachedPosition = value; if (Child != null) Child.Position = value; } }
        #endregion

        #region GETTERS
        public MPlayable ParentObject { get { return _context.ParentObject; } }
        internal double MinDistance { get { return _sourceData.MinDistance; } }
        internal double MaxDistance { get { return _sourceData.MaxDistance; } }
        internal float ClipLength { get { return _sourceData.Clip != null ? _sourceData.Clip.length : -1f; } }
        internal bool Loop { get { return _sourceData.Loop; } }
        internal bool Reverse { get { return _sourceData.Reverse; } set { if (_sourceData.Reverse == value) return; _sourceData.Reverse = value; } }
        internal bool Hrtf { set { if (_sourceData.Hrtf == value) return; _sourceData.Hrtf = value; if (Child != null) Child.Hrtf = value; } }
        #endregion


        #region INTERNALS
        internal void SetVoiceContext(VoiceContext context) { this._context = context; }
        /// <summary>
        /// Fresh runtime data comes with new source data, and the source priority is applied to the
        /// voice.
        /// </summary>
        internal void SetSourceProperty(SourceData data) { _sourceData = data; SetPriority(data.Priority); _voiceData = new VoiceData(true); }
        /// <summary>
        /// On a first play the start position is random within [PlayOffsetTime, PlayOffsetTime +
        /// PlayOffsetRange]. A start at or past the clip length fails for one-shots, while looping
        /// voices wrap: 5.5 on a 2 s clip gives 1.5. Source properties go to the child before the
        /// position and values so they are not overwritten.
        /// </summary>
        bool SetChildProperties()
        {
            if (_context.Child == null)
                return false;
            // When VOICE is first played (switch to playing), choose a random offset to start at
            if (mPreviousState == MPoolableState.NONE)
                _voiceData.PlaybackPosition = UnityEngine.Random.Range(_sourceData.PlayOffsetTime, _sourceData.PlayOffsetTime + _sourceData.PlayOffsetRange);
            // Check to see if clip length is shorter than playback position - early out.
            if (_voiceData.PlaybackPosition >= _sourceData.Clip.length)
            {
                if (MConfig.DebugMode)
                    Debug.LogWarning(_context.ParentObject.name + " seeked to " + _voiceData.PlaybackPosition + " past it's clip length" + ClipLength);
                // If the sound is looping, just get it back to chop point.
                if (!_sourceData.Loop)
                    return false;
                _voiceData.PlaybackPosition %= ClipLength;
            }

            Child.SetChildProperties(_sourceData);
            Child.PlaybackPosition = _voiceData.PlaybackPosition;
            SetValues();
            Child.SetPriority(GetPriority());
            return true;
        }
        /// <summary>
        /// Pushes the cached volume, pitch and filter values so the child starts with this frame's
        /// values instead of defaults.
        /// </summary>
        void SetValues()
        {
            Child.Volume = _voiceData.CachedVolume;
            Child.Pitch = _voiceData.CachedPitch;
            Child.LpfFreq = _voiceData.CachedLpf;
            Child.HpfFreq = _voiceData.CachedHpf;
            Child.LpfFreq = _voiceData.CachedLpf;
            Child.HpfFreq = _voiceData.CachedHpf;
        }
        #endregion
    }
}
