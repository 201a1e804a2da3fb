/*
 * Process-wide hub of C# events that lets game systems announce changes without referencing their
 * listeners. Examples are a new UI scale or camera zoom, an object being built or destroyed, and a
 * window being opened. Each event has a matching Raise method that invokes it only when it has
 * subscribers and passes along any payload. Instance creates a GameObject carrying this component
 * the first time it is read, so callers never need to place one in a scene.
 */
using Parkitect.UI;
using UnityEngine;

internal class InternalEventManager : MonoBehaviour
{
    public delegate void OnGridLinesIntensityChangedHandler();

    public event OnGridLinesIntensityChangedHandler OnGridLinesIntensityChanged;

    /// <summary>
    /// Parameterless events like this one only signal that a change happened; listeners receive no
    /// value.
    /// </summary>
    public void RaiseOnGridLinesIntensityChanged()
    {
        // The null-conditional call skips raising when nobody has subscribed. Handlers run
        // synchronously in subscription order, and an exception in one stops the rest.
        OnGridLinesIntensityChanged?.Invoke();
    }

    public delegate void OnUIScaleChangedHandler();

    public event OnUIScaleChangedHandler OnUIScaleChanged;

    public void RaiseOnUIScaleChanged()
    {
        OnUIScaleChanged?.Invoke();
    }
    
    public delegate void OnZoomLevelChangedHandler(float zoomPercentage);

    public event OnZoomLevelChangedHandler OnZoomLevelChanged;

    /// <summary>
    /// zoomPercentage is passed through as given; no range is enforced here.
    /// </summary>
    public void RaiseOnZoomLevelChanged(float zoomPercentage)
    {
        OnZoomLevelChanged?.Invoke(zoomPercentage);
    }
    
    public delegate void OnCameraSnapAngledChangedHandler();

    public event OnCameraSnapAngledChangedHandler OnCameraSnapAngledChanged;

    public void RaiseOnCameraSnapAngledChanged()
    {
        OnCameraSnapAngledChanged?.Invoke();
    }
    
    public delegate void OnDefaultCameraControllerEnabledChangedHandler(bool enabled);

    public event OnDefaultCameraControllerEnabledChangedHandler OnDefaultCameraControllerEnabledChanged;

    /// <summary>
    /// Listeners get the new enabled state directly rather than looking it up.
    /// </summary>
    public void RaiseOnDefaultCameraControllerEnabledChanged(bool enabled)
    {
        OnDefaultCameraControllerEnabledChanged?.Invoke(enabled);
    }
    
    public delegate void OnAutoSaveIntervalChangedHandler();

    public event OnAutoSaveIntervalChangedHandler OnAutoSaveIntervalChanged;

    public void RaiseOnAutoSaveIntervalChanged()
    {
        OnAutoSaveIntervalChanged?.Invoke();
    }    

    public delegate void OnObjectBuiltHandler(BuildableObject buildableObject);

    public event OnObjectBuiltHandler OnObjectBuilt;

    /// <summary>
    /// Passes the built object so listeners can react to each object individually.
    /// </summary>
    public void RaiseOnObjectBuilt(BuildableObject buildableObject)
    {
        OnObjectBuilt?.Invoke(buildableObject);
    }
    
    public delegate void OnObjectDestructedHandler(BuildableObject buildableObject);

    public event OnObjectDestructedHandler OnObjectDestructed;

    public void RaiseOnObjectDestructed(BuildableObject buildableObject)
    {
        OnObjectDestructed?.Invoke(buildableObject);
    }
    
    public delegate void OnUpdateTrackBuilderOptionsHandler();

    public event OnUpdateTrackBuilderOptionsHandler OnUpdateTrackBuilderOptions;

    public void RaiseOnUpdateTrackBuilderOptions()
    {
        OnUpdateTrackBuilderOptions?.Invoke();
    }
    
    public delegate void OnWindowOpenedHandler(UIWindowFrame windowFrame);

    public event OnWindowOpenedHandler OnWindowOpened;

    /// <summary>
    /// Passes the frame of the window that was just opened.
    /// </summary>
    public void RaiseOnWindowOpened(UIWindowFrame windowFrame)
    {
        OnWindowOpened?.Invoke(windowFrame);
    }
    
    public delegate void OnCursorChangedHandler();

    public event OnCursorChangedHandler OnCursorChanged;

    public void RaiseOnCursorChanged()
    {
        OnCursorChanged?.Invoke();
    }
    
    public delegate void OnActiveMouseToolChangedHandler();

    public event OnActiveMouseToolChangedHandler OnActiveMouseToolChanged;

    public void RaiseOnActiveMouseToolChanged()
    {
        OnActiveMouseToolChanged?.Invoke();
    }
    
    public delegate void OnCampaignProgressChangedHandler();

    public event OnCampaignProgressChangedHandler OnCampaignProgressChanged;

    public void RaiseOnCampaignProgressChanged()
    {
        OnCampaignProgressChanged?.Invoke();
    }
    
    public delegate void OnStatVisualizerChangedHandler(StatVisualizer visualizer, bool enabled);

    public event OnStatVisualizerChangedHandler OnStatVisualizerChanged;

    /// <summary>
    /// Reports which visualizer changed and whether it is now on.
    /// </summary>
    public void RaiseOnStatVisualizerChanged(StatVisualizer visualizer, bool enabled)
    {
        OnStatVisualizerChanged?.Invoke(visualizer, enabled);
    }

    public delegate void OnTrackedRideStatsChangedHandler(TrackedRide trackedRide);

    public event OnTrackedRideStatsChangedHandler OnTrackedRideStatsChanged;

    public void RaiseOnTrackedRideStatsChanged(TrackedRide trackedRide)
    {
        OnTrackedRideStatsChanged?.Invoke(trackedRide);
    }
    
    /// <summary>
    /// Backing field for Instance. It is compared using Unity's overloaded null, so a destroyed
    /// component counts as missing and gets recreated.
    /// </summary>
    private static InternalEventManager __instance;

    public static InternalEventManager Instance
    {
        get
        {
            if(__instance == null)
            {
                // Nothing here keeps the object across scene loads. If it is destroyed, the next
                // read creates a fresh instance whose events have no subscribers.
                GameObject obj = new GameObject("InternalEventManager");
                __instance = obj.AddComponent<InternalEventManager>();
            }

            return __instance;
        }
    }

}
