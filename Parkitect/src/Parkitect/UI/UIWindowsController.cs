/*
 * Tracks windows in a back-to-front list kept in step with the frames' sibling order. Frames
 * removed with keepCached move to closedWindows, and uniqueTagObjects holds each frame's tag
 * object until the frame is dropped for good. spawnWindowFromPrefab, requestBringWindowToFront
 * (also called by the title bar and resizer on drag start) and removeWindow all end in
 * updateForemostWindow. That method tells a frame through onForemostChanged only when its foremost
 * state changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Parkitect.UI
{
    // Holds every window of the game. A window is a content (a UIWindow made from its prefab) put into a window
    // frame (UIAssetManager.uiWindowFrameGO). The open windows are kept back to front, in the order of the
    // frames under this object: the one brought to the front last is the foremost one (pinned windows stay
    // where they are but don't take the focus, modal windows stay in front of all others). A window whose
    // settings have a unique tag exists only once per tag object: spawning it again brings the existing one to
    // the front, and one that is not destroyed when closed is kept here and opens again as it was.
    public class UIWindowsController : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake; a second controller logs an error and then replaces the first one.
        /// </summary>
        public static UIWindowsController Instance { get; private set; }

        /// <summary>
        /// The world-space step by which a window opened on top of another is moved right and down.
        /// </summary>
        private const int cascadeOffset = 20;

        [Tooltip("Areas of the screen that windows are kept out of, such as the menu bars.")]
        [SerializeField] private RectTransform[] colliders = new RectTransform[0];

        /// <summary>
        /// Open frames, back to front; the last one is drawn on top.
        /// </summary>
        private readonly List<UIWindowFrame> windows = new List<UIWindowFrame>();
        /// <summary>
        /// Frames removed with keepCached; findWindow finds them again and reopen opens them.
        /// </summary>
        private readonly List<UIWindowFrame> closedWindows = new List<UIWindowFrame>();
        /// <summary>
        /// The tag object of each frame, null included. It is kept while a frame is cached, so a
        /// closed window can still be matched.
        /// </summary>
        private readonly Dictionary<UIWindowFrame, object> uniqueTagObjects = new Dictionary<UIWindowFrame, object>();
        /// <summary>
        /// The foremost state each frame was last told. onForemostChanged fires only on a change,
        /// and once for a frame seen for the first time.
        /// </summary>
        private readonly Dictionary<UIWindowFrame, bool> foremostStates = new Dictionary<UIWindowFrame, bool>();
        private IList<UIWindowFrame> readOnlyWindows;
        private UIWindowFrame foremostWindow;

        public RectTransform rectTransform { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UIWindowsController instance!");
            }

            Instance = this;
            rectTransform = GetComponent<RectTransform>();
            readOnlyWindows = new ReadOnlyCollection<UIWindowFrame>(windows);
        }

        public T spawnWindowFromPrefab<T>(T windowContentGO, object uniqueTagObject = null) where T : UIWindow
        {
            // The tag is read from the prefab, so an existing window is found before anything is
            // instantiated.
            UIWindowSettings prefabSettings = windowContentGO.GetComponent<UIWindowSettings>();
            if (prefabSettings != null && !string.IsNullOrEmpty(prefabSettings.uniqueTagString))
            {
                UIWindowFrame existingWindow = findWindow(prefabSettings.uniqueTagString, uniqueTagObject);
                if (existingWindow != null)
                {
                    reopen(existingWindow);
                    return existingWindow.windowContent as T;
                }
            }

            UIWindowFrame windowFrame = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.uiWindowFrameGO);
            windowFrame.transform.SetParent(transform, false);
            T windowContent = Instantiate(windowContentGO);
            windowFrame.setContent(windowContent);

            // Stored even when null, so a window without a tag object matches only requests with a
            // null tag object.
            uniqueTagObjects[windowFrame] = uniqueTagObject;
            windows.Add(windowFrame);
            windowFrame.open();
            // Opened first and then brought to front, so it is drawn above the other windows
            // except the modal ones.
            requestBringWindowToFront(windowFrame);
            InternalEventManager.Instance.RaiseOnWindowOpened(windowFrame);

            return windowContent;
        }

        private UIWindowFrame findWindow(string uniqueTagString, object uniqueTagObject)
        {
            // Destroyed frames compare equal to null under Unity and are purged from both lists
            // before the search.
            windows.RemoveAll(window => window == null);
            closedWindows.RemoveAll(window => window == null);

            // Open windows are searched before cached closed ones.
            foreach (UIWindowFrame window in windows)
            {
                if (hasUniqueTag(window, uniqueTagString, uniqueTagObject))
                {
                    return window;
                }
            }

            foreach (UIWindowFrame window in closedWindows)
            {
                if (hasUniqueTag(window, uniqueTagString, uniqueTagObject))
                {
                    return window;
                }
            }

            return null;
        }

        private bool hasUniqueTag(UIWindowFrame window, string uniqueTagString, object uniqueTagObject)
        {
            object tagObject;
            uniqueTagObjects.TryGetValue(window, out tagObject);
            // The static Equals treats two nulls as equal and otherwise uses the tag object's
            // Equals. The same tag string with two different tag objects gives two separate
            // windows.
            return window.windowSettings != null && window.windowSettings.uniqueTagString == uniqueTagString &&
                   Equals(tagObject, uniqueTagObject);
        }

        // an existing window asked for again: a closed one opens as it was, an open one draws attention to itself
        private void reopen(UIWindowFrame window)
        {
            // Remove succeeds only for a cached closed window; an open one is already in windows.
            if (closedWindows.Remove(window))
            {
                windows.Add(window);
                window.open();
                InternalEventManager.Instance.RaiseOnWindowOpened(window);
            }
            else
            {
                window.highlight();
            }

            window.unMinimize(true);
            requestBringWindowToFront(window);
        }

        public IList<UIWindowFrame> getWindows()
        {
            return readOnlyWindows;
        }

        public void removeWindow(UIWindowFrame window, bool keepCached)
        {
            // The frame leaves the open list and its foremost record, so if it opens again it is
            // told its state anew.
            windows.Remove(window);
            foremostStates.Remove(window);
            if (foremostWindow == window)
            {
                foremostWindow = null;
            }

            // keepCached keeps the frame and its tag object for findWindow; without it every trace
            // of the frame is dropped.
            if (keepCached)
            {
                if (!closedWindows.Contains(window))
                {
                    closedWindows.Add(window);
                }
            }
            else
            {
                closedWindows.Remove(window);
                uniqueTagObjects.Remove(window);
            }

            updateForemostWindow();
        }

        public void requestBringWindowToFront(UIWindowFrame window)
        {
            // Frames that are not open, such as cached closed ones, are ignored.
            if (!windows.Contains(window))
            {
                return;
            }

            // Moving it to the end of both the list and the siblings keeps the two orders in step
            // and draws it on top.
            windows.Remove(window);
            windows.Add(window);
            window.transform.SetAsLastSibling();

            // A non-modal window goes below every modal one, because the modal frames are moved
            // back to the end in their current order. FindAll returns a copy, so the list can
            // change inside the loop. A modal window skips this and lands above the other modals.
            if (window.windowSettings == null || !window.windowSettings.modal)
            {
                foreach (UIWindowFrame modalWindow in windows.FindAll(w => w.windowSettings != null && w.windowSettings.modal))
                {
                    windows.Remove(modalWindow);
                    windows.Add(modalWindow);
                    modalWindow.transform.SetAsLastSibling();
                }
            }

            updateForemostWindow();
        }

        // the foremost window is the front one that is not pinned (or the front one, if all are pinned)
        public void updateForemostWindow()
        {
            UIWindowFrame newForemostWindow = null;
            // Walks from the front. For windows [A, B, C] with C pinned, B becomes foremost; if
            // all three are pinned, C does.
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                if (!windows[i].pinned)
                {
                    newForemostWindow = windows[i];
                    break;
                }
            }

            if (newForemostWindow == null && windows.Count > 0)
            {
                newForemostWindow = windows[windows.Count - 1];
            }

            foremostWindow = newForemostWindow;

            foreach (UIWindowFrame window in windows)
            {
                bool isForemostWindow = window == foremostWindow;
                bool wasForemost;
                if (!foremostStates.TryGetValue(window, out wasForemost) || wasForemost != isForemostWindow)
                {
                    foremostStates[window] = isForemostWindow;
                    window.onForemostChanged(isForemostWindow);
                }
            }
        }

        public bool isForemost(UIWindowFrame window)
        {
            // A null window never counts, even when no window is foremost.
            return window != null && window == foremostWindow;
        }

        public bool foremostWindowIsBuilderWindow()
        {
            // A builder window is the foremost one with the GroundTerrainRelated mask bit set.
            return foremostWindow != null && foremostWindow.windowSettings != null &&
                   (foremostWindow.windowSettings.mask & UIWindowSettings.WindowMask.GroundTerrainRelated) != 0;
        }

        public bool isModalWindowOpen()
        {
            foreach (UIWindowFrame window in windows)
            {
                if (window != null && window.windowSettings != null && window.windowSettings.modal)
                {
                    return true;
                }
            }

            return false;
        }

        // an opened window moves aside from a window that opened at the same place before it, and stays clear of
        // the colliders with its title bar on the screen
        public void resolveWindowCollisions(UIWindowFrame window)
        {
            // There is at most one pass per open window. Each pass moves the window by (20, -20)
            // for every other window within one unit of it, and a pass that moves nothing ends the
            // loop. With others at P and P + (20, -20) listed in that order, a window opened at P
            // ends at P + (40, -40).
            for (int step = 0; step < windows.Count; step++)
            {
                bool moved = false;
                foreach (UIWindowFrame other in windows)
                {
                    if (other == window || other == null)
                    {
                        continue;
                    }

                    if (Vector3.Distance(other.rectTransform.position, window.rectTransform.position) < 1f)
                    {
                        window.rectTransform.position += new Vector3(cascadeOffset, -cascadeOffset);
                        moved = true;
                    }
                }

                if (!moved)
                {
                    break;
                }
            }

            // Colliders are handled first and screen bounds last, so the screen clamp has the
            // final say on the position.
            pushOutOfColliders(window);
            window.limitToScreenBounds();
        }

        // moves the window the shortest way out of each collider it overlaps
        public void pushOutOfColliders(UIWindowFrame window)
        {
            Vector3[] windowCorners = new Vector3[4];
            Vector3[] colliderCorners = new Vector3[4];

            foreach (RectTransform colliderTransform in colliders)
            {
                if (colliderTransform == null || !colliderTransform.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // The corners are read again for each collider, so a push from an earlier collider
                // is taken into account.
                window.rectTransform.GetWorldCorners(windowCorners);
                colliderTransform.GetWorldCorners(colliderCorners);

                // GetWorldCorners gives bottom-left, top-left, top-right and bottom-right, so
                // these are the moves that clear each side. pushLeft and pushDown are negative and
                // pushRight and pushUp positive exactly when the rectangles overlap; touching
                // edges don't count.
                float pushLeft = colliderCorners[0].x - windowCorners[2].x;
                float pushRight = colliderCorners[2].x - windowCorners[0].x;
                float pushDown = colliderCorners[0].y - windowCorners[2].y;
                float pushUp = colliderCorners[2].y - windowCorners[0].y;
                if (pushLeft >= 0f || pushRight <= 0f || pushDown >= 0f || pushUp <= 0f)
                {
                    continue;
                }

                // The smallest of the four moves wins. A window at x 100..300 and y 0..100 against
                // a collider at x 250..400 and y 80..500 gives pushLeft -50, pushRight 300,
                // pushDown -20 and pushUp 500, so the window moves 20 down.
                Vector3 push = new Vector3(pushLeft, 0f);
                if (pushRight < push.magnitude)
                {
                    push = new Vector3(pushRight, 0f);
                }

                if (-pushDown < push.magnitude)
                {
                    push = new Vector3(0f, pushDown);
                }

                if (pushUp < push.magnitude)
                {
                    push = new Vector3(0f, pushUp);
                }

                window.rectTransform.position += push;
            }

            // Recomputes the window's RectTransform data now, so code reading its rect right after
            // sees the moved position.
            window.rectTransform.ForceUpdateRectTransforms();
        }
    }
}
