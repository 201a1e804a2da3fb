using System.IO;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// G9 paths and queues, G16 scenery, G17 terrain and water, G26 blueprints, G37 selection and bulldozer, G38 camera and speed
public class BuildingTests : GameTest
{
    /// <summary>
    /// Errors are checked on both sides of the toggle, so a failure is pinned to opening this
    /// window. One frame lets it appear.
    /// </summary>
    private T Open<T>(string menuButton) where T : Component
    {
        AssertNoErrors();
        GameObject.Find(menuButton).GetComponent<Toggle>().isOn = true;
        Frames(1);
        AssertNoErrors();
        return Object.FindObjectOfType<T>();
    }

    private static void Click(Component window, string button)
    {
        // First throws if no button has this name. The listeners are invoked directly, not through
        // the event system.
        window.GetComponentsInChildren<Button>().First(b => b.name == button).onClick.Invoke();
    }

    private static DecoBuilderEntry Entry(Component window, BuildableObject prefab)
    {
        // Single: exactly one entry of the list must hold this prefab.
        return window.GetComponentsInChildren<DecoBuilderEntry>().Single(e => e.item == prefab);
    }

    private static T[] Built<T>() where T : BuildableObject
    {
        // Ghosts shown while placing are excluded. The exact type must match, so a subclass counts
        // only under its own type.
        return Object.FindObjectsOfType<T>().Where(o => !o.isPreview && o.GetType() == typeof(T)).ToArray();
    }

    private static T Prefab<T>(Prefabs type) where T : SerializedMonoBehaviour
    {
        return ScriptableSingleton<AssetManager>.Instance.getPrefab<T>(type);
    }

    // a row of paths: the first tile clicked on the terrain nearer its far side, the way the others from the path window's
    // build button go
    private PathBuilder BuildPaths(int count, Vector3 start)
    {
        // The first tile is placed by clicking, and Single requires that no path is built before
        // it. Each Build click then adds one tile along +z.
        PathBuilder builder = Open<PathBuilder>("Paths");
        ClickAt(start + new Vector3(0f, 0f, 0.2f));
        Assert.Single(Built<Path>());
        for (int i = 1; i < count; i++)
            Click(builder, "Build");
        Frames(2);
        AssertNoErrors();
        return builder;
    }

    private static Vector3 Ground(float x, float z)
    {
        return new Vector3(x, Park.getHeightAt(new Vector3(x, 0f, z)), z);
    }

    // closed as its close button does (its menu button goes off with it)
    private static void Close(Component window)
    {
        UIWindowFrame frame = window.GetComponentInParent<UIWindowFrame>();
        // Waiting until Unity reports the frame destroyed, so later finds don't hit the closing
        // window.
        frame.close();
        RunUntil(() => frame == null);
    }

    private static T Control<T>(Component window, string name) where T : Component
    {
        // true includes inactive controls, which a closed tab or hidden panel can hold.
        return window.GetComponentsInChildren<T>(true).First(c => c.name == name);
    }

    // a tree from the scenery window's list clicked onto the ground, the window closed after, grown to its size
    private Deco BuildTree(Vector3 at)
    {
        DecoBuilderTab tab = Open<DecoBuilderTab>("Scenery");
        Entry(tab, Prefab<Deco>(Prefabs.TreeMaple)).button.onClick.Invoke();
        ClickAt(at);
        Close(tab);
        AssertNoErrors();
        // The tree is picked by position, as other scenery may already stand.
        Deco tree = Built<Deco>().Single(d => Vector3.Distance(d.transform.position, at) < 0.01f);
        // The grow-in animation's component goes once the tree has reached its size.
        RunUntil(() => tree.GetComponent<ObjectAnimator>() == null);
        return tree;
    }

    [Fact]
    public void G9_PathWindowBuildsConnectedPathsAndQueues()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        float money = Park.parkInfo.money;
        // Ground(50.5, 50.5) is tile (50, 50), so the three tiles are z 50, 51 and 52.
        PathBuilder builder = BuildPaths(3, Ground(50.5f, 50.5f));
        Path[] paths = Built<Path>().OrderBy(p => p.transform.position.z).ToArray();
        Assert.Equal(3, paths.Length);
        for (int i = 0; i < 3; i++)
        {
            Assert.Same(paths[i], Park.blockData.getBlock(paths[i].transform.position));
            Assert.Equal(new TileVector3(50, 1, 50 + i), paths[i].tilePosition);
        }
        // Both ends link once and the middle twice.
        Assert.Equal(new[] { 1, 2, 1 }, paths.Select(p => p.getConnected().Length));
        // Exactly three tile prices are charged.
        Assert.Equal(money - 3 * paths[0].getRealPrice(), Park.parkInfo.money, 2);

        // a queue continues the row; queues link to each other and not to the path beside them
        builder.GetComponentsInChildren<Toggle>().First(t => t.name == "Queue").isOn = true;
        Click(builder, "Build");
        Click(builder, "Build");
        Frames(2);
        AssertNoErrors();
        Queue[] queues = Built<Queue>().OrderBy(p => p.transform.position.z).ToArray();
        // The queues carry on the row at z 53 and 54.
        Assert.Equal(new[] { 53, 54 }, queues.Select(q => q.tilePosition.z));
        Assert.True(queues[0].connection1 == queues[1] || queues[0].connection2 == queues[1]);

        // removing the last tile refunds it and leaves its neighbour with one connection
        money = Park.parkInfo.money;
        // Remove takes the last tile built, the queue at z 54.
        Click(builder, "Remove");
        Frames(2);
        AssertNoErrors();
        Assert.Single(Built<Queue>());
        Assert.Null(Park.blockData.getBlock(queues[1].transform.position));
        // Only a refund is checked here, not its amount.
        Assert.True(Park.parkInfo.money > money);
    }

    [Fact]
    public void G9_PathAttachmentsSnapToThePathEdge()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        BuildPaths(1, Ground(50.5f, 50.5f));
        Path path = Built<Path>().Single();
        float money = Park.parkInfo.money;

        Seating prefab = Prefab<Seating>(Prefabs.BenchGeneric1);
        UITabGroup tabs = Open<UITabGroup>("Scenery");
        // Tab 1 is the one whose list holds the bench, bin and sign.
        tabs.openTab(1);
        Frames(1);
        Entry(tabs, prefab).button.onClick.Invoke();
        // 0.3 east of the centre puts the click near the tile's edge.
        ClickAt(path.centerPosition + new Vector3(0.3f, 0f, 0f));
        AssertNoErrors();
        Seating bench = Built<Seating>().Single();
        Assert.Same(path, bench.path);
        Assert.Contains(bench, path.getPathAttachments());
        Assert.Equal(money - prefab.price, Park.parkInfo.money, 2);
        Assert.NotNull(bench.getFreeSeat());

        // off the path there is no edge to stand on: nothing is built, the player is told why
        ClickAt(path.centerPosition + new Vector3(3f, 0f, 3f));
        Assert.Single(Built<Seating>());

        // a bin's window shows how full it is, and follows it as guests fill it
        Entry(tabs, Prefab<TrashBin>(Prefabs.TrashBinGeneric1)).button.onClick.Invoke();
        ClickAt(path.centerPosition - new Vector3(0.3f, 0f, 0f));
        TrashBin bin = Built<TrashBin>().Single();
        Trash fries = Prefab<Trash>(Prefabs.FriesTrash);
        // Trash added before the window opens shows in its first reading.
        bin.addTrash(fries);
        // One Escape may leave a tool behind, so press until none is active.
        while (GameController.Instance.getActiveMouseTool() != null) // escape from the builders: then a click picks the bin
            PressKey(KeyCode.Escape);
        ClickAt(bin.transform.position + new Vector3(0f, 0.3f, 0f));
        TrashBinInfoWindow binWindow = Object.FindObjectOfType<TrashBinInfoWindow>();
        Slider fillState = Control<Slider>(binWindow, "Fill State");
        Assert.Equal(fries.volume / bin.volume, fillState.normalizedValue, 4);
        bin.addTrash(fries);
        // The slider follows the bin live: two portions are twice the fill.
        Assert.Equal(2 * fries.volume / bin.volume, fillState.normalizedValue, 4);
        // The total volume is shown with two decimals.
        Assert.Equal("0.20", Control<TMPro.TextMeshProUGUI>(binWindow, "totalVolumeText").text);

        // a sign built opens its window: the text typed in is on the sign, keeping guests out names it for staff only
        Entry(tabs, Prefab<PathTextSign>(Prefabs.PathTextSign)).button.onClick.Invoke();
        ClickAt(path.centerPosition + new Vector3(0f, 0f, 0.3f));
        Frames(1);
        PathTextSign sign = Built<PathTextSign>().Single();
        PathTextSignInfoWindow signWindow = Object.FindObjectOfType<PathTextSignInfoWindow>();
        // Setting the field's text runs its change handler, which writes the sign.
        Control<InputField>(signWindow, "textInput").text = "Lake";
        Assert.Equal("Lake", sign.text);
        Control<Toggle>(signWindow, "noEntryForGuestsToggle").isOn = true;
        Assert.True(sign.isNoEntryForGuests);
        Assert.Equal("✕Staff Only✕", sign.text);
        // a symbol goes in at the caret, after each one inserted: also when a further no-entry option put a shorter text in
        for (int i = 0; i < 13; i++)
            signWindow.insertSymbol("★");
        // The no-entry text now in place is shorter than the starred text before. The next symbol
        // shows the caret follows it.
        Control<Toggle>(signWindow, "noEntryForJanitorsToggle").isOn = true;
        Assert.Equal("✕Staff Only✕", sign.text);
        signWindow.insertSymbol("★");
        Assert.Equal("✕Staff Only✕★", sign.text);
        AssertNoErrors();
        Close(tabs);

        // the bench goes with its path
        path.destruct();
        Frames(2);
        AssertNoErrors();
        Assert.Empty(Built<Seating>());
        // Unity's null check: the bin's window was destroyed.
        Assert.True(binWindow == null);
    }

    [Fact]
    public void G16_DecoBuilderPlacesColouredSceneryAndWallsSplitPaths()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        float money = Park.parkInfo.money;

        Deco tree = Prefab<Deco>(Prefabs.TreeMaple);
        DecoBuilderTab tab = Open<DecoBuilderTab>("Scenery");
        Frames(1);
        // a colour slot of the list's entry opens the colour window, where it is picked; the entry's size button opens
        // the size window: the tree built has that colour and size, and costs as much more as it is bigger
        DecoBuilderEntry entry = Entry(tab, tree);
        // Slot 1 is kept to check that changing slot 0 leaves it alone.
        Color trunk = tree.GetComponent<CustomColors>().getColors()[1];
        // The first toggle is colour slot 0.
        entry.GetComponentInChildren<ColorPickerButton>().GetComponentsInChildren<Toggle>()[0].isOn = true;
        Frames(1);
        ColorPickerWindow colorWindow = Object.FindObjectOfType<ColorPickerWindow>();
        // Hue 0 at full saturation and value is pure red.
        Control<Slider>(colorWindow, "hueSlider").value = 0f;
        Control<Slider>(colorWindow, "saturationSlider").value = 1f;
        Control<Slider>(colorWindow, "valueSlider").value = 1f;
        entry.GetComponentInChildren<UISizeChangerButton>().GetComponent<Toggle>().isOn = true;
        Frames(1);
        Object.FindObjectOfType<SizeChangerWindow>().sizeSlider.value = 0.8f;
        Assert.Equal("0.80", Control<TMPro.TextMeshProUGUI>(entry, "currentSizeText").text);
        ClickAt(Ground(50.5f, 50.5f));
        AssertNoErrors();
        Deco built = Built<Deco>().Single();
        Assert.True(Vector3.Distance(Ground(50.5f, 50.5f), built.transform.position) < 0.01f);
        Color[] colors = built.GetComponent<CustomColors>().getColors();
        Assert.True(colors[0] == Color.red, colors[0].ToString());
        Assert.Equal(trunk, colors[1]);
        Assert.Equal(0.8f, built.GetComponent<CustomSize>().getValue());
        RunUntil(() => built.GetComponent<ObjectAnimator>() == null); // it grows in
        Assert.Equal(Vector3.one * 0.8f, built.transform.localScale);
        // Size scales the price: 0.8 × the tree's price.
        Assert.Equal(money - 0.8f * tree.price, Park.parkInfo.money, 2);

        // land the park doesn't own is refused, and the tooltip at the mouse tells why in the error style
        Park.getTerrain(45, 45).Ownership = LandPatch.OwnershipState.FOR_SALE;
        ClickAt(Ground(45.5f, 45.5f));
        Assert.Single(Built<Deco>());
        UITooltipController tooltip = UITooltipController.Instance;
        Assert.True(tooltip.gameObject.activeInHierarchy);
        Assert.Equal(GlobalStrings.NO_BUILDING_RIGHTS_FOR_LOCATION, tooltip.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.Equal(UITooltipController.styleError.backgroundColor, tooltip.GetComponentInChildren<Image>().color);

        // the same spot is taken now
        ClickAt(built.transform.position);
        Assert.Single(Built<Deco>());

        // a wall between two paths keeps them apart
        BuildPaths(2, Ground(40.5f, 40.5f));
        Path[] paths = Built<Path>().OrderBy(p => p.tilePosition.z).ToArray();
        // Before the wall the first path has one connection, to the second.
        Assert.Single(paths[0].getConnected());
        Entry(tab, Prefab<Wall>(Prefabs.FantasyWall0)).button.onClick.Invoke();
        ClickAt(paths[0].centerPosition);
        Frames(2);
        AssertNoErrors();
        Wall wall = Built<Wall>().Single();
        Assert.Equal(2, wall.getBuiltOnSide());
        // Walls are looked up by the tile's x and z.
        Assert.Contains(wall, Park.walls.getWalls(paths[0].tilePosition.x, paths[0].tilePosition.z));
        // The wall cuts the only connection both ways.
        Assert.Empty(paths[0].getConnected());
        Assert.False(paths[0].canMoveBetweenThisAnd(paths[1]));
    }

    [Fact]
    public void G17_TerraformingFloodingOwnershipAndPaint()
    {
        StartPark(System.IO.Path.Combine(GameController.builtInCampaignPath, "Sunny Meadow.scenario"), GameController.GameMode.NORMAL);
        float step = LandPatch.TERRAIN_STEP_HEIGHT;

        // the terraform tool: dragging up from near a tile's corner raises the corners of the tiles meeting there, paid for
        Terraformer terraformer = Open<Terraformer>("Terraform");
        Assert.True(GameController.Instance.isActiveMouseTool(terraformer));
        LandPatch patch = Park.getTerrain(60, 60);
        // Corner 2 of tile (60, 60) is the point it shares with corner 3 of (61, 60), 0 of (61,
        // 61) and 1 of (60, 61).
        float h = patch.h[2];
        float money = Park.parkInfo.money;
        // A drag of 1.5 steps raises exactly one step.
        Drag(new Vector3(60.9f, h, 60.9f), new Vector3(60.9f, h + 1.5f * step, 60.9f));
        AssertNoErrors();
        Assert.Equal(h + step, patch.h[2]);
        Assert.Equal(h + step, Park.getTerrain(61, 60).h[3]);
        Assert.Equal(h + step, Park.getTerrain(61, 61).h[0]);
        Assert.Equal(h + step, Park.getTerrain(60, 61).h[1]);
        Assert.Equal(h, Park.getTerrain(63, 63).h[0]);
        Assert.True(Park.parkInfo.money < money);
        // changeHeight returns 0, doing nothing, on land the park doesn't own.
        Assert.Equal(0, Park.getTerrain(1, 1).changeHeight(0, step)); // not the park's land
        terraformer.toolTypeToggles[1].isOn = true;
        // This tool type hides the size slider.
        Assert.False(terraformer.sizeSlider.gameObject.activeSelf);

        // the land window's tool buys a tile the scenario put up for sale beside the park, charged its price, and not
        // one that isn't for sale (one landscape window closes the other)
        LandPatch land = Park.getTerrain(97, 50);
        Assert.Equal(LandPatch.OwnershipState.FOR_SALE, land.Ownership);
        LandOwnershipTools landTools = Open<LandOwnershipTools>("Land");
        Frames(1);
        Assert.True(GameController.Instance.isActiveMouseTool(landTools));
        // Unity's null check: opening the land window destroyed the terraform window.
        Assert.True(terraformer == null);
        money = Park.parkInfo.money;
        ClickAt(new Vector3(97.5f, land.getHighestHeight(), 50.5f));
        Assert.Equal(LandPatch.OwnershipState.OWNED, land.Ownership);
        Assert.Equal(money - Park.parkInfo.landTilePrice, Park.parkInfo.money, 2);
        // pressed on the same tile again, the selection highlights it again
        MouseTo(new Vector3(97.5f, land.getHighestHeight(), 50.5f));
        // The button is held until the highlight covers the bought tile, then released.
        PlayerLoopHost.PressMouseButton(0);
        RunUntil(() => Object.FindObjectsOfType<TerrainAreaHighlightRectangle>().Any(r => r.containsLandPatch(land)));
        PlayerLoopHost.ReleaseMouseButton(0);
        Frames(1);
        ClickAt(new Vector3(97.5f, land.getHighestHeight(), 10.5f));
        Assert.Equal(LandPatch.OwnershipState.NONE, Park.getTerrain(97, 10).Ownership);
        // (97, 10) is not for sale: it stays unowned and nothing more is charged.
        Assert.Equal(money - Park.parkInfo.landTilePrice, Park.parkInfo.money, 2);

        // terrain paint: the brush paints the tile under the mouse, the rectangle brush the quarter tiles dragged over
        TerrainTypeTool paint = Open<TerrainTypeTool>("Terrain Paint");
        Assert.Equal(ScriptableSingleton<AssetManager>.Instance.terrainTypes.Length, paint.terrainTypeContentPanel.childCount);
        paint.GetComponentsInChildren<TerrainTypeEntry>().Single(e => e.terrainType == 2).toggle.isOn = true;
        // Off is the single-tile brush.
        paint.rectanglePaintToggle.isOn = false;
        ClickAt(Ground(50.5f, 50.5f));
        Assert.Equal(2, Park.getTerrain(50, 50).TerrainType);
        Assert.NotEqual(2, Park.getTerrain(55, 55).TerrainType);
        paint.rectanglePaintToggle.isOn = true;
        // A drag within one quarter of the tile leaves its type; a drag across the whole tile sets
        // it.
        Drag(Ground(55.1f, 55.1f), Ground(55.4f, 55.4f));
        Assert.NotEqual(2, Park.getTerrain(55, 55).TerrainType);
        Drag(Ground(55.1f, 55.1f), Ground(55.9f, 55.9f));
        Assert.Equal(2, Park.getTerrain(55, 55).TerrainType);
        Object.Destroy(paint.GetComponentInParent<UIWindowFrame>().gameObject);
        Frames(1);
        AssertNoErrors();

        // the water tool: with its height key held the level rises from the pit's floor as the mouse goes up, and a
        // click there fills the pit to that level
        LandPatch pit = Park.getTerrain(70, 70);
        for (int i = 0; i < 2; i++)
            for (int corner = 0; corner < 4; corner++)
                LandPatch.smoothChangeHeight(Park, pit, corner, -step);
        Assert.Equal(h - 2 * step, pit.getHighestHeight());
        WaterTools water = Open<WaterTools>("Water");
        void pour(float level)
        {
            // The level is measured from the pit floor with Shift held, then moved up. The extra
            // 0.1 keeps the mouse above the target level.
            MouseTo(new Vector3(70.5f, h - 2 * step, 70.5f));
            PlayerLoopHost.PressKey(KeyCode.LeftShift);
            Frames(1);
            MouseTo(new Vector3(70.5f, level + 0.1f, 70.5f));
            Click();
            PlayerLoopHost.ReleaseKey(KeyCode.LeftShift);
            Frames(1);
        }
        pour(h);
        AssertNoErrors();
        Assert.Equal(h, pit.WaterHeight);
        Assert.True(Park.getTerrain(71, 70).hasWater()); // its corners dip into the water
        Assert.True(Park.getTerrain(72, 70).hasWater());
        // The smoothing reached two tiles out, so the third stays dry.
        Assert.False(Park.getTerrain(73, 70).hasWater());
        Assert.False(Park.getTerrain(60, 60).hasWater());
        // where the park's border runs through the water, a buoy floats on it, anchored to the ground below
        Park.getTerrain(70, 71).Ownership = LandPatch.OwnershipState.NONE;
        Frames(1);
        Assert.NotEmpty(Object.FindObjectsOfType<Buoy>());
        Assert.All(Object.FindObjectsOfType<Buoy>(), buoy => Assert.Equal(h, buoy.transform.position.y));
        Assert.All(Object.FindObjectsOfType<BuoyAnchor>(), anchor => Assert.True(anchor.transform.position.y < h));
        // Owned again before pouring, so the border buoys don't stay.
        Park.getTerrain(70, 71).Ownership = LandPatch.OwnershipState.OWNED;
        Frames(1);
        AssertNoErrors();
        // pouring again at a lower level first drains the pond
        pour(h - step);
        Assert.Equal(h - step, pit.WaterHeight);
        Assert.True(Park.getTerrain(71, 70).hasWater());
        // The lower level leaves the second tile out along the row dry.
        Assert.False(Park.getTerrain(72, 70).hasWater());
        // a right click on the water drains it
        ClickAt(new Vector3(70.5f, h - step, 70.5f), 1);
        Assert.False(pit.hasWater());
        Object.Destroy(water.gameObject);
        Frames(1);
        AssertNoErrors();

        // only the park's land is built on; construction rights allow building clear of the ground
        land = Park.getTerrain(85, 85);
        // Only owned land passes, at the ground height measured earlier.
        Assert.True(Park.isValidBuildPosition(new Vector3(85.5f, h, 85.5f)));
        land.Ownership = LandPatch.OwnershipState.FOR_SALE;
        Assert.True(Park.isAnyLandAvailableForPurchase());
        Assert.False(Park.isValidBuildPosition(new Vector3(85.5f, h, 85.5f)));
        Assert.Equal(0, land.changeHeight(0, step));
        // With support rights the ground is still refused, while 2 above it is allowed.
        land.Ownership = LandPatch.OwnershipState.SUPPORT_RIGHTS;
        Assert.False(Park.isValidBuildPosition(new Vector3(85.5f, h, 85.5f)));
        Assert.True(Park.isValidBuildPosition(new Vector3(85.5f, h + 2f, 85.5f)));
    }

    [Fact]
    public void G26_BlueprintIsSelectedSavedListedAndBuiltAtItsPrice()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        BuildPaths(3, Ground(50.5f, 50.5f));
        // The path builder must be closed before the tree is built.
        Close(Object.FindObjectOfType<PathBuilder>());
        Deco tree = BuildTree(Ground(51.5f, 51.5f));
        Path[] paths = Built<Path>();

        // the blueprint window's selection tool selects the objects clicked; the selection is saved under the name typed in
        BlueprintWindow window = Open<BlueprintWindow>("Blueprints");
        UITabGroup tabs = window.GetComponent<UITabGroup>();
        tabs.openTab(1);
        Frames(1);
        BlueprintCreationPanel creation = window.GetComponentInChildren<BlueprintCreationPanel>();
        // Nothing is selected yet, so nothing can be created.
        Assert.False(creation.createButton.interactable);
        creation.individualSelectionToggle.isOn = true;
        foreach (Path path in paths)
            ClickAt(path.centerPosition);
        // 1 up hits the trunk's collider rather than the ground.
        ClickAt(tree.transform.position + new Vector3(0f, 1f, 0f));
        creation.createButton.onClick.Invoke();
        Frames(1);
        // not saved under an empty name
        SaveBlueprintWindow save = Object.FindObjectOfType<SaveBlueprintWindow>();
        Button saveButton = Control<Button>(save, "saveButton");
        // Clicked through the event system, so the button's interactable state applies, unlike
        // onClick.Invoke.
        ExecuteEvents.Execute(saveButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Frames(2);
        // An empty name keeps the save button disabled, and the window stays open.
        Assert.False(saveButton.interactable);
        Control<TMPro.TMP_InputField>(save, "filenameInput").text = "Walkway";
        ExecuteEvents.Execute(saveButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Frames(2);
        AssertNoErrors();
        // Unity's null check: a valid name saves and closes the window.
        Assert.True(save == null);
        Assert.True(File.Exists(System.IO.Path.Combine(GameController.blueprintsPath, "Walkway.png")));

        // listed in the window, built from it somewhere else: the same paths and tree, charged at the blueprint's price
        tabs.openTab(0);
        Frames(2);
        BlueprintBuilderEntry entry = window.GetComponentsInChildren<BlueprintBuilderEntry>().Single();
        BlueprintHeader header = entry.getObject().blueprintHeader;
        Assert.Equal("Walkway", header.name);
        // The listed cost is the sum of the selected objects' real prices.
        Assert.Equal(paths.Sum(p => p.getRealPrice()) + tree.getRealPrice(), header.approximateCost, 2);
        // hovered (as the event system tells its tooltip), the entry's tooltip tells about the blueprint
        UITooltipComplex hovered = entry.GetComponent<UITooltipComplex>();
        hovered.OnPointerEnter(new PointerEventData(EventSystem.current));
        // The tooltip shows and hides after a delay, so time is run each way.
        Seconds(1f);
        BlueprintInfoTooltip info = UITooltipController.Instance.GetComponentInChildren<BlueprintInfoTooltip>();
        Assert.Equal("Walkway", Control<TMPro.TextMeshProUGUI>(info, "nameText").text);
        hovered.OnPointerExit(new PointerEventData(EventSystem.current));
        Seconds(1f);
        Assert.False(UITooltipController.Instance.gameObject.activeSelf);
        float money = Park.parkInfo.money;
        entry.button.onClick.Invoke();
        ClickAt(Ground(60.5f, 60.5f));
        Frames(2);
        AssertNoErrors();
        // The copy was placed at x 60, so its tiles are the only ones past x 55.
        Path[] copies = Built<Path>().Where(p => p.tilePosition.x > 55).OrderBy(p => p.tilePosition.z).ToArray();
        Assert.Equal(3, copies.Length);
        Assert.Equal(new[] { 1, 2, 1 }, copies.Select(p => p.getConnected().Length));
        Assert.All(copies, p => Assert.Same(p, Park.blockData.getBlock(p.transform.position)));
        Assert.Equal(2, Built<Deco>().Length);
        // The blueprint's listed cost is exactly what is charged.
        Assert.Equal(money - header.approximateCost, Park.parkInfo.money, 2);

        // a file that is no blueprint is not listed
        File.WriteAllBytes(System.IO.Path.Combine(GameController.blueprintsPath, "Broken.png"), new byte[] { 1, 2, 3 });
        // The cache is rescanned, so the unreadable file is seen and left out.
        BlueprintManager.Instance.updateCache();
        Assert.Single(BlueprintManager.Instance.getAllBlueprints());
    }

    [Fact]
    public void G37_PickingAndBulldozingThroughTheMouseCollisions()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        BuildPaths(2, Ground(50.5f, 50.5f));
        Close(Object.FindObjectOfType<PathBuilder>());
        Path[] paths = Built<Path>().OrderBy(p => p.tilePosition.z).ToArray();
        Deco tree = BuildTree(Ground(52.5f, 52.5f));

        // the object under the mouse is found by the game's own mouse colliders
        MouseTo(paths[1].centerPosition);
        // This uses the game's colliders, not the test's own ray.
        Utility.ObjectBelowMouseInfo below = Utility.getObjectBelowMouse<BuildableObject>();
        Assert.Same(paths[1], below.hitObject);

        // the scenery window's pipette takes over the mouse while it is on; the tree it clicks is built next
        Toggle pipette = Open<ObjectPipetteButton>("Scenery").GetComponent<Toggle>();
        pipette.isOn = true;
        Assert.IsType<ObjectPipetteTool>(GameController.Instance.getActiveMouseTool());
        ClickAt(tree.transform.position + new Vector3(0f, 1f, 0f));
        AssertNoErrors();
        // The pipette turns off after a pick and hands over to a builder for that object.
        Assert.False(pipette.isOn);
        Assert.Equal(tree.getReferenceName(), ((DecoBuilder)GameController.Instance.getActiveMouseTool()).builtObjectGO.getReferenceName());
        // Closing the pipette's window also closes the scenery tab.
        Close(pipette);

        // the bulldozer button's tool selects what the player clicks and removes it, refunded, when its bubble is confirmed
        float money = Park.parkInfo.money;
        Toggle bulldozer = GameObject.Find("BulldozerButton").GetComponent<Toggle>();
        bulldozer.isOn = true;
        Assert.IsType<BulldozerTool>(GameController.Instance.getActiveMouseTool());
        ClickAt(tree.transform.position + new Vector3(0f, 1f, 0f));
        ClickAt(paths[1].centerPosition);
        // Prices are read before confirming, as the objects are destroyed after.
        float refund = paths[1].getRealPrice() + tree.getRealPrice();
        ConfirmationBubble bubble = Object.FindObjectOfType<ConfirmationBubble>();
        // Both selections share one confirmation bubble.
        Assert.Single(Object.FindObjectsOfType<ConfirmationBubble>());
        Click(bubble, "Confirm");
        Frames(3);
        AssertNoErrors();
        Assert.Empty(Built<Deco>());
        Assert.Single(Built<Path>());
        Assert.Null(Park.blockData.getBlock(paths[1].transform.position));
        Assert.Empty(paths[0].getConnected());
        Assert.Equal(money + refund, Park.parkInfo.money, 2);
        // The bulldozer turns itself off after confirming.
        Assert.False(bulldozer.isOn);
        Assert.Null(GameController.Instance.getActiveMouseTool());

        // objects on land that is not the park's are not for the bulldozer
        Park.getTerrain(50, 50).Ownership = LandPatch.OwnershipState.FOR_SALE;
        bulldozer.isOn = true;
        ClickAt(paths[0].centerPosition);
        // No bubble means nothing was selected for removal.
        Assert.Null(Object.FindObjectOfType<ConfirmationBubble>());
        PressKey(KeyCode.Escape);
        Assert.False(bulldozer.isOn);
        AssertNoErrors();
    }

    [Fact]
    public void G37_GuestPickedUpFromItsWindowIsSetDownWhereClickedOrBackWhenTheToolIsLeft()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        Guest guest = Park.spawnGuest();
        guest.setPosition(Ground(50.5f, 50.5f));
        Frames(2);
        // At speed 0 the guest stays where it was put.
        GameController.Instance.setGameSpeed(0f); // the guest stands still to be clicked

        // the guest clicked, its window's pick-up button lifts it; a click on the land sets it down there
        ClickAt(guest.currentPosition + Vector3.up * 0.3f);
        Click(Object.FindObjectOfType<GuestInfoWindow>(), "Pick Up");
        PersonPickUpTool tool = Object.FindObjectOfType<PersonPickUpTool>();
        Assert.True(GameController.Instance.isActiveMouseTool(tool));
        Assert.Same(guest, tool.pickedUpPerson);
        Vector3 target = Ground(53.5f, 52.5f);
        ClickAt(target);
        AssertNoErrors();
        // Unity's null check: setting the guest down ends the tool.
        Assert.True(tool == null);
        Assert.True(Vector3.Distance(target, guest.currentPosition) < 0.3f, "set down at " + guest.currentPosition);

        // lifted again and the tool left (what its escape handler does), the guest is put back where it was
        Vector3 from = guest.currentPosition;
        Click(Object.FindObjectOfType<GuestInfoWindow>(), "Pick Up");
        tool = Object.FindObjectOfType<PersonPickUpTool>();
        MouseTo(Ground(56.5f, 56.5f));
        // The mouse has moved, so the guest must go back where it was, not under the mouse.
        GameController.Instance.removeMouseTool(tool);
        Frames(2);
        AssertNoErrors();
        Assert.False(GameController.Instance.isActiveMouseTool(tool));
        Assert.True(Vector3.Distance(from, guest.currentPosition) < 0.2f);
    }

    [Fact]
    public void G38_GameSpeedCameraAndViewOptions()
    {
        StartPark(mode: GameController.GameMode.NORMAL);
        TimeSpeedControlButton fastest = GameObject.Find("Speed 3").GetComponent<TimeSpeedControlButton>();
        // Clicked through the event system, as a player would.
        ExecuteEvents.Execute(fastest.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Assert.Equal(3f, Time.timeScale);
        Assert.NotEqual(Color.white, fastest.image.color);
        Assert.Equal(Color.white, GameObject.Find("Speed 1").GetComponent<TimeSpeedControlButton>().image.color);
        int parkTime = ParkInfo.ParkTime;
        Seconds(1f);
        // At 3× for 1 s, park time must advance at least 3.
        Assert.True(ParkInfo.ParkTime - parkTime >= 3);
        // Speed 0 pauses park time.
        ExecuteEvents.Execute(GameObject.Find("Speed 0"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        parkTime = ParkInfo.ParkTime;
        Seconds(1f);
        Assert.Equal(parkTime, ParkInfo.ParkTime);

        // the camera pans to a place; while it is locked it doesn't zoom
        Settings.Instance.controlsEdgeScrolling = false; // else the mouse in the corner scrolls the view away
        CameraController cameraController = GameController.Instance.cameraController;
        cameraController.panTo(new Vector3(30f, 1f, 30f));
        Seconds(2f);
        // The view's centre ray meets the y = 1 plane within 0.1 of the target.
        Ray center = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f));
        float distance;
        new Plane(Vector3.up, new Vector3(0f, 1f, 0f)).Raycast(center, out distance);
        Assert.True(Vector3.Distance(center.GetPoint(distance), new Vector3(30f, 1f, 30f)) < 0.1f);

        // held, the move key takes the view forward
        Vector3 ahead = Camera.main.transform.forward;
        // Forward flattened, so only ground movement is measured.
        ahead = new Vector3(ahead.x, 0f, ahead.z).normalized;
        Vector3 before = Camera.main.transform.position;
        PlayerLoopHost.PressKey(KeyCode.W);
        Seconds(1f);
        PlayerLoopHost.ReleaseKey(KeyCode.W);
        // The extra half second lets the movement settle after release.
        Seconds(0.5f);
        Assert.True(Vector3.Dot(Camera.main.transform.position - before, ahead) > 1f);
        // two locked pans in a row (as the tutorial makes them) take the view back; once over, the key moves it again
        cameraController.panTo(new Vector3(20f, 1f, 20f), true);
        cameraController.panTo(new Vector3(30f, 1f, 30f), true);
        // The second pan goes back to the first target, so the camera returns to where it started.
        RunUntil(() => Vector3.Distance(Camera.main.transform.position, before) < 0.1f);
        PlayerLoopHost.PressKey(KeyCode.W);
        RunUntil(() => Vector3.Dot(Camera.main.transform.position - before, ahead) > 1f);
        PlayerLoopHost.ReleaseKey(KeyCode.W);
        Seconds(0.5f);
        // five notches of the wheel zoom out visibly (the park camera's narrow view, which the controller's numbers fit)
        float height = Camera.main.transform.position.y;
        for (int i = 0; i < 5; i++)
        {
            PlayerLoopHost.ScrollMouseWheel(1f);
            Frames(1);
        }
        Seconds(1f);
        Assert.True(Camera.main.transform.position.y - height > 0.25f);
        GameController.Instance.pushCameraControlLock();
        // The position is taken after the call, as its first step has already happened.
        cameraController.setZoomPercentage(1f); // takes its first step at once, eases in over the next frames
        Vector3 position = Camera.main.transform.position;
        Seconds(1f);
        // Locked, the zoom doesn't move on.
        Assert.Equal(position, Camera.main.transform.position);
        GameController.Instance.popCameraControlLock();
        Seconds(1f);
        Assert.NotEqual(position, Camera.main.transform.position);
        // the zoom runs between the controller's limits: 700/300 of the base zoom the park started at, and the floor of 25
        cameraController.setZoomPercentage(1f, true);
        Assert.Equal(700f / 300f, Camera.main.transform.position.y / height, 3);
        cameraController.setZoomPercentage(0f, true);
        // Height divided by the sine of the pitch is the distance along the view to y = 0; at the
        // floor this is 25.
        Assert.Equal(25f, Camera.main.transform.position.y / Mathf.Sin(Camera.main.transform.eulerAngles.x * Mathf.Deg2Rad), 3);

        // R turns the ghost of the scenery being placed; it starts no video recording (a key of the debug windows, which a
        // park started without the debug preferences doesn't have)
        DecoBuilderTab tab = Open<DecoBuilderTab>("Scenery");
        Entry(tab, Prefab<Deco>(Prefabs.TreeMaple)).button.onClick.Invoke();
        MouseTo(Ground(44.5f, 44.5f));
        // The ghost is the only preview Deco.
        Transform ghost = Object.FindObjectsOfType<Deco>().Single(d => d.isPreview).transform;
        Vector3 facing = ghost.forward;
        PressKey(KeyCode.R);
        Assert.True(Vector3.Angle(facing, ghost.forward) > 45f);
        Assert.Null(Camera.main.GetComponent<VideoRecorder>());
        Close(tab);

        // hiding the scenery keeps it from being picked
        Deco tree = Object.Instantiate(Prefab<Deco>(Prefabs.TreeMaple), Ground(40.5f, 40.5f), Quaternion.identity);
        tree.Initialize();
        Assert.True(tree.canBeSelected());
        Park.userRequestSetHideScenery(true);
        Assert.True(Park.hideSceneryEnabled);
        Assert.False(tree.canBeSelected());
        Park.userRequestSetHideScenery(false);
        Assert.True(tree.canBeSelected());
        // The game input lock makes the mouse unusable until it is popped.
        GameController.Instance.pushGameInputLock();
        Assert.False(UIUtility.isMouseUsable());
        GameController.Instance.popGameInputLock();
        AssertNoErrors();
    }
}
