/*
 * Turns left-button drags on the title bar into moves of the parent window frame. The frame is
 * raised when the drag starts, clamped after each step, and its settings are saved once the drag
 * ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    // The title bar of a window frame: dragging it moves the window (which stays reachable on the screen)
    // and the new position is saved for the next time the window opens.
    public class UIWindowTitlebar : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private RectTransform __rectTransform;
        private UIWindowFrame windowFrame;

        public RectTransform rectTransform
        {
            get
            {
                if (__rectTransform == null)
                {
                    // Looked up on first use and then kept.
                    __rectTransform = GetComponent<RectTransform>();
                }

                return __rectTransform;
            }
        }

        private void Awake()
        {
            windowFrame = GetComponentInParent<UIWindowFrame>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Drags with other buttons neither move nor raise the window.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            UIWindowsController.Instance.requestBringWindowToFront(windowFrame);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // The pointer delta is added to the frame's world position unchanged, and
            // limitToScreenBounds runs after every step rather than only at the end.
            windowFrame.rectTransform.position += new Vector3(eventData.delta.x, eventData.delta.y);
            windowFrame.limitToScreenBounds();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Saving only at the end writes the position once per drag instead of every frame.
            windowFrame.saveSettings();
        }
    }
}
