/*
 * End-to-end tests that drive the running game through its UI, its singletons and files on disk,
 * advancing time with Frames, Seconds and RunUntil and ending most facts with AssertNoErrors. The
 * helpers find UI children by hierarchy path and fail with the missing path, open the settings
 * window from the campaign map's splash menu, and switch its tabs. NewGameRun drops the Settings
 * and ModManager singletons so the next access rebuilds them. Only what reached disk survives
 * that, which is how the settings and mod tests check persistence. SystemsTestMod lives in this
 * same assembly; InstallTestMod copies the assembly into the mods folder so the game's mod loading
 * finds it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A mod as a mod's assembly holds it: the test copies its own assembly into the mods folder. While it is on it adds a
// key of its own to the InputManager, in the key group the ModManager makes for it; its settings say whether the key
// may be rebound.
public class SystemsTestMod : IMod, IModSettings
{
    /// <summary>
    /// Public so the tests can look the mapping up in InputManager by this identifier without
    /// holding the mod instance.
    /// </summary>
    public const string KeyIdentifier = "SystemsTestModKey";
    /// <summary>
    /// One instance serves registering, unregistering and the settings toggle. G29 keeps the object
    /// it got from getKeyMapping and sees canRebind change through it.
    /// </summary>
    private readonly KeyMapping keyMapping = new KeyMapping(KeyIdentifier, KeyCode.F12, KeyCode.None);

    /// <summary>
    /// G29 expects this name as the key group's name in InputManager.
    /// </summary>
    public string Name => "Systems Test Mod";
    public string Description => "Adds a key.";
    /// <summary>
    /// G29 checks this both as the mod's identifier and as the key group identifier of its mapping.
    /// </summary>
    public string Identifier => "SystemsTestMod";
    /// <summary>
    /// Enabling registers the mapping, so getKeyMapping finds it while the mod is on.
    /// </summary>
    public void onEnabled() => InputManager.Instance.registerKeyMapping(keyMapping);
    /// <summary>
    /// Disabling removes it again; G29 checks getKeyMapping returns null after "disable all mods".
    /// </summary>
    public void onDisabled() => InputManager.Instance.unregisterKeyMapping(keyMapping);
    public void onSettingsOpened() { }
    /// <summary>
    /// GUILayout.Toggle is immediate mode: it returns the flipped value on the draw in which it was
    /// clicked. The label is the text PlayerLoopHost.ClickGUI looks for.
    /// </summary>
    public void onDrawSettingsUI() => keyMapping.canRebind = GUILayout.Toggle(keyMapping.canRebind, "Key can be rebound");
    public void onSettingsClosed() { }
}

// G27 Steam Workshop, G29 mods, G30 weather and light, G31 tutorial, G32 game audio, G34 settings and keys,
// G35 notifications, G36 visualizers, G39 debug windows, G40 video recording and screenshots
public class SystemsTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so the game's base folder is created before each
    /// test writes files into it.
    /// </summary>
    public SystemsTests()
    {
        Directory.CreateDirectory(FilePaths.getFolderPath(""));
    }

    // what a fresh start of the game program has: settings and mods read again from disk
    private static void NewGameRun()
    {
        // GetField returns null if the private static field is renamed, and SetValue then throws,
        // failing the test at once. With the field null, the next Settings.Instance builds a fresh
        // object, so any value not saved before this call is lost.
        typeof(Settings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Same for the mod manager; callers then run loadMods or load a scene so the mods are read
        // again.
        typeof(ModManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Transform.Find takes slash-separated paths such as "Tabs/Controls" and returns null when a
    /// step is missing. The assertion turns that into a failure naming the path and parent instead
    /// of a later NullReferenceException.
    /// </summary>
    private static Transform Child(Component parent, string path)
    {
        Transform child = parent.transform.Find(path);
        Assert.True(child != null, "no " + path + " in " + parent.name);
        return child;
    }

    /// <summary>
    /// GetComponent returns null when the child lacks the component; only the child's existence is
    /// asserted.
    /// </summary>
    private static T Child<T>(Component parent, string path) where T : Component => Child(parent, path).GetComponent<T>();

    /// <summary>
    /// Reads the text of a TextMeshPro label at the given path.
    /// </summary>
    private static string Text(Component parent, string path) => Child<TextMeshProUGUI>(parent, path).text;

    /// <summary>
    /// Five frames let the loaded scene start before the splash menu is used, and two more let the
    /// window appear. FindObjectOfType returns null if it did not, which G34 asserts against.
    /// </summary>
    private static SettingsWindow OpenSettingsFromSplashMenu()
    {
        SceneManager.LoadScene(Player.Scenes.campaignMap);
        Frames(5);
        CampaignMapController.Instance.splashMenu.clickSettings();
        Frames(2);
        return Object.FindObjectOfType<SettingsWindow>();
    }

    /// <summary>
    /// Tabs are toggles, and setting isOn fires their change handler. One frame lets the panel
    /// switch, after which G34 sees the previous panel inactive.
    /// </summary>
    private static void ShowTab(SettingsWindow window, string tab)
    {
        Child<Toggle>(window, "Tabs/" + tab).isOn = true;
        Frames(1);
    }

    /// <summary>
    /// Single throws if no entry, or more than one, carries that key name, so a duplicated label
    /// fails the lookup.
    /// </summary>
    private static KeyRebindEntry KeyEntry(ControlSettingsTab tab, string keyName) =>
        tab.GetComponentsInChildren<KeyRebindEntry>().Single(entry => Text(entry, "keyName") == keyName);

    [Fact]
    public void G34_SettingsWindowChangesSettingsRebindsKeysAndSavesThemForTheNextRun()
    {
        // an earlier session bound "hide scenery" to J, the default key of "hide paths"
        File.WriteAllText(Settings.settingsFilePath, "{\"version\":1,\"keyMappings\":{\"HotkeyToggleScenery\":\"J\"}}");
        // The file read on opening holds only a version and the one key binding; every other
        // setting keeps its default.
        SettingsWindow window = OpenSettingsFromSplashMenu();
        Assert.NotNull(window);

        Transform gameTab = Child(window, "Game");
        // The slider writes through at once. The mixer stores decibels, so 0.5 is compared after
        // Utility.percentToDb.
        Child<Slider>(gameTab, "backgroundMusicSlider").value = 0.5f;
        // The toggle updates Settings at once, before any save, which the next assertion checks.
        Child<Toggle>(gameTab, "showTutorialToggle").isOn = false;
        float musicDb;
        Assert.True(SoundAssetManager.Instance.masterMixer.GetFloat("BackgroundMusicVolume", out musicDb));
        Assert.Equal(Utility.percentToDb(0.5f), musicDb);
        Assert.False(Settings.Instance.tutorialEnabled);

        ShowTab(window, "Controls");
        // Tab panels are exclusive: showing Controls deactivates the Game panel.
        Assert.False(gameTab.gameObject.activeSelf);
        ControlSettingsTab controls = window.GetComponentInChildren<ControlSettingsTab>();
        KeyRebindEntry scenery = KeyEntry(controls, "Hide scenery");
        KeyRebindEntry paths = KeyEntry(controls, "Hide paths");
        Assert.Equal("J", Text(scenery, "rebindButton/Label"));
        // The reset button is fully opaque because J differs from this action's default key.
        Assert.Equal(1f, Child<CanvasGroup>(scenery, "resetButton").alpha);

        // the key the hotkeys the game registers react to, as InputManager asks the input for it
        KeyMapping sceneryKey = InputManager.Instance.getKeyMapping("HotkeyToggleScenery");
        KeyMapping pathsKey = InputManager.Instance.getKeyMapping("HotkeyTogglePaths");
        // A Hotkey built from the mapping reports the same identifier, so the hotkey reads J from
        // the loaded file.
        Assert.Equal(KeyCode.J, Settings.Instance.getKeyMapping(new Hotkey(sceneryKey).keyMapping.keyIdentifier));

        // resetting "hide paths" to J takes J away from "hide scenery"
        Child<Button>(paths, "resetButton").onClick.Invoke();
        // Reset gives paths its default J; since one key may serve only one action, scenery drops
        // to None and its label says so.
        Assert.Equal(KeyCode.J, Settings.Instance.getKeyMapping(pathsKey.keyIdentifier));
        Assert.Equal(KeyCode.None, Settings.Instance.getKeyMapping(sceneryKey.keyIdentifier));
        Assert.Equal("None", Text(scenery, "rebindButton/Label"));

        // a rebind listens for the next key pressed
        Child<Button>(scenery, "rebindButton").onClick.Invoke();
        // The button's label becomes the listening prompt until a key arrives.
        Assert.StartsWith("Press key", Text(scenery, "rebindButton/Label"));
        // a mouse button is refused, and the menu's tooltip shows why
        Click(1);
        // The refusal is shown in the tooltip, and the entry keeps listening for a valid key.
        Assert.True(UITooltipController.Instance.gameObject.activeInHierarchy);
        Assert.Equal("This key is reserved and can not be used for anything else.", UITooltipController.Instance.GetComponentInChildren<TextMeshProUGUI>().text);
        // K is stored immediately and shown by name on the button.
        PressKey(KeyCode.K);
        Assert.Equal(KeyCode.K, Settings.Instance.getKeyMapping(sceneryKey.keyIdentifier));
        Assert.Equal("K", Text(scenery, "rebindButton/Label"));
        Child<Button>(scenery, "resetButton").onClick.Invoke();
        // Reset returns scenery to H, which is therefore its default.
        Assert.Equal(KeyCode.H, Settings.Instance.getKeyMapping(sceneryKey.keyIdentifier));
        // Clearing leaves paths with None; the restart below checks this was saved.
        Child<Button>(paths, "clearButton").onClick.Invoke();
        ShowTab(window, "Graphics");
        Child<Toggle>(window, "Graphics/rainEffectToggle").isOn = false;

        // Closing the window is what writes the settings file. Thirty frames let it finish and be
        // destroyed.
        Child<Button>(window, "Close").onClick.Invoke();
        Frames(30);
        // Unity's overloaded == reports a destroyed object as null, while Assert.Null checks the
        // plain reference and would still see the object.
        Assert.True(window == null);

        // Each value below comes back from the file written on close, covering the slider, both
        // toggles, the rebind and the clear.
        NewGameRun();
        Assert.Equal(0.5f, Settings.Instance.audioBackgroundMusicVolume);
        Assert.False(Settings.Instance.tutorialEnabled || Settings.Instance.graphicsRainEffect);
        Assert.Equal(KeyCode.H, Settings.Instance.getKeyMapping("HotkeyToggleScenery"));
        Assert.Equal(KeyCode.None, Settings.Instance.getKeyMapping("HotkeyTogglePaths"));
        AssertNoErrors();
    }

    private static ModManager.ModEntry InstallTestMod()
    {
        // Each mod gets its own subfolder of the mods path.
        string folder = System.IO.Path.Combine(ModManager.modsPath, "SystemsTestMod");
        Directory.CreateDirectory(folder);
        // Assembly.Location is this test assembly's file; copied in whole, it carries
        // SystemsTestMod for the mod loader to find.
        File.Copy(typeof(SystemsTestMod).Assembly.Location, System.IO.Path.Combine(folder, "SystemsTestMod.dll"));
        SceneManager.LoadScene(Player.Scenes.campaignMap);
        // Reloading the campaign map gives the boot path that loads mods three frames to run.
        // Single fails unless exactly one mod was found.
        Frames(3);
        return ModManager.Instance.getModEntries().Single();
    }

    [Fact]
    public void G29_ModInTheModsFolderIsLoadedAtBootAndTurnedOnAndOff()
    {
        ModManager.ModEntry entry = InstallTestMod();
        Assert.Equal("SystemsTestMod", entry.mod.Identifier);
        // A newly found mod is enabled, so its onEnabled has already registered the key.
        Assert.True(entry.isEnabled);
        KeyMapping modKey = InputManager.Instance.getKeyMapping(SystemsTestMod.KeyIdentifier);
        Assert.Equal("SystemsTestMod", modKey.keyGroupIdentifier);
        Assert.Contains(InputManager.Instance.getKeyGroups(), group => group.keyGroupName == "Systems Test Mod");

        // "disable all mods" in the mods tab of the settings
        CampaignMapController.Instance.splashMenu.clickSettings();
        Frames(2);
        SettingsWindow window = Object.FindObjectOfType<SettingsWindow>();
        ShowTab(window, "Mods");
        Toggle disableAll = Child<Toggle>(window, "Mods/disableAllMods");
        // The change handler disables every mod at once; onDisabled unregisters the key.
        disableAll.isOn = true;
        Assert.False(entry.isEnabled);
        Assert.Null(InputManager.Instance.getKeyMapping(SystemsTestMod.KeyIdentifier));
        // Unchecking re-enables the mod, because its own active choice was never changed.
        disableAll.isOn = false;
        Assert.True(entry.isEnabled);

        // the mod's settings button opens the settings the mod draws, where the player clicks its toggle
        PlayerLoopHost.ClickGUI("Settings");
        Frames(1);
        Assert.True(Child(window, "Mods/openedSettingsPanel").gameObject.activeSelf);
        // The toggle drawn by onDrawSettingsUI flips canRebind on the same mapping object the test
        // holds.
        PlayerLoopHost.ClickGUI("Key can be rebound");
        Frames(1);
        Assert.False(modKey.canRebind);

        // the player turns the mod off with its toggle (it has no label): it stays off in the next run of the game
        PlayerLoopHost.ClickGUI(string.Empty);
        Frames(1);
        Assert.False(entry.isEnabled);
        NewGameRun();
        // No scene loads here, so the mods are read again by calling loadMods directly.
        ModManager.Instance.loadMods();
        ModManager.ModEntry reloaded = ModManager.Instance.getModEntries().Single();
        // isActive is the player's saved choice for this mod; isEnabled says whether it runs. Both
        // are off after a reload.
        Assert.False(reloaded.isActive());
        Assert.False(reloaded.isEnabled);
        // Switching the choice back on starts the mod right away.
        reloaded.setActive(true);
        Assert.True(reloaded.isEnabled);
        AssertNoErrors();
    }

    [Fact]
    public void G29_AllModsDisabledInTheSettingsKeepsModsOffAtBoot()
    {
        // Saving first lets the flag survive NewGameRun.
        Settings.Instance.disableAllMods = true;
        Settings.Instance.save();
        NewGameRun();
        ModManager.ModEntry entry = InstallTestMod();
        // The mod's own choice stays on while disable-all keeps it from running, so isActive and
        // isEnabled differ.
        Assert.True(entry.isActive());
        Assert.False(entry.isEnabled);
    }

    /// <summary>
    /// Shared start for the facts below: a park in normal mode.
    /// </summary>
    private void StartNormalPark() => StartPark(mode: GameController.GameMode.NORMAL);

    [Fact]
    public void G32_GameAudioPlaysThroughCaldavoAndFollowsZoomAndPause()
    {
        StartNormalPark();
        SoundAssetManager sound = SoundAssetManager.Instance;
        Assert.True(sound.backgroundMusic.isPlaying());
        // Single fails unless exactly one playing source routes to the background music group's
        // Unity bus.
        AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(source => source.isPlaying && source.outputAudioMixerGroup == sound.backgroundMusicMixerGroup.UnityBus);
        Assert.True(music.loop);
        Seconds(5f);
        // Five seconds later it still plays, as a looping source should.
        Assert.True(music.isPlaying);

        // a ride at (60, 60) placed as its builder places it, playing its music while tested: heard flat and aloud with
        // the camera over it, whose listener hears it
        Carousel ride = Object.Instantiate(AssetManager.Instance.getPrefab<Carousel>(Prefabs.Carousel));
        // Park.defaultLandHeight sets the ride on the ground at (60, 60).
        ride.transform.position = new Vector3(60f, Park.defaultLandHeight, 60f);
        ride.Initialize();
        // The first song of the ride jukebox, referenced by name.
        ride.setRideMusic(sound.rideJukebox.getSong(0).getReferenceName());
        ride.setState(Attraction.State.TESTING);
        CameraController camera = GameController.Instance.cameraController;
        camera.setZoomPercentage(0f, true);
        camera.focusOn(ride.transform.position);
        Seconds(1f);
        // Exactly one playing source may carry the waltz clip.
        AudioSource rideMusic = Object.FindObjectsOfType<AudioSource>().Single(source => source.isPlaying && source.clip.name == "Carousel Waltz");
        // A spatialBlend of 0 means Unity plays the source fully 2D, without positional panning.
        Assert.Equal(0f, rideMusic.spatialBlend);
        Assert.InRange(rideMusic.volume, 0.2f, 1f);
        // Caldavo.MListener follows the camera's AudioListener position.
        Assert.Equal(camera.GetComponentInChildren<AudioListener>().transform.position, Caldavo.MListener.Position);

        // zoomed far out, world sounds get quiet and voices silent
        GameController.Instance.cameraController.setZoomPercentage(1f, true);
        Frames(2);
        // At full zoom the world effects group sits at 0.25 and voices at 0, compared to three
        // decimal places.
        Assert.Equal(0.25f, sound.worldSoundEffectsMixerGroup.RuntimeVolume, 3);
        Assert.Equal(0f, sound.voicesMixerGroup.RuntimeVolume, 3);
        GameController.Instance.cameraController.setZoomPercentage(0f, true);
        Frames(2);
        // Zooming back in restores full volume within two frames.
        Assert.Equal(1f, sound.worldSoundEffectsMixerGroup.RuntimeVolume, 3);

        // pausing brings the music forward over five seconds: the park sounds as if zoomed far out
        GameController.Instance.setGameSpeed(0f, true);
        Assert.True(sound.uiSpeedPause.isPlaying());
        // Six seconds covers the five-second fade. The park groups then sit at their far-zoom
        // levels and ride music is silent.
        Seconds(6f);
        Assert.False(sound.uiSpeedPause.isPlaying());
        Assert.Equal(0.25f, sound.worldSoundEffectsMixerGroup.RuntimeVolume, 3);
        Assert.Equal(0f, sound.rideMusicMixerGroup.RuntimeVolume, 3);
        GameController.Instance.setGameSpeed(1f);
        // After resuming, another six seconds brings ride music back to 1.
        Seconds(6f);
        Assert.Equal(1f, sound.rideMusicMixerGroup.RuntimeVolume, 3);
        AssertNoErrors();
    }

    [Fact]
    public void G32_ANewParkFromTheMenuHearsFromItsCameraAndPlaysItsMusicOnce()
    {
        SceneManager.LoadScene(Player.Scenes.campaignMap);
        Frames(5);
        // Passing true to GetComponentsInChildren includes inactive buttons, so "New Park" is
        // found even while its panel is still hidden.
        foreach (string button in new[] { "Play", "New Park" })
        {
            CampaignMapController.Instance.splashMenu.GetComponentsInChildren<Button>(true).Single(b => b.name == button).onClick.Invoke();
            Frames(2);
        }
        Object.FindObjectOfType<NewGameWindow>().GetComponentsInChildren<Button>(true).Single(b => b.name == "Start").onClick.Invoke();
        // RunUntil waits until a GameController exists and has finished loading.
        RunUntil(() => GameController.Instance != null && !GameController.Instance.isLoadingGame);

        // the splash menu stops its music with a fade of ten seconds as it goes; the park's music plays in one voice
        SoundAssetManager sound = SoundAssetManager.Instance;
        // Names are sorted so the comparison does not depend on the order Unity returns the
        // sources in.
        string[] MusicClips() => Object.FindObjectsOfType<AudioSource>().Where(source => source.isPlaying && source.outputAudioMixerGroup == sound.backgroundMusicMixerGroup.UnityBus).Select(source => source.clip.name).OrderBy(name => name).ToArray();
        // Just after loading, the splash and park music still overlap while the splash track
        // fades.
        Assert.Equal(new[] { "backgroundMusic", "backgroundMusicSplashScreen" }, MusicClips());
        Assert.Equal(Camera.main.GetComponentInChildren<AudioListener>().transform.position, Caldavo.MListener.Position); // the listener went with the menu's camera
        Seconds(10f);
        // Ten seconds on, only the park's own track is left.
        Assert.Equal(new[] { "backgroundMusic" }, MusicClips());
        AssertNoErrors();
    }

    [Fact]
    public void G30_WeatherBringsRainStormLightningAndTheLightFollowsWeatherAndNight()
    {
        StartNormalPark();
        SoundAssetManager sound = SoundAssetManager.Instance;
        WeatherController weather = Park.weatherController;
        Assert.IsType<WeatherController.Sunny>(weather.Weather);
        Assert.True(sound.ambientSun.isPlaying());
        LightMoodController mood = Object.FindObjectOfType<LightMoodController>();
        // The sunny intensity is kept as the baseline the lightning dimming is measured against.
        float sunIntensity = mood.keyLight.intensity;

        // A nullable flag tells "never raised" (null) apart from "raised with false".
        bool? raining = null;
        EventManager.Instance.OnRainingChanged += isRaining => raining = isRaining;
        // The event fires during the toggle itself, since the assertions follow without waiting a
        // frame.
        weather.debugToggleStorm();
        Assert.True(weather.IsStorming);
        Assert.True(raining);
        Assert.True(sound.ambientRain.isPlaying());
        Assert.False(sound.ambientSun.isPlaying());
        RainController rain = Object.FindObjectOfType<RainController>();
        Assert.Equal(RainController.RAIN_SPEED.STORM, rain.rainFallSpeed);
        // The particle system exists one frame after the storm starts.
        Frames(1);
        Assert.NotNull(rain.GetComponentInChildren<ParticleSystem>());

        // The wait is bounded at 60 * 16, so a storm that brings no strike in time fails the test.
        RunUntil(() => Object.FindObjectOfType<LightningImpact>() != null, 60 * 16);
        // Dimming is checked as a ratio: with a sunny intensity of 1.0 the key light must be under
        // 0.6.
        Assert.True(sound.lightning.isPlaying() && mood.keyLight.intensity < sunIntensity * 0.6f);

        // Switching the rain effect off removes the particles while the rain controller itself
        // stays.
        Settings.Instance.changeRainEffect(false);
        Frames(1);
        Assert.Null(rain.GetComponentInChildren<ParticleSystem>());

        weather.debugToggleStorm();
        Assert.IsType<WeatherController.Sunny>(weather.Weather);
        Assert.False(raining);
        Frames(1);
        // One frame after the storm ends, the rain controller is destroyed, as Unity's == shows.
        Assert.True(rain == null);
        Assert.True(sound.ambientSun.isPlaying());

        weather.IsNight = true;
        // Ten seconds let the lighting blend into night; the key light must end within 0.05 of its
        // night intensity.
        Seconds(10f);
        Assert.True(Park.lightsShouldBeOn());
        Assert.True(Mathf.Abs(mood.keyLight.intensity - mood.keyLightIntensityNight) < 0.05f);
        Assert.True(Shader.GetGlobalFloat("_NightMode") > 0.9f);
        AssertNoErrors();
    }

    [Fact]
    public void G35_NotificationsPeekStayInTheBarAndSystemNotificationsQueue()
    {
        StartNormalPark();
        NotificationBar bar = NotificationBar.Instance;
        Transform recent = Child(bar, "recentContent");
        bool peeked = false;
        var brokenRide = new Notification("Ride broke down", "The carousel needs a mechanic", Notification.Type.BROKEN_RIDE, new Vector3(20f, 1f, 20f));
        brokenRide.OnPeek += () => peeked = true;
        // New entries go to the top of the recent list, so the entry is child 0.
        NotificationBarEntry entry = bar.addNotification(brokenRide);
        Assert.Same(recent.GetChild(0), entry.transform);
        Frames(2);
        NotificationPeekEntry peek = bar.GetComponentInChildren<NotificationPeekEntry>();
        // Two frames after adding, the peek is visible and OnPeek has run.
        Assert.True(peek.isVisible && peeked);
        Assert.Equal("Ride broke down", Text(peek, "headerText"));
        // The peek's background takes the colour of the notification type's style; the red channel
        // is compared.
        Assert.Equal(bar.getNotificationStyle(Notification.Type.BROKEN_RIDE).backgroundColor.r, Child<Image>(peek, "background").color.r);
        Assert.True(bar.getNotificationStyle(Notification.Type.BROKEN_RIDE).sound.isPlaying());
        RunUntil(() => !peek.isVisible, 60 * 10);

        float progress = 0.25f;
        // The lambda reads progress each time it is called, so the slider shows 0.25.
        var research = new Notification("Researching", Notification.Type.RESEARCH) { getCompletionPercent = () => progress };
        NotificationBarEntry ongoing = bar.addOngoingNotification(research, true);
        Frames(1);
        Assert.Equal(0.25f, Child<Slider>(ongoing, "completionSlider").normalizedValue, 3);
        // This ongoing notification raises the alert counter to 1; cancelling it hides the
        // counter.
        Assert.Equal("1", Text(bar.transform.parent, "Toggle/alertCounter/Count"));
        ongoing.cancel();
        Frames(1);
        Assert.False(Child(bar.transform.parent, "Toggle/alertCounter").gameObject.activeSelf);

        int entries = recent.childCount;
        bar.global.notify("guests-hungry", new Notification("Guests are hungry"));
        bar.global.notify("guests-hungry", new Notification("Guests are hungry"));
        // Two notifications sent with the same key add only one entry.
        Assert.Equal(entries + 1, recent.childCount);

        // worker threads read the frame's time, which the game hands over each frame
        float workerTime = -1f;
        // Join waits for the thread, so workerTime is set when it is compared with this frame's
        // Time.time.
        var worker = new System.Threading.Thread(() => workerTime = ThreadTime.time);
        worker.Start();
        worker.Join();
        Assert.Equal(Time.time, workerTime);

        // system notifications are shown below each other while they fit, the rest wait until the first ones fade out
        SystemNotificationManager system = SystemNotificationManager.Instance;
        for (int i = 0; i < 4; i++)
            system.spawnNotification("Mod loaded " + i, "ok");
        Frames(5);
        // Four are spawned and three fit; the fourth waits.
        Assert.Equal(3, system.transform.childCount);
        // Waits until the first three fade out, leaving the fourth alone.
        RunUntil(() => system.transform.childCount == 1 && Text(system.transform.GetChild(0), "headerText") == "Mod loaded 3", 60 * 15);
        AssertNoErrors();
    }

    private static string Name(ContentManagerItemEntry entry) => Text(entry, "nameText");

    [Fact]
    public void G27_ContentManagerListsDeletesAndSharesContentAndTheWorkshopEndsAtTheAbsentSteam()
    {
        StartNormalPark();
        // Path and file name are joined by plain concatenation, so savegamesPath must end with a
        // separator.
        string myPark = GameController.savegamesPath + "My Park.park";
        string otherPark = GameController.savegamesPath + "Other Park.park";
        GameController.Instance.saveGame(myPark, true);
        GameController.Instance.saveGame(otherPark, true);

        // the options menu's content manager, parks tab
        ContentManagerWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(UIAssetManager.Instance.contentManagerWindowGO);
        Child<Button>(window, "Tabs/Parks").onClick.Invoke();
        ContentManagerItemEntry[] entries = window.GetComponentsInChildren<ContentManagerItemEntry>();
        // Entries list the park names without the file extension, in this order.
        Assert.Equal(new[] { "My Park", "Other Park" }, entries.Select(Name));
        // Steam is not running: no content provider, nothing to share to
        Assert.Equal(0, ContentProviderManager.Instance.getContentProvidersCount());
        Assert.False(Child(entries[0], "shareButton").gameObject.activeSelf);

        // Deleting asks for confirmation; Confirm removes the file and hides the entry while the
        // test still holds it.
        Child<Button>(entries[0], "deleteButton").onClick.Invoke();
        Frames(1);
        Child<Button>(Object.FindObjectOfType<ConfirmationBubble>(), "Confirm").onClick.Invoke();
        Assert.False(File.Exists(myPark));
        Assert.False(entries[0].gameObject.activeSelf);

        // with the workshop provider registered, as the manager does when Steam runs, a park can be shared
        var workshop = new SteamWorkshopContentProvider();
        ContentProviderManager.Instance.registerContentProvider(workshop);
        // Clicking the tab again rebuilds the list, which now holds only the other park, and shows
        // its share button.
        Child<Button>(window, "Tabs/Parks").onClick.Invoke();
        ContentManagerItemEntry other = window.GetComponentsInChildren<ContentManagerItemEntry>().Single();
        Assert.True(Child(other, "shareButton").gameObject.activeSelf);
        Child<Button>(other, "shareButton").onClick.Invoke();
        ShareItemWindow share = Object.FindObjectOfType<ShareItemWindow>();
        Assert.Equal("Share", Text(share, "uploadButtonText"));
        // The provider dropdown has exactly one option, the registered workshop.
        Assert.Equal("Steam Workshop", Child<TMP_Dropdown>(share, "providerSelectionDropdown").options.Single().text);
        Button upload = Child<Button>(share, "uploadButton");
        upload.onClick.Invoke();
        Frames(1);
        Assert.Contains(Object.FindObjectsOfType<MessageBubble>(), bubble => Text(bubble, "messageText") == "Failed accessing Steam API.");
        // Without the Steam API the upload fails with a message bubble and leaves the upload
        // button interactable.
        Assert.True(upload.interactable);

        // what the workshop installed is external content: deleting it unsubscribes, which needs Steam
        string itemFolder = System.IO.Path.Combine(Root, "workshop", "1234");
        Directory.CreateDirectory(itemFolder);
        string downloaded = System.IO.Path.Combine(itemFolder, "Downloaded Park.park");
        File.Copy(otherPark, downloaded);
        // The notification names the park from its saved data, "Other Park", not from the copied
        // file's name.
        AbstractGameContent installed = ContentProviderManager.Instance.addGameContent(workshop, downloaded, true);
        Assert.Contains(workshop, installed.getContentProviders());
        Assert.Equal("Updated park: Other Park", Text(Child(NotificationBar.Instance, "recentContent").GetChild(0), "additionalText"));
        string deleteResult = null;
        // The callback's success flag and message are joined into one string, so one assertion
        // checks both.
        installed.delete((successful, message) => deleteResult = successful + " " + message);
        Assert.Equal("False Failed accessing Steam API.", deleteResult);
        // The failed unsubscribe leaves the downloaded file in place.
        Assert.True(File.Exists(downloaded));

        // browsing the workshop asks Steam: no answer comes
        bool answered = false;
        SteamWorkshopUserGeneratedContentBrowser.Instance.query(results => answered = true, "Park");
        Frames(2);
        // Two frames pass with no callback from the query.
        Assert.False(answered);
        AssertNoErrors();
    }

    [Fact]
    public void G31_TutorialScenarioLeadsThePlayerThroughTheTutorialSteps()
    {
        // the campaign's scenario with the tutorial's guid, started as its marker starts it
        Player.EditorAssets.setUp();
        // The campaign cache is refreshed before its files are searched. Single requires exactly
        // one scenario with the tutorial's guid.
        SavegameManager.Campaign.updateCache();
        string tutorial = SavegameManager.Campaign.getFiles().Single(file => file.savegameHeader.scenario.guid == AssetManager.Instance.tutorialGUID).path;
        // NO_OVERRIDE starts the scenario in its own mode.
        StartPark(tutorial, GameController.GameMode.NO_OVERRIDE);
        TutorialWindow window = Object.FindObjectOfType<TutorialWindow>();
        Assert.NotNull(window);
        TextMeshProUGUI text = Child<TextMeshProUGUI>(window, "descriptionText");
        Button next = Child<Button>(window, "nextButton");
        Assert.StartsWith("Welcome to Parkitect!", text.text);
        next.onClick.Invoke();
        Assert.StartsWith("Move the camera", text.text);
        next.onClick.Invoke();
        // This step ignores Next until the camera has moved, so the text stays the same.
        Assert.StartsWith("Move the camera", text.text);

        CameraController camera = GameController.Instance.cameraController;
        camera.panTo(new Vector3(15f, 1f, 15f));
        Seconds(1f);
        // Panning to two far points, a second each, completes the move step.
        camera.panTo(new Vector3(85f, 1f, 85f));
        Seconds(1f);
        next.onClick.Invoke();
        Assert.StartsWith("Rotate the camera", text.text);
        camera.rotateTo(Camera.main.transform.eulerAngles.y + 120f);
        Seconds(1f);
        next.onClick.Invoke();
        Assert.StartsWith("Zoom", text.text);
        // Zooms to whichever end the camera is furthest from, so the zoom always changes.
        camera.setZoomPercentage(camera.getZoomPercentage() > 0.5f ? 0f : 1f, true);
        Frames(2);
        next.onClick.Invoke();
        Assert.StartsWith("Guests need paths", text.text);
        // This step hides Next; only building advances it, and building is limited to the one tile
        // at (64, 96).
        Assert.False(next.gameObject.activeSelf);
        Assert.Equal(new[] { LandPatch.getLandPatchID(64, 96) }, Park.limitedBuildPositionsTileIDs);
        Assert.False(Park.isValidBuildPosition(new Vector3(10.5f, 1f, 10.5f)));

        // the player does what each step asks, with the menu buttons and the mouse; a step that names a menu button
        // highlights it
        void menu(string button, bool on = true) { GameObject.Find(button).GetComponent<Toggle>().isOn = on; Frames(2); }
        // After each step appears, an active "Highlight(Clone)" count of 1 or 0 catches a
        // highlight that is missing or left over.
        void shows(string description, bool highlight = false)
        {
            RunUntil(() => text.text.StartsWith(description));
            Frames(1);
            AssertNoErrors();
            Assert.Equal(highlight ? 1 : 0, Object.FindObjectsOfType<RectTransform>().Count(r => r.name == "Highlight(Clone)" && r.gameObject.activeInHierarchy));
        }
        shows("Guests need paths", true);
        menu("Paths");
        // Five path tiles along x 64.5 at tile centres, z 96 to 100, starting on the allowed tile.
        for (int z = 96; z <= 100; z++)
            ClickAt(new Vector3(64.5f, 3f, z + 0.5f));
        shows("Open the attractions window", true);
        menu("Paths", false);
        menu("Attractions");
        Object.FindObjectsOfType<AttractionBuilderEntry>().Single(e => e.item.name == "Carousel").button.onClick.Invoke();
        MouseTo(new Vector3(62.3f, 3f, 94.3f)); // its ghost eases over to the middle of the marked area
        // Waits up to 300 in real time for the ghost to settle within 0.1 of (62, 3.2, 94) before
        // clicking.
        RunUntil(() => Object.FindObjectsOfType<Carousel>().Any(r => Vector3.Distance(r.transform.position, new Vector3(62f, 3.2f, 94f)) < 0.1f), 300, realTime: true);
        Click();
        shows("Guests wait for a ride in its queue");
        PressKey(KeyCode.Escape); // its entrance later
        // The built ride's info window is closed so the path menu can be used.
        Object.FindObjectOfType<AttractionInfoWindow>().windowFrame.close();
        menu("Attractions", false);
        menu("Paths");
        // The path builder's Queue toggle switches to building queue tiles, three at z 96.5.
        Object.FindObjectOfType<PathBuilder>().GetComponentsInChildren<Toggle>().First(t => t.name == "Queue").isOn = true;
        for (int x = 65; x <= 67; x++)
            ClickAt(new Vector3(x + 0.5f, 3f, 96.5f));
        shows("Scenery makes guests happy", true);
        menu("Paths", false);
        menu("Scenery");
        Object.FindObjectsOfType<DecoBuilderEntry>().Single(e => e.item.name == "TreeMaple").button.onClick.Invoke();
        ClickAt(new Vector3(60.5f, 3f, 80.5f));
        shows("Hold Shift");
        // with Shift held the tree's height follows the mouse up onto the cube
        MouseTo(new Vector3(66.5f, 3f, 84.5f));
        PlayerLoopHost.PressKey(KeyCode.LeftShift);
        Frames(1);
        // Lifting the mouse to 4.1 raises the tree while Shift is held, before the click places
        // it.
        MouseTo(new Vector3(66.5f, 4.1f, 84.5f));
        Click();
        PlayerLoopHost.ReleaseKey(KeyCode.LeftShift);
        shows("Remove a scenery object", true);
        menu("Scenery", false);
        menu("BulldozerButton");
        // Clicks the first tree, placed at (60.5, 80.5), and confirms its removal.
        ClickAt(new Vector3(60.5f, 4f, 80.5f));
        Object.FindObjectOfType<ConfirmationBubble>().GetComponentsInChildren<Button>().First(b => b.name == "Confirm").onClick.Invoke();
        shows("Trees grow");
        // These steps only explain, so Next advances each one.
        foreach (string description in new[] { "Fences", "The terrain tools" })
        {
            next.onClick.Invoke();
            shows(description);
        }
        next.onClick.Invoke();
        shows("Guests drop trash", true);
        menu("StaffButton");
        // Picks Janitors, then Hire, a frame apart so the hire button is ready.
        Object.FindObjectsOfType<Button>().First(b => b.name == "Janitors").onClick.Invoke();
        Frames(1);
        Object.FindObjectsOfType<Button>().First(b => b.name == "Hire").onClick.Invoke();
        Frames(1);
        PressKey(KeyCode.Escape); // set down where he came in
        shows("Shops need supplies", true);
        menu("StaffButton", false);
        // the depot needs the scenario's deliveries building
        menu("Utility Buildings");
        Object.FindObjectsOfType<UtilityBuildingBuilderEntry>().Single(e => e.item.name == "Depot").button.onClick.Invoke();
        // The depot is placed where the scenario lets it be built.
        ClickAt(new Vector3(63f, 3f, 98.5f));
        shows("Open the visualizers", true);
        PressKey(KeyCode.Escape); // its transport system later
        menu("Utility Buildings", false);
        Object.FindObjectOfType<VisualizersButton>().GetComponent<Button>().onClick.Invoke();
        Frames(1);
        ParkVisualizersWindow visualizers = Object.FindObjectOfType<ParkVisualizersWindow>();
        // Value 1 is the people visualization G36 shows to be happiness.
        Child<TMP_Dropdown>(visualizers, "peopleVisualizationDropdown").value = 1;
        shows("Now for a roller coaster!");
        visualizers.windowFrame.close();
        // the station clicked opens its ride's window, whose edit button opens the track builder
        ClickAt(new Vector3(56.5f, 3f, 88.5f));
        // true includes the inactive edit button in the search.
        Object.FindObjectOfType<AttractionInfoWindow>().GetComponentsInChildren<Button>(true).First(b => b.name == "Edit Ride").onClick.Invoke();
        shows("Build a straight piece");
        TrackBuilder trackBuilder = Object.FindObjectOfType<TrackBuilder>();
        foreach (int angle in new[] { 0, -90 })
        {
            // the builder's toggle selected, then clicked again to build
            Toggle curve = trackBuilder.curveButtons.Single(c => c.angle == angle).toggle;
            // Starting at 1 when the toggle is already on means it always ends with the building
            // click: off takes two clicks, on takes one.
            for (int i = curve.isOn ? 1 : 0; i < 2; i++)
                UnityEngine.EventSystems.ExecuteEvents.Execute(curve.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            // Angle 0 is the straight piece, -90 the left turn that finishes the track.
            shows(angle == 0 ? "Turn the track to the left" : "That's it!");
        }
        next.onClick.Invoke();
        Frames(30);
        Assert.True(window == null);
        // Finishing closes the window and lifts the build limits.
        Assert.Empty(Park.limitedBuildPositionsTileIDs);

        // with the tutorial turned off in the settings it does not start
        Settings.Instance.changeTutorialEnabled(false);
        StartPark(tutorial, GameController.GameMode.NO_OVERRIDE);
        Assert.Null(Object.FindObjectOfType<TutorialWindow>());
        AssertNoErrors();
    }

    [Fact]
    public void G36_VisualizersWindowShowsParkAndGuestStatsWithALegend()
    {
        StartNormalPark();
        Object.FindObjectOfType<VisualizersButton>().GetComponent<Button>().onClick.Invoke();
        Frames(1);
        ParkVisualizersWindow window = Object.FindObjectOfType<ParkVisualizersWindow>();
        StatsViewImageEffect statsView = Camera.main.GetComponent<StatsViewImageEffect>();

        Child<Toggle>(window, "Park Visualizers/Trash").isOn = true;
        Frames(2);
        Assert.NotNull(Object.FindObjectOfType<TrashStatVisualizer>());
        // The trash toggle creates its visualizer and enables the camera's stats image effect.
        Assert.True(statsView.enabled);
        Legend legend = Object.FindObjectOfType<Legend>();
        // The legend lists the trash scale from Dirty to Clean.
        Assert.Equal(new[] { "Dirty", "Clean" }, legend.GetComponentsInChildren<LegendEntry>().Select(entry => Text(entry, "descriptionText")));

        Child<Toggle>(window, "Park Visualizers/Vandalism").isOn = true;
        Frames(2);
        // Park visualizers are exclusive: vandalism replaces trash and leaves one legend.
        Assert.Null(Object.FindObjectOfType<TrashStatVisualizer>());
        Assert.NotNull(Object.FindObjectOfType<VandalismStatVisualizer>());
        Assert.Single(Object.FindObjectsOfType<Legend>());

        // the guests' happiness, which the tutorial waits for
        Guest guest = Park.spawnGuest();
        var step = new Parkitect.Tutorial.StepEnableVisualization<PersonStatVisualizerHappiness>();
        // The step is started before the dropdown changes, so isFinished shows it reacting to the
        // change.
        step.onStart();
        Child<TMP_Dropdown>(window, "peopleVisualizationDropdown").value = 1;
        Frames(2);
        Assert.NotNull(Object.FindObjectOfType<PersonStatVisualizerHappiness>());
        Assert.True(step.isFinished());
        // After two seconds the guest's body colour follows the palette gradient at its happiness,
        // compared on red to one decimal place.
        Seconds(2f);
        Assert.NotNull(guest.GetComponent<MaterialReplacementManager>().getReplacementEntry("PersonStatVisualizerHappiness"));
        Assert.Equal(AssetManager.Instance.negativeToPositiveColorPalette.gradient.Evaluate(guest.Happiness).r, guest.bodyMaterialProperties.GetColor("_Color").r, 1);
        Child<TMP_Dropdown>(window, "peopleVisualizationDropdown").value = 0;
        Frames(2);
        Assert.Null(Object.FindObjectOfType<PersonStatVisualizerHappiness>());
        // Choosing 0 removes the visualizer and clears the material override on people.
        Assert.Null(Park.personLODManager.overridePersonMaterial);

        Child<Toggle>(window, "hideSceneryToggle").isOn = true;
        // The toggle sets the park's hide-scenery flag at once.
        Assert.True(Park.hideSceneryEnabled);

        window.windowFrame.close();
        Frames(30);
        // Thirty frames after closing, the remaining visualizer and legend are gone.
        Assert.Null(Object.FindObjectOfType<VandalismStatVisualizer>());
        Assert.Null(Object.FindObjectOfType<Legend>());
        AssertNoErrors();
    }

    [Fact]
    public void G39_G40_DebugWindowsDrawAndVideoRecordingAndScreenshotsWork()
    {
        // a park started with debug drawing on in the debug preferences (the editor's) has the debug windows, which draw
        // their controls; the debug tools' Toggle Rain brings rain
        DebugPreferences.Instance.drawDebugUI = true;
        // The flag is set before the park starts, so the debug windows exist in it.
        StartNormalPark();
        // ClickGUI presses the debug control labelled Toggle Rain.
        PlayerLoopHost.ClickGUI("Toggle Rain");
        Frames(1);
        Assert.True(Park.weatherController.IsRaining);
        AssertNoErrors();

        // the camera panning debug window put the video recorder on the camera; its record button records at the
        // window's frame rate with the audio it was asked for, through the encoder stand-in
        VideoRecorder recorder = Camera.main.GetComponent<VideoRecorder>();
        // Audio recording is chosen before recording starts.
        PlayerLoopHost.ClickGUI("Record audio");
        PlayerLoopHost.ClickGUI("Record (\"R\")");
        Frames(1);
        // The first line of the only logged error is checked, then Errors is cleared so the final
        // AssertNoErrors passes; recording goes on regardless.
        Assert.Equal("MP4 capture not supported!", Errors.Single().Split('\n')[0]);
        Errors.Clear();
        Assert.True(recorder.recording);
        Assert.True(Directory.Exists(FilePaths.getFolderPath("Recording")));
        // With captureFramerate at 60, Unity advances game time by 1/60 s per frame whatever real
        // time passes.
        Assert.Equal(60, Time.captureFramerate);
        Assert.NotNull(Camera.main.GetComponentInChildren<AudioRecorder>());
        Frames(30);
        // Thirty frames at that rate are 0.5 s, above the 0.4 asked.
        Assert.True(recorder.getCaptureDuration() > 0.4);
        PlayerLoopHost.ClickGUI("Stop (\"R\")");
        Frames(1);
        Assert.False(recorder.recording);
        // Stopping sets captureFramerate back to 0 and removes the AudioRecorder.
        Assert.Equal(0, Time.captureFramerate);
        Assert.Null(Camera.main.GetComponentInChildren<AudioRecorder>());

        // a screenshot of the whole park is written as PNG and announced
        ParkScreenshotCamera.takeScreenshot();
        // Single fails unless exactly one PNG was written.
        string screenshot = Directory.GetFiles(FilePaths.getFolderPath("Screenshots"), "*.png").Single();
        byte[] png = File.ReadAllBytes(screenshot);
        // A PNG signature has "PNG" in bytes 1 to 3 after a leading non-ASCII byte.
        Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(png, 1, 3));
        // The IHDR width is a big-endian 32-bit value at bytes 16 to 19. Only the low two bytes
        // are read: 4096 is 0x1000, so byte 18 is 0x10 and byte 19 is 0.
        Assert.Equal(4096, (png[18] << 8) | png[19]); // the width in the image header
        Assert.Equal("Screenshot saved", Text(Child(NotificationBar.Instance, "recentContent").GetChild(0), "headerText"));
        Frames(2);
        // The screenshot camera is destroyed within two frames of the shot.
        Assert.Null(Object.FindObjectOfType<ParkScreenshotCamera>());
        AssertNoErrors();
    }
}
