using UnityEngine;
using UnityEngine.Audio;
using System;

namespace Caldavo
{

    /// <summary>
    /// Scriptable object base class for configuration settings
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "MConfig", menuName = "Caldavo/MConfig", order = 0)]
    public class MConfig : ScriptableObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Toggle debug log activation
        /// </summary>
        [SerializeField]
        static public bool DebugMode = false;

        /// <summary>
        /// Toggle verbose logging
        /// </summary>
        [SerializeField]
        static public bool VerboseLogging = false;

        /// <summary>
        /// Cached by GetConfig; once set, later calls return it without looking at MManager.Config
        /// again.
        /// </summary>
        private static MConfig _instance = null;
        
        /// <summary>
        /// Updates per second cap - limits systems based on update. See LimitInstanceUpdates
        /// </summary>
        public float MaxUpdateRate = 30;
        /// <summary>
        /// Toggle instance updates.
        /// </summary>
        public bool EnableInstanceUpdates = true;
        /// <summary>
        /// Should the MPool instances be allowed limited updates as defined by MaxUpdateRate? (max 30/sec by default)
        /// </summary>
        public bool LimitInstanceUpdates = false;
        /// <summary>
        /// Enable the DSP culling of instances which are inaudible.
        /// </summary>
        public bool EnableCulling = true;

        public bool EnableSceneChecks = false;


        /// <summary>
        /// Enable the built in child actions
        /// </summary>
        public bool EnableChildActions = true;

        public bool MuteGameOnFocusLost = false;

        public bool StaticListener = false;

        /// <summary>
        /// The lowest minimal voice count Caldavo can use while optimizing
        /// </summary>
        public int MinVoiceCount = 16;
        /// <summary>
        /// The highest minimal voice count Caldavo can use while optimizing
        /// </summary>
        public int MaxVoiceCount = 32;
        /// <summary>
        /// Voice buffer added to the dynamic voice count calculations. Think of it like additional suspended voice recovery margin.
        /// </summary>
        public int VoiceBuffer = 4;

        /// <summary>
        /// The culling volume dB determines the treshold for the culling, which happens when this level of volume is reached by DSP.
        /// What this actually means, is that it takes distance and how close the sound is to attenuation into consideration as well.
        /// It's as close as level-based culling as we can get.
        /// </summary>
        public float CullingVolume = -61f;
        /// <summary>
        /// Not yet used
        /// </summary>
        public float CullingPitch = 0.0625f - 0.00000014f;       // ~1.4 cents, taking float imprecision into consideration.

        /// <summary>
        /// Linear culling interval. Don't use this value! Use CullinVolume in stead!
        /// </summary>
        [NonSerialized]
        private float _linearCulling;

        public  float Threshold2D = 0.01f;
        public float FlatInnerMargin = 0.1f;
        public  float FlatOuterMargin = 0.2f;
        public float FlatMaxDistance = 100.0f;
        public float    PanDebth = 1f;
        /// <summary>
        /// Whether or not to allow any form of MParam/Rtpc based changes to the Max Distance.
        /// This, to a degree, affects performance and is therefore disabled by default.
        /// </summary>
        public bool DistanceOverrideManipulation = false;
        /// <summary>
        /// Use to scale distance across all emitters.
        /// If you're using RTPC state changes, do highest and lowest point update every call of a MEvent.
        /// </summary>
        public float DistanceFactor = 1.0f;

        /// <summary>
        /// CurvePloting is for now missing a lot, of features, as well as proper stepping interval.
        /// There will be a point where people are able to plot the emitters 3d position, simply, generically and sensically,
        /// but for now, you have to do a .Value = or +=, only later will it be possible to graphically plot it.
        /// </summary>
        public AnimationCurve FlatPanningDebth = new AnimationCurve(
            new Keyframe(-1, -1, 1, 1), 
            new Keyframe(0, 0, 1, 1));
        
        public AudioMixer Mixer;
        public AudioMixerGroup MASTER;
        public AudioMixerGroup SFX;
        public AudioMixerGroup MX;
        public AudioMixerGroup UI;
        public AudioMixerGroup VO;

        /// <summary>
        /// Runs for every MConfig asset that gets enabled, not only the one GetConfig returns, and
        /// the flags it touches are static and shared.
        /// </summary>
        public void OnEnable()
        {
            // Development Tools //
            if (Debug.isDebugBuild)
            {
                // These flags are static, and Unity does not serialize static fields, so the
                // values logged come from code and not from the asset.
                Debug.Log("Caldavo Debugging: " + DebugMode + "\nCaldavo Verbose: " + VerboseLogging);
            }
            else
            {
                // Outside debug builds both flags are forced off whenever any MConfig is enabled.
                DebugMode = false;
                VerboseLogging = false;
            }
        }

        /// <summary>
        /// This is a proper way of handling Scriptable Object references in a mono component.
        /// It potentially may cause dangling references of OnEnable - or OnAwake, but it assures the Config is never null,
        /// no matter what.
        /// </summary>
        /// <returns>The active config</returns>
        static public MConfig GetConfig()
        {
            // Lookup order is the cached instance, then MManager.Config, then a new runtime
            // instance, so a caller always gets an object back.
            if (_instance != null) return _instance;
            if (MManager.Config != null) return SetConfig(MManager.Config);

            MConfig config = null;
            if (config == null)
            {
                // A generated instance holds only the field defaults, for example MaxUpdateRate
                // 30, voice counts 16 to 32, and CullingVolume -61 dB.
                config = CreateInstance<MConfig>();
                if(DebugMode)
                    Debug.LogWarning("Caldavo - MConfig had to be generated at runtime!");
            }

            return SetConfig(config);
        }

        /// <summary>
        /// Sets the instance MConfig with provided data
        /// </summary>
        /// <param name="data">The config data to store in memory</param>
        /// <returns>A scriptable configuration object to work with</returns>
        static private MConfig SetConfig(MConfig data)
        {
            // Null never replaces the cached instance. Passing null just returns whatever is
            // cached, which can itself be null.
            if (data != null && data != _instance)
            {
                _instance = data;
            }
            return _instance;
        }

        // OnAfterDeserialize and OnBeforeSerialize should ideally run seperate methods that handle the initill readings if you require custom clean up or setup for parts
        public virtual void OnBeforeSerialize() { }
        public virtual void OnAfterDeserialize() { }

        /// <summary>
        /// Nothing in this class derives this from CullingVolume. The field is NonSerialized, so it
        /// is 0 after load until the internal setter assigns it. A dB level maps to linear as
        /// 10^(dB/20), so -61 dB is about 0.00089.
        /// </summary>
        public float CullingVolumeLinear
        {
            get {
                return _linearCulling;
            }
            internal set
            {
                _linearCulling = value;
            }
        }
        
        
    }
}
