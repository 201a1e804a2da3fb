/*
 * Base behaviour for a track support. Subclasses place geometry in build and may record bounding
 * volumes there. The shared hideUnhide step deactivates the object whenever any recorded volume
 * overlaps the build-volume collision layer. Initialize and rebuild both run createInstanceObject,
 * build and hideUnhide in that order, then queue onSupportsMoved on every parent listener through
 * DelayedExecution with zero delay. rebuild also needs a parent BuildableObject and swaps its
 * mouse colliders around the rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Support : MonoBehaviour
{
    public GameObject supportTopGO;
    public GameObject supportBaseGO;
    public GameObject plopParticlesGO;

    [NonSerialized]
    public Vector3 bottom;
    /// <summary>
    /// Filled by build. isVisible tests only these volumes, so a support that records none is
    /// always shown.
    /// </summary>
    protected List<BoundingVolume> boundingVolumes = new List<BoundingVolume>();

    protected virtual void OnDestroy() {}

    public virtual bool rebuild()
    {
        
        // Returns false without touching the object when no BuildableObject is found among the
        // parents.
        BuildableObject buildableObject = GetComponentInParent<BuildableObject>();
        if (buildableObject == null)
        {
            return false;
        }

        // Reactivated first because an earlier hideUnhide may have disabled it. The clear stops
        // volumes from the old geometry from hiding the new one.
        gameObject.SetActive(true);
        boundingVolumes.Clear();
        // Colliders are removed before the geometry is rebuilt and re-added afterwards, once the
        // new visibility has already been applied.
        MouseCollisions.Instance.removeColliders(buildableObject, gameObject);
        this.createInstanceObject();
        bool success = build();
        hideUnhide();
        MouseCollisions.Instance.addColliders(buildableObject, gameObject, true);
        
        foreach (ISupportsMovedListener l in GetComponentsInParent<ISupportsMovedListener>())
        {
            DelayedExecution.add(
                l.gameObject, 
                new DelayedExecution.DelayedMethod(l.onSupportsMoved),
                0.0f);
        }

        return success;
    }
    
    protected virtual bool build()
    {
        return false;
    }
    
    protected virtual void createInstanceObject()
    {
    }

    public virtual void Initialize()
    {
        this.createInstanceObject();
        this.build();
        this.hideUnhide();
        
        foreach (ISupportsMovedListener l in GetComponentsInParent<ISupportsMovedListener>())
        {
            DelayedExecution.add(
                l.gameObject, 
                new DelayedExecution.DelayedMethod(l.onSupportsMoved),
                0.0f);
        }
    }

    public virtual void animateSpawn(float delay)
    {
        SupportScaleAnimator supportScaleAnimator = gameObject.AddComponent<SupportScaleAnimator>();
        supportScaleAnimator.bottom = this.bottom;
        supportScaleAnimator.delay = delay;
        supportScaleAnimator.plopParticlesGO = this.plopParticlesGO;
    }    
    
    protected virtual bool isVisible()
    {
        foreach (BoundingVolume v in this.boundingVolumes)
        {
            if (Collisions.Instance.check(
                v,
                BoundingVolume.Layers.Buildvolume))
            {
                return false;
            }
        }
        return true;
    }
    
    public virtual void setBottom(Vector3 bottom)
    {
        this.bottom = bottom;
    }
    
    public virtual void onNewPossiblyCollidingObjectBuilt()
    {
        this.hideUnhide(true);
    }
    
    protected virtual void hideUnhide(bool possiblyCollidesWithNewObject = false)
    {
        if (!this.isVisible())
        {
            this.gameObject.SetActive(false);
            this.onBecameInvisible(possiblyCollidesWithNewObject);
        }
        else
        {
            this.gameObject.SetActive(true);
            this.onBecameVisible(possiblyCollidesWithNewObject);
        }
    }

    protected virtual void onBecameInvisible(bool collidesWithNewObject)
    {
    }

    protected virtual void onBecameVisible(bool collidesWithNewObject)
    {
    }
}
