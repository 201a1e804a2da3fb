using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of game object instances made from a prefab (a GameObject or one of its components), so that objects that come
/// and go often are reused instead of instantiated and destroyed.
/// CreatePool() opens a pool for a prefab; Spawn() hands out an instance of it (a pooled one if there is one, else a new
/// one); Recycle() deactivates an instance and gives it back to its pool, or destroys it if it came from no pool.
/// </summary>
public static class ObjectPoolExtensions
{
    // inactive instances of each pooled prefab, ready to be handed out
    // (keyed by reference: destroyed objects all equal null by Unity's rule)
    private static readonly Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);

    // the prefab each handed out instance of a pool came from
    private static readonly Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);

    private static int spawnCount;

    private static Transform poolRoot;

    public static void CreatePool<T>(this T prefab) where T : Object
    {
        GameObject prefabGO = getGameObject(prefab);
        // Calling this again for the same prefab keeps the existing pool.
        if (prefabGO != null && !pooledObjects.ContainsKey(prefabGO))
        {
            pooledObjects.Add(prefabGO, new List<GameObject>());
        }
    }

    public static T Spawn<T>(this T prefab) where T : Object
    {
        GameObject prefabGO = getGameObject(prefab);
        if (prefabGO == null)
        {
            return null;
        }
        return spawn(prefab, prefabGO, null, prefabGO.transform.position, prefabGO.transform.rotation);
    }

    public static T Spawn<T>(this T prefab, Vector3 position) where T : Object
    {
        GameObject prefabGO = getGameObject(prefab);
        if (prefabGO == null)
        {
            return null;
        }
        return spawn(prefab, prefabGO, null, position, prefabGO.transform.rotation);
    }

    /// <summary>
    /// An instance as child of parent, at the world position.
    /// </summary>
    public static T Spawn<T>(this T prefab, Transform parent, Vector3 position) where T : Object
    {
        GameObject prefabGO = getGameObject(prefab);
        if (prefabGO == null)
        {
            return null;
        }
        return spawn(prefab, prefabGO, parent, position, prefabGO.transform.rotation);
    }

    public static void Recycle<T>(this T obj) where T : Object
    {
        GameObject instance = getGameObject(obj);
        if (instance == null)
        {
            return;
        }

        GameObject prefabGO;
        List<GameObject> pool;
        // Only instances handed out from a pool that still exists go back to a pool. Plain
        // instances from Instantiate were never recorded and are destroyed.
        if (spawnedObjects.TryGetValue(instance, out prefabGO) && pooledObjects.TryGetValue(prefabGO, out pool))
        {
            spawnedObjects.Remove(instance);
            // The pool root survives scene loads, so pooled instances are not destroyed along with
            // a scene.
            instance.transform.SetParent(getPoolRoot(), false);
            instance.SetActive(false);
            pool.Add(instance);
        }
        else
        {
            spawnedObjects.Remove(instance);
            Object.Destroy(instance);
        }
    }

    private static T spawn<T>(T prefab, GameObject prefabGO, Transform parent, Vector3 position, Quaternion rotation) where T : Object
    {
        List<GameObject> pool;
        if (!pooledObjects.TryGetValue(prefabGO, out pool))
        {
            // no pool for this prefab: a plain instance
            return Object.Instantiate(prefab, position, rotation, parent);
        }

        GameObject instance = null;
        while (instance == null && pool.Count > 0)
        {
            // instances destroyed with a parent they were spawned under are gone
            instance = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
        }

        T result;
        if (instance != null)
        {
            instance.transform.SetParent(parent, false);
            // A previous user may have rescaled the instance, so this restores the prefab's scale.
            instance.transform.localScale = prefabGO.transform.localScale;
            instance.transform.position = position;
            instance.transform.rotation = rotation;
            instance.SetActive(true);
            // For a component prefab, the same component type is fetched from the instance.
            result = prefab is GameObject ? instance as T : instance.GetComponent(prefab.GetType()) as T;
        }
        else
        {
            result = Object.Instantiate(prefab, position, rotation, parent);
            instance = getGameObject(result);
        }

        // forget instances that were destroyed instead of recycled
        if (++spawnCount % 256 == 0)
        {
            // This runs on every 256th spawn. Past int.MaxValue the count wraps to int.MinValue,
            // which is itself a multiple of 256, so the rhythm holds.
            removeDestroyedSpawnedObjects();
        }
        // The indexer overwrites, so an instance handed out again is mapped to its prefab anew.
        spawnedObjects[instance] = prefabGO;
        return result;
    }

    /// <summary>
    /// Returns null for anything that is neither a GameObject nor a Component. Spawn then returns
    /// null, and CreatePool does nothing.
    /// </summary>
    private static GameObject getGameObject(Object obj)
    {
        GameObject gameObject = obj as GameObject;
        if (gameObject != null)
        {
            return gameObject;
        }
        Component component = obj as Component;
        return component != null ? component.gameObject : null;
    }

    private static Transform getPoolRoot()
    {
        if (poolRoot == null)
        {
            GameObject poolRootGO = new GameObject("ObjectPool");
            Object.DontDestroyOnLoad(poolRootGO);
            poolRoot = poolRootGO.transform;
        }
        return poolRoot;
    }

    /// <summary>
    /// Keys are collected first because removing from a Dictionary while enumerating its keys
    /// throws. Destroyed objects compare equal to null under Unity's rule, but they are still
    /// removed by reference.
    /// </summary>
    private static void removeDestroyedSpawnedObjects()
    {
        List<GameObject> destroyed = new List<GameObject>();
        foreach (GameObject instance in spawnedObjects.Keys)
        {
            if (instance == null)
            {
                destroyed.Add(instance);
            }
        }
        foreach (GameObject instance in destroyed)
        {
            spawnedObjects.Remove(instance);
        }
    }
}
