/*
 * Button that opens the notification bar, with three effects. Update eases its CanvasGroup alpha
 * toward 1 while the pointer is over it or the alert counter is active, and toward 0.25 otherwise.
 * animate pulses its scale for each new peek. animateAlertBackground loops an expanding, fading
 * background until stopped. Each coroutine handle doubles as a running flag, so repeated starts
 * are ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Parkitect.UI
{
    public class NotificationBarToggleButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const float fadedAlpha = 0.25f;

        [SerializeField]
        private GameObject alertCounter;

        [SerializeField]
        private Image alertBackground;

        private Coroutine animateCoroutine;
        private Coroutine fadeAlphaCoroutine;
        private Coroutine alertBackgroundCoroutine;

        private CanvasGroup canvasGroup;
        private bool hovered;
        private float targetAlpha = fadedAlpha;

        void Awake()
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = fadedAlpha;
            alertBackground.gameObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            targetAlpha = 1f;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            targetAlpha = fadedAlpha;
        }

        /// <summary>
        /// Ignored while a pulse is running; the handle is cleared when the pulse ends.
        /// </summary>
        public void animateNewNotification()
        {
            if (animateCoroutine == null)
            {
                animateCoroutine = StartCoroutine(animate());
            }
        }

        IEnumerator animate()
        {
            var t = 0f;
            while (t < 1f)
            {
                t = Mathf.Clamp01(t + Time.deltaTime * 6f);

                // Scale peaks at 1.125 at t = 0.5 and returns to 1 at t = 1. At a rate of 6 per
                // second, the pulse takes about a sixth of a second of scaled time.
                gameObject.transform.localScale = Vector3.one + Vector3.one / 8f * Mathf.Sin(Mathf.PI * t);

                yield return null;
            }

            animateCoroutine = null;
        }

        void Update()
        {
            var alpha = targetAlpha;
            if(alertCounter.activeSelf)
            {
                alpha = 1f;
            }

            // Each frame closes a deltaTime*20 share of the remaining gap, about a third at 60
            // fps, so alpha settles within a few frames.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, alpha, Time.deltaTime * 20f);
        }

        public void startAnimateAlertBackground()
        {
            if(alertBackgroundCoroutine == null)
            {
                alertBackgroundCoroutine = StartCoroutine(animateAlertBackground());
            }
        }

        /// <summary>
        /// Also hides the background, because the stopped coroutine leaves it at its last scale and
        /// alpha.
        /// </summary>
        public void stopAnimateAlertBackground()
        {
            if(alertBackgroundCoroutine!=null)
            {
                StopCoroutine(alertBackgroundCoroutine);
                alertBackground.gameObject.SetActive(false);
                alertBackgroundCoroutine = null;
            }
        }

        /// <summary>
        /// Each cycle takes two unscaled seconds, growing the scale from 0 to 1 while alpha falls
        /// from 1 to 0. The outer loop never ends, so only stopAnimateAlertBackground halts it.
        /// </summary>
        IEnumerator animateAlertBackground()
        {
            alertBackground.gameObject.SetActive(true);

            while (true)
            {
                var t = 0f;
                while (t < 1f)
                {
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 2f);

                    var color = alertBackground.color;
                    color.a = 1 - t;

                    alertBackground.color = color;

                    alertBackground.transform.localScale = Vector3.one * t;

                    yield return null;
                }
            }
        }
    }
}
