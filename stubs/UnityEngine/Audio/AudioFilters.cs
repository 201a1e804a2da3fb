// Part of the stand-in for the Unity engine: the audio filter components and the reverb zone. They process no
// sound here; their settings are kept.
namespace UnityEngine
{
    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        public float lowpassResonanceQ = 1f;
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        public float highpassResonanceQ = 1f;
    }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset = AudioReverbPreset.User;
        public float room = -1000f;
        public float roomHF = -100f;
        public float roomLF;
        public float decayTime = 1.49f;
        public float decayHFRatio = 0.83f;
        public float reflectionsLevel = -2602f;
        public float reflectionsDelay;
        public float reverbLevel = 200f;
        public float reverbDelay = 0.011f;
        public float hfReference = 5000f;
        public float lfReference = 250f;
        public float diffusion = 100f;
        public float density = 100f;
    }

    /// <summary>
    /// Unity also gives AudioReverbZone minDistance, maxDistance and reverbPreset, but this stub
    /// keeps only the room settings.
    /// </summary>
    public class AudioReverbZone : Behaviour
    {
        public int room = -1000;
        public int roomHF = -100;
        public int roomLF;
        public float decayTime = 1.49f;
        public float decayHFRatio = 0.83f;
        public int reflections = -2602;
        public float reflectionsDelay;
        public int reverb = 200;
        public float reverbDelay = 0.011f;
        public float HFReference = 5000f;
        public float LFReference = 250f;
        public float diffusion = 100f;
        public float density = 100f;
    }
}
