/*
 * Process-wide lazy singleton that maps each Transform to the caches wrapping it, so a read on one
 * can refresh the others. It also keeps a separate list that synchronize walks to re-read each
 * valid cache. cleanup drops the instance; the next Instance access builds an empty one.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachedTransformSynchronizer
{
    public static CachedTransformSynchronizer __instance;

    private List<CachedTransform> cachedTransforms = new List<CachedTransform>();
    private Dictionary<Transform, List<CachedTransform>> transformCachedTransformsAssoc =
        new Dictionary<Transform, List<CachedTransform>>();
    /// <summary>
    /// Shared list returned by getCachedTransforms for unknown transforms; callers get this same
    /// instance every time.
    /// </summary>
    private List<CachedTransform> emptyResult = new List<CachedTransform>();

    public static CachedTransformSynchronizer Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new CachedTransformSynchronizer();
            }

            return __instance;
        }
    }

    public static void cleanup()
    {
        __instance = null;
    }

    public void addAssoc(Transform transform, CachedTransform cachedTransform)
    {
        List<CachedTransform> cachedTransforms = null;
        if (!transformCachedTransformsAssoc.TryGetValue(transform, out cachedTransforms))
        {
            cachedTransforms = new List<CachedTransform>(1);
            transformCachedTransformsAssoc.Add(transform, cachedTransforms);
        }
        cachedTransforms.Add(cachedTransform);
    }
    public void removeAssoc(Transform transform, CachedTransform cachedTransform)
    {
        List<CachedTransform> cachedTransforms = null;
        if (transformCachedTransformsAssoc.TryGetValue(transform, out cachedTransforms))
        {
            // A missing transform or cache is ignored; the emptied list stays in the map.
            cachedTransforms.Remove(cachedTransform);
        }
    }
    public List<CachedTransform> getCachedTransforms(Transform transform)
    {
        List<CachedTransform> cachedTransforms = emptyResult;
        if (!transformCachedTransformsAssoc.TryGetValue(transform, out cachedTransforms))
        {
            cachedTransforms = emptyResult;
        }
        return cachedTransforms;
    }

    public void add(CachedTransform cachedTransform)
    {
        this.cachedTransforms.Add(cachedTransform);
    }

    public void synchronize()
    {
        // Walking backwards lets RemoveAt drop killed or destroyed entries without skipping the
        // next one.
        for (int i = this.cachedTransforms.Count - 1; i >= 0; i--)
        {
            var cachedTransform = this.cachedTransforms[i];
            if (!cachedTransform.isValid())
            {
                this.cachedTransforms.RemoveAt(i);
                continue;
            }

            // Values are reloaded only for caches whose transform the engine flagged as changed.
            cachedTransform.syncRead();
        }
    }
}
