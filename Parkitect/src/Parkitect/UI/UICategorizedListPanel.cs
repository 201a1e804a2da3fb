/*
 * updateContent rebuilds the category entries before the base list updates, and isVisible filters
 * the objects by the selected path. Nothing is categorized until setCategoryTagsExtractor supplies
 * the tags. Entries are rebuilt only when the set of paths changes, and when nothing is selected
 * the first path in ordinal order becomes the selection. A scroll request waits until the base
 * content update and then runs once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // A list panel whose objects are sorted into categories: the category tags of the objects ("Deco/Fences",
    // with '/' between a category and its sub category) make a tree of category entries beside the list, and
    // the list shows the objects of the selected category and its sub categories (a search with filter words
    // looks through all categories). Categories the player collapsed are kept in the collapsed categories list.
    public class UICategorizedListPanel : UIListPanel
    {
        /// <summary>
        /// May return null; null and empty tags are dropped by getCategoryTags.
        /// </summary>
        public delegate IEnumerable<string> CategoryTagsExtractor(object listObject);

        private const char categorySeparator = '/';

        [SerializeField] private CategoryTagEntry categoryTagEntryGO;
        [SerializeField] private RectTransform categoriesContent;

        /// <summary>
        /// Keyed by full path, including every parent path of a tag.
        /// </summary>
        private readonly Dictionary<string, CategoryTagEntry> categoryEntries = new Dictionary<string, CategoryTagEntry>();
        private CategoryTagsExtractor categoryTagsExtractor;
        /// <summary>
        /// The same list reference is given to every category entry.
        /// </summary>
        private List<string> collapsedCategories;
        private string currentlySelectedCategoryPath;
        private object scrollTarget;

        public void setCategoryTagsExtractor(CategoryTagsExtractor categoryTagsExtractor)
        {
            this.categoryTagsExtractor = categoryTagsExtractor;
            // setDirty makes the next content update rebuild the categories and recheck
            // visibility.
            setDirty();
        }

        public void setCollapsedCategoriesList(List<string> collapsedCategories)
        {
            this.collapsedCategories = collapsedCategories;
            foreach (CategoryTagEntry categoryEntry in categoryEntries.Values)
            {
                categoryEntry.collapsedEntries = collapsedCategories;
            }
        }

        public void setCurrentlySelectedCategoryPath(string categoryPath)
        {
            // The same path does no work; a new one turns its toggle on and rechecks which objects
            // are visible.
            if (currentlySelectedCategoryPath == categoryPath)
            {
                return;
            }

            currentlySelectedCategoryPath = categoryPath;
            selectCategoryEntry();
            setDirty();
        }

        // scrolls the list to the object once its entry UI is shown
        public void scrollToEntry(object listObject)
        {
            // Kept until updateContent, which scrolls after base.updateContent and then clears it,
            // so each request scrolls once.
            scrollTarget = listObject;
            setDirty();
        }

        protected override bool isVisible(object listObject)
        {
            if (!base.isVisible(listObject))
            {
                return false;
            }

            // Filter words search every category; with no selection or no extractor, everything
            // the base allows is shown.
            if (hasFilterWords || string.IsNullOrEmpty(currentlySelectedCategoryPath) || categoryTagsExtractor == null)
            {
                return true;
            }

            foreach (string categoryTag in getCategoryTags(listObject))
            {
                // The appended separator means that with "Deco" selected, "Deco" and "Deco/Fences"
                // pass but "Decorations" does not.
                if (categoryTag == currentlySelectedCategoryPath ||
                    categoryTag.StartsWith(currentlySelectedCategoryPath + categorySeparator, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void updateContent()
        {
            // Rebuilt before base.updateContent, so a default category picked there is already
            // current.
            updateCategories();
            base.updateContent();

            if (scrollTarget != null)
            {
                scrollTo(scrollTarget);
                scrollTarget = null;
            }
        }

        private IEnumerable<string> getCategoryTags(object listObject)
        {
            IEnumerable<string> categoryTags = categoryTagsExtractor(listObject);
            if (categoryTags == null)
            {
                return Enumerable.Empty<string>();
            }

            return categoryTags.Where(categoryTag => !string.IsNullOrEmpty(categoryTag));
        }

        // makes the category entries again when the categories of the objects changed
        private void updateCategories()
        {
            if (categoryTagsExtractor == null || categoryTagEntryGO == null || categoriesContent == null)
            {
                return;
            }

            SortedSet<string> categoryPaths = new SortedSet<string>(StringComparer.Ordinal);
            foreach (object listObject in getEntries())
            {
                foreach (string categoryTag in getCategoryTags(listObject))
                {
                    // "A/B/C" adds "A" and "A/B", then the full tag. The ordinal SortedSet drops
                    // duplicates and sorts each parent before its children, which the parent
                    // lookup below relies on.
                    for (int i = categoryTag.IndexOf(categorySeparator); i >= 0; i = categoryTag.IndexOf(categorySeparator, i + 1))
                    {
                        categoryPaths.Add(categoryTag.Substring(0, i));
                    }

                    categoryPaths.Add(categoryTag);
                }
            }

            // The same paths mean the existing entries still fit, so they and their toggle states
            // are kept.
            if (categoryPaths.SetEquals(categoryEntries.Keys))
            {
                return;
            }

            foreach (CategoryTagEntry categoryEntry in categoryEntries.Values)
            {
                if (categoryEntry != null)
                {
                    Destroy(categoryEntry.gameObject);
                }
            }

            categoryEntries.Clear();

            ToggleGroup toggleGroup = categoriesContent.GetComponent<ToggleGroup>();
            foreach (string categoryPath in categoryPaths)
            {
                string path = categoryPath;
                int separatorIndex = path.LastIndexOf(categorySeparator);

                CategoryTagEntry categoryEntry = Instantiate(categoryTagEntryGO);
                categoryEntry.entryPath = path;
                categoryEntry.collapsedEntries = collapsedCategories;
                // Only the last segment is shown, translated: "Deco/Fences" shows "Fences".
                // Without a separator, LastIndexOf gives -1 and the whole path is used.
                categoryEntry.nameText.text = I18N.GetString(path.Substring(separatorIndex + 1));
                categoryEntry.toggle.group = toggleGroup;
                // All toggles start off, and selectCategoryEntry turns the selected one on
                // afterwards. The listener acts only on a turn-on, so the toggle group switching
                // the old one off is ignored.
                categoryEntry.toggle.isOn = false;
                categoryEntry.toggle.onValueChanged.AddListener(delegate(bool selected)
                {
                    if (selected)
                    {
                        setCurrentlySelectedCategoryPath(path);
                    }
                });

                CategoryTagEntry parentEntry;
                // The sorted order has already created the parent; paths without a parent entry go
                // straight under categoriesContent.
                if (separatorIndex >= 0 && categoryEntries.TryGetValue(path.Substring(0, separatorIndex), out parentEntry))
                {
                    parentEntry.addSubEntry(categoryEntry);
                }
                else
                {
                    categoryEntry.transform.SetParent(categoriesContent, false);
                }

                categoryEntries.Add(path, categoryEntry);
            }

            // No setDirty is needed here, because this runs inside updateContent.
            if (string.IsNullOrEmpty(currentlySelectedCategoryPath) && categoryPaths.Count > 0)
            {
                currentlySelectedCategoryPath = categoryPaths.Min;
            }

            selectCategoryEntry();
        }

        private void selectCategoryEntry()
        {
            CategoryTagEntry categoryEntry;
            // A selected path with no entry leaves the toggles unchanged.
            if (currentlySelectedCategoryPath != null &&
                categoryEntries.TryGetValue(currentlySelectedCategoryPath, out categoryEntry))
            {
                categoryEntry.toggle.isOn = true;
            }
        }

        private void scrollTo(object listObject)
        {
            IUIListPanelEntry entryUI = getEntryUIFor(listObject);
            // No entry UI, or an inactive one, means no scrolling.
            if (entryUI == null || !entryUI.gameObject.activeSelf)
            {
                return;
            }

            ScrollRect scrollRect = entryUI.rectTransform.GetComponentInParent<ScrollRect>();
            if (scrollRect == null || scrollRect.content == null)
            {
                return;
            }

            RectTransform content = scrollRect.content;
            RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
            // Rebuilding the layout first makes the content height and the entry's position
            // current.
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);

            // When the content fits in the viewport there is nothing to scroll, so the list goes
            // to the top.
            float hiddenHeight = content.rect.height - viewport.rect.height;
            if (hiddenHeight <= 0f)
            {
                scrollRect.verticalNormalizedPosition = 1f;
                return;
            }

            Vector3[] entryCorners = new Vector3[4];
            entryUI.rectTransform.GetWorldCorners(entryCorners);
            float entryTop = content.InverseTransformPoint(entryCorners[1]).y;
            float distanceFromTop = content.rect.yMax - entryTop;
            // A position of 1 is the top. Example: content 1000, viewport 400, entry top 300 below
            // the content top gives 1 - 300/600 = 0.5; entries 600 or more down clamp to 0, the
            // bottom.
            scrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01(distanceFromTop / hiddenHeight);
        }
    }
}
