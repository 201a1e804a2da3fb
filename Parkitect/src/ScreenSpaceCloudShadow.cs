using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Shadows of clouds drifting over the park, drawn over the screen: the more cloudiness, the more of the ground
/// lies in shadow. The clouds move with the wind.
/// </summary>
public class ScreenSpaceCloudShadow : ImageEffectBase
{
    [Range(0, 1)]
    public float cloudiness;

    public Vector2 windDirection = new Vector2(1, 0.3f);
    public float windSpeed = 0.01f;

    private Vector2 cloudOffset;

    private void Update()
    {
        // Scaled time, so the clouds stop when the game is paused.
        cloudOffset += windDirection.normalized * windSpeed * Time.deltaTime;
        // Wrapping keeps the offset small for float precision. % keeps the sign, so a negative
        // wind gives offsets in (-1, 0].
        cloudOffset.x %= 1;
        cloudOffset.y %= 1;
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("_Cloudiness", cloudiness);
        material.SetVector("_CloudOffset", new Vector4(cloudOffset.x, cloudOffset.y, 0, 0));
        material.mainTexture = source;
        Graphics.Blit(source, destination, material);
    }
}
