/*
 * Puts itself under the world space canvas in Awake and counts itself there, so the canvas stays
 * enabled while it exists, and uncounts itself in OnDestroy; each LateUpdate it copies the main
 * camera's rotation.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    // A label placed in the world on the world space canvas (the height of a builder marker, the stats of a
    // coaster); it always faces the camera.
    public class UIWorldSpaceText : MonoBehaviour
    {
        public TextMeshProUGUI text;

        protected CanvasGroup canvasGroup;

        private UIWorldSpaceController worldSpaceController;

        public RectTransform rectTransform { get; private set; }

        protected virtual void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
            // Added when missing, so canvasGroup is never null for subclasses.
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            worldSpaceController = UIWorldSpaceController.Instance;
            if (worldSpaceController != null)
            {
                // false keeps the local position, rotation and scale as they are, now relative to
                // the canvas.
                rectTransform.SetParent(worldSpaceController.rectTransform, false);
                worldSpaceController.onAddWorldSpaceUI();
            }
        }

        protected virtual void LateUpdate()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                rectTransform.rotation = camera.transform.rotation;
            }
        }

        protected virtual void OnDestroy()
        {
            // Uses the controller cached in Awake, so it only uncounts when it counted itself and
            // the count stays balanced.
            if (worldSpaceController != null)
            {
                worldSpaceController.onRemoveWorldSpaceUI();
            }
        }
    }
}
