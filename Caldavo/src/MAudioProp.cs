using UnityEngine;
using UnityEngine.Audio;

namespace Caldavo
{
    /// <summary> Audio paramaters for MPlayable </summary>
    [System.Serializable]
    public class MAudioProp : MProperty
    {
        public bool Looping;

        /// <summary>
        /// Volume is read as decibels and Pitch as semitones; see MPlayable.GenerateVolume and
        /// GeneratePitch.
        /// </summary>
        public float Volume;
        public bool RandomizeVolume;
        public float RandomVolumeRange;

        public float Pitch;
        public bool RandomizePitch;
        public float RandomPitchRange;

        ///<summary>Mixer group - can be added on any platform</summary>
        public AudioMixerGroup MixerGroup = null;
    }
}
