using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    // An error message under a field of a form (FormValidation.showError): it follows the field and goes away
    // with it, after a few seconds if it hides by itself, or when it is clicked away.
    public class FormValidationMessage : MonoBehaviour
    {
        private const float autoHideSeconds = 4f;

        [SerializeField] private TextMeshProUGUI messageText;

        private RectTransform rectTransform;
        private RectTransform attachedTo;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Under the windows root as last sibling, so it draws above the windows.
            rectTransform.SetParent(UIWindowsController.Instance.transform, false);
            rectTransform.SetAsLastSibling();
        }

        public void setMessage(RectTransform attachedTo, string message, bool autoHide)
        {
            this.attachedTo = attachedTo;
            messageText.text = message;
            updatePosition();

            if (autoHide)
            {
                StartCoroutine(hideAfterDelay());
            }
        }

        private void LateUpdate()
        {
            // The message goes with its field when the field is destroyed or hidden.
            if (attachedTo == null || !attachedTo.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
                return;
            }

            // A click outside the field dismisses it; a click on the field keeps it.
            if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) &&
                !RectTransformUtility.RectangleContainsScreenPoint(attachedTo, Input.mousePosition))
            {
                Destroy(gameObject);
                return;
            }

            updatePosition();
        }

        // below the middle of the field
        private void updatePosition()
        {
            if (attachedTo == null)
            {
                return;
            }

            Vector3[] corners = new Vector3[4];
            // Corner 0 is bottom left and corner 3 bottom right.
            attachedTo.GetWorldCorners(corners);
            rectTransform.position = new Vector3((corners[0].x + corners[3].x) / 2f, corners[0].y);
        }

        private IEnumerator hideAfterDelay()
        {
            // Realtime, so the message also hides while the game is paused.
            yield return new WaitForSecondsRealtime(autoHideSeconds);
            Destroy(gameObject);
        }
    }
}
