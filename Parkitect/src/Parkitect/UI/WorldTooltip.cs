/*
 * Keeps a tooltip at its world point's screen position each LateUpdate and shows or hides it by
 * scaling it. show, showInstantly, hide, kill and setExpanded all end in a target scale, animated
 * by one coroutine at a time or set directly while the object is inactive. isKilled and, for
 * collapsible tooltips, isExpanded decide which of these calls take effect, and a killed tooltip
 * is destroyed once it has shrunk. OnDestroy tells the WorldTooltipController the tooltip is gone.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    // A tooltip that points at a place in the world: it sits on the world overlay canvas at the screen position
    // of its world position (moved by screenOffset, its arrow by arrowScreenOffset) and grows in when shown and
    // shrinks away when hidden or killed. A collapsible tooltip only shows while it is the active one of the
    // WorldTooltipController (its list entry is hovered).
    public class WorldTooltip : MonoBehaviour
    {
        /// <summary>
        /// Progress per unscaled second, so one animation takes about 1/6 second: at 60 fps t grows
        /// by 0.1 a frame, about 10 frames.
        /// </summary>
        private const float animationSpeed = 6f;

        public TextMeshProUGUI tooltipText;

        [SerializeField] protected RectTransform arrow;

        protected Vector3 worldPosition;
        protected Vector3 screenOffset;
        protected Vector3 arrowScreenOffset;
        protected Vector3 targetScale = Vector3.one;
        protected bool isAnimating;

        private bool collapsible;
        private bool isExpanded;
        private bool isKilled;
        private Coroutine animationCoroutine;
        private CanvasGroup canvasGroup;
        private RectTransform rectTransform;

        protected virtual void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            // Starts invisible until show or showInstantly scales it up.
            transform.localScale = Vector3.zero;
        }

        protected virtual void Start()
        {
            if (UIWorldOverlayController.Instance != null)
            {
                // false keeps its local scale, so the zero scale set in Awake survives the move.
                transform.SetParent(UIWorldOverlayController.Instance.transform, false);
            }

            updatePosition();
        }

        protected virtual void LateUpdate()
        {
            updatePosition();
        }

        protected virtual void OnDestroy()
        {
            WorldTooltipController.onTooltipDestroyed(this);
        }

        public void setData(Vector3 worldPosition, string text)
        {
            this.worldPosition = worldPosition;
            if (tooltipText != null)
            {
                tooltipText.text = text;
            }

            updatePosition();
        }

        protected void setCollapsible(bool collapsible)
        {
            this.collapsible = collapsible;
            // A collapsible tooltip that isn't the active one snaps to zero at once, cancelling
            // any running grow animation.
            if (collapsible && !isExpanded)
            {
                stopAnimation();
                transform.localScale = Vector3.zero;
            }
        }

        // called by the WorldTooltipController when this tooltip becomes the active one or stops being it
        public void setExpanded(bool expanded)
        {
            // Stored even when not collapsible, so a later setCollapsible(true) knows whether to
            // hide it.
            isExpanded = expanded;
            if (!collapsible)
            {
                return;
            }

            if (expanded)
            {
                // The last sibling is drawn over the other overlay elements.
                transform.SetAsLastSibling();
                show();
            }
            else
            {
                // Passing isKilled destroys a killed tooltip once it has shrunk.
                animateTo(Vector3.zero, isKilled);
            }
        }

        public void show()
        {
            if (isKilled || (collapsible && !isExpanded))
            {
                return;
            }

            // Activated before animateTo, which only animates an active object and would otherwise
            // set the scale at once.
            gameObject.SetActive(true);
            updatePosition();
            animateTo(targetScale, false);
        }

        public void showInstantly()
        {
            if (isKilled)
            {
                return;
            }

            gameObject.SetActive(true);
            stopAnimation();
            // A collapsed collapsible tooltip stays at zero even here.
            transform.localScale = collapsible && !isExpanded ? Vector3.zero : targetScale;
            updatePosition();
        }

        public void hide()
        {
            // An inactive tooltip is left as it is; hide only shrinks and never deactivates.
            if (isKilled || !gameObject.activeInHierarchy)
            {
                return;
            }

            animateTo(Vector3.zero, false);
        }

        public void kill()
        {
            if (isKilled)
            {
                return;
            }

            // Set first, so later show, hide and kill calls do nothing.
            isKilled = true;
            if (!gameObject.activeInHierarchy)
            {
                // Coroutines can't run on an inactive object, so it is destroyed right away.
                Destroy(gameObject);
                return;
            }

            animateTo(Vector3.zero, true);
        }

        private void animateTo(Vector3 scale, bool destroyAfterwards)
        {
            if (!gameObject.activeInHierarchy)
            {
                // Unity can't start a coroutine on an inactive object, so the target scale is
                // applied at once.
                transform.localScale = scale;
                return;
            }

            // Only one scale animation runs at a time; a new one starts from the current scale.
            stopAnimation();
            animationCoroutine = StartCoroutine(animateScale(scale, destroyAfterwards));
        }

        private void stopAnimation()
        {
            if (animationCoroutine != null)
            {
                StopCoroutine(animationCoroutine);
                animationCoroutine = null;
            }

            isAnimating = false;
        }

        private IEnumerator animateScale(Vector3 scale, bool destroyAfterwards)
        {
            isAnimating = true;
            Vector3 startScale = transform.localScale;
            for (float t = 0f; t < 1f;)
            {
                // Unscaled time keeps it animating while the game is paused; clamping lands t on
                // exactly 1, so the loop ends.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * animationSpeed);
                transform.localScale = Vector3.Lerp(startScale, scale, Mathfx.Hermite(0f, 1f, t));
                yield return null;
            }

            transform.localScale = scale;
            isAnimating = false;
            animationCoroutine = null;

            if (destroyAfterwards)
            {
                Destroy(gameObject);
            }
        }

        private void updatePosition()
        {
            Camera camera = Camera.main;
            if (camera == null || rectTransform == null)
            {
                return;
            }

            Vector3 screenPosition = camera.WorldToScreenPoint(worldPosition);

            // nothing to point at behind the camera
            bool inFront = screenPosition.z > 0f;
            // z is the distance in front of the camera; hiding by alpha instead of deactivating
            // keeps a running animation going and lets the tooltip reappear when the point comes
            // back in front.
            canvasGroup.alpha = inFront ? 1f : 0f;
            if (!inFront)
            {
                return;
            }

            // Only x and y are used as the screen position; screenOffset and arrowScreenOffset are
            // added in the same screen units.
            screenPosition.z = 0f;
            rectTransform.position = screenPosition + screenOffset;
            if (arrow != null)
            {
                arrow.position = screenPosition + arrowScreenOffset;
            }
        }
    }
}
