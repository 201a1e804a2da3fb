// The building part's editor assets: paths, queues and path attachments with their styles and tile mappers,
// scenery, the builders and tools of the park (deco builder, bulldozer's destruct manager, guest pick-up tool,
// blueprint builder and camera), their windows (blueprints, colours and sizes, bins and signs) and world tooltips,
// put together from the game's real components as the editor's prefabs held them, controls wired to the game's
// handlers as the inspector wired them. Art is blank; meshes are plain boxes so that the game's own mouse collisions
// (MouseCollisions) can hit them.
using System.Collections.Generic;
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
        static partial void prefabsBuilding(Dictionary<Prefabs, GameObject> prefabs)
        {
            prefabs[Prefabs.Path] = path<Path>(Prefabs.Path, "Path", 10f).gameObject;
            prefabs[Prefabs.EmployeePath] = path<EmployeePath>(Prefabs.EmployeePath, "Employee Path", 8f).gameObject;
            prefabs[Prefabs.Queue] = path<Queue>(Prefabs.Queue, "Queue", 12f).gameObject;
            prefabs[Prefabs.BenchGeneric1] = bench(Prefabs.BenchGeneric1, "Bench", 30f).gameObject;
            prefabs[Prefabs.TrashBinGeneric1] = pathAttachment<TrashBin>(Prefabs.TrashBinGeneric1, "Trash Bin", 25f).gameObject;
            prefabs[Prefabs.Lamp] = pathAttachment<PathAttachment>(Prefabs.Lamp, "Lamp", 20f).gameObject;
            prefabs[Prefabs.PhotoSpotGeneric] = pathAttachment<PhotoSpot>(Prefabs.PhotoSpotGeneric, "Photo Spot", 30f).gameObject;
            prefabs[Prefabs.PathTextSign] = pathTextSign(Prefabs.PathTextSign).gameObject;
            Deco tree = deco<Deco>(Prefabs.TreeMaple, "Maple Tree", 40f, new Vector3(0.6f, 2f, 0.6f), Vector3.zero);
            CustomSize treeSize = tree.gameObject.AddComponent<CustomSize>();
            treeSize.minSize = 0.5f;
            treeSize.maxSize = 1.5f;
            prefabs[Prefabs.TreeMaple] = tree.gameObject;
            prefabs[Prefabs.FantasyWall0] = wall(Prefabs.FantasyWall0, "Fantasy Wall", 35f).gameObject;
            // the tutorial's cube to build on, its trees and fences
            prefabs[Prefabs.ScenicCube] = deco<Deco>(Prefabs.ScenicCube, "Scenic Cube", 10f, Vector3.one, Vector3.zero).gameObject;
            prefabs[Prefabs.PinetreeLarge02v2] = deco<TreeEntity>(Prefabs.PinetreeLarge02v2, "Large Pine Tree", 60f, new Vector3(0.8f, 4f, 0.8f), Vector3.zero).gameObject;
            prefabs[Prefabs.FenceWoodHigh] = deco<Fence>(Prefabs.FenceWoodHigh, "High Wooden Fence", 15f, new Vector3(1f, 1.5f, 0.1f), Vector3.zero).gameObject;
        }

        static partial void assetsBuilding(AssetManager assets)
        {
            assets.pathTileMapper = tileMapper("Path Tiles", true);
            assets.queueTileMapper = tileMapper("Queue Tiles", true);
            assets.platformTileMapper = tileMapper("Platform Tiles", true);
            assets.tunnelTileMapper = tileMapper("Tunnel Tiles", false);
            assets.glassTunnelTileMapper = tileMapper("Glass Tunnel Tiles", false);
            assets.transportSystemTileMapper = tileMapper("Transport System Tiles", true);
            assets.pathStyles = pathStyles("Concrete", "Asphalt");
            assets.employeePathStyles = pathStyles("Employee Concrete");
            assets.queueStyles = pathStyles("Queue Concrete", "Queue Tiles");
            assets.builderHeightMarkerGO = heightMarker();
            Scene.set(assets, "defaultThemes", new[] { theme("Generic", "Generic"), theme("Fantasy", "Fantasy") });
            assets.pathAttachmentBuilderGO = builder<PathAttachmentBuilder>("Path Attachment Builder");
            assets.pathAttachmentBuilderGO.buildIndicatorGO = blank("Path Attachment Build Indicator");
            assets.decoBuilderGO = builder<DecoBuilder>("Deco Builder");
            assets.blueprintBuilderGO = builder<BlueprintBuilder>("Blueprint Builder");
            assets.defaultQueueSignGO = pathTextSign(Prefabs.PathTextSign);
            assets.trashBinFillStateGOs = new[] { blank("Bin Empty"), blank("Bin Half"), blank("Bin Full") };
            assets.destructManagerGO = prefab<DestructManager>("Destruct Manager");
            assets.personPickUpToolGO = prefab<PersonPickUpTool>("Person Pick Up Tool");
            assets.personPickUpToolGO.clawGO = blank("Claw");
            assets.selectionCubeGO = box(blank("Selection Cube"), Vector3.one);
            assets.selectionOutlineGO = blank("Selection Outline").AddComponent<MeshFilter>().gameObject.AddComponent<MeshRenderer>().gameObject.AddComponent<WireCube>();
            assets.terrainAreaHighlightGO = blank("Terrain Area Highlight").AddComponent<TerrainAreaHighlight>();
            assets.terrainAreaHighlightGO.terrainAreaHighlightChunkGO = highlightChunk();
            TerrainAreaHighlightRectangle rectangle = blank("Terrain Area Highlight Rectangle").AddComponent<TerrainAreaHighlightRectangle>();
            rectangle.terrainAreaHighlightChunkGO = highlightChunk();
            rectangle.lengthMarkerX = lengthMarker(rectangle.transform, "Length X");
            rectangle.lengthMarkerZ = lengthMarker(rectangle.transform, "Length Z");
            assets.terrainAreaHighlightRectangleGO = rectangle;
            // renders the thumbnails of the builders' lists
            GameObject renderer = blank("Preview Renderer");
            Camera camera = child("Camera", renderer.transform).gameObject.AddComponent<Camera>();
            assets.previewRendererGO = renderer.AddComponent<PreviewRenderer>();
            assets.previewRendererGO.previewRendererCamera = camera;
            GameObject screenshotCamera = blank("Blueprint Screenshot Camera");
            child("Camera", screenshotCamera.transform).gameObject.AddComponent<Camera>();
            assets.blueprintScreenshotCameraGO = screenshotCamera.AddComponent<BlueprintScreenshotCamera>();
            // the park border's fences, buoys where it runs through water; land for sale has its own, alternating
            assets.parkFenceBuyLandGOs = new[] { prefab<Fence>("Fence Buy Land 1"), prefab<Fence>("Fence Buy Land 2") };
            assets.parkFenceBuoyGO = buoy("Park Fence Buoy");
            assets.parkFenceBuoyBuyLandGOs = new[] { buoy("Buoy Buy Land 1"), buoy("Buoy Buy Land 2") };
            // the grass hanging over the top edges of cliffs: flat, sloped either way (fully or half), at corners
            assets.overhangFlatGOs = new[] { overhang("Overhang Flat") };
            assets.overhangCornerGO = overhang("Overhang Corner");
            assets.overhangSlopeLeftGO = overhang("Overhang Slope Left");
            assets.overhangSlopeRightGO = overhang("Overhang Slope Right");
            assets.overhangSlopeLeftHalfGO = overhang("Overhang Slope Left Half");
            assets.overhangSlopeRightHalfGO = overhang("Overhang Slope Right Half");
        }

        private static GameObject overhang(string name)
        {
            GameObject overhang = blank(name);
            overhang.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name };
            overhang.AddComponent<MeshRenderer>().sharedMaterial = material(name);
            return overhang;
        }

        // A buoy floating on the water: anchored to the ground below by its string, roped to the buoys beside it.
        private static Buoy buoy(string name)
        {
            Buoy buoy = prefab<Buoy>(name);
            buoy.hook = child("Hook", buoy.transform);
            buoy.hook.localPosition = new Vector3(0f, 0.1f, 0f);
            buoy.stringRenderer = buoy.gameObject.AddComponent<LineRenderer>();
            buoy.stringRenderer.positionCount = 2;
            buoy.anchorGO = prefab<BuoyAnchor>(name + " Anchor");
            buoy.anchorGO.hookPosition = buoy.anchorGO.transform;
            buoy.buoyConnectionGO = blank(name + " Rope").AddComponent<LineRenderer>().gameObject.AddComponent<BuoyConnection>();
            return buoy;
        }

        static partial void uiAssetsBuilding(UIAssetManager ui)
        {
            // the labels, texts and hints that builders show
            ui.moneyLabelGO = moneyLabel();
            ui.uiWorldSpaceTextGO = uiPrefab<UIWorldSpaceText>("World Space Text");
            ui.uiWorldSpaceTextGO.text = Scene.ui<TextMeshProUGUI>("Text", ui.uiWorldSpaceTextGO.transform);
            ui.heightLineDrawerGO = blank("Height Line").AddComponent<LineRenderer>().gameObject.AddComponent<HeightLineDrawer>();
            ui.colorPickerButton = colorPickerButton("Color Picker Button", null);
            ui.hintMessageEntryGO = uiPrefab<HintMessageEntry>("Hint Message");
            Scene.set(ui.hintMessageEntryGO, "messageText", Scene.ui<TextMeshProUGUI>("Text", ui.hintMessageEntryGO.transform));
            ui.worldTooltipGO = fillUI(uiPrefab<WorldTooltip>("World Tooltip"));
            ui.twoLineWorldTooltipGO = fillUI(uiPrefab<TwoLineWorldTooltip>("Two Line World Tooltip"));
            ui.heightTooltipGO = fillUI(uiPrefab<HeightTooltip>("Height Tooltip"));
            ui.angleTooltipGO = fillUI(uiPrefab<AngleTooltip>("Angle Tooltip"));
            // the handle goes round the angle's dial at its distance from the middle
            Scene.get<Image>(ui.angleTooltipGO, "handle").transform.localPosition = new Vector3(0f, 20f, 0f);

            // the colour and size windows of the builders' items and the buttons that open them
            ui.colorPickerWindowGO = colorPickerWindow();
            ui.sizeChangerWindowGO = fillUI(uiPrefab<SizeChangerWindow>("Size Changer"));
            ui.uiSizeChangerButton = fillUI(uiPrefab<Toggle>("Size Changer Button").gameObject.AddComponent<UISizeChangerButton>());

            // blueprints: the window that lists and creates them, the window that saves them, their entries
            ui.blueprintEntryGO = fillUI(uiPrefab<Toggle>("Blueprint Entry").gameObject.AddComponent<BlueprintEntry>());
            ui.blueprintBuilderEntryGO = blueprintBuilderEntry();
            ui.blueprintInfoTooltipGO = fillUI(uiPrefab<BlueprintInfoTooltip>("Blueprint Info Tooltip"));
            ui.saveBlueprintWindowGO = saveBlueprintWindow();
            ui.blueprintWindowGO = blueprintWindow();

            // the windows of path attachments: how full a bin is, what a sign says and whom it keeps out
            ui.trashBinInfoWindowGO = trashBinInfoWindow();
            ui.pathTextSignInfoWindowGO = pathTextSignInfoWindow();
        }

        // The colour window: the colours of the picker it was opened from, the selected one set by hue, saturation and value.
        private static ColorPickerWindow colorPickerWindow()
        {
            ColorPickerWindow window = window<ColorPickerWindow>("Colors", null);
            window.paletteButton = colorPickerButton("Palette", window.transform);
            window.paletteButton.launchColorPicker = false;
            return fillUI(window);
        }

        // The blueprint window: a tab that lists the blueprints to build, and one whose selection tools pick the park's
        // objects to save as a blueprint.
        private static BlueprintWindow blueprintWindow()
        {
            BlueprintWindow window = window<BlueprintWindow>("Blueprints", "BlueprintWindow", UIWindowSettings.SpawnLocation.BottomMenu);
            RectTransform tabs;
            RectTransform content;
            tabGroup(window, out tabs, out content);
            BlueprintBuildingPanel building = tab<BlueprintBuildingPanel>(tabs, content, "Build");
            Scene.set(building, "builderListPanel", categorizedList(building.transform));
            building.skipDecoToggle = toggle("Skip Scenery", building.transform);
            Scene.set(window, "blueprintBuildingPanel", building);

            BlueprintCreationPanel creation = tab<BlueprintCreationPanel>(tabs, content, "Create");
            ToggleGroup selectionTools = Scene.ui<ToggleGroup>("Selection Tools", creation.transform);
            selectionTools.allowSwitchOff = true;
            creation.individualSelectionToggle = toggle("Select Objects", selectionTools.transform, creation.onChangeIndividualSelection, selectionTools);
            creation.rectangleSelectionToggle = toggle("Select Area", selectionTools.transform, creation.onChangeRectangleSelection, selectionTools);
            creation.remainingSpaceSlider = slider("Remaining Space", creation.transform);
            creation.currentlySelectedSegmentMaterial = material("Blueprint Selection");
            creation.createButton = button("Create Blueprint", creation.transform, creation.createBlueprint);
            return window;
        }

        // The window that saves the selected objects as a blueprint under the name typed in, the blueprints saved before
        // listed to save over.
        private static SaveBlueprintWindow saveBlueprintWindow()
        {
            SaveBlueprintWindow window = window<SaveBlueprintWindow>("Save Blueprint", "SaveBlueprintWindow");
            Scene.set(window, "blueprintPicker", fillUI(Scene.ui<BlueprintPicker>("Blueprints", window.transform)));
            fillUI(window);
            UnityEventTools.AddPersistentListener(Scene.get<TMP_InputField>(window, "filenameInput").onValueChanged, (UnityAction)window.onFileNameChanged);
            Button saveButton = Scene.get<Button>(window, "saveButton");
            UnityEventTools.AddPersistentListener(saveButton.onClick, window.onSave);
            saveButton.interactable = false; // as the empty name gives
            return window;
        }

        // A blueprint of the list to build: its name, price and picture; hovered, its tooltip tells more.
        private static BlueprintBuilderEntry blueprintBuilderEntry()
        {
            BlueprintBuilderEntry entry = fillUI(uiPrefab<Button>("Blueprint Builder Entry").gameObject.AddComponent<BlueprintBuilderEntry>());
            UITooltipComplex tooltip = entry.gameObject.AddComponent<UITooltipComplex>();
            UnityEventTools.AddPersistentListener(tooltip.triggerTooltipEvent, entry.triggerTooltipComplex);
            return entry;
        }

        private static TrashBinInfoWindow trashBinInfoWindow()
        {
            TrashBinInfoWindow window = window<TrashBinInfoWindow>("Trash Bin", "TrashBinInfoWindow");
            Scene.set(window, "sliderColorPaletteGradient", paletteGradient());
            Scene.set(window, "fillStateSlider", slider("Fill State", window.transform));
            return fillUI(window);
        }

        private static PathTextSignInfoWindow pathTextSignInfoWindow()
        {
            PathTextSignInfoWindow window = fillUI(window<PathTextSignInfoWindow>("Sign", "PathTextSignInfoWindow"));
            UnityEventTools.AddPersistentListener(Scene.get<InputField>(window, "textInput").onValueChanged, window.onTextChanged);
            wireToggle(window, "noEntryForGuestsToggle", window.onNoEntryForGuestsChanged);
            wireToggle(window, "noEntryForJanitorsToggle", window.onNoEntryForJanitorsChanged);
            wireToggle(window, "noEntryForHaulersToggle", window.onNoEntryForHaulersChanged);
            wireToggle(window, "noEntryForMechanicsToggle", window.onNoEntryForMechanicsChanged);
            wireToggle(window, "noEntryForSecurityToggle", window.onNoEntryForSecurityChanged);
            wireToggle(window, "noEntryForEntertainersToggle", window.onNoEntryForEntertainersChanged);
            button("Symbols", window.transform, window.onToggleSymbolPanel);
            return window;
        }

        // A path prefab: the block itself on the paths layer with the bounding box that keeps other objects off it.
        private static T path<T>(Prefabs type, string displayName, float price) where T : Path
        {
            T path = blockPrefab<T>(type, displayName, price);
            // the tile's edges stay free for walls and fences
            boundingBox(path.gameObject, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable, new Vector3(0f, 0.05f, 0f), new Vector3(0.8f, 0.1f, 0.8f));
            return path;
        }

        // Benches, bins, lamps and signs stand on a path's edge; a bench's seats are the children named "Seat".
        private static T pathAttachment<T>(Prefabs type, string displayName, float price) where T : PathAttachment
        {
            T attachment = blockPrefab<T>(type, displayName, price, 0);
            GameObject prefab = box(attachment.gameObject, new Vector3(0.3f, 0.5f, 0.1f));
            attachment.categoryTag = "Path Attachments";
            attachment.brokenModel = new Mesh { name = displayName + " Broken" };
            boundingBox(prefab, BoundingVolume.Layers.Selectable, new Vector3(0f, 0.25f, 0f), new Vector3(0.3f, 0.5f, 0.1f));
            return attachment;
        }

        private static Seating bench(Prefabs type, string displayName, float price)
        {
            Seating bench = pathAttachment<Seating>(type, displayName, price);
            for (int i = 0; i < 2; i++)
            {
                child("Seat " + (i + 1), bench.transform).localPosition = new Vector3(i * 0.3f - 0.15f, 0.2f, 0f);
            }
            return bench;
        }

        private static PathTextSign pathTextSign(Prefabs type)
        {
            PathTextSign sign = pathAttachment<PathTextSign>(type, "Sign", 20f);
            GameObject text = child("Text", sign.transform).gameObject;
            text.AddComponent<TextMeshPro>();
            text.AddComponent<ScrollingSignText>();
            return sign;
        }

        // Scenery on the deco layer that can be coloured in by the player; its model stands at offset from its origin.
        private static T deco<T>(Prefabs type, string displayName, float price, Vector3 size, Vector3 offset) where T : Deco
        {
            T deco = blockPrefab<T>(type, displayName, price, LayerMasks.ID_DECO);
            GameObject prefab = deco.gameObject;
            GameObject model = child("Model", prefab.transform).gameObject;
            model.transform.localPosition = offset;
            box(model, size);
            model.layer = LayerMasks.ID_DECO;
            deco.canAutoRemove = true;
            deco.categoryTag = "Scenery";
            deco.spawnAnimation = Deco.SpawnAnimation.Grow;
            CustomColors colors = prefab.AddComponent<CustomColors>();
            Scene.set(colors, "customColors", new[] { new Color(0.2f, 0.5f, 0.2f), new Color(0.4f, 0.25f, 0.1f) });
            boundingBox(prefab, BoundingVolume.Layers.Buildvolume | BoundingVolume.Layers.Selectable, offset + new Vector3(0f, size.y / 2f, 0f), size * 0.98f);
            return deco;
        }

        // A wall piece stands on the back edge of the tile it is built on (at the tile's center), facing into the tile.
        private static Wall wall(Prefabs type, string displayName, float price)
        {
            Wall wall = deco<Wall>(type, displayName, price, new Vector3(1f, 1f, 0.1f), new Vector3(0f, 0f, -0.45f));
            wall.buildOnGrid = true;
            wall.categoryTag = "Walls";
            wall.themeTag = "Fantasy";
            return wall;
        }

        private static PathStyleContainer pathStyles(params string[] names)
        {
            PathStyleContainer container = new PathStyleContainer();
            foreach (string name in names)
            {
                container.pathStyles.Add(new PathStyle
                {
                    identifier = name.ToLowerInvariant().Replace(' ', '_'),
                    name = name,
                    material = material(name),
                    handRailGO = blank(name + " Handrail"),
                    handRailRampGO = blank(name + " Handrail Ramp"),
                    handRailRampHalfGO = blank(name + " Handrail Ramp Half"),
                    platformTileMapper = tileMapper(name + " Platform Tiles", true),
                    spawnSound = new CaldavoEvent(),
                    spawnLastSound = new CaldavoEvent(),
                    despawnSoundEvent = new CaldavoEvent(),
                    customColors = new[] { Color.gray },
                });
            }
            return container;
        }

        // The tile mapper's tiles are meshes with a renderer; it maps them when it loads, so they are set before.
        private static PathTileMapper tileMapper(string name, bool withSupports)
        {
            return PlayerLoopHost.LoadAsset<PathTileMapper>(mapper =>
            {
                mapper.name = name;
                mapper.tileCornerGO = tile(name + " Corner");
                mapper.tileStraightGO = tile(name + " Straight");
                mapper.tile4WayGO = tile(name + " 4 Way");
                mapper.tile3WayGO = tile(name + " 3 Way");
                mapper.tileEndGO = tile(name + " End");
                mapper.tileSingleGO = tile(name + " Single");
                mapper.tileRamp = tile(name + " Ramp");
                mapper.tileRampHalf = tile(name + " Ramp Half");
                mapper.tileShopConnectorGO = tile(name + " Shop Connector");
                if (withSupports)
                {
                    mapper.supportPillarGO = prefab<SupportPillar>(name + " Support").gameObject;
                    mapper.supportPillarRampGO = prefab<SupportPillar>(name + " Support Ramp").gameObject;
                }
            });
        }

        private static GameObject tile(string name)
        {
            return box(blank(name), new Vector3(1f, 0.02f, 1f));
        }

        // A blank box model (mesh and renderer) standing on the object's origin.
        private static GameObject box(GameObject gameObject, Vector3 size)
        {
            Mesh mesh = new Mesh { name = gameObject.name };
            Vector3[] vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                vertices[i] = new Vector3(((i & 1) - 0.5f) * size.x, ((i >> 1) & 1) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
            }
            mesh.vertices = vertices;
            mesh.triangles = new[]
            {
                0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4,
                2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5,
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = material(gameObject.name);
            return gameObject;
        }

        private static ThemeContainer theme(string themeTag, string displayName)
        {
            ThemeContainer theme = ScriptableObject.CreateInstance<ThemeContainer>();
            theme.name = displayName;
            theme.themeTag = themeTag;
            theme.displayName = displayName;
            return theme;
        }

        private static TerrainAreaHighlightChunk highlightChunk()
        {
            GameObject chunk = blank("Terrain Area Highlight Chunk");
            chunk.AddComponent<MeshFilter>();
            chunk.AddComponent<MeshRenderer>();
            return chunk.AddComponent<TerrainAreaHighlightChunk>();
        }

        private static LengthMarker lengthMarker(Transform parent, string name)
        {
            LengthMarker marker = child(name, parent).gameObject.AddComponent<LengthMarker>();
            foreach (string part in new[] { "length1", "length2", "border1", "border2" })
            {
                Scene.set(marker, part, child(part, marker.transform).gameObject);
            }
            marker.text = child("Text", marker.transform).gameObject.AddComponent<TextMeshPro>();
            return marker;
        }

        private static MoneyLabel moneyLabel()
        {
            RectTransform root = uiPrefab("Money Label");
            root.gameObject.AddComponent<CanvasGroup>();
            MoneyLabel label = root.gameObject.AddComponent<MoneyLabel>();
            Scene.set(label, "moneyText", Scene.ui<TextMeshProUGUI>("Money", root));
            Scene.set(label, "additionalText", Scene.ui<TextMeshProUGUI>("Additional", root));
            Scene.set(label, "positiveColor", new Color(0.3f, 0.8f, 0.3f));
            Scene.set(label, "negativeColor", new Color(0.9f, 0.3f, 0.3f));
            return label;
        }

        // The marker below a builder's ghost that shows its height over the ground.
        private static BuilderHeightMarker heightMarker()
        {
            GameObject root = blank("Builder Height Marker");
            child("Dot Projector", root.transform).gameObject.AddComponent<Projector>();
            BuilderHeightMarker marker = root.AddComponent<BuilderHeightMarker>();
            marker.markerSquare = child("Marker Square", root.transform).gameObject;
            return marker;
        }
    }
}
