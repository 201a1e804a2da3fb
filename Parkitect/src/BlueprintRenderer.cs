using UnityEngine;

/// <summary>
/// A camera that follows the ghost of a builder from above and renders it into a texture, shown on the ground
/// by the blueprint quads it hands out (the blue top-down outline of a flat ride being placed).
/// </summary>
[RequireComponent(typeof(Camera))]
public class BlueprintRenderer : MonoBehaviour
{
    public GameObject blueprintQuadGO;
    public int textureSize = 512;
    public float height = 50f;

    [System.NonSerialized] public GameObject blueprintObject;

    private Camera blueprintCamera;
    private RenderTexture renderTexture;

    private void Awake()
    {
        blueprintCamera = GetComponent<Camera>();
        renderTexture = new RenderTexture(textureSize, textureSize, 16);
        blueprintCamera.targetTexture = renderTexture;
    }

    private void LateUpdate()
    {
        if (blueprintObject == null)
        {
            return;
        }

        transform.position = blueprintObject.transform.position + Vector3.up * height;
        // The camera looks straight down with the object's forward as its up vector, so the
        // rendered image turns with the object.
        transform.rotation = Quaternion.LookRotation(Vector3.down, blueprintObject.transform.forward);
    }

    /// <summary>
    /// A new quad showing what this camera renders.
    /// </summary>
    public GameObject getBlueprintQuadInstance()
    {
        GameObject quad;
        if (blueprintQuadGO != null)
        {
            quad = Instantiate(blueprintQuadGO);
        }
        else
        {
            quad = new GameObject("BlueprintQuad");
            quad.AddComponent<MeshFilter>();
            quad.AddComponent<MeshRenderer>();
        }

        Renderer quadRenderer = quad.GetComponent<Renderer>();
        if (quadRenderer != null)
        {
            // Reading .material gives this renderer its own material instance, so each quad gets
            // its own copy.
            quadRenderer.material.mainTexture = renderTexture;
        }

        // orthographicSize is half the view height, so a size of 10 gives a 20 by 20 quad that
        // matches the area rendered. A perspective camera gets a unit quad.
        float size = blueprintCamera.orthographic ? blueprintCamera.orthographicSize * 2f : 1f;
        quad.transform.localScale = new Vector3(size, size, 1f);

        return quad;
    }

    private void OnDestroy()
    {
        if (renderTexture != null)
        {
            // The camera's target is cleared before the texture is destroyed.
            blueprintCamera.targetTexture = null;
            Destroy(renderTexture);
        }
    }
}
