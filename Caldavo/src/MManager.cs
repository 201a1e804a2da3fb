using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;



namespace Caldavo
{
    /// <summary>
    /// The core manager for Caldavo.
    /// 
    /// Mainly responsible for the main loop and ownership of the main components of Caldavo.
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class MManager : MonoBehaviour
    {
        static public bool ApplicationIsQuitting = false;
        static bool AppFocused = false;
        private AudioConfiguration _audioConfig;

        static internal AudioSpeakerMode SpeakerMode = AudioSpeakerMode.Stereo;
        
        /// <summary>
        /// A common delegate for methods that does updates
        /// </summary>
        public delegate void        Action();

        /// <summary>
        /// The Caldavo Audio Instance
        /// </summary>
        static public MManager      Instance { get; private set; }

        /// <summary>
        /// The transform for the Caldavo Manager.
        /// </summary>
        static public Transform     Transform { get; private set; }

        /// <summary>
        /// The currently loaded Caldavo Config asset. Useful for performance critical cases.
        /// </summary>
        static public MConfig       Config { get; private set; }

        /// <summary>
        /// The active Caldavo Listener
        /// </summary>
        static public MListener     Listener { get; private set; }

        /// <summary>
        /// The MPool used for runtime pooling of audio instances.
        /// </summary>
        static public MPoolManager  Pool { get; private set; }
        /// <summary>
        /// The MMixer for controlling volume
        /// </summary>
        static public MMixer        Mixer { get; private set; }
        /// <summary>
        /// The MMusicSystem for arranged music management
        /// </summary>
        static public MMusicSystem  Music { get; private set; }
        /// <summary>
        /// The MRtpcManager for general runtime parameter controls
        /// </summary>
        static public MRtpcManager  RtpcManager { get; private set; }

        // The GameObject for the Caldavo-based AudioListener.
        static private GameObject   _listenerObject;
        // Time keeping for MPoolManager limiting updates protection.
        private float               lastSystemUpdate = MTimer.Timestamp;
        private bool                _shuttingDown = false;
        static public  Action<Scene> SceneLoadDelegate;
        static public  Action<Scene> SceneChangeDelegate;
        static private AudioSettings.AudioConfigurationChangeHandler bs;

        // Updates related to hardware timers
        public Action               TimerUpdates;

        /// <summary>
        /// The Method to create the Caldavo Manager and no more than one instance of it.
        /// </summary>
        /// <param name="config">The single config the Caldavo system will use</param>
        /// <param name="listenerObject">The GameObject the Audio Listener will be attached to</param>
        static public MManager CreateInstance(MConfig config, GameObject listenerObject = null)
        {
            if (Instance != null)
            {
                // Return the existing Instance
                return Instance;
            }

            if (config == null)
            {
                Debug.LogWarning("Caldavo Audio should not instanciate without a MConfig file!\nAttempting recovery...");
                config = MConfig.GetConfig();
            }
            Config = config;
            
            GameObject go = MUtil.SpawnStaticGameObject("MManager");
            Transform = go.transform;
            _listenerObject = listenerObject;
            MManager wrapper = go.AddComponent<MManager>();
            if (Instance == null)
            {
                Debug.LogError("Caldavo Audio Manager failed instanciation!");
            }
            return wrapper;
        }

        /// <summary>
        /// Only handles singularity protection. Do not call this without refactoring the class constructor and use the static Init method for safety.
        /// </summary>
        public void         Awake()
        {
            if( Instance == this) return; // New scene load or manual Awake call

            // Ensure we don't have multiple instances of MManager
            if (Instance != null && Instance != this)
            {
                Debug.LogError("MManager already exists! Don't even try to create multiple!");
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            EnsureCaldavoSystems();
        }

        /// <summary>
        /// Cleanup on destroy
        /// </summary>
        public void OnDestroy()
        {
            Quit();
        }

        /// <summary>
        /// Method to cleanup the recources in the Caldavo system
        /// </summary>
        static public void Quit()
        {
            if (Instance == null) return;
            Instance._shuttingDown = true;
            Destroy(MChild.prefab);
            Destroy(MChild.childRoot.gameObject);

            if (MConfig.DebugMode)
            {
                Debug.LogWarning("Caldavo Audio: MManager shutting down and cleaning up");
            }
            Instance = null;
            Transform = null;
            if (Pool != null) Pool.Quit();
            Pool = null;
            if (MRtpcManager.Instance != null) MRtpcManager.Instance.Quit();
            if (Mixer != null) Mixer.Quit();
            Mixer = null;
            Config = null;
            Listener.Quit();
            Listener = null;
            Pool = null;
            RtpcManager = null;
            Mixer = null;
            Music = null;

            MCoreLogic.ResetPosition();
            MCoreLogic.Reset();
        }
        
        void EnsureCaldavoSystems()
        {
            // AudioConfig cleanups
            if (Config == null) Config = MConfig.GetConfig();
            _audioConfig = AudioSettings.GetConfiguration();
            _audioConfig.numVirtualVoices = 32;
            _audioConfig.numRealVoices = Config.MaxVoiceCount;
            AudioSettings.Reset(_audioConfig);

            OnAudioConfigurationChange(false);
            AudioSettings.OnAudioConfigurationChanged += OnAudioConfigurationChange;

            // Ensure we have a Caldavo Config asset bound
            if(Config == null)
            {
                Config = MConfig.GetConfig();
            }

            // Prepare culling interval
            Config.CullingVolumeLinear = MUtil.DecibelToLinear(Config.CullingVolume);

            // Precache the AudioListener. This is to avoid in-tick search operations, both on cleanup and at instantation.
            // This is based on the assumption that the AudioListener is already destroyed.
            if (Config.StaticListener)
            {
                _listenerObject = new GameObject("MListener");
                _listenerObject.transform.parent = Transform;
            }
            Listener = MListener.CreateInstance(_listenerObject);
            if (Pool == null) Pool = new MPoolManager();
            if (RtpcManager == null)
            {
                if (MRtpcManager.Instance != null)
                    RtpcManager = MRtpcManager.Instance;
                else
                    RtpcManager = new MRtpcManager();
            }
            if (Mixer == null) Mixer = new MMixer();
            if (Music == null) Music = new MMusicSystem();
        }

        public void Start()
        {
            if (Config && Config.EnableSceneChecks)
            {
                // Attach delegate handling for scene load types
                SceneManager.sceneLoaded += OnSceneLoaded;
                SceneManager.activeSceneChanged += OnActiveSceneChanged;
            }
        }

        /// <summary>
        /// Late Update required for the New Listener position to apply, before the Pool is asked for updates.
        /// </summary>
        public void         LateUpdate()
        {
            if (_shuttingDown) return;
            // Update the internally tracked time.
            MTimer.Update();

            // Drive MMusicSystem through this tick.
            if (Music != null) Music.Update();
            // Tolerate a missing delegate call. This is fine if badly used.
            if( TimerUpdates != null) TimerUpdates();

            // Update the listener based on the Attenuation, in case we're using that.
            if (Listener == null) Listener = MListener.CreateInstance(_listenerObject);
            if (Listener != null)
            {
                Listener.UpdatePosition();
                Listener.UpdateOcclusion();
            }

            // Update the RtpcManager
            RtpcManager.Update();
            
            // Update the Mixer Values
            Mixer.Update();

            // Update the pool, but only if limited updates are turned off in the config, or
            // if 1 / MaxUpdateRate seconds have passed since last update.
            if (Config.LimitInstanceUpdates == false || 1.0f / Config.MaxUpdateRate <= MTimer.Timestamp - lastSystemUpdate)
            {
                // Update the pool objects
                lastSystemUpdate = MTimer.Timestamp;
                Pool.Update();
            }
        }

        private void OnApplicationFocus(bool focus)
        {
            AppFocused = focus;
            if (Config != null && Config.MuteGameOnFocusLost && Mixer != null)
            {
                Mixer.Mute = !focus;
            }
        }

        private void OnApplicationQuit()
        {
            ApplicationIsQuitting = true;
            Quit();
            Destroy(this);
        }

        private void OnApplicationPause(bool pause)
        {

        }

        static public void OnAudioConfigurationChange(bool deviceChange) {
            if (deviceChange) {
                SpeakerMode = AudioSettings.driverCapabilities;
                if (MConfig.DebugMode) {
                    Debug.Log("Caldavo detected a audio device change! (" + SpeakerMode + ")");
                }
            }
            AudioSettings.GetDSPBufferSize(out MTimer.BufferSize, out MTimer.BufferCount);
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single && SceneLoadDelegate != null)
            {
                SceneLoadDelegate(scene);
            }
        }

        void OnActiveSceneChanged(Scene previous, Scene current)
        {
            if (SceneChangeDelegate != null)
            {
                SceneChangeDelegate(current);
            }
        }
    }
}
