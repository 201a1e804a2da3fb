using System;
using System.Collections.Generic;
using UnityEngine;

namespace Caldavo
{
    /// <summary>
    /// Listens to sounds
    /// </summary>
    [DisallowMultipleComponent]
    public class MListener : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by every listener. Quit puts it back to 1.
        /// </summary>
        static public float          DistanceFactor = 1.0f;

        // Handling the Caldavo Listener space abstraction
        private Transform           _listenerTransform = null;

        // Handling the Caldavo Attenuation space abstraction
        private Transform           _attenuationTransform = null;

        // Handling the Unity Listener GameObject management
        private GameObject          ListenerGameObject = null;
        public  MHeadReverb         Reverb = null;
        private AudioListener       unityListener; 

        // Action invoked when the Attenuation position has changed.
        public delegate bool        PositionAction(Vector3 position);
        /// <summary>
        /// Invoked from UpdatePosition only when the attenuation position has changed. The bool it
        /// returns is ignored.
        /// </summary>
        static public PositionAction CameraPositionChanged;
        /// <summary>
        /// Static, so only one listener position is tracked. It follows the attenuation Transform,
        /// not the listener Transform.
        /// </summary>
        static public Vector3        Position { get; private set; }
        static public bool                   HasMoved { get; private set; }
        private bool                         _occlusionEnabled;
        public bool                          OcclusionEnabled { get {
            return _occlusionEnabled;
        } set {
            _occlusionEnabled = value;
        }}
        private HashSet<MOcclusion>  _mOcclusions;

        public LayerMask        OcclusionLayer { get; set; }

        internal Vector3 RandomPoint { get; private set; }

        /// <summary>
        /// Method to instance the MListener Component on the provided GameObject.
        /// It also handles creation and initialization of involved Caldavo systems, such as MCore.
        /// </summary>
        /// <param name="listenerGo">The GameObject to base creation offset. Use null to force auto-search</param>
        static public MListener CreateInstance(GameObject listenerGo)
        {
            // Handle Instance singularity by returning straight away if an instance is found
            if (MManager.Listener != null)
            {
                // The existing listener is returned even when listenerGo is a different object.
                return MManager.Listener;
            }
            // Handle empty reference differently
            if (listenerGo == null)
            {
                // Auto-search prefers any AudioListener in the scene, then the main camera.
                listenerGo = GetListenerGameObject();
                if (listenerGo == null)
                {
                    Debug.LogError("MListener failed to initialize for lack of an AudioListener and a main Camera!\nConsider initializing it from code via \"MListener.Init(GameObject listenerGo)\"");
                    return null;
                }
            }
            MListener component = listenerGo.GetComponent<MListener>();
            if (component == null)
            {
                // On an active object, AddComponent runs Awake at once, which makes sure an
                // AudioListener and an MHeadReverb exist here.
                component = listenerGo.AddComponent<MListener>();
            }
            return component;
        }

        /// <summary>
        /// Constructor function. Called from the GameObject this Component lives on.
        /// </summary>
        void Awake()
        {
            // Set space abstraction Transforms
            _attenuationTransform = _listenerTransform = transform;

            // Handle AudioListener logic more transparently while also making sure it exists on the GameObject.
            unityListener = gameObject.GetComponent<AudioListener>();
            if( unityListener == null) unityListener = gameObject.AddComponent<AudioListener>();
            // These are global AudioListener settings, so any earlier pause or muting is undone
            // when a listener wakes.
            AudioListener.volume = 1;
            AudioListener.pause = false;
            unityListener.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
            
            Reverb = GetComponent<MHeadReverb>();
            if( Reverb == null)
            {
                Reverb = gameObject.AddComponent<MHeadReverb>();
                // Only a newly added MHeadReverb gets SetReverb(null). An existing one keeps its
                // current settings.
                Reverb.SetReverb(null);
            }
            if (_attenuationTransform == null) _attenuationTransform = transform;

            _mOcclusions = new HashSet<MOcclusion>();
            // Position starts at the origin, so in play mode this first call sets HasMoved true
            // unless the object sits at the origin.
            UpdatePosition();
        }

        /// <summary>
        /// Resets the static state so a later listener starts from defaults. CameraPositionChanged
        /// subscribers are left in place.
        /// </summary>
        public void Quit(){
            DistanceFactor = 1.0f;
            Position = MUtil.VectorZero;
            HasMoved = false;
        }
        
        /// <summary>
        /// Gets the current position and forward vector of the Attenuation space abstraction.
        /// </summary>
        public void UpdatePosition()
        {

            // Handle editor a bit loosely here
            if (!Application.isPlaying)
            {
                // In edit mode the position is pinned to the origin and never reported as moved.
                HasMoved = false;
                Position = Vector3.zero;
                return;
            }

            // Both these methods sets the Listener position from the Listener Transform.
            // If Attenuation is at the Listener position it's easy. If not, we need to do the SetPositionAndRotation method
            // due to the listener position being the old one.
            if (_listenerTransform != null && _listenerTransform != transform)
                transform.SetPositionAndRotation(_listenerTransform.position, _listenerTransform.rotation);
            // Position keeps its last value here instead of being cleared.
            if (_attenuationTransform == null)
            {
                if (MConfig.DebugMode)
                    Debug.LogWarning("Caldavo - no attenuation Transform present!");
                HasMoved = false;
                return;
            }

            // Vector3 == treats vectors within about 1e-5 as equal, so sub-threshold jitter does
            // not count as movement or fire the event.
            if (Position == _attenuationTransform.position)
            {
                HasMoved = false;
                return;
            }

            HasMoved = true;
            Position = _attenuationTransform.position;
            
            if (CameraPositionChanged == null) return;
            CameraPositionChanged(Position);
        }

        
        /// <summary>
        /// Available for the MListener to automatically hook up to the AudioListener.
        /// </summary>
        static internal GameObject GetListenerGameObject()
        {
            // FindObjectOfType skips inactive objects, so a disabled AudioListener is not picked
            // up.
            AudioListener foundAudioListener = FindObjectOfType<AudioListener>();
            if (foundAudioListener != null)
            {
                return foundAudioListener.gameObject;
            }

            Camera c = Camera.main;
            if (c != null)
            {
                // The new AudioListener is reused by Awake, so the object never ends up with two.
                return c.gameObject.AddComponent<AudioListener>().gameObject;
            }

            Debug.LogError("Caldavo could not find the main Camera to attach it's AudioListener!\n Aborting initialization!");
            return null;
        }

        /// <summary>
        /// Method to set the attenuation abstraction to a given transform, while keeping the Listener abstraction where it belongs.
        /// </summary>
        /// <param name="attenuation">The new Attenuation Transform</param>
        public void SetAttenuation(Transform attenuation)
        {
            _attenuationTransform = attenuation;
        }

        /// <summary>
        /// Method to set the listener abstraction to a given transform.
        /// </summary>
        public void SetListener (Transform listener)
        {
            _listenerTransform = listener;
        }

        static public float         GetDistance( Vector3 position )
        {
            // Example: points 10 units apart with DistanceFactor 2 give a distance of 20.
            return (Position - position).magnitude * DistanceFactor;
        }

        public void UpdateOcclusion() {
            // With nothing registered, no sample is taken and RandomPoint keeps its previous
            // value.
            if (_mOcclusions == null || _mOcclusions.Count == 0)
            {
                return;
            }
            Vector3 randomPos;
            Transform tempListener = _attenuationTransform != null ? _attenuationTransform: transform;
            Vector3 localTempListener;
            // Samples are redrawn until the point lies at or in front of the listener's local z,
            // so roughly half of the draws are rejected.
            do
            {
                randomPos = UnityEngine.Random.insideUnitSphere;
                localTempListener = tempListener.InverseTransformPoint(Position + randomPos);
            } while (localTempListener.z < 0);
            // This stores the offset inside the unit sphere, not the world-space point.
            RandomPoint = randomPos;
        }

        /// <summary>
        /// Call this method from a MOcclusion.Awake(), to register the MOcclusion with the MListener
        /// </summary>
        /// <param name="mOcclusion">The MOcclusion, typically "this"</param>
        /// <param name="radius">The occlusion radius for the emitter, keep low (1-3) for best result</param>
        /// <param name="affectVol">From 0 - 1 how much should the emitter be lowered in volume when occluded</param>
        /// <param name="detectionSize">Length of avg detection - good values are 100-200</param>
        /// <param name="updateRate">How many detection updates per frame, 1-3 is good</param>
        public void RegisterOcclusion(MOcclusion mOcclusion, float radius = 2.0f, float affectVol = 0.0f, int detectionSize = 100, int updateRate = 3)
        {
            // OcclusionEnabled must be set before registering. Otherwise the occlusion is neither
            // stored nor initialized. Registering twice keeps one entry but runs Initialize again.
            if (OcclusionEnabled)
            {
                _mOcclusions.Add(mOcclusion);
                mOcclusion.Initialize(this, OcclusionLayer, radius, affectVol, detectionSize, updateRate);
            }
            else
            {
                Debug.LogError("Failed to register the occlusion, because the occlusion is not enabled in the MListener");
            }
        }

        public void UnRegisterOcclusion(MOcclusion mOcclusion) {
            // Removing an occlusion that was never registered does nothing.
            _mOcclusions.Remove(mOcclusion);
        }
    }
}
