/*
 * Renders prefabs one at a time to a 256-pixel texture with a dedicated camera, hands each result
 * to a callback, and caches textures by the prefab's reference name. render() first tries the
 * cache; otherwise it queues the request and activates the object so Update runs. Update drains
 * the queue with at most one real render per frame while cache hits resolve at once, and
 * deactivates the object when the queue is empty. executeRender places an instance in front of the
 * camera, fits the camera to its bounds, renders with temporarily changed lighting and shadows,
 * and copies the result into a Texture2D.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///  Render a 3D object to a texture. Manages multiple render requests.
/// Also caches render results so they can be use again as thumbnails in the build menu.
/// </summary>
public class PreviewRenderer : MonoBehaviour {

    private static PreviewRenderer _instance;

    public Camera previewRendererCamera;

    private const int textureSize = 256;

    public delegate void OnRendered(GameObject gameObject, Texture preview);
    private Queue<RenderQueueEntry> renderQueue = new Queue<RenderQueueEntry>();
    /// <summary>
    /// Keyed by reference name ignoring case; prefabs without a SerializedMonoBehaviour have no
    /// name and are never cached.
    /// </summary>
    private Dictionary<string, Texture> cache = new Dictionary<string, Texture>(System.StringComparer.OrdinalIgnoreCase);

    public static PreviewRenderer Instance {
        get {
            // Created on first access from the AssetManager prefab and cleared in OnDestroy, so
            // the next access after destruction creates a new one.
            if (PreviewRenderer._instance == null) {
                PreviewRenderer._instance = UnityEngine.Object.Instantiate<PreviewRenderer>(ScriptableSingleton<AssetManager>.Instance.previewRendererGO);
            }
            return PreviewRenderer._instance;
        }
    }

    private void Awake()
    {
        // move this object offscreen and disable it by default
        this.transform.position = new Vector3(-100, -100, -100);
        // Stays inactive until a request is queued, so Update does not run while idle.
        base.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        PreviewRenderer._instance = null;
    }

    // Update is called once per frame
    void Update () {
        if(!this.isDone()) {
            bool renderNext = true;
            // executeRender returns true only for a cache hit, so the loop keeps going through
            // cache hits but stops after the first real render, leaving the rest for later frames.
            while(renderNext) {
                RenderQueueEntry renderQueueEntry = this.renderQueue.Dequeue();
                renderNext = this.executeRender(renderQueueEntry);
                // Also stops when the queue empties, since Dequeue on an empty queue throws.
                renderNext &= !this.isDone();
            }
        }
        else {
            // Deactivating stops Update until render() queues something again.
            this.gameObject.SetActive(false);
        }
    }

    /**
     * Is the preview renderer done rendering?
     */
    public bool isDone() {
        return this.renderQueue.Count <= 0;
    }

    public void render(GameObject itemPrefab, OnRendered onRenderedHandler) {
        // Defaults to using the cache and no downscaling.
        this.render(itemPrefab, onRenderedHandler, true, 0);
    }

    public void render(GameObject itemPrefab, OnRendered onRenderedHandler, bool cache) {
        this.render(itemPrefab, onRenderedHandler, cache, 0);
    }

    public void render(GameObject itemPrefab, OnRendered onRenderedHandler, bool cache, float downscaleBelowSize) {
        RenderQueueEntry renderQueueEntry = new RenderQueueEntry();
        renderQueueEntry.itemPrefab = itemPrefab;
        renderQueueEntry.onRenderedHandler = onRenderedHandler;
        renderQueueEntry.cache = cache;
        renderQueueEntry.downscaleBelowSize = downscaleBelowSize;
        
        this.render(renderQueueEntry);
    }

    public void render(RenderQueueEntry renderQueueEntry) {
        // Cache hits call the handler synchronously; only misses are queued.
        if(!this.returnResultFromCacheIfPossible(renderQueueEntry)) {
            this.renderQueue.Enqueue(renderQueueEntry);
            this.gameObject.SetActive(true);
        }
    }

    public Texture fetchFromCache(GameObject itemPrefab) {
        string cacheName = this.getCacheName(itemPrefab);
        // Returns null for uncached prefabs and for those without a cache name.
        if (cacheName != null && this.cache.ContainsKey(cacheName)) {
            return this.cache[cacheName];
        }

        return null;
    }

    /**
     * Get the name used in preview render cache
     */
    public string getCacheName(GameObject itemPrefab) {
        string cacheName = null;
        // Searches children, including inactive ones, and uses the first SerializedMonoBehaviour
        // found.
        var serializedMonoBehaviour = itemPrefab.GetComponentInChildren<SerializedMonoBehaviour>(true);
        if(serializedMonoBehaviour != null) {
            cacheName = serializedMonoBehaviour.getReferenceName();
        }
        return cacheName;
    }

    private bool returnResultFromCacheIfPossible(RenderQueueEntry renderQueueEntry) {
        // Checked when a request arrives and again when it is dequeued, so a render for the same
        // name that finished in between is reused.
        if (renderQueueEntry.cache) {
            Texture texture = this.fetchFromCache(renderQueueEntry.itemPrefab);
            if (texture != null) {
                renderQueueEntry.onRenderedHandler(renderQueueEntry.itemPrefab, texture);

                // A manually prepared instance belongs to the request and is destroyed once
                // served.
                if (renderQueueEntry.isManuallyPreparedInstance) {
                    UnityEngine.Object.Destroy(renderQueueEntry.itemPrefab);
                }

                return true;
            }
        }

        return false;
    }

    /**
     * Actually start rendering a specific item to a texture
     */
    private bool executeRender(RenderQueueEntry renderQueueEntry) {
        // Requests queued before an identical one finished are served from the cache here.
        if(this.returnResultFromCacheIfPossible(renderQueueEntry)) {
            return true;
        }

        GameObject itemInstance = renderQueueEntry.itemPrefab;
        // A prefab is cloned; a manually prepared instance is used directly and destroyed below.
        if (!renderQueueEntry.isManuallyPreparedInstance) {
            itemInstance = UnityEngine.Object.Instantiate<GameObject>(renderQueueEntry.itemPrefab);
        }
        itemInstance.transform.parent = this.transform;
        // Places the item 15 units along the renderer object's local z, with its forward set to
        // world -z.
        itemInstance.transform.localPosition = new Vector3(0f, 0f, 15.0f);
        itemInstance.transform.forward = -Vector3.forward;

        // enable preview mode (monobehaviours can use this flag to do stuff only in preview mode)
        foreach (SerializedMonoBehaviour serializedMonoBehaviour in itemInstance.GetComponentsInChildren<SerializedMonoBehaviour>(true)) {
            serializedMonoBehaviour.dontSerialize = true;
            serializedMonoBehaviour.isPreview = true;
        }

        // check for preview render callback
        foreach (IOnPreviewRendered onPreviewRendered in itemInstance.GetComponentsInChildren(typeof(IOnPreviewRendered), true)) {
            onPreviewRendered.onPreviewRendered();
        }
        
        foreach (Transform transform in itemInstance.GetComponentsInChildren<Transform>(true)) {
			// Moves the whole hierarchy onto the preview layer, except objects on the terrain
			// clips layer, which keep theirs.
			if(transform.gameObject.layer != LayerMasks.ID_TERRAINCLIPS) transform.gameObject.layer = LayerMasks.ID_PREVIEWRENDERER;
        }
        itemInstance.SetActive(true);

        // apply custom colors
        foreach (CustomColorsAbstract customColors in itemInstance.GetComponentsInChildren<CustomColorsAbstract>(true)) {
            customColors.apply();
        }

        // A temporary 256 by 256 target with a 24-bit depth buffer, released after its pixels are
        // read.
        RenderTexture previousRenderTexture = RenderTexture.GetTemporary(PreviewRenderer.textureSize, PreviewRenderer.textureSize, 24);
        this.previewRendererCamera.targetTexture = previousRenderTexture;

        // Starting from a zero-size box at the item's pivot, the bounds always include the pivot;
        // only active mesh and skinned mesh renderers widen them.
        Bounds bounds = new Bounds(itemInstance.transform.position, Vector3.zero);
        foreach (Renderer renderer in itemInstance.GetComponentsInChildren<Renderer>()) {
            if (!renderer.gameObject.activeInHierarchy || !(renderer is MeshRenderer || renderer is SkinnedMeshRenderer)) {
                continue;
            }

            bounds.Encapsulate(renderer.bounds);
        }

        float originalShadowDistance = QualitySettings.shadowDistance;

        // Adjust the size.
        float distance = bounds.size.magnitude / 2;
        // distance is half the bounds diagonal, the radius of a sphere around them. When the
        // larger of the x and y extents is below downscaleBelowSize, distance grows so the item
        // appears smaller: extent 0.5 under 2 gives scale 0.75 and multiplies distance by 1.5625.
        float smallestSide = Mathf.Max(bounds.extents.x, bounds.extents.y);
        if (smallestSide < renderQueueEntry.downscaleBelowSize) {
            float scale = 1.0f - smallestSide / renderQueueEntry.downscaleBelowSize;
            distance *= 1.0f + scale * scale;
        }

        // Derives the horizontal field of view from the vertical one and the aspect, then fits
        // against the narrower of the two so the item fits both ways.
        float horizontalFieldOfView = 2.0f * Mathf.Atan(Mathf.Tan(this.previewRendererCamera.fieldOfView * Mathf.Deg2Rad / 2) * this.previewRendererCamera.aspect) * Mathf.Rad2Deg;
        float frustumHeight = Mathf.Min(this.previewRendererCamera.fieldOfView, horizontalFieldOfView);
        // Distance at which the bounding sphere touches the frustum edges: radius 1 with a 60
        // degree angle gives 1 / sin 30° = 2.
        float zDist = distance / Mathf.Sin(frustumHeight * Mathf.Deg2Rad / 2);

        this.previewRendererCamera.transform.position = bounds.center;
        // Orthographic cameras back off by the radius plus 1 and use the radius as half the view
        // height.
        if (this.previewRendererCamera.orthographic) {
            this.previewRendererCamera.transform.position -= (distance + 1) * this.previewRendererCamera.transform.forward;
            this.previewRendererCamera.orthographicSize = distance;
        } else {
            this.previewRendererCamera.transform.position -= zDist * this.previewRendererCamera.transform.forward;
            this.previewRendererCamera.farClipPlane = zDist + bounds.size.magnitude + 10;
            // Puts the near plane at 0.2 times the distance and the far plane past the item's far
            // side plus 10, so the whole item falls between them.
            this.previewRendererCamera.nearClipPlane = zDist / 2*.4f;
        }

        // HACK magic
        var ambientColor = RenderSettings.ambientLight;
        // Ambient light and shadow distance are global settings, so both are saved before this
        // render and restored after it.
        RenderSettings.ambientLight = ScriptableSingleton<AssetManager>.Instance.defaultAmbientColor;
        
        // A shadow distance of ten times the far plane keeps shadows across the whole item.
        QualitySettings.shadowDistance = this.previewRendererCamera.farClipPlane * 10;
        this.previewRendererCamera.Render();

        // Unity defers Destroy to the end of the frame, and the render above has already
        // completed.
        UnityEngine.Object.Destroy(itemInstance);

        // ReadPixels copies from the active render texture, so the temporary target is made active
        // first.
        RenderTexture.active = previousRenderTexture;
        Texture2D thumbnail = new Texture2D(previousRenderTexture.width, previousRenderTexture.height, TextureFormat.ARGB32, false);
        thumbnail.ReadPixels(new Rect(0, 0, previousRenderTexture.width, previousRenderTexture.height), 0, 0);
        thumbnail.Apply();
        RenderTexture.ReleaseTemporary(previousRenderTexture);

        QualitySettings.shadowDistance = originalShadowDistance;
        RenderSettings.ambientLight = ambientColor;

        string cacheName = this.getCacheName(renderQueueEntry.itemPrefab);
        if(cacheName != null) {
            // Overwrites any earlier texture stored under the same name.
            this.cache[cacheName] = thumbnail;
        }
        
        renderQueueEntry.onRenderedHandler(renderQueueEntry.itemPrefab, thumbnail);

        // False tells Update that a real render happened and the rest of the queue waits for the
        // next frame.
        return false;
    }
}
