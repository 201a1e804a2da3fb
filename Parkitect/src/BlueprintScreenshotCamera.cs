/*
 * Renders a set of game objects into a texture through the camera under this component. It takes
 * the bounds of their active mesh renderers and moves those renderers onto the preview layer. It
 * then frames the bounding sphere, renders at twice the requested size and downsamples with a
 * Lanczos filter. Ambient light and shadow distance are changed only for the render and then
 * restored. Added TemporaryLayerReplacement components are killed and material replacement
 * managers are re-enabled before the texture is returned. The camera is looked up in Awake, so
 * takeScreenshot needs the component to have woken first.
 */
using System.Linq;
using UnityEngine;

public class BlueprintScreenshotCamera : MonoBehaviour {
    /// <summary>
    /// Camera found in Awake among this object and its children; all framing and rendering in
    /// takeScreenshot goes through it.
    /// </summary>
    private Camera screenshotCamera;

    public BlueprintScreenshotCamera() {
    }

    private void Awake() {
        this.screenshotCamera = this.GetComponentInChildren<Camera>();
    }

    /// <summary>
    /// gameObjects must hold at least one element, since the first is indexed at once. Only active
    /// MeshRenderer and SkinnedMeshRenderer children count toward the bounds; if none qualify,
    /// bounds stays a zero-size box at the origin.
    /// </summary>
    public Texture2D takeScreenshot(int width, int height, params GameObject[] gameObjects) {
        Vector3 zero = gameObjects[0].transform.position;
        var isFirst = false;
        var bounds = new Bounds();

        foreach (GameObject go in gameObjects) {
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>()) {
                if ((!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer)) ||
                    !renderer.gameObject.activeInHierarchy)
                    continue;

                // Renderers already on the preview or terrain-clip layer keep their layer. Others
                // get a TemporaryLayerReplacement only if they have none yet, so a renderer
                // reached twice (for example a child also listed in the array) is not given a
                // second one.
                if (renderer.gameObject.layer != LayerMasks.ID_PREVIEWRENDERER &&
                    renderer.gameObject.layer != LayerMasks.ID_TERRAINCLIPS) {
                    TemporaryLayerReplacement layerReplacement =
                        renderer.gameObject.GetComponent<TemporaryLayerReplacement>();

                    if (layerReplacement == null) {
                        layerReplacement = renderer.gameObject.AddComponent<TemporaryLayerReplacement>();
                        layerReplacement.setLayer(LayerMasks.ID_PREVIEWRENDERER);
                    }
                }

                // isFirst turns true once bounds holds a real box; the first box replaces the
                // default zero box so the origin is not pulled into the bounds.
                if (!isFirst) {
                    bounds = renderer.bounds;
                    isFirst = true;
                }
                else
                    bounds.Encapsulate(renderer.bounds);
            }

            // Switched off only for the render; the restore loop below turns them back on.
            foreach (MaterialReplacementManager materialReplacementManager in
                go.GetComponentsInChildren<MaterialReplacementManager>())
                materialReplacementManager.enabled = false;
        }

        float shadowDistance = QualitySettings.shadowDistance;

        // Radius of the sphere around the bounds box, half its diagonal.
        var radius = bounds.size.magnitude / 2f;
        // Horizontal field of view derived from the vertical one and the aspect ratio; taking the
        // smaller of the two fits the sphere to the narrower axis. Example: 60° vertical at aspect
        // 1 gives 60°, so the distance is r / sin 30° = 2r.
        var orthographicFov = 2f * Mathf.Atan(Mathf.Tan(screenshotCamera.fieldOfView * Mathf.Deg2Rad / 2f) *
                                              screenshotCamera.aspect) * Mathf.Rad2Deg;
        var fov = Mathf.Min(screenshotCamera.fieldOfView, orthographicFov);
        var perspectiveDistance = radius / Mathf.Sin(fov * Mathf.Deg2Rad / 2f);
        screenshotCamera.transform.position = bounds.center;

        // Orthographic cameras back off just past the sphere and size the view to the radius;
        // perspective ones back off to the fitted distance.
        if (screenshotCamera.orthographic) {
            this.screenshotCamera.transform.position -= (radius + 1f) * this.screenshotCamera.transform.forward;
            this.screenshotCamera.orthographicSize = radius;
        }
        else {
            this.screenshotCamera.transform.position -= perspectiveDistance * this.screenshotCamera.transform.forward;
            // Example: bounds diagonal 10 gives r = 5 and distance 10, so far = 10 + 10 + 10 = 30
            // and near = ceil(4.5) = 5, the sphere's front edge.
            this.screenshotCamera.farClipPlane = perspectiveDistance + bounds.size.magnitude + 10f;
            this.screenshotCamera.nearClipPlane = Mathf.CeilToInt(this.screenshotCamera.farClipPlane * 0.15f);
        }

        Color ambientLight = RenderSettings.ambientLight;
        RenderSettings.ambientLight = ScriptableSingleton<AssetManager>.Instance.defaultAmbientColor;

        // Shadow distance raised far beyond the far plane so shadows cover the whole view; the old
        // value is restored at the end.
        QualitySettings.shadowDistance = this.screenshotCamera.farClipPlane * 10f;

        // Renders at twice the size and scales down afterwards for smoother edges.
        int scale = 2;
        var renderTexture = new RenderTexture(width * scale, height * scale, 24);
        screenshotCamera.targetTexture = renderTexture;
        var screenmotTexture = new Texture2D(width * scale, height * scale, TextureFormat.ARGB32, true);
        screenshotCamera.Render();
        // ReadPixels copies from RenderTexture.active, so this must be set after Render and
        // cleared once the copy is done.
        RenderTexture.active = renderTexture;
        screenmotTexture.ReadPixels(new Rect(0, 0, width * scale, height * scale), 0, 0);
        screenshotCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(renderTexture);


        Color32[] pixels = screenmotTexture.GetPixels32();
        int originalWidth = screenmotTexture.width;
        int originalHeight = screenmotTexture.height;
        screenmotTexture = null;
        // Lanczos downscale of the double-size buffer, originalWidth pixels wide, to width ×
        // height.
        pixels = ScaleUnityTexture.ScaleLanczos(pixels, originalWidth, width, height);

        screenmotTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        screenmotTexture.SetPixels32(pixels);

        // Undoes the per-object changes made before rendering, on the same objects.
        foreach (GameObject go in gameObjects) {
            foreach (MaterialReplacementManager materialReplacementManager in
                go.GetComponentsInChildren<MaterialReplacementManager>())
                materialReplacementManager.enabled = true;

            foreach (TemporaryLayerReplacement layerReplacement in
                go.GetComponentsInChildren<TemporaryLayerReplacement>())
                layerReplacement.Kill();
        }

        QualitySettings.shadowDistance = shadowDistance;
        RenderSettings.ambientLight = ambientLight;

        return screenmotTexture;
    }

    /// <summary>
    /// Transform.IsChildOf is also true for the object itself, hence the self check. An object
    /// below another listed object is skipped because moving the parent already carries it, so it
    /// is never moved twice.
    /// </summary>
    private void moveObjects(GameObject[] gameObjects, Vector3 translation) {
        foreach (GameObject go in gameObjects) {
            bool shouldMove = true;
            foreach (GameObject possibleParent in gameObjects) {
                if (go == possibleParent)
                    continue;

                if (go.transform.IsChildOf(possibleParent.transform)) {
                    shouldMove = false;
                    break;
                }
            }

            if (!shouldMove)
                continue;

            go.transform.position += translation;
        }
    }

    /// <summary>
    /// Same parent filter as moveObjects, so nested listed objects are rotated once, through their
    /// topmost listed ancestor.
    /// </summary>
    private void rotateObjects(GameObject[] gameObjects, Vector3 point, Vector3 axis, float angle) {
        foreach (GameObject go in gameObjects) {
            bool shouldRotate = true;
            foreach (GameObject possibleParent in gameObjects) {
                if (go == possibleParent)
                    continue;

                if (go.transform.IsChildOf(possibleParent.transform)) {
                    shouldRotate = false;
                    break;
                }
            }

            if (!shouldRotate)
                continue;

            go.transform.RotateAround(point, axis, angle);
        }
    }
}
