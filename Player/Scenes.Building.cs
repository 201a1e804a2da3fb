// The building part of the park scene: the buttons of the main menu bar that open the building tools and the
// tool windows they open (paths, ...), put together from the game's components as the editor's scene held them.
using Parkitect.UI;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        static partial void parkBuilding(Canvas canvas)
        {
            if (UIWorldOverlayController.Instance == null)
            {
                Scene.ui<UIWorldOverlayController>("World Overlay", canvas.transform);
            }
            if (HintMessages.Instance == null)
            {
                hintMessages(canvas.transform);
            }

            // the park camera looks down onto the middle of a new park at the game's default tilt
            Camera.main.transform.SetPositionAndRotation(new Vector3(50f, 12f, 38f), Quaternion.Euler(45f, 0f, 0f));

            RectTransform menu = Scene.ui<RectTransform>("Building Menu", canvas.transform);
            windowButton(menu, "Paths", "BuildPaths", pathsWindow<PathBuilder>());

            // the game speed buttons of the clock bar: pause, normal, fast, fastest
            RectTransform speed = Scene.ui<RectTransform>("Game Speed", canvas.transform);
            for (int level = 0; level <= 3; level++)
            {
                // set up before it wakes, as a scene's objects are loaded
                GameObject buttonGO = new GameObject("Speed " + level, typeof(RectTransform));
                buttonGO.SetActive(false);
                buttonGO.transform.SetParent(speed, false);
                TimeSpeedControlButton button = buttonGO.AddComponent<TimeSpeedControlButton>();
                button.speedLevel = level;
                button.image = buttonGO.AddComponent<Image>();
                buttonGO.SetActive(true);
            }
        }

        // The hints that builders and tools show, by the identifiers the code asks for.
        private static void hintMessages(Transform parent)
        {
            GameObject hintsGO = new GameObject("Hint Messages", typeof(RectTransform));
            hintsGO.transform.SetParent(parent, false);
            HintMessages hints = hintsGO.AddComponent<HintMessages>();
            Scene.set(hints, "hintMessages", new System.Collections.Generic.List<HintMessages.HintMessage>
            {
                hint("ObjectChangeRotation", "[[BuildingRotateObject]] Rotate"),
                hint("ObjectChangeHeight", "Hold [[BuildingChangeHeight]] Change height"),
                hint("ObjectDelete", "Right click Remove"),
                hint("ObjectSelectionBox", "Drag to select an area"),
                hint("ObjectSelectionAdd", "Left click Add objects to the selection"),
                hint("ObjectSelectionRemove", "Right click Remove objects from the selection"),
            });
        }

        private static HintMessages.HintMessage hint(string identifier, string text)
        {
            return new HintMessages.HintMessage { identifier = identifier, text = text };
        }

        // A button of the main menu bar that opens the window content prefab while it is on.
        private static UIMenuWindowButton windowButton(Transform menu, string name, string hotkey, UIWindow window)
        {
            Toggle toggle = Scene.ui<Toggle>(name, menu);
            UIMenuWindowButton button = toggle.gameObject.AddComponent<UIMenuWindowButton>();
            button.hotkeyIdentifier = hotkey;
            button.windowContentGO = window;
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, (UnityEngine.Events.UnityAction)button.onChanged);
            return button;
        }

        // A window content prefab with its frame settings.
        private static T windowContent<T>(string name, string uniqueTag) where T : Component
        {
            RectTransform root = EditorAssets.uiPrefab(name);
            UIWindowSettings settings = root.gameObject.AddComponent<UIWindowSettings>();
            settings.title = name;
            settings.uniqueTagString = uniqueTag;
            settings.spawnLocation = UIWindowSettings.SpawnLocation.BottomMenu;
            if (typeof(T) == typeof(UIWindow))
            {
                return (T)(Component)root.gameObject.AddComponent<UIWindow>();
            }
            root.gameObject.AddComponent<UIWindow>();
            return root.gameObject.AddComponent<T>();
        }

        private static Toggle toggle(string name, ToggleGroup group, bool isOn, UnityEngine.Events.UnityAction<bool> onChanged)
        {
            Toggle toggle = Scene.ui<Toggle>(name, group.transform);
            toggle.isOn = isOn;
            toggle.group = group;
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, onChanged);
            return toggle;
        }

        // The path window: the path builder with its path type toggles, style list, colour picker and build buttons.
        public static UIWindow pathsWindow<T>() where T : PathBuilder
        {
            T builder = windowContent<T>("Paths", "PathBuilder");
            Transform root = builder.transform;
            ToggleGroup typeGroup = Scene.ui<ToggleGroup>("Path Types", root);
            builder.pathTypeToggles = new[]
            {
                toggle("Path", typeGroup, true, builder.togglePath),
                toggle("Employee Path", typeGroup, false, builder.toggleEmployeePath),
                toggle("Queue", typeGroup, false, builder.toggleQueue),
            };
            builder.pathStyleContentPanel = Scene.ui<ToggleGroup>("Path Styles", root).GetComponent<RectTransform>();
            builder.pathStyleEntryGO = pathStyleEntry();
            builder.colorPickerButton = Scene.ui<ColorPickerButton>("Colors", root);
            builder.colorPickerButton.gameObject.AddComponent<ToggleGroup>();
            Scene.set(builder.colorPickerButton, "colorEntryGO", colorSlot());
            builder.customColorsMaskedDiffuseUnlitMaterial = new Material(Shader.Find("Standard")) { name = "Custom Colors Masked" };
            builder.buildButtonsCanvasGroup = Scene.ui<CanvasGroup>("Build Buttons", root);
            builder.buildButtonsGroup = builder.buildButtonsCanvasGroup;
            Transform buttons = builder.buildButtonsCanvasGroup.transform;
            UnityEventTools.AddFloatPersistentListener(Scene.ui<Button>("Build Down", buttons).onClick, builder.build, -0.5f);
            UnityEventTools.AddFloatPersistentListener(Scene.ui<Button>("Build", buttons).onClick, builder.build, 0f);
            UnityEventTools.AddFloatPersistentListener(Scene.ui<Button>("Build Up", buttons).onClick, builder.build, 0.5f);
            UnityEventTools.AddPersistentListener(Scene.ui<Button>("Remove", buttons).onClick, builder.remove);
            UnityEventTools.AddIntPersistentListener(Scene.ui<Button>("Rotate Left", buttons).onClick, builder.rotate, -90);
            UnityEventTools.AddIntPersistentListener(Scene.ui<Button>("Rotate Right", buttons).onClick, builder.rotate, 90);
            EditorAssets.ghostMaterials(builder, "Path Builder");
            builder.buildIndicatorPathGO = EditorAssets.blank("Path Build Indicator");
            builder.buildPreviewIndicatorPathGO = EditorAssets.blank("Path Build Preview Indicator");
            return builder.GetComponent<UIWindow>();
        }

        private static PathStyleEntry pathStyleEntry()
        {
            RectTransform root = EditorAssets.uiPrefab("Path Style Entry");
            root.gameObject.AddComponent<Toggle>();
            root.gameObject.AddComponent<UITooltip>();
            Scene.ui<RawImage>("Preview", root);
            return root.gameObject.AddComponent<PathStyleEntry>();
        }

        private static ColorPickerButtonSlot colorSlot()
        {
            RectTransform root = EditorAssets.uiPrefab("Color Slot");
            root.gameObject.AddComponent<Image>();
            root.gameObject.AddComponent<Toggle>();
            return root.gameObject.AddComponent<ColorPickerButtonSlot>();
        }
    }
}
