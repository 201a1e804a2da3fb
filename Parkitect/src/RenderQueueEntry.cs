/*
 * A queued preview render request holding the prefab, completion callback, caching flag and
 * downscale options.
 */
using UnityEngine;

public struct RenderQueueEntry
{
	public GameObject itemPrefab;

	public PreviewRenderer.OnRendered onRenderedHandler;

	public bool cache;

	public float downscaleBelowSize;

	public bool isManuallyPreparedInstance;
}
