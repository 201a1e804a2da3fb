// Part of the stand-in for the Unity engine: AudioSettings. There is no audio device: the configuration is kept,
// and the DSP clock follows the player loop's unscaled time.
namespace UnityEngine
{
    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        private const int BufferCount = 4;

        private static AudioConfiguration s_Config = new AudioConfiguration
        {
            speakerMode = AudioSpeakerMode.Stereo,
            dspBufferSize = 1024,
            sampleRate = 48000,
            numRealVoices = 32,
            numVirtualVoices = 512
        };

        // the audio clock in seconds
        public static double dspTime
        {
            get { return Time.unscaledTime; }
        }

        public static int outputSampleRate
        {
            get { return s_Config.sampleRate; }
        }

        // what the (absent) output device offers
        public static AudioSpeakerMode driverCapabilities
        {
            get { return AudioSpeakerMode.Stereo; }
        }

        public static AudioConfiguration GetConfiguration()
        {
            return s_Config;
        }

        // takes the new configuration and tells the listeners, as a reset of the audio system does
        public static bool Reset(AudioConfiguration config)
        {
            s_Config = config;
            if (OnAudioConfigurationChanged != null)
            {
                OnAudioConfigurationChanged(false);
            }
            return true;
        }

        /// <summary>
        /// The buffer count here is always 4, whatever the configuration; Unity reports the count
        /// its audio output uses.
        /// </summary>
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = s_Config.dspBufferSize;
            numBuffers = BufferCount;
        }
    }
}
