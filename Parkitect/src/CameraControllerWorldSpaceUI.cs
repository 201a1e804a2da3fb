/*
 * Keeps a second, singleton camera in line with the main camera each frame, copying its position,
 * rotation, field of view and clip planes. It draws after the main camera because of its higher
 * depth. Awake turns it off, so other code must turn it on.
 */
using UnityEngine;

public class CameraControllerWorldSpaceUI : MonoBehaviour
{
    private Camera worldSpaceCamera;

    public static CameraControllerWorldSpaceUI Instance;

    private void Awake()
    {
        // A second instance logs an error but then replaces the first as Instance.
        if (Instance != null)
        {
            Debug.LogError("There already is an existing CameraControllerWorldSpaceUI instance!");
        }

        Instance = this;

        worldSpaceCamera = GetComponent<Camera>();

        worldSpaceCamera.depth = Camera.main.depth + 1;

        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        Camera cam = Camera.main;

        transform.position = cam.transform.position;
        transform.rotation = cam.transform.rotation;

        worldSpaceCamera.fieldOfView = Camera.main.fieldOfView;
        worldSpaceCamera.farClipPlane = Camera.main.farClipPlane;
        worldSpaceCamera.nearClipPlane = Camera.main.nearClipPlane;
    }
}
