/*
 * Renders an image of the whole park from a dedicated camera and returns it as a Texture2D. The
 * instance method frames the camera on the combined bounds of active buildable renderers and
 * raises LOD bias and shadow distance. It also points culling at this camera and makes hidden
 * guests draw. It then renders into a temporary render texture, reads the pixels back, and
 * restores the global state it changed. The static overload instantiates the camera prefab, takes
 * a 4096x4096 image, destroys the camera, writes a PNG under the Screenshots folder and posts a
 * notification.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ParkScreenshotCamera : MonoBehaviour {

    /// <summary>
    /// Found among the children in Awake; all framing and rendering in takeScreenshot uses it, so
    /// the prefab must contain a Camera.
    /// </summary>
    Camera screenshotCamera;

    private void Awake() {
        screenshotCamera = GetComponentInChildren<Camera>();
    }

    public Texture2D takeScreenshot(int width, int height) {
        // Starts false so the first qualifying renderer replaces the default zero-size Bounds at
        // the origin; encapsulating into that default would stretch the box to include the origin.
        bool parkBoundsSet = false;
        Bounds boundingBox = new Bounds();
        foreach(SerializedMonoBehaviour serializedObject in GameController.Instance.getSerializedObjects())  {
            MeshRenderer[] renderers = serializedObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer renderer in renderers) {
                // Inactive renderers are skipped so hidden objects do not enlarge the framed area.
                if (!renderer.gameObject.activeInHierarchy) continue;

                // Only renderers whose nearest SerializedMonoBehaviour ancestor is a
                // BuildableObject count toward the framed bounds.
                SerializedMonoBehaviour renderComp = renderer.GetComponentInParent<SerializedMonoBehaviour>();
                if (renderComp is BuildableObject) {
                    if (!parkBoundsSet) {
                        boundingBox = renderer.bounds;
                        parkBoundsSet = true;
                    }
                    else {
                        boundingBox.Encapsulate(renderer.bounds);
                    }
                }
            }

            // disable barcode replacement
            foreach (MaterialReplacementManager materialReplacementManager in serializedObject.GetComponentsInChildren<MaterialReplacementManager>()) {
                // Re-enabled by the matching loop after the render, once the pixels have been read
                // back.
                materialReplacementManager.enabled = false;
            }
        }

        // Radius of the sphere around the box is half its diagonal: a size of (30, 40, 0) has
        // magnitude 50, giving radius 25.
        float boundsRadius = boundingBox.size.magnitude / 2f;
        // Converts the vertical FOV to a horizontal one using the aspect: 60 degrees at aspect 2
        // gives 2*atan(tan(30)*2), about 98 degrees, so the narrower 60 is used next.
        float horizontalFov = 2 * Mathf.Atan(Mathf.Tan(screenshotCamera.fieldOfView * Mathf.Deg2Rad / 2) * screenshotCamera.aspect) * Mathf.Rad2Deg;
        float fov = Mathf.Min(screenshotCamera.fieldOfView, horizontalFov);
        // Distance at which the bounding sphere just fits the narrower half-angle: radius 25 with
        // fov 60 gives 25 / sin(30) = 50.
        float radiusDistanceFactorPers = boundsRadius / Mathf.Sin(fov * Mathf.Deg2Rad / 2); // distance camera rad needs to move
        // Starts at the box centre and then backs off along forward, so the camera keeps the
        // rotation it has in the prefab.
        screenshotCamera.transform.position = boundingBox.center;
        if (screenshotCamera.orthographic) {
            // In orthographic mode distance does not change scale, so it only backs off radius + 1
            // to keep the sphere in front; orthographicSize equal to the radius covers the sphere
            // vertically.
            screenshotCamera.transform.position -= (boundsRadius + 1) * screenshotCamera.transform.forward;
            screenshotCamera.orthographicSize = boundsRadius;
        } else {
            screenshotCamera.transform.position -= radiusDistanceFactorPers * screenshotCamera.transform.forward;
            // Far plane covers the back-off distance plus the full diagonal plus 10: distance 50
            // and diagonal 50 give 110, and the near plane becomes ceil(110 * 0.15) = 17.
            screenshotCamera.farClipPlane = radiusDistanceFactorPers + boundingBox.size.magnitude + 10;
            screenshotCamera.nearClipPlane = Mathf.CeilToInt(screenshotCamera.farClipPlane * 0.15f);
        }

        // Multiplies the render and readback size; at 1 the output is exactly width x height.
        int superScale = 1;

        // LOD bias and shadow distance are global, so their old values are saved and put back
        // after the readback.
        float currentLodBias = QualitySettings.lodBias;
        QualitySettings.lodBias = float.PositiveInfinity;
        float currentShadowDistance = QualitySettings.shadowDistance;
        QualitySettings.shadowDistance = float.PositiveInfinity;

        // Set back to Camera.main after the render.
        CullingGroupManager.Instance.setTargetCamera(screenshotCamera);

        IList<Person> people = GameController.Instance.park.getPeople();
        // Each guest's live pose is saved so it can be restored after the LOD manager has drawn
        // from the cached pose.
        Vector3[] guestLocations = new Vector3[people.Count];
        Quaternion[] guestRots = new Quaternion[people.Count];
        for (int i = 0; i < people.Count; i++) {
            guestLocations[i] = people[i].transform.position;
            guestRots[i] = people[i].transform.rotation;
            // Only unparented guests are moved; parented ones keep following their parent
            // transform.
            if (people[i].transform.parent == null) {
                people[i].transform.SetPositionAndRotation(people[i].cachedTransform.position, people[i].cachedTransform.rotation);
            }
        }

        PersonLODManager personLODManager = new PersonLODManager();
        // Guests whose renderer is disabled are handed to a fresh PersonLODManager and drawn so
        // they still appear in the image.
        foreach (Person person in people)if (!person.rendererEnabled) personLODManager.add(person, true, true);
        personLODManager.draw();

        // Restores the poses saved above by index, for the same unparented guests, so the people
        // list must not change between the two loops.
        for (int i = 0; i < people.Count; i++) 
        
            if (people[i].transform.parent == null)
                people[i].transform.SetPositionAndRotation(guestLocations[i], guestRots[i]);
        

        foreach (LightSequence lightSequence in GameController.Instance.park.getLightSequences())
            lightSequence.draw(screenshotCamera, forceDraw: false);

        // Sized by superScale with a 24-bit depth buffer; destroyed again once the pixels are
        // read.
        RenderTexture renderTexture = new RenderTexture(width * superScale, height * superScale, 24);
        screenshotCamera.targetTexture = renderTexture;

        TerrainClipsMaskCamera terrainClipsMaskCamera = TerrainClipsMaskCamera.Instance;
        // The terrain clip mask is rendered for this camera first, so the main render sees a mask
        // matching its own view; skipped when no instance exists.
        if (terrainClipsMaskCamera != null) {
            terrainClipsMaskCamera.updateForCamera(screenshotCamera);
            terrainClipsMaskCamera.GetComponent<Camera>().Render();
        }

        // RGB24 with mipmaps; the caller owns and must destroy this texture.
        Texture2D Image = new Texture2D(width * superScale, height * superScale, TextureFormat.RGB24, true);
        screenshotCamera.Render();
        // ReadPixels copies from RenderTexture.active, so the target is made active after Render
        // and before the read.
        RenderTexture.active = renderTexture;
        Image.ReadPixels(new Rect(0, 0, width * superScale, height * superScale), 0, 0);

        // The target texture is unbound and the active texture cleared before the render texture
        // is destroyed.
        screenshotCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(renderTexture);

        QualitySettings.lodBias = currentLodBias;
        QualitySettings.shadowDistance = currentShadowDistance;
        CullingGroupManager.Instance.setTargetCamera(Camera.main);

        foreach (SerializedMonoBehaviour serializedObject in GameController.Instance.getSerializedObjects()) {
            // enable barcode replacement
            foreach (MaterialReplacementManager materialReplacementManager in serializedObject.GetComponentsInChildren<MaterialReplacementManager>()) {
                materialReplacementManager.enabled = true;
            }
        }

        return Image;
    }

    /// <summary>
    /// Fixed 4096x4096 export used when no size is given.
    /// </summary>
    public static void takeScreenshot() {
        int width = 4096;
        int height = 4096;
        
        // Instantiating the component returns the component on the clone, so takeScreenshot can be
        // called on it directly.
        var parkScreenshotCameraGO = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.parkScreenshotCameraGO);
        var image = parkScreenshotCameraGO.takeScreenshot(width, height);

        GameObject.Destroy(parkScreenshotCameraGO.gameObject);

        var renderedPng = image.EncodeToPNG();
        // Only the PNG bytes are needed after encoding, so the texture is freed at once.
        GameObject.Destroy(image);
        string path = getScreenshotFilePath(width, height);

        // Creates the Screenshots folder when missing; an existing folder is left as is.
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        System.IO.File.WriteAllBytes(path, renderedPng);
        Parkitect.UI.NotificationBar.Instance.addNotification(new Parkitect.UI.Notification(I18N.GetString("Screenshot saved"), I18N.GetString("Saved as {0}", path), Parkitect.UI.Notification.Type.DEFAULT), false);
        // Opens the saved file with the system's default handler for the path.
        Application.OpenURL(path);
    }

    public static string getScreenshotFilePath(int width, int height) {
        // Name is screen_<width>x<height>_<timestamp>.png, with the timestamp to the second.
        string screenshotName = string.Format("screen_{0}x{1}_{2}.png", width, height, System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
        return FilePaths.getFolderPath($"Screenshots/{screenshotName}");
    }

}
