// The rides part of the park scene: the menu bar button that opens the attraction builder window, and the
// control hints that the builders show, put together from the game's components as the editor's scene held them.
using Parkitect.UI;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        static partial void parkRides(Canvas canvas)
        {
            RectTransform menu = Scene.ui<RectTransform>("Rides Menu", canvas.transform);
            Toggle toggle = Scene.ui<Toggle>("Attractions", menu);
            UIMenuWindowButton button = toggle.gameObject.AddComponent<UIMenuWindowButton>();
            button.hotkeyIdentifier = "BuildAttractions";
            button.windowContentGO = attractionBuilderWindow();
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, (UnityEngine.Events.UnityAction)button.onChanged);
        }

        // The attraction builder: a tab listing the attractions by category, one for those of no known category;
        // choosing one starts its builder.
        private static UIWindow attractionBuilderWindow()
        {
            RectTransform root = EditorAssets.uiPrefab("Attractions");
            UIWindowSettings settings = root.gameObject.AddComponent<UIWindowSettings>();
            settings.title = "Attractions";
            settings.uniqueTagString = "AttractionBuilderWindow";
            settings.spawnLocation = UIWindowSettings.SpawnLocation.BottomMenu;
            UIWindow window = root.gameObject.AddComponent<UIWindow>();
            attractionBuilderTab("Attractions", root, false);
            AttractionBuilderTab uncategorized = attractionBuilderTab("Uncategorized", root, true);
            Scene.set(root.gameObject.AddComponent<AttractionBuilderWindow>(), "uncategorizedAttractionsTab", uncategorized.gameObject);
            return window;
        }

        private static AttractionBuilderTab attractionBuilderTab(string name, Transform parent, bool uncategorized)
        {
            RectTransform tabTransform = Scene.ui<RectTransform>(name, parent);
            UICategorizedListPanel list = Scene.ui<UICategorizedListPanel>("List", tabTransform);
            Scene.set(list, "entriesContent", Scene.ui<RectTransform>("Entries", list.transform));
            AttractionBuilderTab tab = tabTransform.gameObject.AddComponent<AttractionBuilderTab>();
            Scene.set(tab, "builderListPanel", list);
            Scene.set(tab, "showUncategorizedAttractions", uncategorized);
            tab.categoryTag = "Attractions";

            RectTransform entry = EditorAssets.uiPrefab("Attraction Entry");
            entry.gameObject.AddComponent<Button>();
            AttractionBuilderEntry builderEntry = entry.gameObject.AddComponent<AttractionBuilderEntry>();
            builderEntry.nameText = Scene.ui<TMPro.TextMeshProUGUI>("Name", entry);
            builderEntry.priceText = Scene.ui<TMPro.TextMeshProUGUI>("Price", entry);
            builderEntry.sizeText = Scene.ui<TMPro.TextMeshProUGUI>("Size", entry);
            Scene.set(builderEntry, "blueprintCountText", Scene.ui<TMPro.TextMeshProUGUI>("Blueprints", entry));
            tab.builderItemEntryGO = builderEntry;
            return tab;
        }
    }
}
