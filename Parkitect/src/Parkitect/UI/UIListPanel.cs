/*
 * Keeps a set of list objects and a pool of entry UIs made from one prefab. Every change (add,
 * remove, clear, filter, sort, prefab or callback swap) only sets a dirty flag, so LateUpdate
 * rebuilds the view at most once a frame through updateContent. The object side is entries in
 * added order, with entrySet for lookups and entriesToBind for objects whose UI must get setObject
 * again. The UI side is boundEntryUIs, which also holds hidden UIs for reuse, and entryUIs, the
 * visible ones in shown order. Callers set the prefab and delegates, add objects, and see the
 * result after the next LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace Parkitect.UI
{
    // A list of objects (attractions, guests, savegames, ...), each shown by an entry UI made from the entry
    // prefab. The objects that pass the filter words are shown in the order of the sort method (the order they
    // were added in for equal ones); changes are gathered and applied once a frame: entry UIs are made for the
    // objects that became visible, bound again to the objects that were added again, hidden for those that were
    // filtered out and destroyed for those that were removed. After each update the update view action runs on
    // every visible entry UI, then the after-update handler and OnVisibleContentChanged.
    public class UIListPanel : MonoBehaviour, IFilterable
    {
        /// <summary>
        /// Gives the words that isVisible matches an object against. Null or empty words are
        /// skipped, and an object that yields none is hidden whenever filter words are set.
        /// </summary>
        public delegate IEnumerable<string> FilterWordsExtractor(object listObject);

        /// <summary>
        /// Raised last in each updateContent, after the update view action and the after-update
        /// handler.
        /// </summary>
        public delegate void OnVisibleContentChangedHandler();

        [Tooltip("Where the entry UIs are put; this object if empty.")]
        [SerializeField] private RectTransform entriesContent;

        /// <summary>
        /// Objects in the order they were first added; adding one again doesn't move it.
        /// </summary>
        private readonly List<object> entries = new List<object>();
        /// <summary>
        /// Same objects as entries, for constant-time membership tests in addEntry, removeEntry and
        /// updateContent.
        /// </summary>
        private readonly HashSet<object> entrySet = new HashSet<object>();
        /// <summary>
        /// Objects whose entry UI must get setObject on the next update. An object stays here while
        /// it is filtered out, so it is bound once it shows again.
        /// </summary>
        private readonly HashSet<object> entriesToBind = new HashSet<object>();
        /// <summary>
        /// Every live entry UI by its object, visible or hidden; a hidden one is reused when its
        /// object passes the filter again instead of being made anew.
        /// </summary>
        private readonly Dictionary<object, IUIListPanelEntry> boundEntryUIs = new Dictionary<object, IUIListPanelEntry>();
        /// <summary>
        /// The visible entry UIs in shown order; every updateContent clears and refills it.
        /// </summary>
        private readonly List<IUIListPanelEntry> entryUIs = new List<IUIListPanelEntry>();
        /// <summary>
        /// Read-only wrappers made on first request over the live lists, so they show later changes
        /// without being made again.
        /// </summary>
        private IList<IUIListPanelEntry> readOnlyEntryUIs;
        private IList<object> readOnlyEntries;

        private GameObject entryUIGO;
        private Comparison<object> sortMethod;
        private FilterWordsExtractor filterWordsExtractor;
        private Action<IUIListPanelEntry> updateViewAction;
        private Action onAfterUpdateHandler;
        /// <summary>
        /// Whitespace-separated words of the last filter; when it is empty every object passes.
        /// </summary>
        private string[] filterWords = new string[0];
        /// <summary>
        /// Set by every change and cleared by LateUpdate right before it calls updateContent.
        /// </summary>
        private bool isDirty;

        public event OnVisibleContentChangedHandler OnVisibleContentChanged;

        protected bool hasFilterWords
        {
            get { return filterWords.Length > 0; }
        }

        public void setEntryUIGO(IUIListPanelEntry entryUIGO)
        {
            GameObject newEntryUIGO = entryUIGO != null ? entryUIGO.gameObject : null;
            // Comparing GameObjects means that passing the same prefab again keeps the existing
            // entry UIs.
            if (newEntryUIGO == this.entryUIGO)
            {
                return;
            }

            // entry UIs made from another prefab are made again
            this.entryUIGO = newEntryUIGO;
            foreach (IUIListPanelEntry entryUI in boundEntryUIs.Values)
            {
                Component entryUIComponent = entryUI as Component;
                if (entryUIComponent != null)
                {
                    Destroy(entryUIComponent.gameObject);
                }
            }

            // With no bound UIs left, the next update makes a UI for each visible object and binds
            // it, because updateContent queues every newly made UI for setObject.
            boundEntryUIs.Clear();
            entryUIs.Clear();
            setDirty();
        }

        public void setSortMethod(Comparison<object> sortMethod)
        {
            this.sortMethod = sortMethod;
            setDirty();
        }

        public void setFilterWordsExtractor(FilterWordsExtractor filterWordsExtractor)
        {
            this.filterWordsExtractor = filterWordsExtractor;
            setDirty();
        }

        public void setUpdateViewAction(Action<IUIListPanelEntry> updateViewAction)
        {
            this.updateViewAction = updateViewAction;
            setDirty();
        }

        public void setOnAfterUpdateHandler(Action onAfterUpdateHandler)
        {
            // Unlike the other setters this does not mark the panel dirty, so the handler first
            // runs with an update caused by something else.
            this.onAfterUpdateHandler = onAfterUpdateHandler;
        }

        // an object added again is bound to its entry UI again, to show what changed
        public void addEntry(object listObject)
        {
            if (listObject == null)
            {
                return;
            }

            // A duplicate add keeps its first place in entries but still queues a new bind below.
            if (entrySet.Add(listObject))
            {
                entries.Add(listObject);
            }

            entriesToBind.Add(listObject);
            setDirty();
        }

        public void removeEntry(object listObject)
        {
            if (listObject == null || !entrySet.Remove(listObject))
            {
                return;
            }

            // The entry UI is destroyed right away rather than at the next update.
            entries.Remove(listObject);
            entriesToBind.Remove(listObject);
            destroyEntryUI(listObject);
            setDirty();
        }

        // the entry UIs stay until the next update, for the objects that are added again right away
        public void clear()
        {
            // The bound entry UIs stay in boundEntryUIs. updateContent destroys those whose
            // objects were not added back, and an added-back object keeps its UI and is bound
            // again because addEntry queued it.
            entries.Clear();
            entrySet.Clear();
            entriesToBind.Clear();
            setDirty();
        }

        public void refresh()
        {
            // Only the view is rebuilt: no entry UI gets setObject again, but the update view
            // action still runs on each visible one.
            setDirty();
        }

        public void filter(WordFilter filter)
        {
            if (filter == null || string.IsNullOrEmpty(filter.filterString))
            {
                filterWords = new string[0];
            }
            else
            {
                // A null separator array splits on whitespace and RemoveEmptyEntries drops the
                // gaps. So "  roller   coaster " gives ["roller", "coaster"], and a
                // whitespace-only string gives no words.
                filterWords = filter.filterString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            }

            setDirty();
        }

        public IList<object> getEntries()
        {
            if (readOnlyEntries == null)
            {
                readOnlyEntries = new ReadOnlyCollection<object>(entries);
            }

            return readOnlyEntries;
        }

        // the entry UIs of the visible objects, in their order
        public IList<IUIListPanelEntry> getEntryUIs()
        {
            if (readOnlyEntryUIs == null)
            {
                readOnlyEntryUIs = new ReadOnlyCollection<IUIListPanelEntry>(entryUIs);
            }

            return readOnlyEntryUIs;
        }

        public IUIListPanelEntry getEntryUI(int index)
        {
            // Out-of-range indexes give null instead of throwing.
            if (index < 0 || index >= entryUIs.Count)
            {
                return null;
            }

            return entryUIs[index];
        }

        // the place of the entry UI among the visible ones, or -1
        public int getBoundEntryIndex(IUIListPanelEntry entryUI)
        {
            return entryUIs.IndexOf(entryUI);
        }

        protected IUIListPanelEntry getEntryUIFor(object listObject)
        {
            IUIListPanelEntry entryUI;
            if (!boundEntryUIs.TryGetValue(listObject, out entryUI))
            {
                return null;
            }

            // destroyed together with something else
            if (entryUI as Component == null)
            {
                // The comparison goes through Component, so Unity's null check also catches a
                // destroyed entry UI. The stale mapping and list slot are dropped so that
                // updateContent makes a new UI for the object.
                boundEntryUIs.Remove(listObject);
                entryUIs.Remove(entryUI);
                return null;
            }

            return entryUI;
        }

        protected void setDirty()
        {
            isDirty = true;
        }

        protected virtual bool isVisible(object listObject)
        {
            if (filterWords.Length == 0 || filterWordsExtractor == null)
            {
                return true;
            }

            List<string> words = new List<string>();
            foreach (string word in filterWordsExtractor(listObject))
            {
                if (!string.IsNullOrEmpty(word))
                {
                    words.Add(word);
                }
            }

            // Every filter word must be a case-insensitive substring of at least one word. With
            // words ["Wooden Coaster 2"], the filter "wood coast" shows the object and "wood
            // steel" hides it.
            foreach (string filterWord in filterWords)
            {
                if (!words.Any(word => word.IndexOf(filterWord, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return false;
                }
            }

            return true;
        }

        private void LateUpdate()
        {
            if (isDirty)
            {
                // The flag is cleared before updating, so a setDirty made during the update, for
                // example by a handler, schedules one more update next frame.
                isDirty = false;
                updateContent();
            }
        }

        protected virtual void updateContent()
        {
            // UIs of objects no longer in entrySet (after removeEntry or clear) are destroyed
            // first. ToList copies the keys because destroyEntryUI changes the dictionary.
            foreach (object listObject in boundEntryUIs.Keys.Where(listObject => !entrySet.Contains(listObject)).ToList())
            {
                destroyEntryUI(listObject);
            }

            IEnumerable<object> visibleEntries = entries.Where(isVisible);
            if (sortMethod != null)
            {
                // OrderBy is a stable sort, so objects that the sort method finds equal keep their
                // added order.
                visibleEntries = visibleEntries.OrderBy(listObject => listObject, Comparer<object>.Create(sortMethod));
            }

            HashSet<object> visibleSet = new HashSet<object>();
            entryUIs.Clear();
            foreach (object listObject in visibleEntries.ToList())
            {
                IUIListPanelEntry entryUI = getEntryUIFor(listObject);
                if (entryUI == null)
                {
                    // A visible object has no live UI, so a new one is made and queued for
                    // binding.
                    entryUI = createEntryUI();
                    if (entryUI == null)
                    {
                        // Without a prefab or a usable entry component the loop stops, and the
                        // remaining visible objects get no UI in this update.
                        break;
                    }

                    boundEntryUIs[listObject] = entryUI;
                    entriesToBind.Add(listObject);
                }

                visibleSet.Add(listObject);
                entryUI.gameObject.SetActive(true);
                // Each shown UI is moved to the end in sorted order, so the child order under the
                // content matches the list.
                entryUI.rectTransform.SetAsLastSibling();
                // Remove returns true only if a bind was queued, so setObject runs once per add or
                // per new UI, not on every update.
                if (entriesToBind.Remove(listObject))
                {
                    entryUI.setObject(listObject);
                }

                entryUIs.Add(entryUI);
            }

            // ToList copies the pairs so that destroyed entries can be removed while walking them.
            // Live UIs not shown this update are hidden, not destroyed, and kept for reuse.
            foreach (KeyValuePair<object, IUIListPanelEntry> boundEntryUI in boundEntryUIs.ToList())
            {
                Component entryUIComponent = boundEntryUI.Value as Component;
                if (entryUIComponent == null)
                {
                    boundEntryUIs.Remove(boundEntryUI.Key);
                }
                else if (!visibleSet.Contains(boundEntryUI.Key))
                {
                    entryUIComponent.gameObject.SetActive(false);
                }
            }

            // Runs on every visible UI in every update, including ones that were not bound again.
            if (updateViewAction != null)
            {
                foreach (IUIListPanelEntry entryUI in entryUIs)
                {
                    updateViewAction(entryUI);
                }
            }

            if (onAfterUpdateHandler != null)
            {
                onAfterUpdateHandler();
            }

            if (OnVisibleContentChanged != null)
            {
                OnVisibleContentChanged();
            }
        }

        private IUIListPanelEntry createEntryUI()
        {
            if (entryUIGO == null)
            {
                Debug.LogError("UIListPanel " + name + " has no entry prefab to show its entries with.", this);
                // Returning null makes updateContent stop making UIs.
                return null;
            }

            // Uses the content object if set, else the panel. Passing false to Instantiate keeps
            // the prefab's local position, rotation and scale under the new parent.
            Transform content = entriesContent != null ? entriesContent : transform;
            GameObject entryUIInstance = Instantiate(entryUIGO, content, false);
            IUIListPanelEntry entryUI = entryUIInstance.GetComponent<IUIListPanelEntry>();
            if (entryUI == null)
            {
                Debug.LogError("The entry prefab of UIListPanel " + name + " has no list panel entry.", this);
                // The instance without an entry component is destroyed, and null is returned.
                Destroy(entryUIInstance);
            }

            return entryUI;
        }

        private void destroyEntryUI(object listObject)
        {
            IUIListPanelEntry entryUI;
            // An object without a bound UI leaves everything unchanged.
            if (!boundEntryUIs.TryGetValue(listObject, out entryUI))
            {
                return;
            }

            boundEntryUIs.Remove(listObject);
            entryUIs.Remove(entryUI);
            Component entryUIComponent = entryUI as Component;
            if (entryUIComponent != null)
            {
                // Unity's Destroy takes effect at the end of the frame, so the GameObject lingers
                // until then but is no longer tracked here.
                Destroy(entryUIComponent.gameObject);
            }
        }
    }
}
