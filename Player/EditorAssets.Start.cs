// The start's UI prefabs, put together from the game's components as the editor's prefabs held them: the
// windows that start, load and save a park (with their savegame list and its entries), the in-game options menu,
// the campaign map's scenario tooltip and devlog entries, the windows that confirm a choice or report an error and
// the error message under a form's field.
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class EditorAssets
    {
        /// <summary>
        /// Fills the UIAssetManager's prefab references for the start screens. Each builder below
        /// returns its root component, and that component's object becomes the stored prefab; the
        /// two token sprites are looked up by name.
        /// </summary>
        static partial void uiAssetsStart(UIAssetManager ui)
        {
            ui.savegameEntryGO = savegameEntry();
            ui.newGameWindowGO = newGameWindow();
            ui.loadGameWindowGO = loadGameWindow();
            ui.saveGameWindowGO = saveGameWindow();
            ui.optionsMenuGO = optionsMenu();
            ui.scenarioMarkerTooltipGO = scenarioMarkerTooltip();
            ui.devlogDateEntryGO = devlogDateEntry();
            ui.confirmationWindowGO = confirmationWindow();
            // One builder serves all three error windows. The type argument alone decides which
            // extra child is added: a stacktrace field for StacktraceErrorWindow, a session toggle
            // for PerformanceIssuesWindow, and neither for the plain ErrorWindow.
            ui.errorWindowGO = errorWindow<ErrorWindow>("Error Window");
            ui.stacktraceErrorWindowGO = errorWindow<StacktraceErrorWindow>("Stacktrace Error Window");
            ui.performanceIssuesWindowGO = errorWindow<PerformanceIssuesWindow>("Performance Issues Window");
            ui.formValidationErrorMessageGO = formValidationMessage();
            ui.tokenActive = sprite("Token Active");
            ui.tokenInactive = sprite("Token Inactive");
        }

        // the list of savegames or scenarios with the details of the selected one, inside the new/load/save windows
        private static SavegamePicker savegamePicker(Transform window)
        {
            // Builds the picker under the given window's transform. The new, load and save windows
            // each call this, so each window gets its own picker rather than sharing one object.
            SavegamePicker picker = Scene.ui<SavegamePicker>("Savegame Picker", window);
            GameObject pickerGO = picker.gameObject;
            RectTransform list = Scene.ui<RectTransform>("Savegames", pickerGO.transform);
            // The list object carries the UIListPanel, the picker's content panel and the
            // ToggleGroup together, so all three refer to the same RectTransform.
            list.gameObject.AddComponent<UIListPanel>();
            // The string passed to Scene.set names the component's field. It must match that field
            // exactly, or the reference is never wired.
            Scene.set(picker, "contentPanel", list);
            Scene.set(picker, "toggleGroup", list.gameObject.AddComponent<ToggleGroup>());
            RectTransform info = Scene.ui<RectTransform>("Info", pickerGO.transform);
            Scene.set(picker, "infoPanel", info);
            // The detail texts, preview and settings below are children of the Info panel rather
            // than of the list. They describe only the one selected savegame.
            Scene.set(picker, "selectedSavegameParkNameText", Scene.ui<TextMeshProUGUI>("Park Name", info));
            Scene.set(picker, "selectedSavegameInfoText", Scene.ui<TextMeshProUGUI>("Park Info", info));
            Scene.set(picker, "selectedSavegameIcon", Scene.ui<RawImage>("Preview", info));
            Scene.set(picker, "selectedSavegameFileDateText", Scene.ui<TextMeshProUGUI>("File Date", info));
            Scene.set(picker, "selectedSavegameFilePathText", Scene.ui<TextMeshProUGUI>("File Path", info));
            // The used-mods panel is stored separately from its text, and the mod list text sits
            // inside it.
            RectTransform mods = Scene.ui<RectTransform>("Used Mods", info);
            Scene.set(picker, "selectedSavegameUsedModsPanel", mods);
            Scene.set(picker, "selectedSavegameModListText", Scene.ui<TextMeshProUGUI>("Mod List", mods));
            RectTransform settings = Scene.ui<RectTransform>("Settings", info);
            Scene.set(picker, "settings", settings);
            // The money, research and goal indicators are Images under the Settings child, one per
            // park setting.
            Scene.set(picker, "moneySetting", Scene.ui<Image>("Money", settings));
            Scene.set(picker, "researchSetting", Scene.ui<Image>("Research", settings));
            Scene.set(picker, "goalSetting", Scene.ui<Image>("Goals", settings));
            // The dropdown calls the picker's changeSortOrder, so the picker handles sort changes
            // itself rather than the window that owns it.
            Scene.set(picker, "sortOrderDropdown", dropdown("Sort Order", pickerGO.transform, picker.changeSortOrder));
            return picker;
        }

        private static SavegameEntry savegameEntry()
        {
            // The entry's root carries both a Toggle and the SavegameEntry, so one entry object is
            // a selectable item and its own data holder.
            RectTransform root = uiPrefab("Savegame Entry");
            root.gameObject.AddComponent<Toggle>();
            // The delete button is made first so it can be handed to the entry's deleteButton
            // field once the component exists.
            DeleteGameContentButton delete = deleteButton("Delete", root);
            SavegameEntry entry = root.gameObject.AddComponent<SavegameEntry>();
            Scene.set(entry, "parkNameText", Scene.ui<TextMeshProUGUI>("Park Name", root));
            Scene.set(entry, "parkDateText", Scene.ui<TextMeshProUGUI>("Park Date", root));
            Scene.set(entry, "fileNameText", Scene.ui<TextMeshProUGUI>("File Name", root));
            Scene.set(entry, "fileDateText", Scene.ui<TextMeshProUGUI>("File Date", root));
            Scene.set(entry, "parkIcon", Scene.ui<RawImage>("Park Icon", root));
            Scene.set(entry, "deleteButton", delete);
            return entry;
        }

        private static NewGameWindow newGameWindow()
        {
            // The new and load windows pass null as window's second argument, whereas the save
            // window passes a name string.
            NewGameWindow window = window<NewGameWindow>("New Game", null);
            // The picker is built under this window, so its list and details become children of
            // the New Game window.
            window.savegamePicker = savegamePicker(window.transform);
            Scene.set(window, "newGameButton", button("Start", window.transform, window.onStartClicked));
            window.moneyEnabledButton = button("Money", window.transform, window.onMoneyEnabledClicked);
            window.researchEnabledButton = button("Research", window.transform, window.onResearchEnabledClicked);
            window.goalsEnabledButton = button("Goals", window.transform, window.onGoalsEnabledClicked);
            // The image and tooltip of each park setting are added to that setting's own button
            // object, one set each for money, research and goals.
            window.moneyEnabledImage = window.moneyEnabledButton.gameObject.AddComponent<Image>();
            window.researchEnabledImage = window.researchEnabledButton.gameObject.AddComponent<Image>();
            window.goalsEnabledImage = window.goalsEnabledButton.gameObject.AddComponent<Image>();
            window.moneyEnabledTooltip = window.moneyEnabledButton.gameObject.AddComponent<UITooltip>();
            window.researchEnabledTooltip = window.researchEnabledButton.gameObject.AddComponent<UITooltip>();
            window.goalsEnabledTooltip = window.goalsEnabledButton.gameObject.AddComponent<UITooltip>();
            // The Cancel button is not kept in a field; only its click wiring to onClose matters.
            button("Cancel", window.transform, window.onClose);
            return window;
        }

        private static LoadGameWindow loadGameWindow()
        {
            LoadGameWindow window = window<LoadGameWindow>("Load Game", null);
            window.savegamePicker = savegamePicker(window.transform);
            Scene.set(window, "loadGameButton", button("Load", window.transform, window.onLoadClicked));
            button("Cancel", window.transform, window.onClose);
            return window;
        }

        private static SaveGameWindow saveGameWindow()
        {
            // Here the picker is set by field name, while the new and load windows assign their
            // public savegamePicker field directly.
            SaveGameWindow window = window<SaveGameWindow>("Save Game", "SaveGameWindow");
            Scene.set(window, "savegamePicker", savegamePicker(window.transform));
            TMP_InputField filename = Scene.ui<TMP_InputField>("File Name", window.transform);
            // AddPersistentListener stores the call in the input field's serialized event, so
            // typing in the prefab's field calls onFileNameChanged without any runtime wiring.
            UnityEventTools.AddPersistentListener(filename.onValueChanged, window.onFileNameChanged);
            Scene.set(window, "filenameInput", filename);
            // The extension is a separate text next to the input, so the name typed into the input
            // does not include it.
            Scene.set(window, "fileExtensionText", Scene.ui<TextMeshProUGUI>("File Extension", window.transform));
            Scene.set(window, "saveButton", button("Save", window.transform, window.onSave));
            button("Cancel", window.transform, window.onClose);
            return window;
        }

        private static OptionsMenu optionsMenu()
        {
            // The options menu is built from a plain UI prefab rather than through window<T>.
            RectTransform root = uiPrefab("Options Menu");
            OptionsMenu menu = root.gameObject.AddComponent<OptionsMenu>();
            // The CanvasGroup sits on the menu's root and is stored in the menu's canvasGroup
            // field.
            Scene.set(menu, "canvasGroup", root.gameObject.AddComponent<CanvasGroup>());
            // Resume simply hides the menu. Of all the buttons, only Save, Stats and Quit are kept
            // in fields; the rest are wired and then left alone.
            button("Resume", root, menu.hide);
            menu.saveButton = button("Save", root, menu.onSave);
            button("Load", root, menu.onLoad);
            button("Settings", root, menu.openSettings);
            menu.statsButton = button("Stats", root, menu.onOpenStatsWindow);
            button("Achievements", root, menu.onOpenAchievementsWindow);
            button("Content Manager", root, menu.onOpenContentManager);
            menu.quitButton = button("Quit", root, menu.onQuit);
            // There are two messages: a still-saving panel, and a save warning whose text is a
            // Message child inside it.
            Scene.set(menu, "stillSavingMessageContent", Scene.ui<RectTransform>("Still Saving", root));
            RectTransform warning = Scene.ui<RectTransform>("Save Warning", root);
            Scene.set(menu, "saveWarningMessageContent", warning);
            Scene.set(menu, "saveWarningMessage", Scene.ui<TextMeshProUGUI>("Message", warning));
            return menu;
        }

        private static ScenarioMarkerTooltip scenarioMarkerTooltip()
        {
            RectTransform root = uiPrefab("Scenario Marker Tooltip");
            // This CanvasGroup is added to the root but is not assigned to any tooltip field here.
            root.gameObject.AddComponent<CanvasGroup>();
            ScenarioMarkerTooltip tooltip = root.gameObject.AddComponent<ScenarioMarkerTooltip>();
            Scene.set(tooltip, "scenarioNameText", Scene.ui<TextMeshProUGUI>("Name", root));
            Scene.set(tooltip, "scenarioDescriptionText", Scene.ui<TextMeshProUGUI>("Description", root));
            RectTransform images = Scene.ui<RectTransform>("Screenshots", root);
            // The screenshot container is fixed at 200 by 120 units, and both screenshot images
            // are its children.
            images.sizeDelta = new Vector2(200f, 120f);
            Scene.set(tooltip, "scenarioImageContainer", images);
            // Each of the two screenshots gets its own CanvasGroup, so the pair can be faded
            // independently of each other.
            Image[] screenshots = { Scene.ui<Image>("Screenshot A", images), Scene.ui<Image>("Screenshot B", images) };
            foreach (Image screenshot in screenshots)
            {
                screenshot.gameObject.AddComponent<CanvasGroup>();
            }
            Scene.set(tooltip, "scenarioImages", screenshots);
            // Only the transform of each arrow image is stored, not the Image component.
            Scene.set(tooltip, "arrowTop", Scene.ui<Image>("Arrow Top", root).transform);
            Scene.set(tooltip, "arrowBottom", Scene.ui<Image>("Arrow Bottom", root).transform);
            Scene.set(tooltip, "arrowRight", Scene.ui<Image>("Arrow Right", root).transform);
            // Start is wired but not stored, while Continue is kept in continueButton.
            button("Start", root, tooltip.onStart);
            Scene.set(tooltip, "continueButton", button("Continue", root, tooltip.onContinue));
            // Each of the two token images gets its own Animator on its own object.
            Image[] tokens = { Scene.ui<Image>("Token 1", root), Scene.ui<Image>("Token 2", root) };
            foreach (Image token in tokens)
            {
                token.gameObject.AddComponent<Animator>();
            }
            Scene.set(tooltip, "tokens", tokens);
            return tooltip;
        }

        private static DevlogDateEntry devlogDateEntry()
        {
            RectTransform root = uiPrefab("Devlog Date Entry");
            DevlogDateEntry entry = root.gameObject.AddComponent<DevlogDateEntry>();
            // The toggle is assigned to the public field before its event is wired, so the
            // persistent listener is bound to the same Toggle that the entry holds.
            entry.toggle = root.gameObject.AddComponent<Toggle>();
            UnityEventTools.AddPersistentListener(entry.toggle.onValueChanged, entry.onToggleChanged);
            Scene.set(entry, "nameText", Scene.ui<TextMeshProUGUI>("Name", root));
            return entry;
        }

        private static ConfirmationWindow confirmationWindow()
        {
            ConfirmationWindow window = window<ConfirmationWindow>("Confirmation", null);
            // This relies on window<T> having put a UIWindowSettings on the window's object;
            // without one, GetComponent returns null and this line throws.
            window.GetComponent<UIWindowSettings>().modal = true;
            Scene.set(window, "messageText", Scene.ui<TextMeshProUGUI>("Message", window.transform));
            // Confirm and Cancel call the window's confirm and cancel methods; neither button is
            // kept in a field.
            button("Confirm", window.transform, window.confirm);
            button("Cancel", window.transform, window.cancel);
            return window;
        }

        private static FormValidationMessage formValidationMessage()
        {
            RectTransform root = uiPrefab("Form Validation Message");
            // The message is a bare prefab with one Message text, not a window.
            FormValidationMessage message = root.gameObject.AddComponent<FormValidationMessage>();
            Scene.set(message, "messageText", Scene.ui<TextMeshProUGUI>("Message", root));
            return message;
        }

        /// <summary>
        /// Because of the ErrorWindow constraint, both derived error windows share the message text
        /// and Close button set up here.
        /// </summary>
        private static T errorWindow<T>(string name) where T : ErrorWindow
        {
            T window = window<T>(name, null);
            Scene.set(window, "textComponent", Scene.ui<TextMeshProUGUI>("Message", window.transform));
            // Type tests on the new component pick the extra child: an is-check for the stacktrace
            // field and an as-cast for the performance toggle. A plain ErrorWindow passes both
            // tests and gets neither.
            if (window is StacktraceErrorWindow)
            {
                Scene.set(window, "stacktraceInputComponent", Scene.ui<TMP_InputField>("Stacktrace", window.transform));
            }
            PerformanceIssuesWindow performanceIssuesWindow = window as PerformanceIssuesWindow;
            if (performanceIssuesWindow != null)
            {
                performanceIssuesWindow.hideErrorSessionToggle = Scene.ui<Toggle>("Hide For This Session", window.transform);
            }
            // Every error window closes through the same close method.
            button("Close", window.transform, window.close);
            return window;
        }
    }
}
