/*
 * Selection tool that marks deletable buildable objects for destruction. Each selected object and
 * the objects belonging to it get a pulsing red material, and a confirmation bubble opens with the
 * first selection. Confirming destructs the remaining deletable selections, highest first, and
 * clears the selection; closing the bubble removes the tool. The material is cloned on enable,
 * recolored every tick and destroyed on removal.
 */
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;

public class BulldozerTool : ObjectSelectionTool
{
    public RectTransform attachedToRectTransform;

    private ConfirmationBubble confirmationBubble;

    private Material currentlySelectedSegmentMaterialInstance;

    private float ghostPulse;

    public BulldozerTool()
    {
        // Only objects passing isDeleteableObject can be selected; the add handler checks it again
        // before marking.
        base.objectFilter = this.isDeleteableObject;
        OnAddedSelectedObject += onAddedSelectedObject;
        OnRemovedSelectedObject += onRemovedSelectedObject;
    }

    public override void onMouseToolEnable()
    {
        base.onMouseToolEnable();

        if (this.currentlySelectedSegmentMaterialInstance == null)
        {
            // A clone is used because tick rewrites its color every frame; it is created once and
            // reused until onMouseToolRemove destroys it.
            this.currentlySelectedSegmentMaterialInstance = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.selectedObjectMaterial
            );
        }
    }

    private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        if (!this.isDeleteableObject(selectedObject))
            return;

        var listOfObjectsBelongingToThisObject = new List<SerializedMonoBehaviour>();
        selectedObject.retrieveObjectsBelongingToThis(listOfObjectsBelongingToThisObject);

        foreach (var mono in listOfObjectsBelongingToThisObject)
        {
            Utility.attachMaterialManagerByObject(mono, "BulldozerSelectedObject", this.currentlySelectedSegmentMaterialInstance);
        }

        if (this.confirmationBubble == null)
        {
            // The bubble is opened only for the first selection and stays open when focus is lost;
            // its closing routes through onClosed.
            this.confirmationBubble = ConfirmationBubble.launch(this.attachedToRectTransform, this.onConfirmed);
            this.confirmationBubble.closeWhenFocusIsLost = false;
            this.confirmationBubble.OnClosed += this.onClosed;
        }
    }

    private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
    {
        if (selectedObject == null)
            return;

        var listOfObjectsBelongingToThisObject = new List<SerializedMonoBehaviour>();
        selectedObject.retrieveObjectsBelongingToThis(listOfObjectsBelongingToThisObject);

        foreach (var mono in listOfObjectsBelongingToThisObject)
        {
            Utility.destroyMaterialManagerByObject(mono, "BulldozerSelectedObject");
        }

        // The bubble closes once the last selected object is removed.
        if (this.getSelectedObjects().Count == 0)
        {
            if (this.confirmationBubble != null)
            {
                this.confirmationBubble.close();
                this.confirmationBubble = null;
            }
        }
    }

    private bool isDeleteableObject(SerializedMonoBehaviour selectedObject)
    {
        return selectedObject is BuildableObject && (selectedObject as BuildableObject).canBeDestroyedByPlayer();
    }

    private void onConfirmed()
    {
        // Selections may have been destroyed meanwhile, so nulls are dropped; the rest are passed
        // highest y position first.
        DestructManager.Instance.destruct(this.getSelectedObjects()
            .Where(o => o != null && isDeleteableObject(o))
            .OrderByDescending(o => o.transform.position.y)
            .ToArray());

        this.deselectAll();
        // Clearing the field here means onClosed skips its own deselectAll if the bubble closes
        // afterwards.
        this.confirmationBubble = null;
    }

    private void onClosed(bool lostFocus)
    {
        if (this.confirmationBubble != null)
        {
            this.deselectAll();
        }

        this.confirmationBubble = null;
        this.removeMouseTool();
    }

    public override void tick()
    {
        base.tick();

        // Unscaled time keeps the pulse running regardless of time scale; 5 radians per second
        // gives a period of about 1.26 seconds.
        this.ghostPulse += Time.unscaledDeltaTime * 5f;

        if (this.currentlySelectedSegmentMaterialInstance != null)
        {
            // The brightness factor runs from 0.5 to 0.75, so the red channel pulses between 0.4
            // and 0.6.
            this.currentlySelectedSegmentMaterialInstance.color =
                new Color(0.8f, 0f, 0f) * (0.5f + (1 + Mathf.Sin(this.ghostPulse)) * 0.125f);
        }
    }

    public override void onMouseToolRemove()
    {
        base.onMouseToolRemove();

        if (this.confirmationBubble != null)
        {
            this.confirmationBubble.close();
            this.confirmationBubble = null;
        }

        Object.Destroy(this.currentlySelectedSegmentMaterialInstance);
        this.currentlySelectedSegmentMaterialInstance = null;
    }
}
