// Part of the stand-in for the Unity engine: the audio enums the project uses.
namespace UnityEngine
{
    public enum AudioSpeakerMode
    {
        Mono = 1,
        Stereo = 2
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Custom = 2
    }

    public enum AudioSourceCurveType
    {
        CustomRolloff
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Dynamic = 2
    }

    public enum AudioReverbPreset
    {
        Off = 0,
        User = 27
    }
}
