using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The game's own post effects on the park camera.
/// </summary>
public static class PostFX
{
    /// <summary>
    /// Blurs the top and bottom of the screen like a miniature photo; Area is how much of the screen stays sharp
    /// (less when zoomed in).
    /// </summary>
    public class TiltShift : ImageEffectBase
    {
        public float Area = 1f;
        public float maxBlurSize = 5f;

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // The values are pushed every frame, so changes to Area or maxBlurSize take effect on
            // the next rendered frame.
            material.SetFloat("_Area", Area);
            material.SetFloat("_BlurSize", maxBlurSize);
            material.mainTexture = source;
            Graphics.Blit(source, destination, material);
        }
    }
}
