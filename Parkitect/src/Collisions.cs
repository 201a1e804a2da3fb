using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bounding volumes of the current park (build volumes, support volumes, selectable people, ...), to find what
/// collides with a volume, a box, points or a ray. Static volumes are kept in an octree by the bounds they were
/// registered with; moving volumes are tested where they are at the time of the query.
/// There is no instance while no park is loaded.
/// </summary>
public class Collisions
{
    private static Collisions __instance;

    private readonly Park park;
    private readonly Octree<BoundingVolume> staticVolumes;
    private readonly Dictionary<BoundingVolume, Bounds> staticVolumeBounds = new Dictionary<BoundingVolume, Bounds>();
    private readonly List<BoundingVolume> dynamicVolumes = new List<BoundingVolume>();
    /// <summary>
    /// Shared by every query: the list getCandidates returns is only good until the next query
    /// starts.
    /// </summary>
    private readonly List<BoundingVolume> candidates = new List<BoundingVolume>();

    private Collisions(Park park)
    {
        this.park = park;
        // Covers the park from the origin to its size. Each side is at least 1, so an empty park
        // still gets valid bounds.
        Vector3 size = new Vector3(Mathf.Max(1, park.xSize), Mathf.Max(1, park.ySize), Mathf.Max(1, park.zSize));
        staticVolumes = new Octree<BoundingVolume>(new Bounds(size / 2, size), 8, 1f);
    }

    public static Collisions Instance
    {
        get
        {
            GameController gameController = GameController.Instance;
            if (gameController == null || gameController.park == null)
            {
                return null;
            }

            // A new park gets a new, empty instance; volumes of the old park are not carried over.
            if (__instance == null || __instance.park != gameController.park)
            {
                __instance = new Collisions(gameController.park);
            }

            return __instance;
        }
    }

    public void addBoundingVolume(BoundingVolume boundingVolume)
    {
        // Removing first lets a volume be added again without a duplicate key in
        // staticVolumeBounds, e.g. after it moved or switched between static and dynamic.
        removeBoundingVolume(boundingVolume);

        if (boundingVolume.isStatic)
        {
            Bounds bounds = boundingVolume.getBounds();
            staticVolumes.add(boundingVolume, bounds);
            // The octree must be given the same bounds on removal that it got on insertion, even
            // if the volume has moved since.
            staticVolumeBounds.Add(boundingVolume, bounds);
        }
        else
        {
            dynamicVolumes.Add(boundingVolume);
        }
    }

    public void removeBoundingVolume(BoundingVolume boundingVolume)
    {
        Bounds bounds;
        if (staticVolumeBounds.TryGetValue(boundingVolume, out bounds))
        {
            staticVolumes.remove(boundingVolume, bounds);
            staticVolumeBounds.Remove(boundingVolume);
        }

        dynamicVolumes.Remove(boundingVolume);
    }

    // the registered volumes on the given layers that may touch the bounds
    private List<BoundingVolume> getCandidates(Bounds bounds, BoundingVolume.Layers layers)
    {
        staticVolumes.getColliding(bounds, candidates);
        addDynamicCandidates();
        // Filtering happens after gathering. The null check also drops destroyed volumes, which
        // Unity compares equal to null.
        candidates.RemoveAll(volume => volume == null || !volume.hasMask(layers));
        return candidates;
    }

    private List<BoundingVolume> getCandidates(Ray ray, float maxDistance, BoundingVolume.Layers layers)
    {
        staticVolumes.getColliding(ray, maxDistance, candidates);
        addDynamicCandidates();
        candidates.RemoveAll(volume => volume == null || !volume.hasMask(layers));
        return candidates;
    }

    // the moving volumes, where their objects are now
    private void addDynamicCandidates()
    {
        foreach (BoundingVolume volume in dynamicVolumes)
        {
            // Every dynamic volume is moved and offered on every query, wherever it is; collides
            // decides the exact hit.
            volume.setPosition(volume.transform.position, volume.transform.rotation);
        }

        candidates.AddRange(dynamicVolumes);
    }

    // the object a volume belongs to
    private static GameObject getOwner(BoundingVolume boundingVolume)
    {
        // Several volumes of one object all report that object. A volume outside any
        // SerializedMonoBehaviour stands for its own GameObject.
        SerializedMonoBehaviour owner = boundingVolume.GetComponentInParent<SerializedMonoBehaviour>();
        return owner != null ? owner.gameObject : boundingVolume.gameObject;
    }

    private static void addOwner(List<GameObject> result, BoundingVolume boundingVolume)
    {
        GameObject owner = getOwner(boundingVolume);
        // Keeps each object once, however many of its volumes hit.
        if (!result.Contains(owner))
        {
            result.Add(owner);
        }
    }

    /// <summary>
    /// Fills result with the objects whose volumes on the given layers collide with the volume (not counting the
    /// object the volume belongs to).
    /// </summary>
    public void getColliding(List<GameObject> result, BoundingVolume boundingVolume, BoundingVolume.Layers layers)
    {
        result.Clear();
        GameObject self = getOwner(boundingVolume);
        foreach (BoundingVolume other in getCandidates(boundingVolume.getBounds(), layers))
        {
            // An object's own volumes never count as colliding with it.
            if (other == boundingVolume || getOwner(other) == self || !boundingVolume.collides(other))
            {
                continue;
            }

            addOwner(result, other);
        }
    }

    /// <summary>
    /// As above, with the volume first put at the given position and rotation. A volume that hasn't started yet
    /// first learns which object it belongs to, so that a preview's volume is not registered as built.
    /// </summary>
    public void getColliding(List<GameObject> result, BoundingVolume boundingVolume, BoundingVolume.Layers layers,
        Vector3 position, Quaternion rotation)
    {
        boundingVolume.onInitialize();
        boundingVolume.setPosition(position, rotation);
        getColliding(result, boundingVolume, layers);
    }

    public void getColliding(List<GameObject> result, Bounds bounds, BoundingVolume.Layers layers)
    {
        result.Clear();
        foreach (BoundingVolume other in getCandidates(bounds, layers))
        {
            if (other.collides(bounds))
            {
                addOwner(result, other);
            }
        }
    }

    /// <summary>
    /// Fills result with the objects whose volumes on the given layers hold any of the points.
    /// </summary>
    public void getColliding(List<GameObject> result, Vector3[] points, BoundingVolume.Layers layers)
    {
        result.Clear();
        foreach (Vector3 point in points)
        {
            // Each point is tested as a 0.01 cube.
            Bounds pointBounds = new Bounds(point, Vector3.one * 0.01f);
            foreach (BoundingVolume other in getCandidates(pointBounds, layers))
            {
                if (other.collides(pointBounds))
                {
                    addOwner(result, other);
                }
            }
        }
    }

    /// <summary>
    /// The first object whose volumes on the given layers collide with the bounds moved to the position, or null.
    /// </summary>
    public GameObject check(Bounds localBounds, BoundingVolume.Layers layers, Vector3 position)
    {
        // The bounds are moved, not rotated.
        Bounds bounds = new Bounds(localBounds.center + position, localBounds.size);
        foreach (BoundingVolume other in getCandidates(bounds, layers))
        {
            if (other.collides(bounds))
            {
                // The first hit in candidate order, not the nearest.
                return getOwner(other);
            }
        }

        return null;
    }

    /// <summary>
    /// Whether any volume of another object on the given layers collides with the volume.
    /// </summary>
    public bool check(BoundingVolume boundingVolume, BoundingVolume.Layers layers)
    {
        GameObject self = getOwner(boundingVolume);
        foreach (BoundingVolume other in getCandidates(boundingVolume.getBounds(), layers))
        {
            if (other != boundingVolume && getOwner(other) != self && boundingVolume.collides(other))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The nearest object hit by the ray within the distance limit on the given layers, ignoring the volumes
    /// below the ignored transform; null if there is none.
    /// </summary>
    public GameObject check(Ray ray, BoundingVolume.Layers layers, Transform ignore, float distanceLimit = float.PositiveInfinity)
    {
        float distance;
        BoundingVolume hit = raycast(ray, layers, ignore, distanceLimit, out distance);
        return hit != null ? getOwner(hit) : null;
    }

    /// <summary>
    /// The nearest selectable object (people) hit by the ray, and its distance (float.MaxValue if none is hit).
    /// </summary>
    public GameObject checkSelectables(Ray ray, out float distance)
    {
        BoundingVolume hit = raycast(ray, BoundingVolume.Layers.Selectable, null, float.PositiveInfinity, out distance);
        if (hit == null)
        {
            distance = float.MaxValue;
            return null;
        }

        return getOwner(hit);
    }

    private BoundingVolume raycast(Ray ray, BoundingVolume.Layers layers, Transform ignore, float distanceLimit, out float distance)
    {
        BoundingVolume nearest = null;
        distance = float.MaxValue;
        foreach (BoundingVolume other in getCandidates(ray, distanceLimit, layers))
        {
            // IsChildOf is also true for the ignored transform itself.
            if (ignore != null && other.transform.IsChildOf(ignore))
            {
                continue;
            }

            float hitDistance;
            // On equal distance, the earlier candidate stays.
            if (other.collides(ray, distanceLimit, out hitDistance) && hitDistance < distance)
            {
                distance = hitDistance;
                nearest = other;
            }
        }

        return nearest;
    }
}
