using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// G1 boot and main menu, G2 start a new park, G3 load a savegame, G4 save the park, G7 campaign map and progress,
// G8 build challenges, G28 Steam Cloud sync at boot, G41 error reporting and logs, G42 devlog and credits
public class StartTests : GameTest
{
    /// <summary>
    /// Path.Combine throws if HOME is not set.
    /// </summary>
    private static string Parkitect => System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "Documents", "Parkitect");

    // the campaign map with the host's mouse in the middle of the screen (at its edge the map scrolls)
    private static void Boot()
    {
        PlayerLoopHost.MoveMouse(new Vector2(Screen.width / 2, Screen.height / 2));
        SceneManager.LoadScene(Player.Scenes.campaignMap);
        Frames(5);
    }

    /// <summary>
    /// Single fails the test when no active instance or more than one exists, so each use also
    /// checks that exactly one is open.
    /// </summary>
    private static T Find<T>() where T : Component => Object.FindObjectsOfType<T>().Single(c => c.gameObject.activeInHierarchy);

    /// <summary>
    /// Inactive buttons are searched too, so a hidden button can still be found and checked. Two
    /// buttons with the same name fail the test.
    /// </summary>
    private static Button Button(Component within, string name) =>
        within.GetComponentsInChildren<Button>(true).Single(b => b.name == name);

    private static void Click(Component within, string name)
    {
        Button button = Button(within, name);
        // Unlike calling onClick directly, this refuses a button the player couldn't press.
        Assert.True(button.gameObject.activeInHierarchy && button.interactable, name + " can't be clicked");
        button.onClick.Invoke();
        Frames(2);
    }

    // after a scene change through the loading screen, until the new park plays and the loading screen is gone
    private static void WaitForNewPark(GameController old)
    {
        // Comparing with the old instance keeps the previous park's controller from ending the
        // wait before the new one is there. Old is null when coming from the map, where no park
        // was running.
        RunUntil(() => GameController.Instance != null && GameController.Instance != old && !GameController.Instance.isLoadingGame);
        Frames(30);
    }

    private static string BuiltIn(string file) => System.IO.Path.Combine(Application.streamingAssetsPath, file);

    /// <summary>
    /// Inactive markers are included, so a locked scenario's marker can be found and checked for
    /// being hidden.
    /// </summary>
    private static ScenarioMarker Marker(string name) => CampaignMapController.Instance.scenarioTree.GetComponentsInChildren<ScenarioMarker>(true).Single(m => m.name == "Marker " + name);

    // the host's mouse over a marker where the map's camera shows it, then clicked
    private static void ClickMarker(string name)
    {
        PlayerLoopHost.MoveMouse(Camera.main.WorldToScreenPoint(Marker(name).transform.position));
        Frames(1);
        Click();
    }

    // the objects of a savegame file as the game wrote them (gzip), without the header (date, play time, screenshot),
    // the ids that each run gives anew (a reference names the type and place of the object instead), and the park's
    // live view state (camera, weather)
    private static string[] SavedObjects(string path)
    {
        // Disposing the reader also closes the gzip stream and the file under it, so the file is
        // not held open when the same path is loaded or written again.
        using (StreamReader reader = new StreamReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress)))
        {
            // The file holds one JSON object per line. Skip(1) drops the header line, and
            // RemoveEmptyEntries drops the empty piece after the last newline.
            List<Dictionary<string, object>> objects = reader.ReadToEnd().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Select(line => (Dictionary<string, object>)MiniJSON.Json.Deserialize(line)).ToList();
            // ToDictionary throws if two objects share an id.
            Dictionary<string, string> names = objects.ToDictionary(values => "\"" + values["@id"] + "\"",
                values => "\"" + values["@type"] + MiniJSON.Json.Serialize(values.GetValueOrDefault("@position")) + "\"");
            // The weather object is left out whole. The lines are sorted so the comparison does
            // not depend on the order the objects were written in.
            return objects
                .Where(values => (string)values["@type"] != "WeatherController")
                .Select(values =>
                {
                    // The ids are removed only here, after the names map was built from every
                    // object, because a reference can point at an object that comes later in the
                    // file.
                    foreach (string key in new[] { "@id", "camera", "weatherController" })
                        values.Remove(key);
                    // Every quoted string of digits that matches an id becomes that object's type
                    // and position, so two saves of the same park compare equal although their ids
                    // differ. Quoted digits that match no id stay as they are.
                    return System.Text.RegularExpressions.Regex.Replace(MiniJSON.Json.Serialize(values), "\"\\d+\"", id => names.GetValueOrDefault(id.Value, id.Value));
                }).OrderBy(line => line).ToArray();
        }
    }

    [Fact]
    public void G1_BootSceneWakesTheMenuAndTheServices()
    {
        SceneManager.LoadScene(Player.Scenes.campaignMap);
        Frames(60);
        AssertNoErrors();
        Assert.NotNull(CampaignMapController.Instance);
        Assert.True(CampaignMapController.Instance.splashMenu.visible);
        // The tests run without Steam, and the checks below depend on that.
        Assert.False(SteamManager.Initialized);
        // without Steam: no cloud sync (G28), no Steam button, no build challenges; the version check finds no network (G42)
        Assert.False(File.Exists(System.IO.Path.Combine(Parkitect, "Saves", ".sync")));
        Assert.Null(GameObject.Find("Steam Forums"));
        Assert.Null(GameObject.Find("Newest Version"));
        Assert.Equal("Version 1.4", GameObject.Find("Version").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void G2_NewParkFromTheMenuPlaysTheChosenScenarioWithTheChosenSettings()
    {
        Boot();
        SplashMenu menu = Find<SplashMenu>();
        Click(menu, "Play");
        Click(menu, "New Park");
        NewGameWindow window = Find<NewGameWindow>();
        // the built-in scenarios and the campaign's completed ones (the tutorial counts as completed)
        SavegameEntry[] entries = window.GetComponentsInChildren<SavegameEntry>();
        // Names are sorted so the order in the window does not matter.
        Assert.Equal(new[] { "Empty Park", "Tutorial" }, entries.Select(e => e.savegameFile.getName()).OrderBy(n => n));
        entries.Single(e => e.savegameFile.getName() == "Empty Park").toggle.isOn = true;
        SavegameFile scenario = window.savegamePicker.getSelectedSavegameFile();
        Assert.Equal("Empty Park", scenario.getName());
        // This turns money off for the new park, as checked below.
        Click(window, "Money");
        Click(window, "Start");
        // Null is passed because coming from the map there is no earlier park controller.
        WaitForNewPark(null);
        AssertNoErrors();
        Assert.Equal(scenario.savegameHeader.scenario.guid, Park.scenario.guid);
        Assert.Equal("An empty meadow to build a park on.", Park.scenario.description);
        Assert.False(Park.settings.moneyEnabled);
        Assert.Equal(GameController.GameMode.SANDBOX, GameController.Instance.gameMode);
        // a built-in scenario is never saved over
        Assert.Null(GameController.Instance.loadedSavegamePath);
        // the park's time runs
        int parkTime = ParkInfo.ParkTime;
        Seconds(2f);
        Assert.True(ParkInfo.ParkTime > parkTime);
    }

    [Fact]
    public void G2_G21_TheNewEmptyParkIsSeenFromAboveAndGuestsComeInThroughItsEntranceAndPay()
    {
        Boot();
        SplashMenu menu = Find<SplashMenu>();
        Click(menu, "Play");
        Click(menu, "New Park");
        NewGameWindow window = Find<NewGameWindow>();
        window.GetComponentsInChildren<SavegameEntry>().Single(e => e.savegameFile.getName() == "Empty Park").toggle.isOn = true;
        Click(window, "Start");
        WaitForNewPark(null);

        // the camera looks down on the park: the mouse's ray from the middle of the screen meets the park's land
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f));
        // The ray's direction is normalized, so a y below -0.5 means the view points more than 30
        // degrees below the horizon.
        Assert.True(ray.direction.y < -0.5f);
        Assert.True(Physics.Raycast(ray, out RaycastHit ground, 1000f, LayerMasks.TERRAIN));
        Assert.True(Park.getTerrain(ground.point).BelongsToPark);

        // with a shop built and opened in the park window, the park draws guests: they come from the spawn through the
        // entrance and pay its fee
        GameObject.Find("Shops").GetComponent<Toggle>().isOn = true;
        Frames(2);
        ProductShop stall = AssetManager.Instance.getPrefab<ProductShop>(Prefabs.BurgerStall);
        Find<ShopBuilderTab>().GetComponentsInChildren<ShopBuilderEntry>().Single(e => e.item == stall).button.onClick.Invoke();
        ClickAt(new Vector3(51.5f, Park.defaultLandHeight, 9.5f));
        Assert.Single(Park.getShops());
        GameController.Instance.setGameSpeed(3f);
        GameObject.Find("Management Menu").transform.Find("Park").GetComponent<Toggle>().isOn = true;
        Frames(2);
        Find<ParkStateTab>().GetComponentsInChildren<Toggle>().Single(t => t.name == "Opened").isOn = true;
        Assert.True(Park.isOpen());
        RunUntil(() => Park.getGuestCount() >= 2, 3600);
        Assert.All(Park.getGuests(), guest => Assert.True(guest.isInInventory<ParkTicket>()));
        // Values are compared to three decimal places. Each guest paid the fee once, so 2 guests
        // at a fee of 10 give 20 in admissions.
        Assert.Equal(Park.getGuestCount() * Park.parkInfo.parkEntranceFee,
            Park.parkInfo.getMonthlyTransactions().Sum(m => m.getSum(MonthlyTransactions.Transaction.PARK_ADMISSION)), 3);
        AssertNoErrors();
    }

    [Fact]
    public void G4_G3_TheSavedParkLoadsBackWithItsObjectsAndValues()
    {
        StartPark(BuiltIn("Scenarios/Empty Park.scenario"), GameController.GameMode.NORMAL);
        Frames(30);
        int entrancePaths = Object.FindObjectsOfType<Path>().Length;
        // paths laid as the game lays them in code (see ParkEntranceBuilding)
        for (int i = 0; i < 3; i++)
        {
            Path tile = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Path>(Prefabs.Path);
            tile.transform.position = new Vector3(50f, 1f, 50f + i);
            tile.Initialize();
        }
        Park.setParkName("Round Trip Park");
        Seconds(2f);
        Vector3[] paths = Object.FindObjectsOfType<Path>().Where(p => !p.isPreview).Select(p => p.transform.position).OrderBy(p => p.z).ToArray();
        Assert.Equal(entrancePaths + 3, paths.Length);

        // options menu → save window → the player's file name
        Click(Find<OptionsMenuButton>(), "Options");
        OptionsMenu options = OptionsMenu.instance;
        Click(options, "Save");
        SaveGameWindow save = Find<SaveGameWindow>();
        // The save window fills in the park's name.
        Assert.Equal("Round Trip Park", save.GetComponentInChildren<TMP_InputField>().text);
        Click(save, "Save");
        // The file name is appended directly, so savegamesPath must end with a directory
        // separator.
        string path = GameController.savegamesPath + "Round Trip Park.park";
        Assert.True(File.Exists(path));
        Assert.Equal(path, GameController.Instance.loadedSavegamePath);
        float money = Park.parkInfo.money;
        int parkTime = ParkInfo.ParkTime;
        string[] saved = SavedObjects(path);

        // options menu → load window → the saved file
        Click(options, "Load");
        LoadGameWindow load = Find<LoadGameWindow>();
        // The load window preselects the file just saved.
        Assert.Equal(path, load.savegamePicker.getSelectedSavegameFile().path);
        // This is kept so the wait below ignores this park's controller.
        GameController old = GameController.Instance;
        Click(load, "Load");
        WaitForNewPark(old);
        AssertNoErrors();
        Assert.Equal("Round Trip Park", Park.parkName);
        Assert.Equal(money, Park.parkInfo.money);
        // The comparison is at least rather than equal, since the clock may have run between the
        // load and this check.
        Assert.True(ParkInfo.ParkTime >= parkTime);
        // Here every path counts, previews included, so the loaded park must hold exactly the
        // saved positions.
        Assert.Equal(paths, Object.FindObjectsOfType<Path>().Select(p => p.transform.position).OrderBy(p => p.z).ToArray());
        Assert.Equal(path, GameController.Instance.loadedSavegamePath);

        // what was read back is written again as it was (the park's clock stopped)
        GameController.Instance.setGameSpeed(0f);
        string again = GameController.savegamesPath + "again.park";
        GameController.Instance.saveGame(again, false);
        Assert.Equal(saved, SavedObjects(again));
    }

    [Fact]
    public void G4_SaveWindowGuardsTheAutosaveAndAsksBeforeOverwriting()
    {
        StartPark(BuiltIn("Scenarios/Empty Park.scenario"), GameController.GameMode.NORMAL);
        Frames(30);
        // The file is empty, so the overwrite shows as its length going from zero to more than
        // zero.
        File.WriteAllText(GameController.savegamesPath + "taken.park", "");
        SaveGameWindow save = UIWindowsController.Instance.spawnWindowFromPrefab(ScriptableSingleton<UIAssetManager>.Instance.saveGameWindowGO);
        Frames(2);
        TMP_InputField name = save.GetComponentInChildren<TMP_InputField>();
        // A name that would write over the autosave is refused with an error window and writes
        // nothing.
        name.text = "autosave";
        Click(save, "Save");
        Assert.NotNull(Find<ErrorWindow>());
        Assert.False(File.Exists(GameController.savegamesPath + "autosave.park"));

        name.text = "taken";
        Click(save, "Save");
        ConfirmationWindow confirm = Find<ConfirmationWindow>();
        // Nothing is written until the overwrite is confirmed.
        Assert.Equal(0, new FileInfo(GameController.savegamesPath + "taken.park").Length);
        Click(confirm, "Confirm");
        Assert.True(new FileInfo(GameController.savegamesPath + "taken.park").Length > 0);
        AssertNoErrors();
    }

    [Fact]
    public void G4_ScenarioEditorSavesOnlyAScenarioGuestsCanEnter()
    {
        StartPark(mode: GameController.GameMode.SCENARIO_EDITOR);
        Frames(30);
        Click(Find<OptionsMenuButton>(), "Options");
        Assert.False(OptionsMenu.instance.saveButton.interactable);
        Assert.Equal("The park needs a park entrance.", ScenarioSaveChecker.check().error);
        // The game is paused while the options menu is open and runs again once the menu is
        // hidden.
        Assert.Equal(0f, Time.timeScale);
        OptionsMenu.instance.hide();
        Frames(30);
        Assert.Null(OptionsMenu.instance);
        Assert.Equal(1f, Time.timeScale);
        AssertNoErrors();
    }

    [Fact]
    public void G4_AutosaveAndQuicksaveWriteTheParkAndTheSaveLogRolls()
    {
        StartPark(BuiltIn("Scenarios/Empty Park.scenario"), GameController.GameMode.NORMAL);
        Frames(30);
        string saveLog = System.IO.Path.Combine(GameController.savegamesPath, "..", "..", "save.log");
        // This is one byte over 1 MiB (1,048,576 bytes), so the next save write rolls the log into
        // save.0.log and starts it afresh under 1024 bytes.
        File.WriteAllText(saveLog, new string('x', 1024 * 1024 + 1));
        SaveController.Instance.AutosaveInterval = 2;
        Seconds(2.5f);
        string autosave = GameController.savegamesPath + "autosave.park";
        Assert.True(File.Exists(autosave));
        // An autosave does not make the autosave file the park's own.
        Assert.Null(GameController.Instance.loadedSavegamePath);
        Assert.True(File.Exists(System.IO.Path.Combine(Parkitect, "save.0.log")));
        Assert.True(new FileInfo(saveLog).Length < 1024);
        Assert.Contains("MANUAL WRITE of file " + autosave, File.ReadAllText(saveLog));

        // the quicksave key opens the save window while the park has no file of its own, then saves to it
        PressKey(KeyCode.F5);
        SaveGameWindow save = Find<SaveGameWindow>();
        save.GetComponentInChildren<TMP_InputField>().text = "mine";
        Click(save, "Save");
        string mine = GameController.savegamesPath + "mine.park";
        System.DateTime written = File.GetLastWriteTimeUtc(mine);
        // The file is backdated by 60 seconds. The check below needs a time later than 30 seconds
        // before the first write, and only a new write by the second F5 can give that.
        File.SetLastWriteTimeUtc(mine, written.AddMinutes(-1));
        PressKey(KeyCode.F5);
        Assert.True(File.GetLastWriteTimeUtc(mine) > written.AddSeconds(-30));
        AssertNoErrors();
    }

    [Fact]
    public void G3_LoadFromTheMainMenuPlaysTheSavegameAsSaved()
    {
        StartPark(BuiltIn("Scenarios/Empty Park.scenario"), GameController.GameMode.SANDBOX);
        Frames(30);
        Park.setParkName("Sandbox Park");
        GameController.Instance.saveGame(GameController.savegamesPath + "sandbox.park", true);
        GameController.Instance.quitToCampaignMap();
        RunUntil(() => CampaignMapController.Instance != null);
        Frames(30);
        SplashMenu menu = Find<SplashMenu>();
        Click(menu, "Play");
        Click(menu, "Load Park");
        LoadGameWindow load = Find<LoadGameWindow>();
        Assert.Equal("sandbox", load.savegamePicker.getSelectedSavegameFile().getName());
        Click(load, "Load");
        WaitForNewPark(null);
        AssertNoErrors();
        Assert.Equal("Sandbox Park", Park.parkName);
        Assert.Equal(GameController.GameMode.SANDBOX, GameController.Instance.gameMode);
    }

    [Fact]
    public void G7_CampaignScenarioIsPlayedFromItsMarkerAndWinningItsGoalUnlocksTheNext()
    {
        Boot();
        ScenarioMarker tutorial = Marker("Tutorial"), first = Marker("Sunny Meadow"), next = Marker("Windy Hills");
        string meadow = first.scenarioGUID;
        Assert.True(tutorial.gameObject.activeSelf && tutorial.isCompleted());
        Assert.True(first.gameObject.activeSelf && !first.isCompleted());
        Assert.False(next.gameObject.activeSelf);

        Click(Find<SplashMenu>(), "Play");
        Click(Find<SplashMenu>(), "Campaign");
        Seconds(5f);
        ClickMarker("Sunny Meadow");
        ScenarioMarkerTooltip tooltip = Object.FindObjectsOfType<ScenarioMarkerTooltip>().Single(t => t.scenarioMarker == first);
        Assert.Equal("Sunny Meadow", tooltip.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Name").text);
        // This is hidden while the scenario has no savegame. After the save below, Continue is
        // offered.
        Assert.False(Button(tooltip, "Continue").gameObject.activeSelf);
        Click(tooltip, "Start");
        WaitForNewPark(null);
        Assert.Equal(meadow, Park.scenario.guid);

        // its goal met through play: a coaster with a lift hill built and tested, its rating as high as the goal asks,
        // wins the scenario
        CoastersGoal goal = (CoastersGoal)Park.scenario.goals.getGoals().Single();
        Assert.False(goal.isCompleted);
        RidesTests.BuildCoaster(new Vector3(30.5f, Park.defaultLandHeight, 20.5f), "SSSSSSSSLL+UUUUF+DDDDFLL"); // a lift hill and its drop
        GameController.Instance.setGameSpeed(3f);
        Find<AttractionInfoWindow>().GetComponentsInChildren<Toggle>(true).First(t => t.name == "Test").isOn = true;
        RunUntil(() => Park.scenario.goals.hasWonScenario, 3600);
        Assert.True(goal.isCompleted);
        Assert.True(CampaignProgress.Instance.isScenarioCompleted(meadow));

        // then back to the map: the path to the next scenario opens
        GameController.Instance.saveGame(GameController.savegamesPath + "meadow.park", true);
        GameController.Instance.quitToCampaignMap();
        RunUntil(() => CampaignMapController.Instance != null);
        Frames(1);
        Assert.False(CampaignMapController.Instance.splashMenu.visible);
        // The camera stays locked until the token change has been taken. Then the next marker
        // shows and the camera is free.
        Assert.True(CampaignMapController.Instance.cameraController.locked);
        RunUntil(() => !CampaignProgress.Instance.getTokenCountChanged(meadow));
        AssertNoErrors();
        Assert.True(Marker("Windy Hills").gameObject.activeSelf);
        Assert.False(CampaignMapController.Instance.cameraController.locked);
        // all its goals met: both of its tokens
        Assert.Equal(2, CampaignProgress.Instance.getTokenCount());

        // its savegame can be continued from the marker
        ClickMarker("Sunny Meadow");
        tooltip = Find<ScenarioMarkerTooltip>();
        Click(tooltip, "Continue");
        WaitForNewPark(null);
        Assert.Equal(GameController.savegamesPath + "meadow.park", GameController.Instance.loadedSavegamePath);
    }

    [Fact]
    public void G8_BuildChallengeShowsItsSceneryBudgetAndIsSubmittedOnlyWithinIt()
    {
        Boot();
        SplashMenu menu = Find<SplashMenu>();
        Click(menu, "Play");
        // only offered with Steam; its button still starts it
        Button start = Button(menu, "Start Build Challenge");
        Assert.False(start.gameObject.activeInHierarchy);
        // Click would refuse the hidden button, so its handler is invoked directly.
        start.onClick.Invoke();
        Frames(2);
        NewGameWindow window = Find<NewGameWindow>();
        Assert.False(Button(window, "Money").gameObject.activeSelf);
        Click(window, "Start");
        WaitForNewPark(null);
        AssertNoErrors();
        BuildChallengeScenario challenge = Assert.IsType<BuildChallengeScenario>(Park.scenario);
        Assert.Equal(0f, challenge.calculateUsedSceneryBudget());
        string errorMessage;
        Assert.True(challenge.canSubmit(out errorMessage));
        BuildChallengeController controller = Find<BuildChallengeController>();
        Assert.Contains("Remaining scenery budget", controller.GetComponentInChildren<TextMeshProUGUI>().text);

        // within its budget the challenge is submitted: the blueprint save window opens
        Deco tree = Build<Deco>(Prefabs.TreeMaple, new Vector3(30.5f, Park.defaultLandHeight, 30.5f), Vector3.forward);
        Click(controller, "Submit");
        SaveBlueprintWindow save = Find<SaveBlueprintWindow>();
        Assert.Contains(tree, save.serializedObjects);
        UIWindowFrame frame = save.windowFrame;
        // its title bar's buttons pin it and close it
        Click(frame, "Pin");
        Assert.True(frame.pinned);
        Click(frame, "Close");
        // past it the panel turns red and the submit is refused with the reason
        for (int i = 1; challenge.calculateUsedSceneryBudget() <= challenge.sceneryBudgetLimit; i++)
            Build<Deco>(Prefabs.TreeMaple, new Vector3(30.5f + i % 10, Park.defaultLandHeight, 30.5f + i / 10), Vector3.forward);
        // The trees above go in rows of ten: i = 9 stands at x offset 9, and i = 10 starts the
        // next row at x offset 0 and z offset 1. The loop stops at the first tree that takes the
        // used budget past the limit. The two frames let the panel redraw.
        Frames(2);
        Assert.Contains("<color=red>", controller.GetComponentInChildren<TextMeshProUGUI>().text);
        Click(controller, "Submit");
        Assert.Empty(Object.FindObjectsOfType<SaveBlueprintWindow>());
        Assert.Equal("You're above the scenery budget limit! Remove some scenery.", UITooltipController.Instance.GetComponentInChildren<TextMeshProUGUI>().text);
        AssertNoErrors();
    }

    [Fact]
    public void G28_CloudSyncOffersTheLocalSavesAndHandlesTheAbsentCloud()
    {
        Boot();
        string scenario = GameController.scenariosPath + "Mine.scenario";
        File.Copy(BuiltIn("Scenarios/Empty Park.scenario"), scenario);
        string preview = GameController.blueprintsPath + "previewfile_1.png";
        File.WriteAllBytes(preview, new byte[1]);
        // what the boot runs when Steam is up (SteamSynchronizer.onBoot); the absent cloud answers that it holds no file
        System.Type synchronizer = typeof(GameController).Assembly.GetType("SteamSynchronizer");
        synchronizer.GetMethod("synchronize").Invoke(null, null);
        // cleanup is private and static, so it needs these binding flags, while synchronize is
        // found as a public method.
        synchronizer.GetMethod("cleanup", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
        AssertNoErrors();
        // the local saves were gathered to offer to the cloud; none is overwritten or backed up from it; the sync time file is made
        Assert.Contains(SavegameManager.Scenarios.getFiles(), f => f.path == scenario && f.contentSource == AbstractGameContent.ContentSource.USER_CREATED);
        Assert.Equal(File.ReadAllBytes(BuiltIn("Scenarios/Empty Park.scenario")), File.ReadAllBytes(scenario));
        // Only the one scenario is in the folder, so no copy or backup came from the cloud.
        Assert.Equal(new[] { scenario }, Directory.GetFiles(GameController.scenariosPath));
        Assert.True(File.Exists(System.IO.Path.Combine(Parkitect, "Saves", ".sync")));
        Assert.False(File.Exists(preview));
    }

    [Fact]
    public void G41_RepeatedErrorsOpenTheErrorWindowUntilHidden()
    {
        Boot();
        for (int i = 0; i < 51; i++)
            Debug.LogError("The same error");
        Frames(2);
        PerformanceIssuesWindow window = Find<PerformanceIssuesWindow>();
        Assert.Contains("The same error", window.GetComponentInChildren<TMP_InputField>().text);
        window.hideErrorSessionToggle.isOn = true;
        Click(window, "Close");
        // This is the same count as before, so the window staying shut comes from the toggle and
        // not from fewer errors.
        for (int i = 0; i < 51; i++)
            Debug.LogError("The same error");
        Frames(2);
        Assert.Empty(Object.FindObjectsOfType<PerformanceIssuesWindow>());
    }

    [Fact]
    public void G42_DevlogOpensFullyCompletedScenariosAndCreditsReturnToTheMap()
    {
        Boot();
        string meadow = Marker("Sunny Meadow").scenarioGUID;
        CampaignProgress.Instance.setScenarioCompleted(meadow, 100, true);
        Click(Find<CampaignUIController>(), "Devlog");
        DevlogWindow devlog = Find<DevlogWindow>();
        DevlogDateEntry[] entries = devlog.GetComponentsInChildren<DevlogDateEntry>();
        // Entries are in window order, and only the first can be opened.
        Assert.Equal(new[] { true, false }, entries.Select(e => e.toggle.interactable));
        entries[0].toggle.isOn = true;
        Assert.Equal("How Sunny Meadow was made.", devlog.GetComponentsInChildren<TextMeshProUGUI>().Single(t => t.name == "Text").text);

        Click(Find<CampaignUIController>(), "Credits");
        RunUntil(() => SceneManager.GetActiveScene().name == Player.Scenes.credits);
        RunUntil(() => SceneManager.GetActiveScene().name == Player.Scenes.campaignMap, 60 * 200);
        AssertNoErrors();
    }
}
