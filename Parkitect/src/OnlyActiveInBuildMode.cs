/*
 * Shows its game object only while the player is building, meaning a construct or colour cursor or
 * a builder or selection tool is active, and re-checks this whenever the mouse tool or cursor
 * changes.
 */
using UnityEngine;

public class OnlyActiveInBuildMode : MonoBehaviour
{
    private void Awake()
    {
        // Sets the starting state before any event fires; the handlers stay subscribed while the
        // object is inactive, so it can switch itself back on.
        activeMouseToolChanged();
        InternalEventManager.Instance.OnActiveMouseToolChanged += activeMouseToolChanged;
        InternalEventManager.Instance.OnCursorChanged += activeMouseToolChanged;
    }
    
    private void OnDestroy()
    {
        InternalEventManager.Instance.OnActiveMouseToolChanged -= activeMouseToolChanged;
        InternalEventManager.Instance.OnCursorChanged -= activeMouseToolChanged;
    }

    private void activeMouseToolChanged()
    {
        IMouseTool activeMouseTool = GameController.Instance.getActiveMouseTool();
        this.gameObject.SetActive(CursorManager.Instance.cursorType == CursorType.CONSTRUCT
                                  || CursorManager.Instance.cursorType == CursorType.COLOR_PICKING
                                  || CursorManager.Instance.cursorType == CursorType.COLOR_DRAWING ||
                                  activeMouseTool is BuilderBase ||
                                  activeMouseTool is ObjectSelectionTool);
    }
}
