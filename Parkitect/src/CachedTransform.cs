/*
 * Mirrors a Unity Transform's world and local pose, parent and matrices in fields so reads avoid
 * engine calls, and buffers writes until syncWrite pushes them back. syncRead pulls fresh values
 * only when the engine flags the transform as changed, and then refreshes every other cache on the
 * same transform because it clears that shared flag. Writes set dirty flags; syncWrite applies the
 * parent first, then either the changed local values or the world pose. The matrices change only
 * on a read, so setting position does not affect TransformPoint until the write is applied and
 * read back.
 */
using UnityEngine;

public class CachedTransform
{
    private Vector3 __position;
    private Quaternion __rotation;
    private Vector3 __localPosition;
    private Quaternion __localRotation;
    private Transform __parent;
    private Matrix4x4 __localToWorldMatrix;
    private Matrix4x4 __worldToLocalMatrix;

    private bool localPositionHasChanged;
    private bool localRotationHasChanged;

    public bool hasChanged;
    public bool parentHasChanged { get; private set; }

    public bool dontSyncPositionAfterParentChange;

    public Transform linkedTransform { get; private set; }

    public bool hasBeenKilled { get; private set; }

    public CachedTransform(Transform transform)
    {
        this.linkedTransform = transform;
        // Forces the first syncRead to load the current pose even if the engine flag was clear.
        this.linkedTransform.hasChanged = true;
        this.syncRead();

        CachedTransformSynchronizer.Instance.addAssoc(transform, this);
    }

    public bool isValid()
    {
        return !this.hasBeenKilled &&
               this.linkedTransform != null;
    }

    public void kill()
    {
        CachedTransformSynchronizer.Instance.removeAssoc(this.linkedTransform, this);
        this.linkedTransform = null;
        this.hasBeenKilled = true;
    }

    public void syncRead(bool force = false)
    {
        // force lets a sibling read bypass the flag that the initiating call has just cleared.
        if (this.linkedTransform.hasChanged || force)
        {
            this.linkedTransform.hasChanged = false;

            this.__position = linkedTransform.position;
            this.__rotation = linkedTransform.rotation;
            this.__localToWorldMatrix = linkedTransform.localToWorldMatrix;
            this.__worldToLocalMatrix = linkedTransform.worldToLocalMatrix;
            this.__parent = linkedTransform.parent;
            this.__localPosition = linkedTransform.localPosition;
            this.__localRotation = linkedTransform.localRotation;

            // Only the initiating read fans out; forced reads do not, so the sibling refresh
            // cannot recurse.
            if (!force)
            {
                foreach (var cachedTransform in CachedTransformSynchronizer.Instance.getCachedTransforms(this.linkedTransform))
                {
                    if (cachedTransform != this)
                    {
                        cachedTransform.syncRead(/*force*/ true);
                    }
                }
            }
        }
    }

    public void syncWrite()
    {
        if (this.hasChanged)
        {
            this.syncWriteParent();

            // With a parent, only explicitly set local values are written; a change made only
            // through position or rotation is not written in that case.
            if (this.parent != null)
            {
                if (this.localPositionHasChanged)
                    this.linkedTransform.localPosition = this.__localPosition;

                if (this.localRotationHasChanged)
                    this.linkedTransform.localRotation = this.__localRotation;
            }
            else
            {
                this.linkedTransform.SetPositionAndRotation(this.__position, this.__rotation);
            }

            this.hasChanged = false;
            this.localPositionHasChanged = false;
            this.localRotationHasChanged = false;
        }

        // Cleared on every call, so the flag only covers the next write.
        this.dontSyncPositionAfterParentChange = false;
    }

    public void syncWriteParent()
    {
        if (this.parentHasChanged)
        {
            this.parentHasChanged = false;

            // Reparenting through Transform.parent keeps the world pose, so the local values
            // change; the cache is re-read unless local values are pending or the caller opted
            // out.
            if (this.linkedTransform.parent != this.__parent)
            {
                this.linkedTransform.parent = this.__parent;

                // new parent could mean the position or rotation on screen changed
                // always read from transform if this was not declared explicitly before
                if (!this.dontSyncPositionAfterParentChange &&
                    !this.localPositionHasChanged &&
                    !this.localRotationHasChanged)
                {
                    this.syncRead();
                }
            }

            this.dontSyncPositionAfterParentChange = false;
        }
    }

    public Vector3 position
    {
        get { return this.__position; }
        set
        {
            this.__position = value;
            this.hasChanged = true;
        }
    }

    public Quaternion rotation
    {
        get { return this.__rotation; }
        set
        {
            this.__rotation = value;
            this.hasChanged = true;
        }
    }

    public Vector3 localPosition
    {
        get { return this.__localPosition; }
        set
        {
            this.__localPosition = value;
            this.hasChanged = true;
            this.localPositionHasChanged = true;
        }
    }

    public Quaternion localRotation
    {
        get { return this.__localRotation; }
        set
        {
            this.__localRotation = value;
            this.hasChanged = true;
            this.localRotationHasChanged = true;
        }
    }

    public Matrix4x4 localToWorldMatrix
    {
        get { return this.__localToWorldMatrix; }
    }

    public Matrix4x4 worldToLocalMatrix
    {
        get { return this.__worldToLocalMatrix; }
    }

    public Transform parent
    {
        get { return this.__parent; }
        set
        {
            this.__parent = value;
            this.parentHasChanged = true;
            this.hasChanged = true;
            // Assigning a parent drops pending local changes, so set localPosition and
            // localRotation after the parent.
            this.localPositionHasChanged = false;
            this.localRotationHasChanged = false;
        }
    }

    public CachedTransform cachedParent
    {
        set
        {
            // Order matters: parent first, because its setter clears the local flags that the next
            // two lines set again. Local values come from this cache's world pose and the other
            // cache's stored matrix and rotation.
            this.parent = value.linkedTransform;
            this.localPosition = value.InverseTransformPoint(this.__position);
            this.localRotation = value.InverseTransformRotation(this.__rotation);
        }
    }

    public Vector3 eulerAngles
    {
        get { return this.rotation.eulerAngles; }
        set { this.rotation = Quaternion.Euler(value); }
    }

    public Vector3 right
    {
        get { return this.rotation * Vector3.right; }
        // FromToRotation gives the shortest turn from the axis, so any roll about the new axis is
        // not kept.
        set { this.rotation = Quaternion.FromToRotation(Vector3.right, value); }
    }

    public Vector3 up
    {
        get { return this.rotation * Vector3.up; }
        set { this.rotation = Quaternion.FromToRotation(Vector3.up, value); }
    }

    public Vector3 forward
    {
        get { return this.rotation * Vector3.forward; }
        // LookRotation uses world up as the up hint.
        set { this.rotation = Quaternion.LookRotation(value); }
    }

    public Vector3 InverseTransformPoint(Vector3 position)
    {
        return this.__worldToLocalMatrix.MultiplyPoint3x4(position);
    }

    public Quaternion InverseTransformRotation(Quaternion rotation)
    {
        // Rotation relative to this cache's last read world rotation.
        return Quaternion.Inverse(this.__rotation) * rotation;
    }

    public Vector3 TransformPoint(Vector3 position)
    {
        return this.__localToWorldMatrix.MultiplyPoint3x4(position);
    }
}
