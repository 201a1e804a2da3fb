/*
 * Builds a list of selectable blueprint entries under a content panel, sorted by path, and keeps a
 * preview image in step with whichever entry is toggled on. loadFilteredBy asks BlueprintManager
 * for either all blueprints or those for one reference name, creates one entry per file, puts each
 * in a shared ToggleGroup and wires its toggle and double-click to this picker's events. Turning
 * an entry on raises OnSelectionChanged and then loads that entry's file as a PNG for the icon,
 * falling back to a no-image texture. setSelectedSavegameEntry and getSelectedBlueprintEntry set
 * and read the selection through the same ToggleGroup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using IList = System.Collections.IList;
using Object = System.Object;

namespace Parkitect.UI
{
    using Path = System.IO.Path;
    public class BlueprintPicker : MonoBehaviour
    {
        [SerializeField] private RectTransform contentPanel;
        [SerializeField] private ToggleGroup toggleGroup;
        [SerializeField] private RawImage blueprintIcon;

        /// <summary>
        /// Holds every entry created by loadFilteredBy; setSelectedSavegameEntry searches it to
        /// match a path.
        /// </summary>
        private List<BlueprintEntry> blueprintEntries = new List<BlueprintEntry>();
        
        public delegate void OnSelectionChangedHandler(BlueprintEntry selectedBlueprintEntry);

        public event OnSelectionChangedHandler OnSelectionChanged;

        public delegate void OnDoubleClickedHandler(BlueprintEntry blueprintEntry);

        public event OnDoubleClickedHandler OnDoubleClicked;

        public void loadFilteredBy(string referenceName)
        {
            int currentIndex = 0;
            // A null or empty reference name means no filter, so every blueprint the manager knows
            // is listed.
            var blueprintFiles = string.IsNullOrEmpty(referenceName)
                ? BlueprintManager.Instance.getAllBlueprints()
                : BlueprintManager.Instance.getBlueprintsFor(referenceName);
            // Files are ordered by their path string, so "a.png" is listed before "b.png".
            foreach (BlueprintFile file in blueprintFiles.OrderBy(file => file.path))
            {
                BlueprintEntry blueprintEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.blueprintEntryGO);
                    blueprintEntry.Initialize(file.path, file);
                blueprintEntries.Add(blueprintEntry);
                // Passing false keeps the prefab's local layout values instead of converting its
                // world position, so the panel's layout places it.
                blueprintEntry.transform.SetParent(contentPanel, false);
                blueprintEntry.toggle.group = toggleGroup;

                // The first file in sorted order starts switched on. Its listener is not attached
                // yet, so no selection handling runs here.
                if (currentIndex == 0)
                {
                    blueprintEntry.toggle.isOn = true;
                }

                // The toggle reports both on and off changes, so only the "on" change is handled.
                // Switching entries inside the group therefore runs the handler once, for the
                // newly chosen entry.
                blueprintEntry.toggle.onValueChanged.AddListener(delegate(bool selected)
                {
                    if (selected)
                    {
                        onSelectedBlueprintEntry();
                    }
                });
                
                // The delegate captures this iteration's entry, so each double-click reports the
                // entry that was clicked.
                blueprintEntry.OnDoubleClicked += delegate()
                {
                    if (OnDoubleClicked != null) OnDoubleClicked(blueprintEntry);
                };

                ++currentIndex;
            }

            // The first toggle may already be on, in which case setting isOn raises no change
            // event. The handler is therefore called directly so listeners and the icon update. An
            // empty list skips this.
            Toggle firstToggle = contentPanel.GetComponentInChildren<Toggle>();
            if (firstToggle != null)
            {
                firstToggle.isOn = true;
                onSelectedBlueprintEntry();
            }
        }

        private void onSelectedBlueprintEntry()
        {
            // The only callers are a toggle turning on and the forced first selection, so a
            // selected entry exists here.
            BlueprintEntry blueprintEntry = getSelectedBlueprintEntry();
                
            if (OnSelectionChanged != null)
            {
                OnSelectionChanged(blueprintEntry);
            }

            // The blueprint file itself is read as the preview image. The fallback texture is used
            // only when the file does not exist.
            Texture2D savedTexture = loadPNG(blueprintEntry.filePath);
            if (savedTexture != null)
            {
                blueprintIcon.texture = savedTexture;
            }
            else
            {
                blueprintIcon.texture = ScriptableSingleton<UIAssetManager>.Instance.noImageTexture;
            }
        }

        public void setSelectedSavegameEntry(string filePath)
        {
            // A null path leaves the selection unchanged, and so does a path that matches no
            // entry.
            if (filePath == null)
                return;

            foreach (BlueprintEntry entry in blueprintEntries)
            {
                // Both paths are made absolute and compared ignoring case, so a relative
                // "Blueprints/A.png" matches an absolute ".../blueprints/a.png". Turning the match
                // on lets the group switch the others off and fires its selection listener.
                if (string.Equals(Path.GetFullPath(entry.filePath), Path.GetFullPath(filePath),
                    StringComparison.OrdinalIgnoreCase))
                {
                    entry.toggle.isOn = true;
                    return;
                }
            }
        }

        public BlueprintEntry getSelectedBlueprintEntry()
        {
            // This returns null when no toggle in the group is on, instead of asking the group for
            // an active toggle.
            if (!toggleGroup.AnyTogglesOn())
                return null;

            BlueprintEntry blueprintEntry = toggleGroup.GetActive().GetComponent<BlueprintEntry>();

            return blueprintEntry;
        }
        
        private Texture2D loadPNG(string filePath) {
            Texture2D texture2D = null;
            if (File.Exists(filePath))
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                // The 2x2 size is only a starting size. LoadImage replaces the texture's size with
                // the image's own dimensions. ARGB32 is used without mipmaps.
                texture2D = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                texture2D.LoadImage(fileData);
            }

            return texture2D;
        }
    }
}
