using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Wrapper around CullingGroup so that we can notify listener.
/// </summary>
public class CullingChangeListenersGroup : IDisposable {
    private CullingGroup cullingGroup;
    /// <summary>
    /// Note: this can never be empty for some reason.
    /// </summary>
    public BoundingSphere[] spheres = new BoundingSphere[64];
    /// <summary>
    /// Can't use events unfortunately, because the CullingGroup.onStateChanged cooldowns never seem to reach zero no matter how many calls we make to it.
    /// </summary>
    private List<CullingChangeListener> cullingChangeListeners = new List<CullingChangeListener>();

    public CullingChangeListenersGroup() {
        this.cullingGroup = new CullingGroup();
        this.cullingGroup.onStateChanged = onStateChanged;
        this.cullingGroup.SetBoundingSpheres(spheres);
        // Count 0 means no slot of the preallocated array is culled until a listener is added.
        this.cullingGroup.SetBoundingSphereCount(0);
        setTargetCamera(Camera.main);
    }

    public void setTargetCamera(Camera camera) {
        cullingGroup.targetCamera = camera;
        if (camera != null) {
            cullingGroup.SetDistanceReferencePoint(camera.transform);
        }
    }

    public void setBoundingDistances(float[] distances) {
        cullingGroup.SetBoundingDistances(distances);
    }

    /// <summary>
    /// Register a new listener to this group.
    /// </summary>
    public CullingChangeListener addCullingChangeListener(CullingChangeListener.OnVisibilityChangedHandler onVisibilityChangedHandler, CullingChangeListener.OnDistanceBandIndexChangedHandler onDistanceBandIndexChangedHandler = null) {
        CullingChangeListener newCullingChangeListener = null;
        // Doubles the capacity, e.g. the 65th listener grows the array from 64 to 128. The
        // existing spheres are copied before the array is swapped.
        if (this.cullingChangeListeners.Count + 1 > spheres.Length) {
            BoundingSphere[] newSpheres = new BoundingSphere[spheres.Length * 2];
            for (int i = 0; i < cullingChangeListeners.Count; i++) {
                newSpheres[i] = spheres[i];
            }
            spheres = newSpheres;
            // The group is given the new array; listeners read spheres through
            // listenerGroup.spheres, so they follow it.
            cullingGroup.SetBoundingSpheres(spheres);
        }

        newCullingChangeListener = new CullingChangeListener(this, onVisibilityChangedHandler, onDistanceBandIndexChangedHandler);
        // A listener's index must always equal its position in the list and its sphere slot;
        // removal keeps this true.
        newCullingChangeListener.index = this.cullingChangeListeners.Count; //set the bounding spheres index in the CullingGroup
        this.cullingChangeListeners.Add(newCullingChangeListener);

        // Handlers run immediately with the defaults (not visible, band 0), before the sphere
        // count includes the new slot.
        newCullingChangeListener.triggerVisibilityChanged(); //set the initial visitbility state
        newCullingChangeListener.triggerDistanceBandIndexChanged();

        //update the bounding sphere count
        this.cullingGroup.SetBoundingSphereCount(cullingChangeListeners.Count);

        return newCullingChangeListener;
    }

    public void removeCullingChangeListener(CullingChangeListener cullingChangeListener) {
        // Null or unknown listeners are ignored. Remove has already shifted the later entries down
        // by one.
        if(cullingChangeListener == null || !this.cullingChangeListeners.Remove(cullingChangeListener)) {
            return;
        }

        int indexRemoved = cullingChangeListener.index;
        // Moves the last sphere into the removed slot. The list is mirrored below, e.g. [A,B,C,D]
        // minus B becomes [A,D,C] for both the spheres and the listeners.
        cullingGroup.EraseSwapBack(indexRemoved);

        // When the last listener was removed, nothing moves.
        if (indexRemoved < cullingChangeListeners.Count) {
            CullingChangeListener listenerSwapped = cullingChangeListeners[cullingChangeListeners.Count - 1];
            this.cullingChangeListeners.RemoveAt(cullingChangeListeners.Count - 1);
            this.cullingChangeListeners.Insert(indexRemoved, listenerSwapped);
            listenerSwapped.index = indexRemoved;
        }

        this.cullingGroup.SetBoundingSphereCount(cullingChangeListeners.Count);
    }

    private bool isVisible(CullingChangeListener cullingChangeListener) {
        return this.cullingGroup.IsVisible(cullingChangeListener.index);
    }

    private void onStateChanged(CullingGroupEvent evt) {
        // evt.index is a sphere slot, which equals the listener's list position.
        cullingChangeListeners[evt.index].onStateChanged(evt);
    }

    public virtual void Dispose() {
        if (this.cullingGroup != null) {
            this.cullingGroup.Dispose();
        }
        this.cullingChangeListeners.Clear();
    }
}

/// <summary>
/// Used for listening changes in visibility or distance band. Use it instead of CullingGroup.onStateChanged because a cull can receive 4 calls at once (enter in, ent out, then enter in, then exit out!!!). When this happens this made any state depending on visibility like audio playback or particle emission throw an error. That doesn't happen when using CullingChangeListener as it fires exactly once for any kind of state changes.
/// </summary>
public class CullingChangeListener
{
    public delegate void OnVisibilityChangedHandler(bool visible);
    public delegate void OnDistanceBandIndexChangedHandler(int distanceBandIndex);

    //the index to this Culling's sphere in the Culling Group for which this culling has been registered.
    public int index;

    private OnVisibilityChangedHandler onVisibilityChangedHandler;
    private OnDistanceBandIndexChangedHandler onDistanceBandIndexChangedHandler;
    private CullingChangeListenersGroup listenerGroup;

    public CullingChangeListener(CullingChangeListenersGroup listenerGroup, OnVisibilityChangedHandler onVisibilityChangedHandler, OnDistanceBandIndexChangedHandler onDistanceBandIndexChangedHandler) {
        this.listenerGroup = listenerGroup;
        this.onVisibilityChangedHandler = onVisibilityChangedHandler;
        this.onDistanceBandIndexChangedHandler = onDistanceBandIndexChangedHandler;
    }

    public BoundingSphere boundingSphere {
        get {
            // Valid only while registered. Another listener's removal can change index.
            return listenerGroup.spheres[index];
        }
        set {
            listenerGroup.spheres[index] = value;
        }
    }

    public bool visible {
        get;
        private set;
    }

    public int distanceBandIndex {
        get;
        private set;
    }

    public void onStateChanged(CullingGroupEvent evt) {
        // Handlers fire only when the state differs from the last stored one, so repeated events
        // with the same state are ignored.
        if (evt.isVisible != visible) {
            this.visible = evt.isVisible;
            triggerVisibilityChanged();
        }
        if (evt.currentDistance != distanceBandIndex) {
            this.distanceBandIndex = evt.currentDistance;
            triggerDistanceBandIndexChanged();
        }
    }

    /// <summary>
    /// The visibility handler is called without a null check, unlike the band handler.
    /// </summary>
    public void triggerVisibilityChanged() {
        onVisibilityChangedHandler(visible);
    }

    public void triggerDistanceBandIndexChanged() {
        if (onDistanceBandIndexChangedHandler == null) {
            return;
        }
        onDistanceBandIndexChangedHandler(distanceBandIndex);
    }
}
