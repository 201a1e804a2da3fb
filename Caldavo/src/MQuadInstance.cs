/*
 * Provides an instance whose voices sit at four corners around the listener and follow it as the
 * camera moves. RequestPlay runs Init only before the first play; Init subscribes
 * UpdateQuadPosition to the camera event. RequestStop unsubscribes that handler before the base
 * stop.
 */
using UnityEngine;

namespace Caldavo
{
    public class MQuadInstance : MInstance
    {
        public static float OffsetFactor = 1f;
        private bool _wasInit = false;

        private Vector3[] offsets;


        protected MQuadInstance()
        {
            // CreateInstance raises the static counter before calling this constructor, so each
            // new instance takes the incremented value as its ID.
            base._instanceID = _instanceCounter;

            Reset();
        }

        public override void RequestPlay(float fadeTime = -1, double scheduledTime = 0.0)
        {
            // Ensure the instance is init-ed only on play
            if (_wasInit == false)
            {
                Init();
            }
            base.RequestPlay(fadeTime, scheduledTime);

        }

        public override void RequestStop(float fadeTime = -1)
        {
            // Reset the instance's position listener
            MListener.CameraPositionChanged -= UpdateQuadPosition;

            base.RequestStop(fadeTime);
        }

        /// <summary>
        /// The new instance is added to IDLookup under its ID.
        /// </summary>
        public static new MQuadInstance CreateInstance()
        {
            _instanceCounter++;

            MQuadInstance instance = new MQuadInstance();

            // Add the new instance to our lookup table
            IDLookup.Add(instance.InstanceID, instance);

            return instance;
        }

        public void Init()
        {
            // Position is taken over by the fake override and the parent is cleared, so the
            // listener alone places this instance.
            PositioningOverride = FakePositionOverride;
            Parent = null;

            // Initialize our listener's position event
            Position = MListener.GetListenerGameObject().transform.position;
            MListener.CameraPositionChanged += UpdateQuadPosition;

            // Position the MVoices in the pool around the listener's position
            offsets = new Vector3[4];
            // The offsets are the corners of a square in the XZ plane. OffsetFactor is read only
            // here, so with a value of 2 the corners are (±2, 0, ±2), and later changes do not
            // move an instance that is already initialized.
            offsets[0] = new Vector3(1f, 0f, -1f) * OffsetFactor;
            offsets[1] = new Vector3(-1f, 0f, -1f) * OffsetFactor;
            offsets[2] = new Vector3(1f, 0f, 1f) * OffsetFactor;
            offsets[3] = new Vector3(-1f, 0f, 1f) * OffsetFactor;

            UpdateQuadPosition(Position);

            _wasInit = true;
        }

        public bool UpdateQuadPosition(Vector3 listenerPosition)
        {
            // Update our position
            Position = listenerPosition;

            // Update all our voices
            for (int i = 0; i < Context.Voices.Count; i++)
            {
                MVoice voice = Context.Voices[i];
                // Voice i takes corner i % 4, so a fifth voice (index 4) shares corner 0 with the
                // first.
                voice.Position = Position + offsets[i % 4];
            }

            return true;
        }
    }
}
