/*
 * Singleton, created on first access, that owns two culling listener groups (trees and people) and
 * keeps the people group's distance bands in step with the camera. setTargetCamera forwards the
 * camera to both groups. update is polled and recomputes the bands when the screen size or field
 * of view changes. cleanup disposes both groups and clears the instance, so the next Instance
 * access builds fresh ones.
 */
using UnityEngine;

public class CullingGroupManager
{
    public CullingChangeListenersGroup treeCulling {
        get;
        private set;
    }

    public CullingChangeListenersGroup peopleCulling {
        get;
        private set;
    }

    private static CullingGroupManager __instance;
    /// <summary>
    /// All registered CullingGroups.
    /// </summary>
    private CullingChangeListenersGroup[] cullingListenerGroups;

    private Camera targetCamera;
    private float targetCameraFOV;

    private int screenWidth;
    private int screenHeight;

    public static CullingGroupManager Instance { // singleton pattern
        get {
            if(__instance == null) {
                __instance = new CullingGroupManager();
            }
            return __instance;
        }
    }

    public CullingGroupManager() {
        treeCulling = new CullingChangeListenersGroup();
        peopleCulling = new CullingChangeListenersGroup();

        cullingListenerGroups = new CullingChangeListenersGroup[] { treeCulling, peopleCulling };
    }

    public static void cleanup() {
        if(__instance != null) {
            __instance.doCleanup();
        }
    }

    public void setTargetCamera(Camera camera) {
        this.targetCamera = camera;
        foreach (CullingChangeListenersGroup cull in cullingListenerGroups) {
            cull.setTargetCamera(camera);
        }
        onCameraPropertiesChanged();
    }

    public void update() {
        // The stored screen size starts at 0, so the first update always recalculates the bands.
        if(Screen.width != screenWidth || Screen.height != screenHeight) {
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            onCameraPropertiesChanged();
        }

        if (targetCamera != null && targetCamera.fieldOfView != targetCameraFOV) {
            targetCameraFOV = targetCamera.fieldOfView;
            onCameraPropertiesChanged();
        }
    }

    private void onCameraPropertiesChanged() {
        // Does nothing until a camera is set; setTargetCamera then triggers the calculation
        // itself.
        if(targetCamera == null) {
            //can't run scaled distances without a target camera
            return;
        }
        float personHighScale = 45f;
        float personMidScale = 25f;

        // Band edges grow with screen height and shrink as the field of view widens. For example,
        // at height 1080 and FOV 60: 34.37747*1080/(45*60) ≈ 13.75 and 34.37747*1080/(25*60) ≈
        // 24.75. That gives the people group three bands: up to about 13.75, up to about 24.75,
        // then unbounded.
        float personBandHighEdge = (34.37747f * Screen.height) / (personHighScale*targetCamera.fieldOfView);
        float personBandMidEdge = (34.37747f * Screen.height) / (personMidScale * targetCamera.fieldOfView);

        peopleCulling.setBoundingDistances(new float[]{ personBandHighEdge, personBandMidEdge, Mathf.Infinity });
    }

    private void doCleanup() {
        foreach (CullingChangeListenersGroup cull in cullingListenerGroups) {
            cull.Dispose();
        }
        cullingListenerGroups = null;
        // Clearing the static field means a later Instance call creates a new manager with new
        // groups.
        __instance = null;
    }
}
