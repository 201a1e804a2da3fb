using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Wipes the screen over with the effect's shader; weight 0 shows the plain image, 1 the full wipe.
/// </summary>
public class ScreenWipeImageEffect : ImageEffectBase
{
    [Range(0, 1)]
    public float weight;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // At weight 0 or below, a plain copy skips the shader.
        if (weight > 0)
        {
            material.SetFloat("_Weight", weight);
            material.mainTexture = source;
            Graphics.Blit(source, destination, material);
            return;
        }

        Graphics.Blit(source, destination);
    }
}
