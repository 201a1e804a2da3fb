// The people part of the park scene: the staff button of the main menu bar and the staff window it opens, with a
// tab listing all employees and one tab for each job to hire (and see) its employees, put together from the game's
// components as the editor's scene held them.
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        static partial void parkPeople(Canvas canvas)
        {
            RectTransform menu = Scene.ui<RectTransform>("People Menu", canvas.transform);
            Toggle staffButton = Scene.ui<Toggle>("StaffButton", menu);
            UIMenuWindowButton button = staffButton.gameObject.AddComponent<UIMenuWindowButton>();
            button.windowContentGO = staffWindow();
            UnityEventTools.AddPersistentListener(staffButton.onValueChanged, (UnityEngine.Events.UnityAction)button.onChanged);

            Toggle shopsButton = Scene.ui<Toggle>("Shops", menu);
            UIMenuWindowButton shops = shopsButton.gameObject.AddComponent<UIMenuWindowButton>();
            shops.windowContentGO = shopBuilderWindow();
            UnityEventTools.AddPersistentListener(shopsButton.onValueChanged, (UnityEngine.Events.UnityAction)shops.onChanged);
        }

        // The shop builder: the list of shops to build; choosing one starts its builder.
        private static UIWindow shopBuilderWindow()
        {
            RectTransform root = EditorAssets.uiPrefab("Shops");
            UIWindowSettings settings = root.gameObject.AddComponent<UIWindowSettings>();
            settings.title = "Shops";
            settings.uniqueTagString = "ShopBuilderWindow";
            settings.spawnLocation = UIWindowSettings.SpawnLocation.BottomMenu;
            UIWindow window = root.gameObject.AddComponent<UIWindow>();
            UICategorizedListPanel list = Scene.ui<UICategorizedListPanel>("List", root);
            Scene.set(list, "entriesContent", Scene.ui<RectTransform>("Entries", list.transform));
            ShopBuilderTab tab = root.gameObject.AddComponent<ShopBuilderTab>();
            Scene.set(tab, "builderListPanel", list);
            tab.categoryTag = "Shops";

            RectTransform entry = EditorAssets.uiPrefab("Shop Entry");
            entry.gameObject.AddComponent<Button>();
            ShopBuilderEntry builderEntry = entry.gameObject.AddComponent<ShopBuilderEntry>();
            builderEntry.nameText = Scene.ui<TextMeshProUGUI>("Name", entry);
            builderEntry.priceText = Scene.ui<TextMeshProUGUI>("Price", entry);
            tab.builderItemEntryGO = builderEntry;
            return window;
        }

        // The staff window: a tab group with the overview of all employees and a hiring tab for each job.
        private static UIWindow staffWindow()
        {
            RectTransform root = EditorAssets.uiPrefab("Staff");
            UIWindowSettings settings = root.gameObject.AddComponent<UIWindowSettings>();
            settings.title = "Staff";
            settings.uniqueTagString = "StaffManagementWindow";
            settings.spawnLocation = UIWindowSettings.SpawnLocation.BottomMenu;
            UIWindow window = root.gameObject.AddComponent<StaffManagementWindow>();
            RectTransform tabs = Scene.ui<RectTransform>("Tabs", root);
            RectTransform content = Scene.ui<RectTransform>("Content", root);

            StaffManagementTab overview = staffTab<StaffManagementTab>("Staff", tabs, content);
            Scene.set(overview, "employeesContentPanel", Scene.ui<RectTransform>("Employees", overview.transform));
            hiringTab<JanitorManagementTab>("Janitors", tabs, content);
            hiringTab<MechanicManagementTab>("Mechanics", tabs, content);
            hiringTab<HandymanManagementTab>("Handymen", tabs, content);
            hiringTab<SecurityManagementTab>("Security Guards", tabs, content);
            hiringTab<EntertainerManagementTab>("Entertainers", tabs, content);
            root.gameObject.AddComponent<UITabGroup>();
            return window;
        }

        private static T staffTab<T>(string title, Transform tabs, Transform content) where T : Component
        {
            Scene.ui<Button>(title, tabs);
            RectTransform panel = Scene.ui<RectTransform>(title, content);
            panel.gameObject.AddComponent<UITabSettings>().title = title;
            return panel.gameObject.AddComponent<T>();
        }

        // A tab for hiring employees of one job: its employees, the costume and its colors, the wage and the hire button.
        private static void hiringTab<T>(string title, Transform tabs, Transform content) where T : MonoBehaviour
        {
            T tab = staffTab<T>(title, tabs, content);
            Transform panel = tab.transform;
            Scene.set(tab, "contentPanel", Scene.ui<UIListPanel>("Employees", panel).transform);
            TMP_Dropdown costumes = Scene.ui<TMP_Dropdown>("Costume", panel);
            UnityEventTools.AddPersistentListener(costumes.onValueChanged, (UnityEngine.Events.UnityAction<int>)System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<int>), tab, "onCostumeChanged"));
            Scene.set(tab, "costumeSelectionDropdown", costumes);
            ColorPickerButton colors = Scene.ui<ColorPickerButton>("Colors", panel);
            colors.gameObject.AddComponent<ToggleGroup>();
            Scene.set(colors, "colorEntryGO", peopleColorSlot());
            Scene.set(tab, "colorPickerButton", colors);
            Scene.set(tab, "wageText", Scene.ui<TextMeshProUGUI>("Wage", panel));
            Button hire = Scene.ui<Button>("Hire", panel);
            UnityEventTools.AddPersistentListener(hire.onClick, (UnityEngine.Events.UnityAction)System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), tab, "hire"));
            Scene.set(tab, "hireButton", hire);
            Scene.set(tab, "currentlyEmployedText", Scene.ui<TextMeshProUGUI>("Currently Employed", panel));
        }

        private static ColorPickerButtonSlot peopleColorSlot()
        {
            RectTransform root = EditorAssets.uiPrefab("Costume Color Slot");
            root.gameObject.AddComponent<Image>();
            root.gameObject.AddComponent<Toggle>();
            ColorPickerButtonSlot slot = root.gameObject.AddComponent<ColorPickerButtonSlot>();
            Scene.set(slot, "dragBox", Scene.ui<RectTransform>("Drag Box", root));
            return slot;
        }
    }
}
