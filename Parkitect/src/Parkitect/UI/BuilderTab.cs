/*
 * Abstract base for tabs that list buildable objects. Awake configures the categorized list panel
 * with the entry prefab, filter words, click wiring, category extraction, collapsed categories and
 * sorting, and subclasses fill it through addItems. Rebuilds are deferred: refresh only sets a
 * flag, and LateUpdate clears and refills the list. Clicking an entry replaces any current Builder
 * with one for that item, and disabling the tab destroys it. When minimizeWithActiveBuilder is
 * set, a coroutine minimizes the enclosing window frame each frame while this tab's builder is the
 * active mouse tool and no color picker is open, and restores the frame otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using Object = System.Object;

namespace Parkitect.UI
{
    public abstract class BuilderTab : UIBehaviour
    {
        [SerializeField] protected UICategorizedListPanel builderListPanel;

        [BuildableObjectCategoryTagProperty] 
        public string categoryTag;

        public UIItemEntry builderItemEntryGO;

        protected Builder builder;
        /// <summary>
        /// This is read only in Start and OnEnable, so it must be set before those run to have any
        /// effect.
        /// </summary>
        protected bool minimizeWithActiveBuilder;
        private UIWindowFrame windowFrame;

        private Coroutine checkMinimizeCoroutine;
        private bool requiresRefresh;
        /// <summary>
        /// Incremented and decremented by the push/pop pair. While it is above zero,
        /// shouldBeMinimized returns false.
        /// </summary>
        private int colorPickersOpened = 0;

        protected abstract void addItems();

        /// <summary>
        /// Awake runs before OnEnable, so the panel is configured before the first refresh is
        /// requested.
        /// </summary>
        protected override void Awake()
        {
            builderListPanel.setEntryUIGO(builderItemEntryGO);
            builderListPanel.setFilterWordsExtractor(UIListPanelDelegates.FilterWordsSerializedMonoBehaviour);
            builderListPanel.setUpdateViewAction(updateEntry);
            builderListPanel.setCategoryTagsExtractor(categoryTagsExtractor);
            builderListPanel.setCollapsedCategoriesList(getCollapsedCategoriesList());
            builderListPanel.setSortMethod(UIListPanelDelegates.SortBuildableObjects);
        }

        protected override void Start()
        {
            base.Start();
            if (minimizeWithActiveBuilder)
            {
                // On first activation Start runs after OnEnable, which is why checkMinimize waits
                // for this field.
                windowFrame = GetComponentInParent<UIWindowFrame>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            refresh();
            if (minimizeWithActiveBuilder)
            {
                checkMinimizeCoroutine = StartCoroutine(checkMinimize());
            }
        }

        private IEnumerator checkMinimize()
        {
            // The coroutine waits one frame at a time until Start has found the frame. Without a
            // UIWindowFrame parent it keeps waiting.
            while (windowFrame == null)
            {
                yield return null;
            }

            while (true)
            {
                if (shouldBeMinimized())
                {
                    // The frame is not minimized while the pointer is over it.
                    if (!windowFrame.hovered)
                    {
                        windowFrame.minimize();
                    }
                }
                else
                {
                    windowFrame.unMinimize(false);
                }

                yield return null;
            }
        }

        public void navigateTo(BuildableObject buildableObject)
        {
            // The object's category path is selected first. The list then scrolls to the first
            // entry with the same reference name; if none matches, only the category changes.
            var category = buildableObject.getCategoryTag();
            builderListPanel.setCurrentlySelectedCategoryPath(category);
            foreach (var entry in builderListPanel.getEntries())
            {
                // Every entry is cast to BuildableObject, matching what addItem puts in the panel.
                if ((entry as BuildableObject).getReferenceName() == buildableObject.getReferenceName())
                {
                    builderListPanel.scrollToEntry(entry);
                    break;
                }
            }
        }

        private IEnumerable<string> categoryTagsExtractor(Object obj)
        {
            // Each object reports exactly one category tag.
            yield return (obj as BuildableObject).getCategoryTag();
        }

        private void updateEntry(IUIListPanelEntry entryUI)
        {
            UIItemEntry itemEntry = entryUI as UIItemEntry;
            // Clearing first stops repeated updates of the same entry UI from stacking click
            // handlers.
            itemEntry.button.onClick.RemoveAllListeners();
            itemEntry.button.onClick.AddListener(
                () => { onSelectedItem(itemEntry); }
            );
        }

        private void LateUpdate()
        {
            // Any number of refresh calls within a frame lead to a single clear-and-refill here.
            if (requiresRefresh)
            {
                removeAllItems();
                addItems();
                requiresRefresh = false;
            }
        }

        public void refresh()
        {
            requiresRefresh = true;
        }

        protected virtual void addItem(BuildableObject item)
        {
            // Unavailable items are skipped without any message.
            if (!item.isAvailable())
                return;

            builderListPanel.addEntry(item);
        }

        protected void removeAllItems()
        {
            builderListPanel.clear();
        }

        protected virtual List<string> getCollapsedCategoriesList()
        {
            // Null means the panel receives no collapsed-categories list.
            return null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // All cleanup is skipped while the game is quitting.
            if (GameController.Instance.isQuittingGame)
                return;

            stopBuilder();

            if (checkMinimizeCoroutine != null)
            {
                StopCoroutine(checkMinimizeCoroutine);
                checkMinimizeCoroutine = null;
            }
        }

        public void stopBuilder()
        {
            if (builder != null)
            {
                // Destroying the builder's GameObject ends it. The field is cleared whether or not
                // a builder existed.
                Destroy(builder.gameObject);
            }

            builder = null;
        }

        protected virtual void onSelectedItem(UIItemEntry itemEntry)
        {
            startBuilderFor(itemEntry.item);

            ScriptableSingleton<SoundAssetManager>.Instance.uiSelect.play2D(-1);
        }

        private void startBuilderFor(SerializedMonoBehaviour itemPrefab)
        {
            // Only one builder exists at a time: the previous one is destroyed before the new one
            // is created.
            stopBuilder();

            builder = getBuilderInstanceFor(itemPrefab);
            // The builder's events are routed to the virtual hooks, so subclasses can react to a
            // finished or cancelled build.
            this.builder.OnBuilt += this.onBuilt;
            this.builder.OnCancelled += this.onCancelledBuild;
        }

        protected virtual void onBuilt(SerializedMonoBehaviour builtObjectInstance)
        {
        }

        protected virtual void onCancelledBuild()
        {
        }

        protected virtual Builder getBuilderInstanceFor(SerializedMonoBehaviour item)
        {
            return (item as BuildableObject).instantiateBuilder();
        }

        public void updateCustomColors(SerializedMonoBehaviour item, Color[] colors)
        {
            // The current builder is reused only if it was built for this same item; otherwise a
            // new one is started. The colors therefore always reach a builder for the item.
            if (builder == null || builder.builtObjectGO != item)
            {
                startBuilderFor(item);
            }

            builder.setColors(colors);
        }

        public void updateObjectSize(SerializedMonoBehaviour item, float size)
        {
            if (builder == null || builder.builtObjectGO != item)
            {
                startBuilderFor(item);
            }

            builder.setSize(size);
        }

        public void pushColorPickerOpened()
        {
            ++colorPickersOpened;
        }

        public void popColorPickerOpened()
        {
            --colorPickersOpened;
        }

        protected virtual bool shouldBeMinimized()
        {
            // The frame is minimized only while no color picker is open and this tab's builder is
            // the game's active mouse tool.
            return colorPickersOpened == 0 && GameController.Instance.isActiveMouseTool(builder);
        }
    }
}
