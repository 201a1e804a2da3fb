using UnityEngine;

namespace Caldavo
{
    ///<summary> Playable property, controls spatialization settings of generated MSources</summary>
    [System.Serializable]
    public class MSpatialProp : MProperty
    {
        /// <summary>
        /// The defaults here are spatial, blend 1, Logarithmic rolloff and distances 1 to 50.
        /// SourceData's constructor uses Linear rolloff, so changing one set does not change the
        /// other. The fields are serialized, so renaming one drops values already saved.
        /// </summary>
        public MSpatialMode spatialMode = MSpatialMode.spatial;

        ///<summary> Curve that affects Volume at certain distance, only used in Custom rolloff mode </summary>
        public AnimationCurve CustomRollOff = new AnimationCurve();

        /// <summary> Setting this value to 0 mutes distant rear audio on stereo sources</summary>
        [Range(-1, 1)]
        public float Pan = 0;

        ///<summary> Doesn't use forward direction when calculating panning - not yet supported</summary>
        public bool ForceToPoint = false;

        #region PC specific

        ///<summary>Spatial Blend - Unity 3d Pan value</summary>
        [Range(0, 1)]
        public float SpatialBlend = 1;

        ///<summary>PanStereo - Unity 3d Pan value</summary>
        [Range(-1, 1)]
        public float PanDepth = 1;

        ///<summary>Only works on PC platform with certain Spatializer Plugins installed</summary>
        public bool Hrtf = false;

        #endregion

        #region Attenuation
        /// <summary>Fading method for sound with distance</summary>
        public MAttenuation.Rolloff RollOff = MAttenuation.Rolloff.Logarithmic;

        /// <summary> Distance where sound begins Attenuating </summary>
        public double MinDistance = 1.0f;

        /// <summary> Distance where sound is inaudible </summary>
        public double MaxDistance = 50.0f;

        #endregion
    }
}
