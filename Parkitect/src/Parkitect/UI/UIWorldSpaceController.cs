using UnityEngine;

namespace Parkitect.UI
{
    // The world space canvas for UI placed in the world (height labels, drag handles, segment settings). It is
    // only enabled while some UI is on it: each element adds itself when it comes and removes itself when it
    // goes.
    public class UIWorldSpaceController : MonoBehaviour
    {
        public static UIWorldSpaceController Instance { get; private set; }

        private Canvas canvas;
        /// <summary>
        /// The number of elements on the canvas. The canvas is enabled only while it is above zero.
        /// </summary>
        private int worldSpaceUICount;

        public RectTransform rectTransform { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UIWorldSpaceController instance!");
            }

            Instance = this;
            rectTransform = GetComponent<RectTransform>();
            canvas = GetComponent<Canvas>();
            // With no elements yet, the canvas starts disabled.
            updateCanvasEnabled();
        }

        public void onAddWorldSpaceUI()
        {
            worldSpaceUICount++;
            updateCanvasEnabled();
        }

        public void onRemoveWorldSpaceUI()
        {
            // Clamped, so an unmatched remove cannot drive the count negative and keep the canvas
            // off after a later add.
            worldSpaceUICount = Mathf.Max(0, worldSpaceUICount - 1);
            updateCanvasEnabled();
        }

        private void updateCanvasEnabled()
        {
            if (canvas != null)
            {
                canvas.enabled = worldSpaceUICount > 0;
            }
        }
    }
}
