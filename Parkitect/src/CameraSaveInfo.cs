/*
 * Holds the camera state to be saved: position and rotation, whether map view is on, zoom level,
 * and Y rotations for the regular and map cameras.
 */
using UnityEngine;

public class CameraSaveInfo : SerializedRawObject
{
    [Serialized]
    public Vector3 position;

    [Serialized]
    public Quaternion rotation;

    [Serialized]
    public bool mapView = false;

    [Serialized]
    public float zoom = 0;

    [Serialized]
    public float mapViewRegularCameraYRotation = 0;
    
    [Serialized]
    public float mapViewMapCameraYRotation = 0;    
}
