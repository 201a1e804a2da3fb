/*
 * Fades a ScrollRect's scrollbars out when the content fits and back in when it doesn't. Start
 * waits until the end of the first frame before reading scrollbar sizes. It then wraps each
 * attached scrollbar in ScrollbarClass and re-checks it on every scroll value change.
 * ScrollbarClass compares the bar size against disableRange and runs the fade coroutines on the
 * Scrollbar itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    [RequireComponent(typeof (ScrollRect))]
    public class AutoHideUIScrollbar : UIBehaviour
    {
        class ScrollbarClass
        {
            public Scrollbar bar;
            public CanvasGroup canvasGroup;
            public bool active = true;

            bool vertical;

            public ScrollbarClass(Scrollbar bar, bool vertical)
            {
                this.bar = bar;
                this.vertical = vertical;

                // A CanvasGroup is added when missing, so one alpha value can fade the whole bar.
                canvasGroup = bar.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                    canvasGroup = bar.gameObject.AddComponent<CanvasGroup>();

                // A handle filling more than 99% of the track means nothing to scroll, so the bar
                // starts hidden with no animation.
                if (bar.size > disableRange)
                {
                    active = false;
                    bar.enabled = false;
                    canvasGroup.alpha = 0;
                }
            }

            public void triggerCheckIfNeeded()
            {
                // A fade starts only when the size crosses the threshold against the current
                // state, so repeated scroll events don't restart it. A size of exactly 0.99
                // changes nothing.
                if (active && bar.size > disableRange)
                    setActive(false);
                else if (!active && bar.size < disableRange)
                    setActive(true);
            }

            void setActive(bool active)
            {
                // Stopping every coroutine on the Scrollbar first keeps an earlier fade from
                // fighting the new one over alpha.
                bar.StopAllCoroutines();

                if (active == false)
                    bar.StartCoroutine(animateDisable());
                else
                    bar.StartCoroutine(animateEnable());

                this.active = active;
            }

            IEnumerator animateDisable()
            {
                // Disabled at once so the bar stops taking input while it fades.
                bar.enabled = false;

                float t = 0;
                while (t < 1f)
                {
                    // The fade-out takes about 0.25 s of real time and the fade-in about 0.125 s.
                    // t overshoots 1 on the last frame, so alpha is set to its end value after
                    // each loop.
                    t += Time.unscaledDeltaTime*4;
                    canvasGroup.alpha = 1 - t;
                    yield return null;
                }
                canvasGroup.alpha = 0;
            }

            IEnumerator animateEnable()
            {
                bar.enabled = true;

                float t = 0;
                while (t < 1f)
                {
                    t += Time.unscaledDeltaTime*8;
                    canvasGroup.alpha = t;
                    yield return null;
                }
                canvasGroup.alpha = 1;
            }
        }

        const float disableRange = 0.99f;

        ScrollRect scrollRect;

        ScrollbarClass scrollbarVertical;
        ScrollbarClass scrollbarHorizontal;

        IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();

            scrollRect = gameObject.GetComponent<ScrollRect>();

            if (scrollRect.verticalScrollbar != null)
            {
                scrollbarVertical = new ScrollbarClass(scrollRect.verticalScrollbar, true);
                // Both bars listen to the scroll rect's single onValueChanged event, and each
                // listener re-checks only its own bar.
                scrollRect.onValueChanged.AddListener((Vector2 value) => scrollbarVertical.triggerCheckIfNeeded());
            }

            if (scrollRect.horizontalScrollbar != null)
            {
                scrollbarHorizontal = new ScrollbarClass(scrollRect.horizontalScrollbar, false);
                scrollRect.onValueChanged.AddListener((Vector2 value) => scrollbarHorizontal.triggerCheckIfNeeded());
            }

            if (scrollbarVertical == null && scrollbarHorizontal == null)
            {
                Debug.LogWarning("Must have a horizontal or vertical scrollbar attached to the Scroll Rect for AutoHideUIScrollbar to work");
            }
        }
    }
}
