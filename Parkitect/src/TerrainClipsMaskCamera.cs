using UnityEngine;

/// <summary>
/// A camera that renders the terrain clips (the holes tunnels cut into the terrain, layer TerrainClips) from the
/// view of another camera into a mask texture, which the terrain shader reads as _TerrainClipsMask.
/// </summary>
[RequireComponent(typeof(Camera))]
public class TerrainClipsMaskCamera : MonoBehaviour
{
    public static TerrainClipsMaskCamera Instance { get; private set; }

    private Camera maskCamera;
    private RenderTexture maskTexture;

    private void Awake()
    {
        Instance = this;
        maskCamera = GetComponent<Camera>();
        // Renders only the terrain clips layer.
        maskCamera.cullingMask = 1 << LayerMasks.ID_TERRAINCLIPS;
    }

    private void LateUpdate()
    {
        // LateUpdate runs after Update, so the mask follows the main camera's position for this
        // frame.
        if (Camera.main != null)
        {
            updateForCamera(Camera.main);
        }
    }

    /// <summary>
    /// Takes the position, view and size of the camera so the mask matches what it sees.
    /// </summary>
    public void updateForCamera(Camera camera)
    {
        transform.SetPositionAndRotation(camera.transform.position, camera.transform.rotation);
        maskCamera.fieldOfView = camera.fieldOfView;
        maskCamera.nearClipPlane = camera.nearClipPlane;
        maskCamera.farClipPlane = camera.farClipPlane;
        maskCamera.orthographic = camera.orthographic;
        maskCamera.orthographicSize = camera.orthographicSize;

        int width = camera.targetTexture != null ? camera.targetTexture.width : camera.pixelWidth;
        int height = camera.targetTexture != null ? camera.targetTexture.height : camera.pixelHeight;
        // A zero height falls back to an aspect of 1 instead of dividing by zero.
        maskCamera.aspect = height > 0 ? (float)width / height : 1f;

        // Remade only when the size changes. The old texture is destroyed first, and the global
        // texture is set again because the new texture is a different object.
        if (maskTexture == null || maskTexture.width != width || maskTexture.height != height)
        {
            if (maskTexture != null)
            {
                Destroy(maskTexture);
            }

            // Clamped to at least 1 × 1, because a render texture needs a positive size.
            maskTexture = new RenderTexture(Mathf.Max(1, width), Mathf.Max(1, height), 16);
            maskCamera.targetTexture = maskTexture;
            Shader.SetGlobalTexture("_TerrainClipsMask", maskTexture);
        }
    }

    private void OnDestroy()
    {
        // Awake overwrites Instance, so this only clears it if no later camera has taken over.
        if (Instance == this)
        {
            Instance = null;
        }

        if (maskTexture != null)
        {
            Destroy(maskTexture);
        }
    }
}
