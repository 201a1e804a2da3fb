using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point people can walk to inside a building or flat ride (see Waypoints), relative to the object's transform,
/// and the indices (in the Waypoints list) of the points one can walk to from here.
/// </summary>
[Serializable]
public class Waypoint
{
    public Vector3 localPosition;

    public List<int> connectedTo = new List<int>();

    public Vector3 getWorldPosition(Transform transform)
    {
        return transform.TransformPoint(localPosition);
    }
}
