using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Removes objects the player bulldozed: one after the other, a few per frame, so that large selections go
/// down with a visible (and audible) chain instead of all at once.
/// </summary>
public class DestructManager : MonoBehaviour
{
    /// <summary>
    /// For example, 10 queued objects at 4 per frame take 3 frames.
    /// </summary>
    public int objectsPerFrame = 4;

    public static DestructManager Instance { get; private set; }

    private readonly Queue<SerializedMonoBehaviour> queue = new Queue<SerializedMonoBehaviour>();
    private Coroutine destructCoroutine;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Destructs the objects in the given order.
    /// </summary>
    public void destruct(SerializedMonoBehaviour[] objects)
    {
        foreach (SerializedMonoBehaviour obj in objects)
        {
            queue.Enqueue(obj);
        }

        // Only one coroutine drains the queue. Objects added while it runs join the same queue in
        // order.
        if (destructCoroutine == null)
        {
            destructCoroutine = StartCoroutine(destructQueued());
        }
    }

    private IEnumerator destructQueued()
    {
        while (queue.Count > 0)
        {
            for (int i = 0; i < objectsPerFrame && queue.Count > 0; i++)
            {
                // Objects that aren't BuildableObjects, or that the player may not destroy, are
                // dropped. They still count towards objectsPerFrame.
                BuildableObject buildableObject = queue.Dequeue() as BuildableObject;
                if (buildableObject != null && buildableObject.canBeDestroyedByPlayer())
                {
                    buildableObject.destruct();
                }
            }

            yield return null;
        }

        // Cleared so that the next destruct() call starts a new coroutine.
        destructCoroutine = null;
    }
}
