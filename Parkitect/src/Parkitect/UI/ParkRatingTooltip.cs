/*
 * Turns the rating bars panel into a hover tooltip. show activates the object and, unless it is
 * already shown, waits a quarter of an unscaled second before making it visible through the canvas
 * group's alpha. hide makes it transparent and deactivates it on the next frame. isActive is true
 * only while the tooltip is fully shown; other code reads it through getIsActive. Each call stops
 * the running coroutines first, so a show and a hide never overlap.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class ParkRatingTooltip : ParkRatingBarsUpdater
    {
        private CanvasGroup canvasGroup;
        private bool isActive;

        public RectTransform rectTransform { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            canvasGroup = GetComponent<CanvasGroup>();
            rectTransform = GetComponent<RectTransform>();
        }

        public void show()
        {
            StopAllCoroutines();
            gameObject.SetActive(true);
            StartCoroutine(animateShow());
        }

        public void hide()
        {
            // Does nothing when the object is already inactive.
            if (!gameObject.activeSelf) return;

            StopAllCoroutines();
            StartCoroutine(animateHide());
        }

        IEnumerator animateShow()
        {
            // The delay applies only when coming from hidden, so repeated show calls while visible
            // take effect at once.
            if (!isActive)
                yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.25f));

            isActive = true;
            canvasGroup.alpha = 1f;
        }

        IEnumerator animateHide()
        {
            // Alpha drops first, and deactivation waits one frame.
            canvasGroup.alpha = 0f;

            yield return null;

            isActive = false;
            gameObject.SetActive(isActive);
        }

        public bool getIsActive()
        {
            return isActive;
        }
    }
}
