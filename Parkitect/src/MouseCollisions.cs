/*
 * Park-wide registry used to find which buildable object the mouse points at. Colliders of static
 * objects sit in an octree spanning the park and are looked up by the world bounds stored when
 * they were inserted. Colliders of moving objects sit in a list that every query scans.
 * addColliders builds pooled colliders from an object's meshes and records them on the object, so
 * removeColliders can return them to the pool. Queries gather octree candidates first, then check
 * the dynamic list, dropping any collider whose game object has been destroyed along the way.
 */
using System.Collections.Generic;
using UnityEngine;

public class MouseCollisions
{
    private static MouseCollisions __instance;
    public Octree<MouseCollider> octree;
    private readonly ObjectPool<MouseCollider> mouseCollidersPool = new ObjectPool<MouseCollider>(500);
    private readonly List<MouseCollider> dynamicColliders = new List<MouseCollider>();
    private readonly List<MouseCollider> queryList = new List<MouseCollider>(20);
    /// <summary>
    /// Reused by every addColliders call; each call refills it with that object's mesh filters.
    /// </summary>
    private List<MeshFilter> resultListMeshFilter = new List<MeshFilter>();

    private MouseCollisions()
    {
        var bounds = new Vector3(GameController.Instance.park.xSize, GameController.Instance.park.ySize, GameController.Instance.park.zSize);
        // The root box is centred at half the park size, so it spans from the origin to the far
        // corner of the park.
        octree = new Octree<MouseCollider>(new Bounds(bounds / 2, bounds), 8, .5f);
    }

    public static MouseCollisions Instance
    {
        get
        {
            if (null == __instance)
            {
                __instance = new MouseCollisions();
            }
            return __instance;
        }
    }

    public static void cleanup()
    {
        if (__instance != null)
        {
            // Clearing the singleton makes the next Instance build a fresh octree from the park
            // size at that time.
            __instance.doCleanup();
        }
    }

    public void updateCollider(MouseCollider mouseCollider)
    {
        // Dynamic colliders need no update, since every query tests them at their current
        // transform. A static one is reinserted with fresh bounds only if its removal under the
        // old bounds succeeded.
        if (mouseCollider.isStatic && removeColliderFromStructure(mouseCollider))
        {
            addColliderToStructure(mouseCollider);
        }
    }

    public void addColliders(BuildableObject buildableObject)
    {
        addColliders(buildableObject, buildableObject.gameObject, false);
    }

    /// <summary>
    /// With addition false, the object's existing colliders are discarded first, so the call
    /// replaces them; with true, the new ones are appended.
    /// </summary>
    public void addColliders(BuildableObject buildableObject, GameObject gameObject, bool addition = true)
    {
        if (!addition)
        {
            removeColliders(buildableObject);
        }
        // Includes inactive children, so hidden parts still get colliders.
        gameObject.transform.GetComponentsInChildren(true, resultListMeshFilter);
        foreach(MeshFilter meshFilter in resultListMeshFilter) {
            SerializedMonoBehaviour parentComponent = meshFilter.GetComponentInParent<SerializedMonoBehaviour>();
            // Skips meshes that sit under a different buildable object, item or person nested
            // inside this object.
            if ((parentComponent != buildableObject) && ((parentComponent is BuildableObject) || (parentComponent is Item) || (parentComponent is Person))) {
                continue;
            }
            if (meshFilter.sharedMesh != null)
            {
                addCollider(buildableObject, meshFilter);
            }
        }
    }

    public void addCollider(BuildableObject buildableObject, MeshFilter meshFilter)
    {
        addCollider(buildableObject, meshFilter.gameObject, meshFilter.sharedMesh);
    }

    public void addCollider(BuildableObject buildableObject, GameObject gameObject, Mesh mesh)
    {
        // A buildable object that no longer exists gets no collider.
        if (!SerializedMonoBehaviour.exists(buildableObject))
        {
            return;
        }
        MouseCollider mouseCollider = mouseCollidersPool.spawn();
        mouseCollider.buildableObject = buildableObject;
        mouseCollider.gameObject = gameObject;
        // The object's isStatic flag decides whether the collider goes into the octree or into the
        // dynamic list.
        mouseCollider.setMesh(mesh, buildableObject.isStatic, buildableObject.mouseColliderMargin);
        if (buildableObject.mouseColliders == null)
        {
            buildableObject.mouseColliders = new List<MouseCollider>();
        }
        buildableObject.mouseColliders.Add(mouseCollider);
        addColliderToStructure(mouseCollider);
    }

    public void removeColliders(BuildableObject buildableObject)
    {
        if (GameController.Instance.isQuittingGame)
            return;

        if (buildableObject.mouseColliders == null)
        {
            return;
        }
        foreach (MouseCollider mouseCollider in buildableObject.mouseColliders)
        {
            removeColliderFromStructure(mouseCollider);
            mouseCollider.recycle();
            mouseCollidersPool.recycle(mouseCollider);
        }
        // Clearing the list makes a later removal call return at the null check.
        buildableObject.mouseColliders = null;
    }

    public void removeColliders(BuildableObject buildableObject, GameObject gameObject)
    {
        if (GameController.Instance.isQuittingGame)
            return;

        if (buildableObject == null)
        {
            Debug.LogError("Can't remove mouse collider, no buildable object provided");
            return;
        }
        if (!SerializedMonoBehaviour.exists(buildableObject))
        {
            return;
        }
        if (gameObject == null)
        {
            Debug.LogError("Can't remove mouse collider, no game object provided");
            return;
        }
        if (buildableObject.mouseColliders != null)
        {
            // Runs backwards because removeCollider deletes from this same list.
            for (int i = buildableObject.mouseColliders.Count - 1; i >= 0; i--)
            {
                MouseCollider mouseCollider = buildableObject.mouseColliders[i];
                // Matches colliders whose object has been destroyed, the given object itself, or
                // any descendant of it.
                if (mouseCollider.gameObject == null || mouseCollider.gameObject == gameObject || mouseCollider.gameObject.transform.IsChildOf(gameObject.transform))
                {
                    // A collider is recycled only if it was found in the octree or in the dynamic
                    // list.
                    if (removeCollider(mouseCollider))
                    {
                        mouseCollider.recycle();
                        mouseCollidersPool.recycle(mouseCollider);
                    }
                }
            }
            return;
        }
    }

    private bool removeCollider(MouseCollider mouseCollider)
    {
        if (mouseCollider.buildableObject == null)
        {
            Debug.LogWarning("Mouse collider's buildable object is null");
        }
        else
        {
            mouseCollider.buildableObject.mouseColliders.Remove(mouseCollider);
        }
        return removeColliderFromStructure(mouseCollider);
    }

    private void addColliderToStructure(MouseCollider mouseCollider)
    {
        if (mouseCollider.isStatic)
        {
            // Stores the current world bounds as oldBounds so that removal can find the collider
            // later.
            octree.add(mouseCollider, mouseCollider.getAndStoreBounds());
        }
        else
        {
            dynamicColliders.Add(mouseCollider);
        }
    }

    private bool removeColliderFromStructure(MouseCollider mouseCollider)
    {
        if (mouseCollider.isStatic)
        {
            bool result = octree.remove(mouseCollider, mouseCollider.oldBounds);
            return result;
        }
        else
        {
            bool result = dynamicColliders.Remove(mouseCollider);
            return result;
        }
    }

    private void doCleanup()
    {
        __instance = null;
    }

    public MouseCollider.HitInfo raycast(Ray ray, float maxDistance)
    {
        // Starts at maxDistance, and each hit shortens it, so later colliders count only for a
        // closer hit. For example, with a max of 100 and a first hit at 40, later colliders must
        // hit under 40.
        MouseCollider.HitInfo selectedHit = new MouseCollider.HitInfo
        {
            hitDistance = maxDistance
        };
        // queryList is shared and refilled by each query.
        octree.getColliding(ray, maxDistance, queryList);
        for (int i = 0; i < queryList.Count; i++)
        {
            if (!checkAndSanitizeCollider(queryList[i]))
            {
                continue;
            }
            MouseCollider.HitInfo hitSomething = queryList[i].raycast(ray, selectedHit.hitDistance);
            if (hitSomething.hitSomething)
            {
                selectedHit = hitSomething;
            }
        }
        for (int i = 0; i < dynamicColliders.Count; i++)
        {
            if (!checkAndSanitizeCollider(dynamicColliders[i]))
            {
                continue;
            }
            MouseCollider.HitInfo hitSomething = dynamicColliders[i].raycast(ray, selectedHit.hitDistance);
            if (hitSomething.hitSomething)
            {
                selectedHit = hitSomething;
            }
        }
        return selectedHit;
    }

    /// <summary>
    /// Returns every hit within maxDistance, one per collider at its nearest triangle, in no
    /// distance order.
    /// </summary>
    public MouseCollider.HitInfo[] raycastAll(Ray ray, float maxDistance)
    {
        List<MouseCollider.HitInfo> hitInfoList = new List<MouseCollider.HitInfo>();
        octree.getColliding(ray, maxDistance, queryList);
        for (int i = 0; i < queryList.Count; i++)
        {
            if (!checkAndSanitizeCollider(queryList[i]))
            {
                continue;
            }
            MouseCollider.HitInfo hitSomething = queryList[i].raycast(ray, maxDistance);
            if (hitSomething.hitSomething)
            {
                hitInfoList.Add(hitSomething);
            }
        }
        for (int i = 0; i < dynamicColliders.Count; i++)
        {
            if (!checkAndSanitizeCollider(dynamicColliders[i]))
            {
                continue;
            }
            MouseCollider.HitInfo hitSomething = dynamicColliders[i].raycast(ray, maxDistance);
            if (hitSomething.hitSomething)
            {
                hitInfoList.Add(hitSomething);
            }
        }
        return hitInfoList.ToArray();
    }

    /// <summary>
    /// Returns each collider with a triangle overlapping the box; these hits carry no position,
    /// normal or distance.
    /// </summary>
    public MouseCollider.HitInfo[] boxcastAll(Bounds bounds)
    {
        List<MouseCollider.HitInfo> hitInfoList = new List<MouseCollider.HitInfo>();
        octree.getColliding(bounds, queryList);
        for (int i = 0; i < queryList.Count; i++)
        {
            if (!checkAndSanitizeCollider(queryList[i]))
            {
                continue;
            }
            MouseCollider.HitInfo hitSomething = queryList[i].boxcast(bounds);
            if (hitSomething.hitSomething)
            {
                hitInfoList.Add(hitSomething);
            }
        }
        for (int i = 0; i < dynamicColliders.Count; i++)
        {
            if (!checkAndSanitizeCollider(dynamicColliders[i]))
            {
                continue;
            }
            MouseCollider.HitInfo hitSomething = dynamicColliders[i].boxcast(bounds);
            if (hitSomething.hitSomething)
            {
                hitInfoList.Add(hitSomething);
            }
        }
        return hitInfoList.ToArray();
    }

    /// <summary>
    /// This method tests if the collider is still valid. Since our API is highly asynchronous, this may not always be the case
    /// </summary>
    private bool checkAndSanitizeCollider(MouseCollider mouseCollider)
    {
        // Unity reports a destroyed GameObject as null, so this catches colliders whose object was
        // destroyed before they were removed.
        if (mouseCollider.gameObject == null)
        {
            if (removeCollider(mouseCollider))
            {
                mouseCollider.recycle();
                mouseCollidersPool.recycle(mouseCollider);
            }
            return false;
        }
        return true;
    }

}
