/*
 * Merges static meshes into spatial groups with Unity static batching, and waits until additions
 * stop before doing any work. Callers pass root objects to addToBatchQueue, and each call stops
 * any pending loop. Update then starts batchLoop again, which waits ten unscaled seconds, sorts
 * every queued object's MeshFilters into 20-unit grid cells and rebatches one dirty cell per
 * frame. The queueing and scheduling methods return early while Global.USE_RUNTIME_BATCHER is off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RuntimeBatcher : MonoBehaviour
{
    private const int waitTimeBeforeRebatching = 10;
    private const int batchGridSize = 20;
    
    private static RuntimeBatcher __instance;

    private Coroutine batchLoopCoroutine;
    private Dictionary<int, BatchEntry> batchGrid = new Dictionary<int, BatchEntry>();
    private List<BatchEntry> needRebatching = new List<BatchEntry>();
    private List<GameObject> batchingQueue = new List<GameObject>();
    private float debugLastRebatchTriggerTime;

    public static RuntimeBatcher Instance
    {
        get
        {
            // Unity's boolean check on a destroyed object is false, so a new instance is made from
            // the AssetManager prefab whenever the old one is gone.
            if (!__instance)
            {
                __instance = Instantiate(ScriptableSingleton<AssetManager>.Instance.runtimeBatcherGO);
                __instance.transform.parent = GameController.Instance.park.transform;
            }

            return __instance;
        }
    }

    private void Update()
    {
        if (!Global.USE_RUNTIME_BATCHER) return;

        // Only one loop runs at a time. A loop stopped by startRebatchCoroutine is restarted here
        // on the next frame with a fresh wait.
        if (batchLoopCoroutine == null && batchingQueue.Count > 0)
        {
            batchLoopCoroutine = StartCoroutine(batchLoop());
        }
    }

    public void startRebatchTimer()
    {
        if (!Global.USE_RUNTIME_BATCHER) return;

        startRebatchCoroutine();
    }
    
    /// <summary>
    /// Stops the pending loop and clears its handle without starting anything; Update then starts a
    /// new loop, which restarts the ten-second wait. Cells already in needRebatching stay queued
    /// for that next loop.
    /// </summary>
    private void startRebatchCoroutine()
    {
        if (batchLoopCoroutine != null)
        {
            StopCoroutine(batchLoopCoroutine);
            batchLoopCoroutine = null;
        }
    }
    
    private IEnumerator batchLoop()
    {
        debugLastRebatchTriggerTime = Time.realtimeSinceStartup;
        // Each addToBatchQueue call during this wait stops the coroutine, so batching begins only
        // after ten seconds with no additions.
        yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(waitTimeBeforeRebatching));

        while (batchingQueue.Count > 0)
        {
            GameObject toAdd = batchingQueue[0];
            batchingQueue.RemoveAt(0);
            sortIntoGrid(toAdd);
        }
        
        // Handling one cell per frame spreads the cost of StaticBatchingUtility.Combine. If the
        // loop is stopped here, the unprocessed cells remain queued.
        while (needRebatching.Count > 0)
        {
            BatchEntry batchEntry = needRebatching[0];
            needRebatching.RemoveAt(0);
            rebatch(batchEntry);
            yield return new WaitForEndOfFrame();
        }

        batchLoopCoroutine = null;
    }

    public void addToBatchQueue(GameObject batchedObject)
    {
        if (!Global.USE_RUNTIME_BATCHER) return;

        if (!batchingQueue.Contains(batchedObject)) batchingQueue.Add(batchedObject);
        startRebatchTimer();
    }

    public void sortIntoGrid(GameObject batchedObjectRoot)
    {
        if (!batchedObjectRoot) return;

        MeshFilter[] meshFilters = batchedObjectRoot.GetComponentsInChildren<MeshFilter>();

        for(int i = 0; i < meshFilters.Length; i++)
        {
            GameObject go = meshFilters[i].gameObject;

            // Each mesh goes into the cell of its own world position, so the children of one root
            // can land in several cells.
            int index = getBatchGridIndex(go.transform.position);

            if (!batchGrid.ContainsKey(index))
            {
                BatchEntry b = new BatchEntry();
                b.root = new GameObject("Batch " + index);
                b.root.transform.parent = transform;
                b.gridIndex = index;
                batchGrid.Add(index, b);
            }
            batchGrid[index].add(go);
            if (!needRebatching.Contains(batchGrid[index])) needRebatching.Add(batchGrid[index]);
        }

    }

    private void rebatch(BatchEntry batchEntry)
    {
        // Walking backwards keeps RemoveAt from skipping entries. Unity's null check drops objects
        // destroyed since they were added.
        for (int i = batchEntry.gameObjects.Count - 1; i >= 0; i--)
        {
            if (!batchEntry.gameObjects[i])
            {
                batchEntry.gameObjects.RemoveAt(i);
            }
        }

        StaticBatchingUtility.Combine(batchEntry.gameObjects.ToArray(), batchEntry.root);
    }

    /// <summary>
    /// Packs 20-unit cells into one integer: the x cell, plus the y cell times the x cell count,
    /// plus the z cell times both counts. Example: park xSize 50 and ySize 30 give 3 and 2 cells,
    /// and position (45, 5, 30) gives 2 + 0*3 + 1*3*2 = 8.
    /// </summary>
    public int getBatchGridIndex(Vector3 position)
    {
        int xSize = Mathf.CeilToInt((float) GameController.Instance.park.xSize / batchGridSize);
        int ySize = Mathf.CeilToInt((float) GameController.Instance.park.ySize / batchGridSize);

        return Mathf.FloorToInt(position.x / batchGridSize) + Mathf.FloorToInt(position.y / batchGridSize) * xSize +
               Mathf.FloorToInt(position.z / batchGridSize) * xSize * ySize;
    }

    private class BatchEntry
    {
        public List<GameObject> gameObjects = new List<GameObject>();
        public GameObject root;
        public int gridIndex;

        public void add(GameObject go)
        {
            // A non-static object is dropped silently, but sortIntoGrid still marks its cell for
            // rebatching.
            if (!go.isStatic) return;
            if (gameObjects.Contains(go)) return;

            gameObjects.Add(go);
        }
    }

    public virtual void drawDebugUI()
    {
        GUILayout.Label("RuntimeBatcher");
        GUILayout.Label("Batching queue length: " + batchingQueue.Count);
        if (batchLoopCoroutine != null)
        {
            // The countdown runs from the last loop start, so it can go below zero while cells are
            // being rebatched after the wait.
            GUILayout.Label("Next rebatch in " + TextUtility.formatTime(waitTimeBeforeRebatching - Mathf.FloorToInt(Time.realtimeSinceStartup - debugLastRebatchTriggerTime)));
        }

        if (!Global.USE_RUNTIME_BATCHER)
        {
            GUILayout.Label("RuntimeBatcher disabled");
            if (GUILayout.Button("Trigger rebatching"))
            {
                startRebatchCoroutine();
            }
        }
    }
}
