// The building part of the park scene: the buttons of the main menu bar that open the building tools' windows
// (paths, scenery and path attachments, terraforming, water, land, terrain paint, blueprints) and the bulldozer, the
// game speed buttons, the park camera's place, the control hints and the tooltip, put together from the game's
// components as the editor's scene held them.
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
            Scene.ui<UIWorldOverlayController>("World Overlay", canvas.transform);
            hintMessages(canvas.transform);

            // the park camera looks down onto the middle of a new park at the game's default tilt
            Camera.main.transform.SetPositionAndRotation(new Vector3(50f, 12f, 38f), Quaternion.Euler(45f, 0f, 0f));

            RectTransform menu = Scene.ui<RectTransform>("Building Menu", canvas.transform);
            Scene.windowButton(menu, "Paths", "BuildPaths", pathsWindow()).gameObject.AddComponent<UITag>().tagString = "PathsButton";
            Scene.windowButton(menu, "Scenery", "BuildDeco", sceneryWindow()).gameObject.AddComponent<UITag>().tagString = "DecoButton";
            Scene.windowButton(menu, "Terraform", "BuildTerraform", terraformWindow());
            Scene.windowButton(menu, "Water", null, landscapeWindow<WaterTools>("Water").GetComponent<UIWindow>());
            Scene.windowButton(menu, "Land", null, landOwnershipWindow());
            Scene.windowButton(menu, "Terrain Paint", null, terrainPaintWindow());
            Scene.windowButton(menu, "Blueprints", "BuildBlueprints", ScriptableSingleton<UIAssetManager>.Instance.blueprintWindowGO);
            bulldozerButton(menu);
            tooltip(canvas.transform);

            // the game speed buttons of the clock bar: pause, normal, fast, fastest
            RectTransform speed = Scene.ui<RectTransform>("Game Speed", canvas.transform);
            for (int level = 0; level <= 3; level++)
            {
                // set up before it wakes, as a scene's objects are loaded
                GameObject buttonGO = Scene.inactiveUI("Speed " + level, speed);
                TimeSpeedControlButton button = buttonGO.AddComponent<TimeSpeedControlButton>();
                button.speedLevel = level;
                button.image = buttonGO.AddComponent<Image>();
                buttonGO.SetActive(true);
            }
        }

        // The bulldozer of the menu: while its toggle is on, the objects clicked are selected for removal. The tutorial
        // highlights it by its tag.
        private static void bulldozerButton(Transform menu)
        {
            Toggle toggle = Scene.ui<Toggle>("BulldozerButton", menu);
            BulldozerButton bulldozer = toggle.gameObject.AddComponent<BulldozerButton>();
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, (UnityEngine.Events.UnityAction)bulldozer.bulldozerButtonClick);
            toggle.gameObject.AddComponent<UITag>().tagString = "BulldozerButton";
        }

        // The tooltip at the mouse: the tips of the UI, and the refusals of builders and tools in the error style. Set up
        // before it wakes (it hides itself then).
        private static void tooltip(Transform parent)
        {
            GameObject tooltipGO = Scene.inactiveUI("Tooltip", parent);
            tooltipGO.AddComponent<CanvasGroup>();
            Image background = Scene.ui<Image>("Content", tooltipGO.transform);
            Scene.ui<TMPro.TextMeshProUGUI>("Text", background.transform);
            Scene.set(tooltipGO.AddComponent<UITooltipController>(), "background", background);
            tooltipGO.SetActive(true);
        }

        // The hints that builders and tools show, by the identifiers the code asks for.
        private static void hintMessages(Transform parent)
        {
            HintMessages hints = Scene.ui<HintMessages>("Hint Messages", parent);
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

        // The scenery window: a tab of scenery and one of path attachments (benches, bins, lamps, signs), each a list
        // of the objects by category with their colour pickers, and the pipette that picks an object of the park to
        // build more of it.
        private static UIWindow sceneryWindow()
        {
            UIWindow window = windowContent<UIWindow>("Scenery", "DecoBuilderWindow");
            Transform root = window.transform;
            RectTransform tabButtons;
            RectTransform content;
            UITabGroup tabGroup = EditorAssets.tabGroup(window, out tabButtons, out content);
            DecoBuilderTab decoTab = builderTab<DecoBuilderTab>("Scenery", tabButtons, content);
            PathAttachmentsBuilderTab attachmentsTab = builderTab<PathAttachmentsBuilderTab>("Path Attachments", tabButtons, content);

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
            RectTransform tabTransform = EditorAssets.tab<RectTransform>(tabButtons, content, name);
            UICategorizedListPanel list = EditorAssets.categorizedList(tabTransform);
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
            DecoBuilderEntry builderEntry = EditorAssets.itemEntry<DecoBuilderEntry>(name + " Entry");
            Transform entry = builderEntry.transform;
            entry.gameObject.AddComponent<ToggleGroup>();
            Scene.ui<RawImage>("Preview", entry);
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
            EditorAssets.ghostMaterials(tool, name);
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
            terraformer.smoothenToggle = EditorAssets.toggle("Smoothen", root, terraformer.changeSmoothen);
            return terraformer.GetComponent<UIWindow>();
        }

        private static UIWindow landOwnershipWindow()
        {
            Parkitect.UI.LandOwnershipTools tools = landscapeWindow<Parkitect.UI.LandOwnershipTools>("Land");
            Scene.set(tools, "additionalInfoText", Scene.ui<TMPro.TextMeshProUGUI>("Info", tools.transform));
            tools.forSaleMaterial = EditorAssets.material("For Sale");
            return tools.GetComponent<UIWindow>();
        }

        private static UIWindow terrainPaintWindow()
        {
            TerrainTypeTool tool = landscapeWindow<TerrainTypeTool>("Terrain Paint");
            tool.terrainTypeToggleGroup = Scene.ui<ToggleGroup>("Terrain Types", tool.transform);
            tool.terrainTypeContentPanel = (RectTransform)tool.terrainTypeToggleGroup.transform;
            tool.rectanglePaintToggle = EditorAssets.toggle("Rectangle Paint", tool.transform, tool.onRectanglePaintToggleChanged);
            tool.terrainTypeEntryGO = EditorAssets.terrainTypeEntry();
            return tool.GetComponent<UIWindow>();
        }

        // A window content prefab of the bottom menu, carrying the tool T (or just the window).
        private static T windowContent<T>(string name, string uniqueTag) where T : Component
        {
            UIWindow window = EditorAssets.window<UIWindow>(name, uniqueTag, UIWindowSettings.SpawnLocation.BottomMenu);
            return typeof(T) == typeof(UIWindow) ? (T)(Component)window : window.gameObject.AddComponent<T>();
        }

        // The path window: the path builder with its path type toggles, style list, colour picker and build buttons.
        private static UIWindow pathsWindow()
        {
            PathBuilder builder = windowContent<PathBuilder>("Paths", "PathBuilder");
            Transform root = builder.transform;
            ToggleGroup typeGroup = Scene.ui<ToggleGroup>("Path Types", root);
            builder.pathTypeToggles = new[]
            {
                EditorAssets.toggle("Path", typeGroup.transform, builder.togglePath, typeGroup, true),
                EditorAssets.toggle("Employee Path", typeGroup.transform, builder.toggleEmployeePath, typeGroup),
                EditorAssets.toggle("Queue", typeGroup.transform, builder.toggleQueue, typeGroup),
            };
            builder.pathStyleContentPanel = Scene.ui<ToggleGroup>("Path Styles", root).GetComponent<RectTransform>();
            builder.pathStyleEntryGO = pathStyleEntry();
            builder.colorPickerButton = EditorAssets.colorPickerButton("Colors", root);
            builder.customColorsMaskedDiffuseUnlitMaterial = EditorAssets.material("Custom Colors Masked");
            EditorAssets.connectedBlockBuilder(builder, root, "Path");
            builder.buildButtonsCanvasGroup = builder.buildButtonsGroup;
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
