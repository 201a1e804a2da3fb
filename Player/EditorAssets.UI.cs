// The UI prefabs that every window shares, put together from the game's components as in the editor, and the
// pieces the parts' windows are made of: window content prefabs, tabs, controls wired to the game's handlers as
// the inspector wires them, colour pickers, builder lists and their entries.
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    public static partial class EditorAssets
    {
        private static void fillUIAssets(UIAssetManager ui)
        {
            ui.uiWindowFrameGO = windowFrame();
            ui.titlebarRenameButtonGO = uiPrefab<Button>("Rename Button");
            ui.renameWindowGO = renameWindow();
        }

        // The window in which a shop, a ride or a person is renamed: the name typed, then confirmed or cancelled.
        private static RenameWindow renameWindow()
        {
            RenameWindow window = fillUI(window<RenameWindow>("Rename Window", "Rename", null));
            button("OK", window.transform, window.confirm);
            button("Cancel", window.transform, window.close);
            return window;
        }

        /// <summary>A prefab root with a RectTransform, for UI prefabs.</summary>
        public static RectTransform uiPrefab(string name)
        {
            GameObject prefab = new GameObject(name, typeof(RectTransform));
            PlayerLoopHost.MakePrefab(prefab);
            return (RectTransform)prefab.transform;
        }

        /// <summary>A UI prefab root carrying T.</summary>
        public static T uiPrefab<T>(string name) where T : Component
        {
            RectTransform root = uiPrefab(name);
            return typeof(T) == typeof(RectTransform) ? (T)(Component)root : root.gameObject.AddComponent<T>();
        }

        private static UIWindowFrame windowFrame()
        {
            RectTransform root = uiPrefab("UIWindowFrame");
            root.gameObject.AddComponent<CanvasGroup>();
            UIWindowFrame frame = root.gameObject.AddComponent<UIWindowFrame>();
            frame.windowBackground = Scene.ui<Image>("Background", root);
            frame.inactiveWindowFadeout = Scene.ui<Image>("Inactive Fadeout", root);
            RectTransform titlebar = Scene.ui<RectTransform>("Titlebar", root);
            titlebar.gameObject.AddComponent<UIWindowTitlebar>();
            frame.titleText = Scene.ui<TextMeshProUGUI>("Title", titlebar);
            frame.leftButtonsContentHolderTransform = Scene.ui<RectTransform>("Left Buttons", titlebar);
            frame.rightButtonsContentHolderTransform = Scene.ui<RectTransform>("Right Buttons", titlebar);
            frame.pinButton = Scene.ui<Image>("Pin", titlebar).gameObject.AddComponent<Button>(); // its image shows whether it is pinned
            UnityEventTools.AddPersistentListener(frame.pinButton.onClick, frame.pin);
            frame.closeButton = Scene.ui<Button>("Close", titlebar);
            UnityEventTools.AddPersistentListener(frame.closeButton.onClick, frame.close);
            frame.contentHolderTransform = Scene.ui<RectTransform>("Content", root);
            frame.minimizer = Scene.ui<RectTransform>("Minimizer", root);
            frame.minimizerLayoutElement = frame.minimizer.gameObject.AddComponent<LayoutElement>();
            frame.minimizerScrollView = Scene.ui<RectTransform>("Minimizer Scroll View", frame.minimizer);
            frame.minimizerContentHolder = Scene.ui<RectTransform>("Minimizer Content", frame.minimizerScrollView);
            Scene.ui<UIWindowResizer>("Resizer", root);
            return frame;
        }

        // ---- windows and tabs ----

        /// <summary>A window content prefab (T on a UI prefab root) with its window settings, titled by its name.</summary>
        public static T window<T>(string name, string uniqueTag, UIWindowSettings.SpawnLocation spawnLocation = UIWindowSettings.SpawnLocation.Default) where T : UIWindow
        {
            return window<T>(name, name, uniqueTag, spawnLocation);
        }

        /// <summary>A window content prefab (T on a UI prefab root) with its window settings.</summary>
        public static T window<T>(string name, string title, string uniqueTag, UIWindowSettings.SpawnLocation spawnLocation = UIWindowSettings.SpawnLocation.Default) where T : UIWindow
        {
            RectTransform root = uiPrefab(name);
            UIWindowSettings settings = root.gameObject.AddComponent<UIWindowSettings>();
            settings.title = title;
            settings.uniqueTagString = uniqueTag;
            settings.spawnLocation = spawnLocation;
            return root.gameObject.AddComponent<T>();
        }

        /// <summary>A window with tabs: the tab buttons under "Tabs", one panel for each under "Content" (UITabGroup finds both).</summary>
        public static UITabGroup tabGroup(Component window, out RectTransform tabs, out RectTransform content)
        {
            tabs = Scene.ui<RectTransform>("Tabs", window.transform);
            content = Scene.ui<RectTransform>("Content", window.transform);
            return window.gameObject.AddComponent<UITabGroup>();
        }

        /// <summary>A tab of a tab group: its button under tabs, its panel (carrying T) under content.</summary>
        public static T tab<T>(Transform tabs, Transform content, string title, UITabSettings.TabTag tag = UITabSettings.TabTag.NONE) where T : Component
        {
            button(title, tabs);
            T panel = Scene.ui<T>(title, content);
            UITabSettings settings = panel.gameObject.AddComponent<UITabSettings>();
            settings.title = title;
            settings.tabTag = tag;
            return panel;
        }

        // ---- controls ----

        /// <summary>A button under parent with its label; a click calls onClick.</summary>
        public static Button button(string name, Transform parent, UnityAction onClick = null)
        {
            Button button = Scene.ui<Button>(name, parent);
            Scene.ui<TextMeshProUGUI>("Text", button.transform).text = name;
            if (onClick != null)
            {
                UnityEventTools.AddPersistentListener(button.onClick, onClick);
            }
            return button;
        }

        /// <summary>A toggle under parent, in group if one is given; a change calls onValueChanged.</summary>
        public static Toggle toggle(string name, Transform parent, UnityAction<bool> onValueChanged = null, ToggleGroup group = null, bool isOn = false)
        {
            return toggle<Toggle>(name, parent, onValueChanged, group, isOn);
        }

        public static T toggle<T>(string name, Transform parent, UnityAction<bool> onValueChanged = null, ToggleGroup group = null, bool isOn = false) where T : Toggle
        {
            T toggle = Scene.ui<T>(name, parent);
            toggle.isOn = isOn;
            toggle.group = group;
            if (onValueChanged != null)
            {
                UnityEventTools.AddPersistentListener(toggle.onValueChanged, onValueChanged);
            }
            return toggle;
        }

        /// <summary>A slider under parent with its fill; a change calls onValueChanged.</summary>
        public static Slider slider(string name, Transform parent, float min = 0f, float max = 1f, UnityAction<float> onValueChanged = null)
        {
            Slider slider = Scene.ui<Slider>(name, parent);
            slider.minValue = min;
            slider.maxValue = max;
            slider.fillRect = Scene.ui<Image>("Fill", slider.transform).rectTransform;
            if (onValueChanged != null)
            {
                UnityEventTools.AddPersistentListener(slider.onValueChanged, onValueChanged);
            }
            return slider;
        }

        /// <summary>A dropdown under parent; a choice calls onValueChanged.</summary>
        public static TMP_Dropdown dropdown(string name, Transform parent, UnityAction<int> onValueChanged = null)
        {
            TMP_Dropdown dropdown = Scene.ui<TMP_Dropdown>(name, parent);
            if (onValueChanged != null)
            {
                UnityEventTools.AddPersistentListener(dropdown.onValueChanged, onValueChanged);
            }
            return dropdown;
        }

        /// <summary>A number field with its spinner; the validator announces the entered whole numbers to onValueSet.</summary>
        public static UIUnitInputField numberField(string name, Transform parent, UnityAction<int> onValueSet = null)
        {
            TMP_InputField inputField = Scene.ui<TMP_InputField>(name, parent);
            InputFieldValidatorInteger validator = inputField.gameObject.AddComponent<InputFieldValidatorInteger>();
            if (onValueSet != null)
            {
                UnityEventTools.AddPersistentListener(validator.onValueSet, onValueSet);
            }
            return inputField.gameObject.AddComponent<UIUnitInputField>();
        }

        /// <summary>A money field with its spinner; the validator announces the entered amounts to onValueSet.</summary>
        public static UIUnitInputField moneyField(string name, Transform parent, UnityAction<float> onValueSet = null)
        {
            TMP_InputField inputField = Scene.ui<TMP_InputField>(name, parent);
            InputFieldValidatorFloat validator = inputField.gameObject.AddComponent<InputFieldValidatorFloat>();
            if (onValueSet != null)
            {
                UnityEventTools.AddPersistentListener(validator.onValueSet, onValueSet);
            }
            return inputField.gameObject.AddComponent<UIUnitInputField>();
        }

        /// <summary>A money field for a price from 0 to maxValue (an entered price beyond is clamped), its spinner changing it by 0.1.</summary>
        public static UIUnitInputField priceField(string name, Transform parent, UnityAction<float> onValueSet, float maxValue)
        {
            UIUnitInputField price = moneyField(name, parent, onValueSet);
            price.changeAmount = 0.1f;
            InputFieldValidatorFloat validator = price.GetComponent<InputFieldValidatorFloat>();
            validator.minValue = 0f;
            validator.maxValue = maxValue;
            return price;
        }

        /// <summary>The button that deletes a savegame, blueprint or scenario, with its icon and progress icon.</summary>
        public static DeleteGameContentButton deleteButton(string name, Transform parent)
        {
            Button delete = Scene.ui<Button>(name, parent);
            DeleteGameContentButton deleteButton = delete.gameObject.AddComponent<DeleteGameContentButton>();
            Scene.set(deleteButton, "defaultIcon", Scene.ui<Image>("Icon", delete.transform));
            ProgressIcon progress = Scene.ui<ProgressIcon>("Progress", delete.transform);
            progressStates(progress);
            Scene.set(deleteButton, "progressIcon", progress);
            UnityEventTools.AddPersistentListener(delete.onClick, deleteButton.onDelete);
            return deleteButton;
        }

        // a progress icon's working, success and failure images, hidden until their state is shown
        private static void progressStates(ProgressIcon icon)
        {
            GameObject[] states = new GameObject[3];
            string[] names = { "Working", "Success", "Failure" };
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = Scene.ui<Image>(names[i], icon.transform).gameObject;
                states[i].SetActive(false);
            }
            Scene.set(icon, "stateObjects", states);
        }

        /// <summary>A path or transport system builder's ghost, build indicators and build buttons under parent: build down,
        /// level or up from the cursor, remove, rotate.</summary>
        public static void connectedBlockBuilder(ConnectedBlockBuilder builder, Transform parent, string name)
        {
            ghostMaterials(builder, name + " Builder");
            builder.buildIndicatorPathGO = blank(name + " Build Indicator");
            builder.buildPreviewIndicatorPathGO = blank(name + " Build Preview Indicator");
            builder.buildButtonsGroup = Scene.ui<CanvasGroup>("Build Buttons", parent);
            Transform buttons = builder.buildButtonsGroup.transform;
            UnityEventTools.AddFloatPersistentListener(Scene.ui<Button>("Build Down", buttons).onClick, builder.build, -0.5f);
            UnityEventTools.AddFloatPersistentListener(Scene.ui<Button>("Build", buttons).onClick, builder.build, 0f);
            UnityEventTools.AddFloatPersistentListener(Scene.ui<Button>("Build Up", buttons).onClick, builder.build, 0.5f);
            UnityEventTools.AddPersistentListener(Scene.ui<Button>("Remove", buttons).onClick, builder.remove);
            UnityEventTools.AddIntPersistentListener(Scene.ui<Button>("Rotate Left", buttons).onClick, builder.rotate, -90);
            UnityEventTools.AddIntPersistentListener(Scene.ui<Button>("Rotate Right", buttons).onClick, builder.rotate, 90);
        }

        // ---- colour pickers ----

        /// <summary>A colour picker button under parent (a prefab root without one), with its colour slot prefab; the slot
        /// clicked opens the colour window on its colour.</summary>
        public static ColorPickerButton colorPickerButton(string name, Transform parent)
        {
            ColorPickerButton picker = parent == null ? uiPrefab<ColorPickerButton>(name) : Scene.ui<ColorPickerButton>(name, parent);
            // no slot is on until one is clicked (else its window would open whenever the picker is shown)
            picker.gameObject.AddComponent<ToggleGroup>().allowSwitchOff = true;
            Scene.set(picker, "colorEntryGO", colorSlot());
            picker.launchColorPicker = true;
            return picker;
        }

        // A colour slot: a toggle where its picker has a toggle group, a button where the picker fills it before it
        // woke; its drag box shows the colour while it is dragged onto another slot.
        private static ColorPickerButtonSlot colorSlot()
        {
            RectTransform root = uiPrefab("Color Slot");
            root.gameObject.AddComponent<Image>();
            root.gameObject.AddComponent<Toggle>();
            root.gameObject.AddComponent<Button>();
            ColorPickerButtonSlot slot = root.gameObject.AddComponent<ColorPickerButtonSlot>();
            Scene.set(slot, "dragBox", Scene.ui<Image>("Drag Box", root).rectTransform);
            return slot;
        }

        // ---- builder lists ----

        /// <summary>The list of a builder's items by category under parent, its entries under "Entries".</summary>
        public static UICategorizedListPanel categorizedList(Transform parent)
        {
            UICategorizedListPanel list = Scene.ui<UICategorizedListPanel>("List", parent);
            Scene.set(list, "entriesContent", Scene.ui<RectTransform>("Entries", list.transform));
            return list;
        }

        /// <summary>The prefab of an entry of a builder's list: a button with the item's name and price.</summary>
        public static T itemEntry<T>(string name) where T : UIItemEntry
        {
            RectTransform root = uiPrefab(name);
            root.gameObject.AddComponent<Button>();
            T entry = root.gameObject.AddComponent<T>();
            entry.nameText = Scene.ui<TextMeshProUGUI>("Name", root);
            entry.priceText = Scene.ui<TextMeshProUGUI>("Price", root);
            return entry;
        }

        /// <summary>The prefab of a terrain type's toggle with its texture, in the lists of terrain types to choose from.</summary>
        public static TerrainTypeEntry terrainTypeEntry()
        {
            RectTransform root = uiPrefab("Terrain Type Entry");
            root.gameObject.AddComponent<UITooltip>();
            TerrainTypeEntry entry = root.gameObject.AddComponent<TerrainTypeEntry>();
            entry.toggle = root.gameObject.AddComponent<Toggle>();
            entry.image = Scene.ui<RawImage>("Image", root);
            return entry;
        }
    }
}
