/*
 * One row in a category tree. Sub-entries are parented under its RectTransform, and an expand
 * toggle shows or hides them. Collapsed state can be kept in a shared collapsedEntries list keyed
 * by entryPath, so a collapsed category stays collapsed when rows are rebuilt. Turning a row's
 * toggle on expands its direct parent.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CategoryTagEntry : MonoBehaviour
    {
        public TextMeshProUGUI nameText;
        public Toggle toggle;
        public Toggle expandToggle;
        public Image expandArrow;

        [SerializeField] private RectTransform subEntriesContent;
        [SerializeField] private HorizontalLayoutGroup labelLayoutGroup;
        
        public RectTransform rectTransform { get; private set; }

        public string entryPath { get; set; }

        public List<string> collapsedEntries { get; set; }
        
        private bool isExpanded = true;
        private bool isAddingSubEntry;
        public CategoryTagEntry parent;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            expandToggle.gameObject.SetActive(false);
            // A row without sub-entries hides the expand toggle and uses left padding 8.
            // addSubEntry switches this to 4 and shows the toggle.
            labelLayoutGroup.padding.left = 8;
            
            toggle.onValueChanged.AddListener(delegate (bool selected)
            {
                if (parent != null && selected)
                {
                    parent.toggleExpand(true);
                }
            });
        }

        public void addSubEntry(CategoryTagEntry categoryTagEntry)
        {
            // The row is expanded unless its entryPath is in collapsedEntries. A null list means
            // every row starts expanded.
            var toggle = collapsedEntries == null || !collapsedEntries.Contains(entryPath);
            
            // While this flag is set, a toggleExpand reached by setting expandToggle.isOn below
            // will not write expandToggle back.
            isAddingSubEntry = true;
            expandToggle.gameObject.SetActive(true);
            labelLayoutGroup.padding.left = 4;
            expandToggle.isOn = toggle;
            isExpanded = toggle;
            
            // The new child starts visible or hidden to match this row's expanded state.
            categoryTagEntry.gameObject.SetActive(toggle);
            categoryTagEntry.rectTransform.SetParent(rectTransform, false);
            categoryTagEntry.parent = this;

            isAddingSubEntry = false;
        }

        public void toggleExpand(bool toggle)
        {
            // Returning when the state is unchanged also ends the loop between expandToggle's
            // value and this method.
            if (isExpanded == toggle)
            {
                return;
            }

            if (collapsedEntries != null)
            {
                if (toggle)
                {
                    // Add first checks Contains, so the list keeps no duplicate paths.
                    collapsedEntries.Remove(entryPath);
                }
                else if (!collapsedEntries.Contains(entryPath))
                {
                    collapsedEntries.Add(entryPath);
                }
            }

            isExpanded = toggle;
            if (!isAddingSubEntry)
            {
                expandToggle.isOn = toggle;
            }


            var eulerAngles = expandArrow.rectTransform.localEulerAngles;
            // The arrow is rotated 0 degrees when expanded and 90 when collapsed.
            eulerAngles.z = isExpanded ? 0 : 90;
            expandArrow.rectTransform.localEulerAngles = eulerAngles;

            // This includes inactive objects and every descendant, not just direct children. The
            // component on this row is skipped.
            CategoryTagEntry[] subCategories = GetComponentsInChildren<CategoryTagEntry>(true);
            for (int i = 0; i < subCategories.Length; i++)
            {
                if (subCategories[i] == this)
                    continue;

                subCategories[i].gameObject.SetActive(toggle);

                // If left Alt went down this frame, each descendant is also expanded or collapsed
                // in turn.
                if (Input.GetKeyDown(KeyCode.LeftAlt))
                {
                    subCategories[i].toggleExpand(toggle);
                }
            }
        }
    }
}
