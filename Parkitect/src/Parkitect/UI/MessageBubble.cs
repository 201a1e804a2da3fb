/*
 * A pop-up text bubble that launch creates from a prefab and fills with text; the caller may then
 * position it and set its colors. On creation it moves itself under the UI windows root as the
 * last sibling, so it draws above the other windows there, and grows open vertically. It closes
 * after five unscaled seconds, or when a mouse button is pressed outside its content. Closing
 * shrinks it and then destroys its object. positionTo places the content beside a point with an
 * arrow, mirrors it to the left when it would cross the right screen edge, then pushes it back
 * inside the screen.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MessageBubble : MonoBehaviour
    {
        /// <summary>
        /// Lifetime in seconds, counted in unscaled time by Update.
        /// </summary>
        private const float showDurationSeconds = 5;

        [SerializeField]
        private TextMeshProUGUI messageText;
        [SerializeField]
        private Image background;
        [SerializeField]
        private RectTransform bubbleContentRectTransform;
        
        public RectTransform arrow;
        public RectTransform rectTransform { get; private set; }

        /// <summary>
        /// Unscaled seconds since Awake, compared against showDurationSeconds.
        /// </summary>
        private float openedDuration;
        /// <summary>
        /// Set once by close so later close calls do nothing.
        /// </summary>
        private bool isClosing;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            rectTransform.SetParent(UIWindowsController.Instance.transform, false);
            rectTransform.SetAsLastSibling();
            // Starts off-screen, so the bubble stays out of view until a positionTo call moves it.
            rectTransform.position = new Vector3(Screen.width + 100, Screen.height + 100);

            StartCoroutine(animateOpen());
        }

        void Update()
        {
            // A left or right click closes the bubble only when it lands outside the content rect;
            // clicks inside keep it open.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                if (!RectTransformUtility.RectangleContainsScreenPoint(bubbleContentRectTransform, Input.mousePosition))
                {
                    close();
                }
            }

            // Unscaled delta, so the timeout still runs while the game's time scale is zero.
            openedDuration += Time.unscaledDeltaTime;
            if (openedDuration > showDurationSeconds)
            {
                close();
            }
        }

        public void setText(string message)
        {
            messageText.text = message;
        }
        
        public void setTextColor(Color color)
        {
            messageText.color = color;
        }
        
        public void setBackgroundColor(Color color)
        {
            background.color = color;
            
            arrow.GetComponent<Image>().color = color;
        }

        public void close()
        {
            // Guards against restarting the close animation when both the timeout and a click call
            // close.
            if (isClosing) return;
            
            isClosing = true;
            
            // Stops a running open animation so it cannot keep writing the scale while the close
            // animation shrinks it.
            StopAllCoroutines();
            StartCoroutine(animateClose());
        }

        IEnumerator animateOpen()
        {
            Vector3 scale = rectTransform.localScale;
            float t = 0f;
            while (t < 1f)
            {
                // At 6 per second t reaches 1 after about a sixth of a second.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 6f);

                scale.y = Mathfx.Berp(0f, 1f, t);
                rectTransform.localScale = scale;

                yield return null;
            }

            // Snaps to full scale so the bubble ends exactly at one on every axis.
            rectTransform.localScale = Vector3.one;
        }

        IEnumerator animateClose()
        {
            Vector3 scale = rectTransform.localScale;
            float t = 0f;
            while (t < 1f)
            {
                // At 20 per second the collapse takes about 0.05 seconds before the object is
                // destroyed.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 20f);

                scale.y = 1 - t;
                rectTransform.localScale = scale;

                yield return null;
            }

            Destroy(this.gameObject);
        }

        public void positionTo(RectTransform positionedToTransform)
        {
            Vector3[] corners = new Vector3[4];
            positionedToTransform.GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the
            // midpoint of corners 0 and 2 is the centre of the target rect.
            Vector3 bottomCenter = corners[0] + (corners[2] - corners[0]) / 2;
            float width = corners[2].x - corners[0].x;
            // An offset of half the target's width starts the bubble at the target's right edge.
            positionTo(bottomCenter, Vector3.right * width / 2);
        }

        public void positionTo(Vector3 position)
        {
            // Without a target rect, the bubble sits 20 units to the right of the point.
            positionTo(position, Vector3.right * 20);
        }

        public void positionTo(Vector3 position, Vector3 offset)
        {
            // Rebuilds the layout first, so the content width used below matches the text just
            // set.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

            // Distance from the point to the content's centre: half the content width plus the
            // arrow width.
            float arrowOffset = bubbleContentRectTransform.rect.width / 2 + arrow.rect.width;

            // Moves the root so that the content's own position, not the root's, lands on the
            // given point. For example, if the content sits 30 units right of the root, the root
            // is placed 30 units left of the point.
            Vector3 contentPosition = position + (rectTransform.position - bubbleContentRectTransform.transform.position);
            contentPosition += offset;
            contentPosition.x += arrowOffset;

            rectTransform.position = contentPosition;

            Vector3[] corners = new Vector3[4];
            bubbleContentRectTransform.GetWorldCorners(corners);

            //if outside of right screen bounds
            if (corners[2].x > Screen.width)
            {
                // Subtracting twice mirrors the bubble to the left side of the point. With an
                // offset of 20 and an arrowOffset of 70, the content moves from +90 to -90.
                contentPosition -= offset * 2;
                contentPosition.x -= arrowOffset * 2;

                rectTransform.position = contentPosition;

                //move arrow to the other side
                var arrowScale = arrow.localScale;
                // A negative y scale mirrors the arrow, and the anchor at x = 1 moves it to the
                // content's right edge, so it points back toward the target.
                arrowScale.y = -1;
                arrow.localScale = arrowScale;
                Vector2 anchor = arrow.anchorMin;
                anchor.x = 1;
                arrow.anchorMin = anchor;
                arrow.anchorMax = anchor;
                Vector2 anchoredPosition = arrow.anchoredPosition;
                anchoredPosition.x = 5;
                arrow.anchoredPosition = anchoredPosition;
            }

            // Reads the corners again because the content may have just moved to the left side.
            bubbleContentRectTransform.GetWorldCorners(corners);

            //move on screen if part of it is outside of the screen.
            if (corners[1].x < 0)
            {
                // Shifts right by however far the left edge (the top-left corner) lies below zero.
                contentPosition.x += 0 - corners[1].x;
            }
            
            if (corners[3].y < 0)
            {
                contentPosition.y += 0 - corners[3].y;
            }
            
            // The bottom-right corner gives the right edge; the bubble shifts left by the
            // overshoot.
            if (corners[3].x > Screen.width)
            {
                contentPosition.x += Screen.width - corners[3].x;
            }

            if (corners[1].y > Screen.height)
            {
                contentPosition.y += Screen.height - corners[1].y;
            }

            // Applies the clamped position once, after all four edge corrections.
            rectTransform.position = contentPosition;
        }

        public static MessageBubble launch(string message)
        {
            // Awake runs during Instantiate, so the bubble is already parented and opening when
            // its text is set.
            MessageBubble messageBubbleGo = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.messageBubbleGO);
            messageBubbleGo.setText(message);
            return messageBubbleGo;
        }

        public static MessageBubble launch(RectTransform attachedTo, string message)
        {
            // Creates the bubble and places it at the right edge of attachedTo.
            MessageBubble messageBubbleGo = launch(message);
            messageBubbleGo.positionTo(attachedTo);
            return messageBubbleGo;
        }
    }
}
