using UnityEngine;

namespace Caldavo
{
    public class MStatefulPoolable : MPoolable
    {
        public MStatefulPoolable() { }

        public MPoolableState State { get; protected set; }


        protected double _scheduledTime = 0;
        internal MPoolableState mPreviousState = MPoolableState.NONE;
        protected float _requestedFadeTime = -1;




        /// <summary>
        ///     Plays this obect, with optional fade and scheduled time.
        /// </summary>
        public virtual void RequestPlay(float fadeTime = -1, double scheduledTime = 0)
        {
            // Play is accepted from pending, virtual or paused states; Loading, Playing, Stopping
            // and every other state go to InvalidStateError.
            switch (State)
            {
                case MPoolableState.Triggered:
                case MPoolableState.ToPlay:
                case MPoolableState.Virtualizing:
                case MPoolableState.Virtual:
                case MPoolableState.Pausing:
                case MPoolableState.Paused:
                    _requestedFadeTime = fadeTime;
                    _scheduledTime = scheduledTime;
                    SetState(MPoolableState.ToPlay);
                    // Runs the handler at once, so a ToPlay request resolves to Playing or
                    // Virtualizing within this call.
                    Update();
                    break;
                default:
                    InvalidStateError(MPoolableState.Playing);
                    break;
            }
        }

        /// <summary>
        ///     Pauses this obect, with optional fade.
        /// </summary>
        public virtual void RequestPause(float fadeTime = -1)
        {
            // Pause is refused from Pausing, Paused, Stopping and Stopped.
            switch (State)
            {
                case MPoolableState.Triggered:
                case MPoolableState.Loading:
                case MPoolableState.ToPlay:
                case MPoolableState.Playing:
                case MPoolableState.Virtualizing:
                case MPoolableState.Virtual:
                    _requestedFadeTime = fadeTime;
                    SetState(MPoolableState.Pausing);
                    Update();
                    break;
                default:
                    InvalidStateError(MPoolableState.Pausing);
                    break;
            }
        }

        /// <summary>
        ///     Stops this obect, with optional fade.
        /// </summary>
        public virtual void RequestStop(float fadeTime = -1)
        {
            switch (State)
            {
                case MPoolableState.Triggered:
                case MPoolableState.Loading:
                case MPoolableState.ToPlay:
                case MPoolableState.Playing:
                case MPoolableState.Virtualizing:
                case MPoolableState.Virtual:
                case MPoolableState.Pausing:
                case MPoolableState.Paused:
                case MPoolableState.Stopping:
                    // Stopping is accepted again so a repeat stop can replace the fade time;
                    // SetState skips the unchanged state, so mPreviousState keeps its value.
                    _requestedFadeTime = fadeTime;
                    SetState(MPoolableState.Stopping);
                    Update();
                    break;
                default:
                    InvalidStateError(MPoolableState.Stopping);
                    break;
            }
        }

        private void InvalidStateError(MPoolableState request)
        {
        }



        protected override void Reset()
        {
            base.Reset();

            // Back to the same defaults as the request parameters.
            _requestedFadeTime = -1;
            _scheduledTime = 0;
        }

        #region STATE HANDLER
        /// <summary>
        /// Advances at most one state per call, except where RequestStop re-enters Update so the
        /// Stopping handler runs in the same call. That recursion ends because the Stopping case
        /// never calls RequestStop.
        /// </summary>
        internal virtual void Update()
        {
            switch (State)
            {
                case MPoolableState.ToPlay:
                    // A failed start goes to Virtualizing, not Stopping; the virtual handler runs
                    // on the next Update. With the base handlers, which all return false, a play
                    // request goes ToPlay, then Virtualizing, then stops on the following Update.
                    if (StateToPlay() == true)
                        SetState(MPoolableState.Playing);
                    else
                        SetState(MPoolableState.Virtualizing);

                    break;
                case MPoolableState.Playing:
                    if (!StatePlaying())
                        this.RequestStop();
                    break;

                case MPoolableState.Virtualizing:
                    if (StateVirtualizing() == true)
                        SetState(MPoolableState.Virtual);
                    else
                        this.RequestStop();
                    break;
                case MPoolableState.Virtual:
                    if (!StateVirtual())
                        this.RequestStop();
                    break;

                // Pausing and Stopping stay put until their handler reports completion, so they
                // are retried on every Update.
                case MPoolableState.Pausing:
                    if (StatePausing() == true)
                        SetState(MPoolableState.Paused);
                    break;

                case MPoolableState.Stopping:
                    if (StateStopping() == true)
                        SetState(MPoolableState.Stopped);
                    break;

                case MPoolableState.Triggered:      // Waiting for child allocation
                case MPoolableState.Paused:         // Waiting to be unpaused or stop
                case MPoolableState.Stopped:        // Waiting to be returned to the Global Pool
                    break;

                default:
                    Debug.LogError("MPoolable had invalid state: \"" + State.ToString() + "\"");
                    break;
            }
        }

        #region STATE IMPLEMENTATIONS

        /// <summary>
        ///     Handles loading state. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool StateLoading() { return false; }

        /// <summary>
        ///     Handles to-play state. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool StateToPlay() { return false; }

        /// <summary>
        ///     Handles playing state. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool StatePlaying() { return false; }

        /// <summary>
        ///     Handles virtualizing state. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool StateVirtualizing() { return false; }

        /// <summary>
        ///     Handles virtual state. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool StateVirtual() { return false; }

        /// <summary>
        ///     Handles pausing state. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool StatePausing() { return false; }

        /// <summary>
        ///     Handles stopping state. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool StateStopping() { return false; }

        /// <summary>
        ///     Handles returning object to pool. Should be implemented by MPoolables.
        /// </summary>
        protected virtual bool PutPoolInactive() { return false; }
        #endregion

        /// <summary>
        /// Returns whether a transition happened; mPreviousState changes only on a real change.
        /// </summary>
        internal bool SetState(MPoolableState newState)
        {
            // Ignore no-op transitions
            if (State == newState)
                return false;

            mPreviousState = State;
            State = newState;

            return true;
        }
        #endregion
    }
}
