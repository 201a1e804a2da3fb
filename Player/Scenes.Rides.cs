// The rides part of the park scene: the menu bar button that opens the attraction builder window and the world space
// canvas of the rides' handles, put together from the game's components as the editor's scene held them.
using Parkitect.UI;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        static partial void parkRides(Canvas canvas)
        {
            RectTransform menu = Scene.ui<RectTransform>("Rides Menu", canvas.transform);
            Scene.windowButton(menu, "Attractions", "BuildAttractions", attractionBuilderWindow()).gameObject.AddComponent<UITag>().tagString = "AttractionsButton";
            // the canvas in the world for the rides' handles and track segments' settings
            Scene.canvas("World Space UI").gameObject.AddComponent<UIWorldSpaceController>();
        }

        // The attraction builder: a tab listing the attractions by category, one for those of no known category;
        // choosing one starts its builder.
        private static UIWindow attractionBuilderWindow()
        {
            UIWindow window = EditorAssets.window<UIWindow>("Attractions", "AttractionBuilderWindow", UIWindowSettings.SpawnLocation.BottomMenu);
            Transform root = window.transform;
            attractionBuilderTab("Attractions", root, false);
            AttractionBuilderTab uncategorized = attractionBuilderTab("Uncategorized", root, true);
            Scene.set(root.gameObject.AddComponent<AttractionBuilderWindow>(), "uncategorizedAttractionsTab", uncategorized.gameObject);
            return window;
        }

        private static AttractionBuilderTab attractionBuilderTab(string name, Transform parent, bool uncategorized)
        {
            RectTransform tabTransform = Scene.ui<RectTransform>(name, parent);
            UICategorizedListPanel list = EditorAssets.categorizedList(tabTransform);
            AttractionBuilderTab tab = tabTransform.gameObject.AddComponent<AttractionBuilderTab>();
            Scene.set(tab, "builderListPanel", list);
            Scene.set(tab, "showUncategorizedAttractions", uncategorized);
            tab.categoryTag = "Attractions";

            AttractionBuilderEntry builderEntry = EditorAssets.itemEntry<AttractionBuilderEntry>("Attraction Entry");
            builderEntry.sizeText = Scene.ui<TMPro.TextMeshProUGUI>("Size", builderEntry.transform);
            Scene.set(builderEntry, "blueprintCountText", Scene.ui<TMPro.TextMeshProUGUI>("Blueprints", builderEntry.transform));
            tab.builderItemEntryGO = builderEntry;
            return tab;
        }
    }
}
