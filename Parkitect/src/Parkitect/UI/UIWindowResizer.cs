using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    // The handle at the lower right corner of a window frame: dragging it resizes the window along the axes its
    // settings allow (the frame keeps the content within its minimum and maximum size and saves the size).
    public class UIWindowResizer : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        private UIWindowFrame windowFrame;
        private Canvas canvas;

        /// <summary>
        /// Both are found in the parents, so the handle must sit under a UIWindowFrame. Without a
        /// Canvas the drag delta is used unscaled.
        /// </summary>
        private void Awake()
        {
            windowFrame = GetComponentInParent<UIWindowFrame>();
            canvas = GetComponentInParent<Canvas>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Grabbing the handle with any button brings the window to the front.
            UIWindowsController.Instance.requestBringWindowToFront(windowFrame);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Only the left button resizes, and a window without settings is never resized.
            if (eventData.button != PointerEventData.InputButton.Left || windowFrame.windowSettings == null)
            {
                return;
            }

            // the drag is measured in screen pixels, the window size in canvas units
            Vector2 delta = eventData.delta;
            if (canvas != null && canvas.scaleFactor > 0f)
            {
                // e.g. a 10 pixel drag at scale factor 2 changes the size by 5 units.
                delta /= canvas.scaleFactor;
            }

            UIWindowSettings.Resizeability resizeability = windowFrame.windowSettings.resizeability;
            // An axis the settings do not allow gets no change.
            if ((resizeability & UIWindowSettings.Resizeability.Horizontal) == 0)
            {
                delta.x = 0f;
            }

            if ((resizeability & UIWindowSettings.Resizeability.Vertical) == 0)
            {
                delta.y = 0f;
            }

            windowFrame.resize(delta);
        }
    }
}
