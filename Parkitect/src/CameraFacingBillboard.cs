/*
 * Each frame, turns the object to face the same way as the main camera, using the camera's up
 * direction.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
    private void LateUpdate()
    {
        transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);
    }
}
