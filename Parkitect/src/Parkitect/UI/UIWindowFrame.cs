/*
 * Hosts one UIWindow content object inside a Unity UI frame, sizes and places it, and drives its
 * open, close, minimize, pin, hover and fade states. setContent has to run first, because it sets
 * windowContent, windowSettings and contentLayoutElement, which resizing, saving, naming and
 * minimizing all read. Placement rebuilds the layout, clamps the rect onto the screen, asks
 * UIWindowsController to push it out of other windows' colliders, then clamps again. Minimizing
 * waits until the pointer leaves, then moves the content into a collapsing minimizer holder;
 * hovering reverses it. Closing notifies listeners and the controller, then either destroys the
 * object or deactivates it for reuse.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// Implements the pointer handlers so a press brings the frame to the front and hovering
    /// un-minimizes it and fades a pinned frame in.
    /// </summary>
    public class UIWindowFrame : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Raised by close() after the closed flags are set and before the controller removes the
        /// frame.
        /// </summary>
        public delegate void OnCloseHandler(UIWindowFrame windowFrame);

        public delegate void OnCursorEnterHandler();

        public delegate void OnCursorExitHandler();

        /// <summary>
        /// Swapped with windowBackgroundMinimized when the minimizer height crosses 30 during the
        /// collapse and expand animations.
        /// </summary>
        public Sprite windowBackgroundMaximized;
        public Sprite windowBackgroundMinimized;
        /// <summary>
        /// Overlay whose alpha onForemostChanged cross-fades; Awake activates it so the fades can
        /// show.
        /// </summary>
        public Image inactiveWindowFadeout;
        public Image windowBackground;

        public RectTransform contentHolderTransform;
        public RectTransform leftButtonsContentHolderTransform;
        public RectTransform rightButtonsContentHolderTransform;
        public Button pinButton;
        public Button closeButton;
        public Sprite pinSprite;
        public Sprite pinnedSprite;
        public TextMeshProUGUI titleText;
        public RectTransform minimizer;
        /// <summary>
        /// Its preferredHeight is animated to collapse and expand the minimized content.
        /// </summary>
        public LayoutElement minimizerLayoutElement;
        public RectTransform minimizerScrollView;
        public RectTransform minimizerContentHolder;

        /// <summary>
        /// Found among the children in Awake; disabled for non-resizable content and while
        /// minimized.
        /// </summary>
        private UIWindowResizer resizer;
        /// <summary>
        /// Combined with subtitle as "title - subtitle" by updateWindowTitle.
        /// </summary>
        private string title;
        private string subtitle;

        /// <summary>
        /// Sizing source for the content; its preferred width and height hold the user's window
        /// size that saveSettings stores.
        /// </summary>
        private LayoutElement contentLayoutElement;
        /// <summary>
        /// Added to the frame's own object only while minimized, and destroyed again by unMinimize.
        /// </summary>
        private LayoutElement minimizedLayoutElement;

        /// <summary>
        /// Starts true so the first open() takes the full path: closing windows that share a mask,
        /// activating the object and playing the sound.
        /// </summary>
        private bool isClosed = true;
        private bool isClosing;
        private bool isHidden;

        /// <summary>
        /// Handles are kept so unMinimize and close can stop running animations before starting
        /// others.
        /// </summary>
        private Coroutine delayedMinimizeCoroutine;
        private Coroutine unMinimizeCoroutine;
        private Coroutine closeCoroutine;
        private Coroutine openCoroutine;

        public RectTransform rectTransform { get; private set; }
        public UIWindowSettings windowSettings { get; private set; }

        public UIWindowTitlebar windowTitlebar { get; private set; }

        public CanvasGroup canvasGroup { get; private set; }

        /// <summary>
        /// Toggled by pin(); a pinned frame rests at alpha 0.5 and fades to 1 while hovered.
        /// </summary>
        public bool pinned { get; private set; }
        public bool hovered { get; private set; }

        public UIWindow windowContent { get; private set; }

        /// <summary>
        /// True from minimize() until delayedMinimize actually collapses the frame; blocks a second
        /// delayed minimize from starting meanwhile.
        /// </summary>
        private bool isAboutToMinimize;
        private bool isMinimized;
        private bool isUnMinimizing;

        public event OnCloseHandler OnClose;
        public event OnCursorEnterHandler OnCursorEnter;
        public event OnCursorExitHandler OnCursorExit;

        /// <summary>
        /// Caches the components the other methods rely on; a UIWindowResizer and a
        /// UIWindowTitlebar are expected among the children. The minimizer stays inactive until a
        /// minimize.
        /// </summary>
        private void Awake()
        {
            resizer = GetComponentInChildren<UIWindowResizer>();
            windowTitlebar = GetComponentInChildren<UIWindowTitlebar>();
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();

            inactiveWindowFadeout.gameObject.SetActive(true);
            minimizer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Keeps only the titlebar reachable, not the whole window. It compares the titlebar's
        /// world corners (0 bottom-left, 1 top-left, 2 top-right) directly against Screen pixel
        /// sizes. The right edge must be at least 55 from the left, the left edge at most
        /// Screen.width - 40, and the bar must lie between the bottom and the top of the screen.
        /// For example, a right edge at x = 30 shifts the window 25 to the right.
        /// </summary>
        public void limitToScreenBounds()
        {
            var v = new Vector3[4];
            windowTitlebar.rectTransform.GetWorldCorners(v);

            var position = rectTransform.position;
            var screenWidth = Screen.width;
            var screenHeight = Screen.height;
            if (v[2].x < 55)
            {
                position.x += 55 - v[2].x;
            }

            if (v[0].y < 0)
            {
                position.y += 0 - v[0].y;
            }

            if (v[1].x > Screen.width - 40)
            {
                position.x += Screen.width - 40 - v[1].x;
            }

            if (v[1].y > Screen.height)
            {
                position.y += Screen.height - v[1].y;
            }

            rectTransform.position = position;

            rectTransform.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Moves the frame so its transform position equals screenPosition, then clamps. The clamp
        /// runs a second time because pushOutOfColliders may move the frame off screen, so the
        /// final clamp wins.
        /// </summary>
        public void setToScreenPosition(Vector3 screenPosition)
        {
            var offset = screenPosition.x - transform.position.x;
            var offset2 = screenPosition.y - transform.position.y;
            rectTransform.position += new Vector3(offset, offset2);
            rectTransform.ForceUpdateRectTransforms();
            // Rebuilds so the rect size is current before the bounds check reads its corners.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            pushIntoScreenBounds();
            UIWindowsController.Instance.pushOutOfColliders(this);
            pushIntoScreenBounds();
        }

        /// <summary>
        /// Clamps the whole frame rect onto the screen using its bottom-left (v[0]) and top-right
        /// (v[2]) corners. All four checks read the same corners, so for a frame larger than the
        /// screen both opposite corrections add up. For example, v[0].x = -100 with v[2].x = 900 on
        /// an 800-wide screen gives +100 and -100, a net shift of 0.
        /// </summary>
        private void pushIntoScreenBounds()
        {
            var v = new Vector3[4];
            rectTransform.GetWorldCorners(v);

            var position = rectTransform.position;

            if (v[0].x < 0)
            {
                position.x += 0 - v[0].x;
            }

            if (v[0].y < 0)
            {
                position.y += 0 - v[0].y;
            }

            if (v[2].x > Screen.width)
            {
                position.x += Screen.width - v[2].x;
            }

            if (v[2].y > Screen.height)
            {
                position.y += Screen.height - v[2].y;
            }

            rectTransform.position = position;

            rectTransform.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Attaches content, takes its settings and size, and places the frame. Saved data is
        /// looked up by getName, so it must run after windowContent is assigned.
        /// </summary>
        public void setContent(UIWindow windowContent)
        {
            this.windowContent = windowContent;
            var savedWindowData = Settings.Instance.getWindowSettings(getName());

            var contentSizeFitter = windowContent.GetComponent<ContentSizeFitter>();

            if (contentSizeFitter != null)
            {
                // Removes the content's own fitter so that its rect is sized by the LayoutElement
                // values set below.
                Destroy(contentSizeFitter);
            }

            // worldPositionStays is false, so the content keeps its local layout values under the
            // holder.
            windowContent.rectTransform.SetParent(contentHolderTransform, false);

            windowSettings = windowContent.GetComponent<UIWindowSettings>();
            if (windowSettings != null)
            {
                if (windowSettings.resizeability == UIWindowSettings.Resizeability.None)
                    resizer.gameObject.SetActive(false);

                if (!windowSettings.pinnable)
                    pinButton.gameObject.SetActive(false);

                if (!windowSettings.closable)
                    closeButton.gameObject.SetActive(false);

                setTitle(I18N.GetString(windowSettings.title));

                if (!windowSettings.destroyWhenClosed && string.IsNullOrEmpty(windowSettings.uniqueTagString))
                {
                    windowSettings.destroyWhenClosed = false;
                    Debug.LogWarning(
                        "uniqueTagString property on UIWindowSettings component can't be empty when disabling destroyWhenClosed");
                }
            }
            else
            {
                // Content without settings gets a default component, so windowSettings is never
                // null after setContent.
                windowSettings = windowContent.gameObject.AddComponent<UIWindowSettings>();
            }

            contentLayoutElement = windowContent.gameObject.GetComponent<LayoutElement>();
            if (contentLayoutElement == null)
            {
                contentLayoutElement = windowContent.gameObject.AddComponent<LayoutElement>();
            }

            // Content-driven windows measure their natural size. Otherwise the current sizeDelta
            // becomes the minimum, and a preferred size is set only for an axis whose rounded size
            // is positive.
            if (windowSettings.contentDeterminesWindowSize)
            {
                updateMinimumWindowSize();
            }
            else
            {
                contentLayoutElement.minWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
                contentLayoutElement.minHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);
                if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x) > 0)
                {
                    contentLayoutElement.preferredWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
                }

                if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y) > 0)
                {
                    contentLayoutElement.preferredHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);
                }

                // A resizable axis takes the saved size, capped at the controller size minus 20
                // and floored at the minimum. With minimum 300 and controller width 1280, a saved
                // 2000 gives 1260, and a never-saved 0 gives 300.
                if ((windowSettings.resizeability & UIWindowSettings.Resizeability.Horizontal) != 0)
                {
                    contentLayoutElement.preferredWidth = Mathf.Max(contentLayoutElement.minWidth,
                        Mathf.Min(savedWindowData.size.x,
                            UIWindowsController.Instance.rectTransform.rect.width - 20f));
                }

                if ((windowSettings.resizeability & UIWindowSettings.Resizeability.Vertical) != 0)
                {
                    contentLayoutElement.preferredHeight = Mathf.Max(contentLayoutElement.minHeight,
                        Mathf.Min(savedWindowData.size.y,
                            UIWindowsController.Instance.rectTransform.rect.height - 20f));
                }

                // The max caps are applied last, so they override both the saved size and the
                // minimum.
                if (windowSettings.hasMaxWidth)
                {
                    contentLayoutElement.preferredWidth =
                        Mathf.Min(contentLayoutElement.preferredWidth, windowSettings.maxWidth);
                }

                if (windowSettings.hasMaxHeight)
                {
                    contentLayoutElement.preferredHeight =
                        Mathf.Min(contentLayoutElement.preferredHeight, windowSettings.maxHeight);
                }
            }

            // Called after sizing and before positioning, so the content sees its final frame.
            windowContent.onAttachedToWindowFrame(this);


            // A saved position of exactly (0,0) counts as "nothing saved" and falls through to the
            // spawn location.
            if (savedWindowData.position != Vector2.zero)
            {
                rectTransform.anchoredPosition = savedWindowData.position;
            }
            else if (windowSettings.spawnLocation == UIWindowSettings.SpawnLocation.BottomMenu)
            {
                // Rebuilds so rect.size.y is current. The target y adds the frame height, so a
                // 300-high frame goes to (155, 345).
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                setToScreenPosition(new Vector3(155f, 45f + rectTransform.rect.size.y));
            }
            else if (windowSettings.spawnLocation == UIWindowSettings.SpawnLocation.LeftMenu)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                setToScreenPosition(new Vector3(55f, 145f + rectTransform.rect.size.y));
            }
            else
            {
                // defaultWindowPosition is a fraction of the controller rect, applied by
                // setToCenteredScreenPosition.
                setToCenteredScreenPosition(windowSettings.defaultWindowPosition);
            }
        }

        public void centerToScreen()
        {
            setToCenteredScreenPosition(Vector2.one / 2f);
        }

        /// <summary>
        /// Sets anchoredPosition to the fraction of the controller size, minus half the frame width
        /// and plus half its height. With a 1920x1080 controller, a 400x300 frame and 0.5, that is
        /// (960 - 200, 540 + 150) = (760, 690). It then clamps, pushes out of colliders and clamps
        /// again, as setToScreenPosition does.
        /// </summary>
        public void setToCenteredScreenPosition(Vector2 positionOnScreen)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            var windowSize = UIWindowsController.Instance.rectTransform.rect.size;
            windowSize.x *= positionOnScreen.x;
            windowSize.y *= positionOnScreen.y;

            windowSize.x -= rectTransform.rect.size.x / 2;
            windowSize.y += rectTransform.rect.size.y / 2;

            rectTransform.anchoredPosition = windowSize;
            rectTransform.ForceUpdateRectTransforms();
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            pushIntoScreenBounds();
            UIWindowsController.Instance.pushOutOfColliders(this);
            pushIntoScreenBounds();
        }

        /// <summary>
        /// Width grows with deltaSize.x while height shrinks with deltaSize.y, because screen y
        /// increases upward. Each axis is first limited so it cannot go below its minimum. Width
        /// 400, minimum 300, delta -150 becomes -100, giving 300. Height 500, minimum 200, delta.y
        /// 400 becomes 300, giving 200. The max caps follow, and every call saves the settings.
        /// </summary>
        public void resize(Vector2 deltaSize)
        {
            if (contentLayoutElement.preferredWidth + deltaSize.x < contentLayoutElement.minWidth)
            {
                deltaSize.x = contentLayoutElement.minWidth - contentLayoutElement.preferredWidth;
            }

            if (contentLayoutElement.preferredHeight - deltaSize.y < contentLayoutElement.minHeight)
            {
                deltaSize.y = contentLayoutElement.preferredHeight - contentLayoutElement.minHeight;
            }

            contentLayoutElement.preferredWidth += deltaSize.x;
            contentLayoutElement.preferredHeight -= deltaSize.y;

            if (windowSettings.hasMaxWidth)
            {
                contentLayoutElement.preferredWidth = Mathf.Min(contentLayoutElement.preferredWidth,
                    windowSettings.maxWidth);
            }

            if (windowSettings.hasMaxHeight)
            {
                contentLayoutElement.preferredHeight = Mathf.Min(contentLayoutElement.preferredHeight,
                    windowSettings.maxHeight);
            }

            saveSettings();
        }

        /// <summary>
        /// Does nothing unless the content determines the window size. Setting -1 tells
        /// LayoutElement the values are unset, so the forced rebuild measures the content's natural
        /// size. That measured size then becomes both the minimum and, when positive, the preferred
        /// size.
        /// </summary>
        public void updateMinimumWindowSize()
        {
            if (!windowSettings.contentDeterminesWindowSize) return;

            contentLayoutElement.minWidth = -1;
            contentLayoutElement.minHeight = -1;
            contentLayoutElement.preferredWidth = -1;
            contentLayoutElement.preferredHeight = -1;

            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            contentLayoutElement.minWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
            contentLayoutElement.minHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);
            if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x) > 0)
            {
                contentLayoutElement.preferredWidth = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.x);
            }

            if (Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y) > 0)
            {
                contentLayoutElement.preferredHeight = Mathf.RoundToInt(windowContent.rectTransform.sizeDelta.y);
            }
        }


        /// <summary>
        /// Any press on the frame or its children asks the controller to bring it to the front.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            UIWindowsController.Instance.requestBringWindowToFront(this);
        }

        /// <summary>
        /// Opens the first UITabSettings child, inactive ones included, whose tag matches. It logs
        /// a warning when there is no tab group or no match.
        /// </summary>
        public void openTabByTag(UITabSettings.TabTag tag)
        {
            var tabGroup = GetComponentInChildren<UITabGroup>(true);
            if (tabGroup == null)
            {
                Debug.LogWarning("This window doesn't have a UITabGroup component, can't open tab by tag.", this);
                return;
            }

            var foundTab = false;
            foreach (var tabSettings in GetComponentsInChildren<UITabSettings>(true))
            {
                if (tabSettings.tabTag == tag)
                {
                    tabGroup.openTab(tabSettings.transform);
                    foundTab = true;
                    break;
                }
            }

            if (!foundTab)
            {
                Debug.LogWarning($"This window doesn't have a tab with tag \"{tag}\"", this);
            }
        }

        /// <summary>
        /// Any hover also cancels a pending minimize and expands a minimized frame through
        /// unMinimize.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
            if (pinned)
            {
                StartCoroutine(animateFadeTo(1, 0.2f));
            }

            unMinimize();
            if (OnCursorEnter != null)
            {
                OnCursorEnter();
            }
        }

        /// <summary>
        /// A pinned frame fades back to its resting alpha. OnCursorExit is raised only when the
        /// mouse is really outside the frame rect, so an exit event while the pointer is still over
        /// the frame does not raise it.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
            if (pinned)
            {
                StartCoroutine(animateFadeTo(getTargetAlpha(), 0.2f));
            }

            if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition) &&
                OnCursorExit != null)
            {
                OnCursorExit();
            }
        }

        /// <summary>
        /// Only starts for minimizable, open frames that are neither minimized nor already waiting,
        /// so repeated calls start one coroutine.
        /// </summary>
        public void minimize()
        {
            if (windowSettings.minimizable && !isMinimized && !isClosed && !isAboutToMinimize)
            {
                isAboutToMinimize = true;
                delayedMinimizeCoroutine = StartCoroutine(delayedMinimize());
            }
        }

        /// <summary>
        /// Waits while the left button is held or the pointer is over the frame, then 0.25 s more
        /// in real time.
        /// </summary>
        private IEnumerator delayedMinimize()
        {
            while (Input.GetMouseButton(0) ||
                   RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition))
                yield return null;

            yield return new WaitForSecondsRealtime(0.25f);

            isAboutToMinimize = false;
            isMinimized = true;
            // A LayoutElement on the frame pins its width to the current width and lets the height
            // shrink to a 24-unit bar.
            minimizedLayoutElement = gameObject.AddComponent<LayoutElement>();
            minimizedLayoutElement.preferredWidth = rectTransform.rect.width;
            minimizedLayoutElement.minHeight = 24f;


            // The minimizer takes the content holder's size, so the content keeps its size when
            // reparented into it and the holder is hidden.
            minimizer.gameObject.SetActive(true);
            minimizerLayoutElement.preferredWidth = contentHolderTransform.rect.width;
            minimizerLayoutElement.preferredHeight = contentHolderTransform.rect.height;
            windowContent.rectTransform.SetParent(minimizerContentHolder, false);
            contentHolderTransform.gameObject.SetActive(false);
            if (resizer != null) resizer.gameObject.SetActive(false);
            ScriptableSingleton<SoundAssetManager>.Instance.uiWindowCollapse.play2D();

            var startHeight = minimizerLayoutElement.preferredHeight;
            var targetHeight = 0f;
            // With t rising 5 per second, the collapse takes about 0.2 s. Raising offsetMax.y by
            // the height already removed slides the content up as the minimizer shrinks.
            for (var t = 0f; t < 1;)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);
                var currentHeight = Mathfx.Coserp(startHeight, targetHeight, t);
                minimizerLayoutElement.preferredHeight = currentHeight;
                minimizerScrollView.offsetMax = new Vector2(minimizerScrollView.offsetMax.x, startHeight - currentHeight);
                if (currentHeight < 30) windowBackground.sprite = windowBackgroundMinimized;
                yield return null;
            }
        }

        /// <summary>
        /// Always cancels a pending minimize. When minimized it drops the bar LayoutElement and
        /// either restores the content at once (as close() does) or, for an open frame not already
        /// expanding, animates. The sound plays only in that open, not-expanding case.
        /// </summary>
        public void unMinimize(bool instantly = false)
        {
            isAboutToMinimize = false;
            if (delayedMinimizeCoroutine != null)
            {
                StopCoroutine(delayedMinimizeCoroutine);
                delayedMinimizeCoroutine = null;
            }

            if (isMinimized)
            {
                if (minimizedLayoutElement != null)
                {
                    Destroy(minimizedLayoutElement);
                    minimizedLayoutElement = null;
                }

                if (!isClosed && !isUnMinimizing)
                {
                    ScriptableSingleton<SoundAssetManager>.Instance.uiWindowExpand.play2D();
                }

                if (instantly)
                {
                    if (unMinimizeCoroutine != null)
                    {
                        StopCoroutine(unMinimizeCoroutine);
                        unMinimizeCoroutine = null;
                    }

                    unMinimizeInstantly();
                }
                else if (!isClosed && !isUnMinimizing)
                {
                    unMinimizeCoroutine = StartCoroutine(animateUnMinimize());
                }
            }
        }

        /// <summary>
        /// Expands toward the content holder's height in about 0.1 s (t rises 10 per second), then
        /// ends with unMinimizeInstantly to restore the normal hierarchy.
        /// </summary>
        private IEnumerator animateUnMinimize()
        {
            isUnMinimizing = true;
            var startHeight = minimizerLayoutElement.preferredHeight;
            var targetHeight = minimizerContentHolder.rect.height;
            for (var t = 0f; t < 1;)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 10);
                var currentHeight = Mathfx.Sinerp(startHeight, targetHeight, t);
                minimizerLayoutElement.preferredHeight = currentHeight;
                minimizerScrollView.offsetMax = new Vector2(minimizerScrollView.offsetMax.x, targetHeight - currentHeight);
                if (currentHeight > 30) windowBackground.sprite = windowBackgroundMaximized;
                yield return null;
            }

            unMinimizeInstantly();
        }

        /// <summary>
        /// Reverses delayedMinimize: the content goes back under the content holder, the minimizer
        /// is hidden and the resizer re-enabled.
        /// </summary>
        private void unMinimizeInstantly()
        {
            isMinimized = false;
            isUnMinimizing = false;
            windowBackground.sprite = windowBackgroundMaximized;
            contentHolderTransform.gameObject.SetActive(true);
            windowContent.rectTransform.SetParent(contentHolderTransform, false);
            minimizer.gameObject.SetActive(false);
            if (resizer != null) resizer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Fades the inactive overlay in over 0.125 s when the frame loses focus and out over
        /// 0.0625 s when it gains it, ignoring time scale. Windows masked as ground/terrain related
        /// also switch the cursor: losing focus turns CONSTRUCT into DEFAULT unless the active tool
        /// is a Builder, and gaining focus turns DEFAULT into CONSTRUCT.
        /// </summary>
        public void onForemostChanged(bool isForemost)
        {
            if (!isForemost)
            {
                inactiveWindowFadeout.CrossFadeAlpha(1f, 0.125f, true);
                if ((windowSettings.mask & UIWindowSettings.WindowMask.GroundTerrainRelated) != 0 &&
                    ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.CONSTRUCT &&
                    !(GameController.Instance.getActiveMouseTool() is Builder))
                {
                    ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
                }
            }
            else
            {
                inactiveWindowFadeout.CrossFadeAlpha(0f, 0.0625f, true);
                if ((windowSettings.mask & UIWindowSettings.WindowMask.GroundTerrainRelated) != 0 &&
                    ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.DEFAULT)
                {
                    ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.CONSTRUCT);
                }
            }
        }

        /// <summary>
        /// Resting alpha when not hovered: 0.5 for pinned frames, 1 otherwise.
        /// </summary>
        public float getTargetAlpha()
        {
            if (pinned) return 0.5f;

            return 1f;
        }

        public void setTitle(string text)
        {
            title = text;
            updateWindowTitle();
        }

        public void setSubtitle(string text)
        {
            subtitle = text;
            updateWindowTitle();
        }

        /// <summary>
        /// A non-empty subtitle is appended, so title "Shop" and subtitle "Prices" show "Shop -
        /// Prices".
        /// </summary>
        private void updateWindowTitle()
        {
            if (title != null)
            {
                titleText.text = title;
            }

            if (subtitle != null && subtitle.Length > 0)
            {
                titleText.text += " - " + subtitle;
            }
        }

        /// <summary>
        /// Toggles the pin and its icon; the controller then recomputes the foremost window, since
        /// pinning affects it.
        /// </summary>
        public void pin()
        {
            pinned = !pinned;
            if (pinned)
            {
                pinButton.GetComponent<Image>().sprite = pinnedSprite;
            }
            else
            {
                pinButton.GetComponent<Image>().sprite = pinSprite;
            }

            UIWindowsController.Instance.updateForemostWindow();
        }

        /// <summary>
        /// The isClosing guard makes repeated calls return early. Open and expand animations are
        /// stopped first, and the flags are set before OnClose so handlers already see the frame as
        /// closed. The second removeWindow argument is true when the frame is kept for reuse.
        /// </summary>
        public void close()
        {
            if (isClosing)
                return;

            ScriptableSingleton<SoundAssetManager>.Instance.uiWindowDisappear.play2D();
            if (openCoroutine != null)
            {
                StopCoroutine(openCoroutine);
                openCoroutine = null;
            }

            if (unMinimizeCoroutine != null)
            {
                StopCoroutine(unMinimizeCoroutine);
                unMinimizeCoroutine = null;
            }

            isClosing = true;
            isClosed = true;
            if (OnClose != null)
            {
                OnClose(this);
            }

            UIWindowsController.Instance.removeWindow(this, !windowSettings.destroyWhenClosed);

            animateClose();
        }

        /// <summary>
        /// A closed frame first closes every other window sharing a mask bit, keeping pinned ones
        /// unless closeOthersEvenIfPinned, then reactivates at full scale. An already open frame
        /// only resets its flags and reruns animateOpen.
        /// </summary>
        public void open()
        {
            if (isClosed)
            {
                if (windowSettings.mask != UIWindowSettings.WindowMask.None)
                {
                    var windows = UIWindowsController.Instance.getWindows();
                    for (var i = windows.Count - 1; i >= 0; i--)
                    {
                        var window = windows[i];
                        if (window == this)
                            continue;

                        if ((window.windowSettings.mask & windowSettings.mask) != 0)
                        {
                            if (!window.pinned || (window.pinned && windowSettings.closeOthersEvenIfPinned))
                                window.close();
                        }
                    }
                }

                gameObject.SetActive(true);
                transform.localScale = Vector3.one;
                ScriptableSingleton<SoundAssetManager>.Instance.uiWindowAppear.play2D();
            }

            isClosing = false;
            isClosed = false;

            // animateOpen waits for the end of the frame so the layout is settled before
            // collisions with other windows are resolved.
            openCoroutine = StartCoroutine(animateOpen());
        }

        /// <summary>
        /// Hiding is separate from closing: the frame stays open but becomes invisible and ignores
        /// raycasts until show().
        /// </summary>
        public void hide()
        {
            if (isHidden) return;

            isHidden = true;
            canvasGroup.blocksRaycasts = false;

            canvasGroup.alpha = 0;
        }

        public void show()
        {
            if (!isHidden) return;

            isHidden = false;
            canvasGroup.blocksRaycasts = true;

            canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Writes the current anchored position and preferred size into the entry returned for this
        /// window's name.
        /// </summary>
        public void saveSettings()
        {
            var savedWindowData = Settings.Instance.getWindowSettings(getName());
            savedWindowData.position = rectTransform.anchoredPosition;
            savedWindowData.size = new Vector2(contentLayoutElement.preferredWidth, contentLayoutElement.preferredHeight);
        }

        /// <summary>
        /// Strips everything from the first "(", so "BuildWindow(Clone)" gives "BuildWindow" and
        /// "Shop (1)" gives "Shop " with its space. A name without "(" is returned whole.
        /// </summary>
        public virtual string getName()
        {
            var index = windowContent.gameObject.name.IndexOf("(");
            if (index < 0)
            {
                index = windowContent.gameObject.name.Length;
            }

            return windowContent.gameObject.name.Substring(0, index);
        }

        /// <summary>
        /// Each new button is made the first sibling, so the most recently added button comes first
        /// in its holder.
        /// </summary>
        public void addTitlebarButtonLeft(GameObject titlebarButton)
        {
            titlebarButton.transform.SetParent(leftButtonsContentHolderTransform, false);
            titlebarButton.transform.SetAsFirstSibling();
        }

        public void addTitlebarButtonRight(GameObject titlebarButton)
        {
            titlebarButton.transform.SetParent(rightButtonsContentHolderTransform, false);
            titlebarButton.transform.SetAsFirstSibling();
        }

        public void highlight()
        {
            StartCoroutine(animateHighlight());
        }

        /// <summary>
        /// Blinks to 0.75, 1 and 0.75, then settles at the resting alpha, each step lasting about
        /// 0.1 s.
        /// </summary>
        private IEnumerator animateHighlight()
        {
            var blinkDuration = 0.1f;
            yield return StartCoroutine(animateFadeTo(0.75f, blinkDuration));
            yield return StartCoroutine(animateFadeTo(1, blinkDuration));
            yield return StartCoroutine(animateFadeTo(0.75f, blinkDuration));
            yield return StartCoroutine(animateFadeTo(getTargetAlpha(), blinkDuration));
        }

        /// <summary>
        /// Lerps from the current alpha with a growing t, so the change is front-loaded. Once t
        /// reaches 1 the lerp lands exactly on the target.
        /// </summary>
        private IEnumerator animateFadeTo(float alpha, float duration = 0.2f)
        {
            float t = 0;
            while (t < 1)
            {
                t += Time.unscaledDeltaTime * 1 / duration;
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, alpha, t);
                yield return null;
            }
        }

        /// <summary>
        /// Runs at once despite its name: it destroys the object, or expands it instantly and
        /// deactivates it so a later open() shows it restored.
        /// </summary>
        private void animateClose()
        {
            canvasGroup.blocksRaycasts = false;

            if (windowSettings.destroyWhenClosed)
            {
                Destroy(gameObject);
            }
            else
            {
                unMinimize(true);
                gameObject.SetActive(false);
            }

            isClosing = false;
        }

        private IEnumerator animateOpen()
        {
            canvasGroup.blocksRaycasts = true;
            yield return new WaitForEndOfFrame();
            UIWindowsController.Instance.resolveWindowCollisions(this);
        }

        /// <summary>
        /// Fades alpha toward 0 over about a third of a second (t rises 3 per second), easing from
        /// the current value each frame.
        /// </summary>
        private IEnumerator animateHide()
        {
            for (var t = 0f; t < 1;)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3);
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, t);

                yield return null;
            }
        }

        /// <summary>
        /// Mirrors animateHide, fading alpha toward 1 over about a third of a second.
        /// </summary>
        private IEnumerator animateShow()
        {
            for (var t = 0f; t < 1;)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3);
                canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, t);

                yield return null;
            }
        }
    }
}
