/*
 * Screen overlay icon that tracks a world point, drifts upward, fades out and then destroys
 * itself. Each LateUpdate lowers alpha and raises position.y by the same step, a fifth of the
 * unscaled frame time. Starting from full alpha, it lasts about five seconds and rises about one
 * unit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class EmotiFloat : MonoBehaviour
    {
        public Image icon;

        public Vector3 position;

        private CanvasGroup canvasGroup;

        private void Awake()
        {
            this.canvasGroup = base.GetComponent<CanvasGroup>();
            // The icon is replaced with this object's own Image, whatever was assigned before.
            this.icon = base.GetComponent<Image>();
        }

        private void Start()
        {
            base.transform.SetParent(UIWorldOverlayController.Instance.transform, false);
            this.updatePosition();
        }

        private void LateUpdate()
        {
            this.updatePosition();
            float fadeStep = Time.unscaledDeltaTime / 5f;
            this.canvasGroup.alpha -= fadeStep;
            this.position.y += fadeStep;
            if (this.canvasGroup.alpha <= 0f)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }

        private void updatePosition()
        {
            base.transform.position = Camera.main.WorldToScreenPoint(this.position);
        }


    }
}
