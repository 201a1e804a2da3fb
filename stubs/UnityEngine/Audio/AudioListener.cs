// Part of the stand-in for the Unity engine: AudioListener, the ears of the scene; its global volume and pause are kept.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;

        public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Auto;
    }
}
