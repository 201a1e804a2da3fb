/*
 * Shows a panel while the game saves: it starts off to the right by its own width and fully
 * transparent, slides into view and fades in when a save starts, then slides back out when the
 * save ends. Each transition runs as a coroutine, and every start stops any running one so only
 * one animation moves the panel. Both event handlers act only while GameController reports
 * finishedSavingGame as true.
 */
using System.Collections;
using UnityEngine;

namespace Parkitect.UI
{
    public class SavingNotification : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();


            // The animator stays off while the panel is hidden; animateSlideOut turns it on and
            // animateSlideIn turns it off again.
            animator.enabled = false;

            var anchoredPos = rectTransform.anchoredPosition;
            anchoredPos.x = rectTransform.rect.width;
            rectTransform.anchoredPosition = anchoredPos;
            canvasGroup.alpha = 0;

            EventManager.Instance.OnGameSavingStarted += onGameSavingStarted;
            EventManager.Instance.OnGameSaved += onGameSaved;
        }

        private void OnDestroy()
        {
            // Unsubscribing here keeps the events from calling into a destroyed object.
            EventManager.Instance.OnGameSavingStarted -= onGameSavingStarted;
            EventManager.Instance.OnGameSaved -= onGameSaved;
        }

        private void onGameSavingStarted()
        {
            if (GameController.Instance.finishedSavingGame)
            {
                slideOut();
            }
        }

        private void onGameSaved()
        {
            if (GameController.Instance.finishedSavingGame )
            { 
                slideIn();
            }
        }

        private void slideOut()
        {
            StopAllCoroutines();
            StartCoroutine(animateSlideOut());
        }

        private void slideIn()
        {
            StopAllCoroutines();
            StartCoroutine(animateSlideIn());
        }

        private IEnumerator animateSlideOut()
        {

            yield return new WaitForEndOfFrame();

            animator.enabled = true;

            var pos = rectTransform.anchoredPosition;

            var t = 0f;
            while (t < 1f)
            {
                // Unscaled time keeps this running while timeScale is zero; adding two times the
                // delta reaches t = 1 after about half a second.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2f);

                pos.x = Mathfx.QuinticOut(rectTransform.rect.width, 0f, t);
                rectTransform.anchoredPosition = pos;

                canvasGroup.alpha = Mathfx.QuinticOut(0, 1, t);
                yield return null;
            }

        }

        private IEnumerator animateSlideIn()
        {
            var pos = rectTransform.anchoredPosition;

            var t = 0f;
            while (t < 1f)
            {
                // Ten times the delta makes the exit take about a tenth of a second.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10f);

                pos.x = Mathfx.QuinticIn(0, rectTransform.rect.width, t);
                rectTransform.anchoredPosition = pos;

                yield return null;
            }

            // Alpha drops to zero in one step once the panel is off screen, not gradually.
            canvasGroup.alpha = 0;
            animator.enabled = false;
        }
    }
}
