// The building part of the park scene: the buttons of the main menu bar that open the building tools' windows
// (paths, scenery and path attachments, terraforming, water, land, terrain paint), the game speed buttons, the
// park camera's place and the control hints, put together from the game's components as the editor's scene held them.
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
            windowButton(menu, "Scenery", "BuildDeco", sceneryWindow());
            windowButton(menu, "Terraform", "BuildTerraform", terraformWindow());
            windowButton(menu, "Water", null, landscapeWindow<WaterTools>("Water").GetComponent<UIWindow>());
            windowButton(menu, "Land", null, landOwnershipWindow());
            windowButton(menu, "Terrain Paint", null, terrainPaintWindow());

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

        // The scenery window: a tab of scenery and one of path attachments (benches, bins, lamps, signs), each a list
        // of the objects by category with their colour pickers, and the pipette that picks an object of the park to
        // build more of it.
        private static UIWindow sceneryWindow()
        {
            UIWindow window = windowContent<UIWindow>("Scenery", "DecoBuilderWindow");
            Transform root = window.transform;
            RectTransform tabButtons = Scene.ui<RectTransform>("Tabs", root);
            RectTransform content = Scene.ui<RectTransform>("Content", root);
            DecoBuilderTab decoTab = builderTab<DecoBuilderTab>("Scenery", tabButtons, content);
            PathAttachmentsBuilderTab attachmentsTab = builderTab<PathAttachmentsBuilderTab>("Path Attachments", tabButtons, content);
            UITabGroup tabGroup = window.gameObject.AddComponent<UITabGroup>();

            Toggle pipetteToggle = Scene.ui<Toggle>("Pipette", root);
            ObjectPipetteButton pipette = pipetteToggle.gameObject.AddComponent<ObjectPipetteButton>();
            pipette.tabGroup = tabGroup;
            pipette.pathAttachmentBuilder = ScriptableSingleton<AssetManager>.Instance.pathAttachmentBuilderGO;
            UnityEventTools.AddPersistentListener(pipetteToggle.onValueChanged, (UnityEngine.Events.UnityAction)pipette.objectPipetteButtonClick);
            Scene.set(decoTab, "objectPipetteButton", pipette);
            Scene.set(attachmentsTab, "objectPipetteButton", pipette);
            return window;
        }

        private static T builderTab<T>(string name, Transform tabButtons, Transform content) where T : ThemedBuilderTab
        {
            Scene.ui<Button>(name, tabButtons);
            RectTransform tabTransform = Scene.ui<RectTransform>(name, content);
            tabTransform.gameObject.AddComponent<UITabSettings>().title = name;
            UICategorizedListPanel list = Scene.ui<UICategorizedListPanel>("List", tabTransform);
            Scene.set(list, "entriesContent", Scene.ui<RectTransform>("Entries", list.transform));
            ThemeFiltersBar themes = Scene.ui<ThemeFiltersBar>("Themes", tabTransform);
            RectTransform themeToggle = EditorAssets.uiPrefab("Theme Filter");
            themeToggle.gameObject.AddComponent<Toggle>();
            themeToggle.gameObject.AddComponent<UITooltip>();
            themeToggle.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            Scene.set(themeToggle.gameObject.AddComponent<ThemeFilterToggle>(), "image", Scene.ui<Image>("Icon", themeToggle));
            Scene.set(themes, "themeFilterToggleGO", themeToggle.GetComponent<ThemeFilterToggle>());

            T tab = tabTransform.gameObject.AddComponent<T>();
            Scene.set(tab, "builderListPanel", list);
            Scene.set(tab, "themeFiltersBar", themes);
            tab.categoryTag = name;
            RectTransform entry = EditorAssets.uiPrefab(name + " Entry");
            entry.gameObject.AddComponent<Button>();
            entry.gameObject.AddComponent<ToggleGroup>();
            Scene.ui<RawImage>("Preview", entry);
            DecoBuilderEntry builderEntry = entry.gameObject.AddComponent<DecoBuilderEntry>();
            builderEntry.nameText = Scene.ui<TMPro.TextMeshProUGUI>("Name", entry);
            builderEntry.priceText = Scene.ui<TMPro.TextMeshProUGUI>("Price", entry);
            builderEntry.themeIcon = Scene.ui<Image>("Theme", entry);
            builderEntry.customizationControlsPanel = Scene.ui<RectTransform>("Customization", entry);
            tab.builderItemEntryGO = builderEntry;
            return tab;
        }

        // The landscape tools: each in a window of the bottom menu; opening one closes the others.
        private static T landscapeWindow<T>(string name) where T : BuilderBase
        {
            T tool = windowContent<T>(name, name);
            tool.GetComponent<UIWindowSettings>().mask = UIWindowSettings.WindowMask.GroundTerrainRelated;
            Builder builder = tool as Builder;
            if (builder != null)
            {
                EditorAssets.ghostMaterials(builder, name);
            }
            else
            {
                tool.ghostMaterial = new Material(Shader.Find("Standard")) { name = name + " Ghost" };
            }
            return tool;
        }

        private static UIWindow terraformWindow()
        {
            Parkitect.UI.Terraformer terraformer = landscapeWindow<Parkitect.UI.Terraformer>("Terraform");
            Transform root = terraformer.transform;
            terraformer.cursorMarkerGO = EditorAssets.blank("Terraform Cursor");
            terraformer.toolSizeText = Scene.ui<TMPro.TextMeshProUGUI>("Size", root);
            terraformer.sizeSlider = Scene.ui<Slider>("Size Slider", root);
            terraformer.sizeSlider.minValue = 0f;
            terraformer.sizeSlider.maxValue = 10f;
            terraformer.sizeSlider.wholeNumbers = true;
            UnityEventTools.AddPersistentListener(terraformer.sizeSlider.onValueChanged, terraformer.onChangeToolSize);
            ToggleGroup types = Scene.ui<ToggleGroup>("Tool Types", root);
            terraformer.toolTypeToggles = new[] { Scene.ui<Toggle>("Raise And Lower", types.transform), Scene.ui<Toggle>("Flatten", types.transform) };
            for (int i = 0; i < terraformer.toolTypeToggles.Length; i++)
            {
                terraformer.toolTypeToggles[i].group = types;
                UnityEventTools.AddIntPersistentListener(terraformer.toolTypeToggles[i].onValueChanged, terraformer.setToolType, i);
            }
            terraformer.smoothenToggle = Scene.ui<Toggle>("Smoothen", root);
            UnityEventTools.AddPersistentListener(terraformer.smoothenToggle.onValueChanged, terraformer.changeSmoothen);
            return terraformer.GetComponent<UIWindow>();
        }

        private static UIWindow landOwnershipWindow()
        {
            Parkitect.UI.LandOwnershipTools tools = landscapeWindow<Parkitect.UI.LandOwnershipTools>("Land");
            Scene.set(tools, "additionalInfoText", Scene.ui<TMPro.TextMeshProUGUI>("Info", tools.transform));
            tools.forSaleMaterial = new Material(Shader.Find("Standard")) { name = "For Sale" };
            return tools.GetComponent<UIWindow>();
        }

        private static UIWindow terrainPaintWindow()
        {
            TerrainTypeTool tool = landscapeWindow<TerrainTypeTool>("Terrain Paint");
            tool.terrainTypeToggleGroup = Scene.ui<ToggleGroup>("Terrain Types", tool.transform);
            tool.terrainTypeContentPanel = (RectTransform)tool.terrainTypeToggleGroup.transform;
            tool.rectanglePaintToggle = Scene.ui<Toggle>("Rectangle Paint", tool.transform);
            UnityEventTools.AddPersistentListener(tool.rectanglePaintToggle.onValueChanged, tool.onRectanglePaintToggleChanged);
            RectTransform entry = EditorAssets.uiPrefab("Terrain Type Entry");
            entry.gameObject.AddComponent<UITooltip>();
            tool.terrainTypeEntryGO = entry.gameObject.AddComponent<TerrainTypeEntry>();
            tool.terrainTypeEntryGO.toggle = entry.gameObject.AddComponent<Toggle>();
            tool.terrainTypeEntryGO.image = Scene.ui<RawImage>("Image", entry);
            return tool.GetComponent<UIWindow>();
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
            Scene.set(builder.colorPickerButton, "colorEntryGO", EditorAssets.colorSlot());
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

    }
}
