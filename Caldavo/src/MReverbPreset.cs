/*
 * Serializable container for reverb parameters. Its Set overloads copy every value from another
 * preset, an AudioReverbFilter or an AudioReverbZone. A ScriptableObject asset wraps one preset so
 * it can be saved. Each Set overwrites all thirteen fields, with no merging or validation.
 */
using UnityEngine;

namespace Caldavo
{
    [System.Serializable]
	public class MReverbPreset
	{
        public float room;
        public float roomHF;
        public float roomLF;
        public float decayTime;
        public float decayHFRatio;
        public float reflectionsLevel;
        public float reflectionsDelay;
        public float reverbLevel;
        public float reverbDelay;
        public float hfReference;
        public float lfReference;
        public float diffusion;
        public float density;

        /// <summary>
        /// Copies field by field, so the two presets stay independent afterwards.
        /// </summary>
        public void Set(MReverbPreset input)
        {
            room = input.room;
            roomHF = input.roomHF;
            roomLF = input.roomLF;
            decayTime = input.decayTime;
            decayHFRatio = input.decayHFRatio;
            reflectionsLevel = input.reflectionsLevel;
            reflectionsDelay = input.reflectionsDelay;
            reverbLevel = input.reverbLevel;
            reverbDelay = input.reverbDelay;
            hfReference = input.hfReference;
            lfReference = input.lfReference;
            diffusion = input.diffusion;
            density = input.density;
        }

        /// <summary>
        /// Copies the filter's values at the time of the call. The preset keeps no link to the
        /// component, so later changes to the filter are not reflected.
        /// </summary>
        public void Set(AudioReverbFilter input)
        {
            room = input.room;
            roomHF = input.roomHF;
            roomLF = input.roomLF;
            decayTime = input.decayTime;
            decayHFRatio = input.decayHFRatio;
            reflectionsLevel = input.reflectionsLevel;
            reflectionsDelay = input.reflectionsDelay;
            reverbLevel = input.reverbLevel;
            reverbDelay = input.reverbDelay;
            hfReference = input.hfReference;
            lfReference = input.lfReference;
            diffusion = input.diffusion;
            density = input.density;
        }

        /// <summary>
        /// AudioReverbZone uses different property names: reflections maps to reflectionsLevel,
        /// reverb maps to reverbLevel, and HFReference and LFReference map to the reference fields.
        /// </summary>
        public void Set(AudioReverbZone input)
        {
            room = input.room;
            roomHF = input.roomHF;
            roomLF = input.roomLF;
            decayTime = input.decayTime;
            decayHFRatio = input.decayHFRatio;
            reflectionsLevel = input.reflections;
            reflectionsDelay = input.reflectionsDelay;
            reverbLevel = input.reverb;
            reverbDelay = input.reverbDelay;
            hfReference = input.HFReference;
            lfReference = input.LFReference;
            diffusion = input.diffusion;
            density = input.density;

        }
    }

    /// <summary>
    /// Asset wrapper so a preset can be saved and picked from the create menu; its data lives in
    /// Preset.
    /// </summary>
    [CreateAssetMenu(fileName = "MReverbSetting", menuName = "Caldavo/MReverbSetting", order = 20)]
    public class MReverbSetting : ScriptableObject
    {
        public MReverbPreset Preset;

        public MReverbSetting(MReverbPreset data)
        {
            Preset = data;
        }
    }
}
