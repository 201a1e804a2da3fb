using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The points people walk along inside a flat ride or building (see Waypoint), relative to this transform.
/// </summary>
public class Waypoints : MonoBehaviour
{
    public List<Waypoint> waypoints = new List<Waypoint>();

    public CachedTransform cachedTransform { get; private set; }

    private void Awake()
    {
        // kept up to date every frame, so people can find their way along the waypoints wherever the object was moved to
        cachedTransform = new CachedTransform(transform);
        CachedTransformSynchronizer.Instance.add(cachedTransform);
    }

    /// <summary>
    /// The waypoint nearest to the given world position, or null if there are none. Safe to call off the main thread.
    /// </summary>
    public Waypoint getClosestWaypointTo(Vector3 position)
    {
        if (cachedTransform == null)
        {
            cachedTransform = new CachedTransform(transform);
        }

        Matrix4x4 localToWorld = cachedTransform.localToWorldMatrix;
        Waypoint closest = null;
        float closestDistance = float.MaxValue;
        foreach (Waypoint waypoint in waypoints)
        {
            float distance = (localToWorld.MultiplyPoint3x4(waypoint.localPosition) - position).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = waypoint;
            }
        }

        return closest;
    }
}
