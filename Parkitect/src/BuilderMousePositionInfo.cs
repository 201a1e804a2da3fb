using UnityEngine;

/// <summary>
/// What the mouse ray of a builder or tool hit: where, on which object and on which layer.
/// </summary>
public struct BuilderMousePositionInfo
{
    /// <summary>
    /// A default value has hitSomething false, and every other field is zero or null.
    /// </summary>
    public bool hitSomething;
    public Vector3 hitPosition;
    public Vector3 hitNormal;
    public float hitDistance;
    public GameObject hitObject;
    public int hitLayerMask;
}
