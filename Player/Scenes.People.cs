// The people part of the park scene: the staff button of the main menu bar and the staff window it opens, with a
// tab listing all employees, one tab for each job to hire (and see) its employees, the jobs and the zones; the buttons
// of the shop builder and of the utility buildings' builder. Put together from the game's components as the editor's
// scene held them.
using Parkitect.UI;
using TMPro;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        static partial void parkPeople(Canvas canvas)
        {
            RectTransform menu = Scene.ui<RectTransform>("People Menu", canvas.transform);
            Scene.windowButton(menu, "StaffButton", null, staffWindow()).gameObject.AddComponent<UITag>().tagString = "StaffButton";
            Scene.windowButton(menu, "Shops", null, shopBuilderWindow());
            Scene.windowButton(menu, "Utility Buildings", null, ScriptableSingleton<UIAssetManager>.Instance.utilityBuildingBuilderWindowGO)
                .gameObject.AddComponent<UITag>().tagString = "UtilityBuildingsButton";
        }

        // The shop builder: the list of shops to build; choosing one starts its builder.
        private static UIWindow shopBuilderWindow()
        {
            UIWindow window = EditorAssets.window<UIWindow>("Shops", "ShopBuilderWindow", UIWindowSettings.SpawnLocation.BottomMenu);
            UICategorizedListPanel list = EditorAssets.categorizedList(window.transform);
            ShopBuilderTab tab = window.gameObject.AddComponent<ShopBuilderTab>();
            Scene.set(tab, "builderListPanel", list);
            tab.categoryTag = "Shops";
            tab.builderItemEntryGO = EditorAssets.itemEntry<ShopBuilderEntry>("Shop Entry");
            return window;
        }

        // The staff window: a tab group with the overview of all employees and a hiring tab for each job.
        private static UIWindow staffWindow()
        {
            UIWindow window = EditorAssets.window<StaffManagementWindow>("Staff", "StaffManagementWindow", UIWindowSettings.SpawnLocation.BottomMenu);
            RectTransform tabs;
            RectTransform content;
            EditorAssets.tabGroup(window, out tabs, out content);

            StaffManagementTab overview = EditorAssets.tab<StaffManagementTab>(tabs, content, "Staff");
            Scene.set(overview, "employeesContentPanel", Scene.ui<RectTransform>("Employees", overview.transform));
            hiringTab<JanitorManagementTab>("Janitors", tabs, content);
            hiringTab<MechanicManagementTab>("Mechanics", tabs, content);
            hiringTab<HandymanManagementTab>("Handymen", tabs, content);
            hiringTab<SecurityManagementTab>("Security Guards", tabs, content);
            hiringTab<EntertainerManagementTab>("Entertainers", tabs, content);

            // the jobs waiting for staff and being done
            Scene.set(EditorAssets.tab<JobsTab>(tabs, content, "Jobs"), "jobsContentPanel", Scene.ui<RectTransform>("Jobs", content.Find("Jobs")));
            // the zones staff keep to, drawn on the land while the tab is open; it takes the mouse only once opened
            ZoningTools zoning = EditorAssets.tab<ZoningTools>(tabs, content, "Zones");
            EditorAssets.ghostMaterials(zoning, "Zoning Tools");
            zoning.zoneTileMaterial = EditorAssets.material("Zone Tile");
            zoning.zoneListContent = Scene.ui<RectTransform>("Zone List", zoning.transform);
            zoning.gameObject.SetActive(false);
            return window;
        }

        // A tab for hiring employees of one job: its employees, the costume and its colors, the wage and the hire button.
        private static void hiringTab<T>(string title, Transform tabs, Transform content) where T : MonoBehaviour
        {
            T tab = EditorAssets.tab<T>(tabs, content, title);
            Transform panel = tab.transform;
            Scene.set(tab, "contentPanel", Scene.ui<UIListPanel>("Employees", panel).transform);
            Scene.set(tab, "costumeSelectionDropdown", EditorAssets.dropdown("Costume", panel, EditorAssets.handler<UnityEngine.Events.UnityAction<int>>(tab, "onCostumeChanged")));
            Scene.set(tab, "colorPickerButton", EditorAssets.colorPickerButton("Colors", panel));
            Scene.set(tab, "wageText", Scene.ui<TextMeshProUGUI>("Wage", panel));
            Scene.set(tab, "hireButton", EditorAssets.button("Hire", panel, EditorAssets.handler<UnityEngine.Events.UnityAction>(tab, "hire")));
            Scene.set(tab, "currentlyEmployedText", Scene.ui<TextMeshProUGUI>("Currently Employed", panel));
        }
    }
}
