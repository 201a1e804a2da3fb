/*
 * Runs one park from start to quit. Starting is a coroutine begun in Start. It loads the file the
 * Loader names, or builds default terrain when there is none or it fails. It then applies the
 * requested game mode, initializes and starts the loaded objects, clears isLoadingGame and raises
 * the start event. While the park runs, the controller keeps the ordered list of saved objects
 * that saveGame writes line by line, the stack of mouse tools whose top entry is active, counters
 * for camera and input locks, and the game speed. quitGame tears down this setup once, whichever
 * of quitting or destruction reaches it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using MiniJSON;
using Parkitect.UI;
using UnityEngine;

// The controller of a running park: it starts the park the Loader asked for (a savegame, a scenario or a new
// park), saves it, quits it, and owns what the whole game shares while a park runs: the mouse tools, the camera
// and input locks, the game speed and the list of saved objects.
// It lives on the object tagged "GameController" of the park scene; the Park lives on its own object beside it.
public class GameController : MonoBehaviour
{
    /// <summary>
    /// applyGameMode only ever stores NORMAL, SANDBOX or SCENARIO_EDITOR in gameMode. It turns
    /// SCENARIO into SCENARIO_EDITOR and NO_OVERRIDE into NORMAL or SANDBOX, so those two values
    /// only serve as requests from the Loader.
    /// </summary>
    public enum GameMode
    {
        NORMAL,
        SANDBOX,
        SCENARIO,
        SCENARIO_EDITOR,
        NO_OVERRIDE
    }

    /// <summary>
    /// These are bit flags, so several features can be combined with |. pickObjectBelowMouse asks
    /// UIUtility about Picking alone.
    /// </summary>
    [Flags]
    public enum GameFeature
    {
        NONE = 0,
        Picking = 1 << 0,
        Delete = 1 << 1,
        DragDelete = 1 << 2
    }

    public enum Season
    {
        SPRING,
        SUMMER,
        FALL,
        WINTER
    }

    // savegame versions that changed how objects are stored; savegames older than one are converted when loaded
    public enum SavegameVersion
    {
        octagonal_walls_retain_their_angles = 38,
        diagonal_glass_wall_fix = 39,
        glass_roof_angle_fix = 40,
        inverse_ghost_preview_corner_fix = 41,
        /// <summary>
        /// CURRENT has the same value as the newest entry, 41, and serializeGame writes it into
        /// each header. A new version entry needs this alias moved to it.
        /// </summary>
        CURRENT = inverse_ghost_preview_corner_fix
    }

    /// <summary>
    /// Written into each header alongside the savegame version; the two numbers are kept
    /// separately.
    /// </summary>
    public const int gameVersion = 75;
    public const string gameVersionName = "Version 1.4";

    public delegate void OnSerializedMonobehaviourChangedHandler(SerializedMonoBehaviour serializedMonoBehaviour);

    /// <summary>
    /// These are raised only when the list really changes, so a handler never sees the same object
    /// added twice without a removal in between.
    /// </summary>
    public event OnSerializedMonobehaviourChangedHandler OnSerializedMonobehaviourAdded;
    public event OnSerializedMonobehaviourChangedHandler OnSerializedMonobehaviourRemoved;

    /// <summary>
    /// Assigned in Awake, so it stays null until the first controller has woken.
    /// </summary>
    public static GameController Instance { get; private set; }

    public Park park;
    public CameraController cameraController;
    public GameObject lightRig;

    /// <summary>
    /// These stay null when the AssetManager has no prefab for them. instantiateGameObjects sets
    /// them during startGame.
    /// </summary>
    public TerrainGridProjector terrainGridProjector { get; private set; }
    public TerrainGridBuilderProjector terrainGridBuilderProjector { get; private set; }

    public GameMode gameMode { get; private set; }

    public bool isInScenarioEditor
    {
        get { return gameMode == GameMode.SCENARIO_EDITOR; }
    }

    public bool isQuittingGame { get; private set; }
    public bool isLoadingGame { get; private set; }
    public bool isSavingGame { get; private set; }
    /// <summary>
    /// Starts true in Awake and is false only while saveGame is running, so it is always the
    /// opposite of isSavingGame.
    /// </summary>
    public bool finishedSavingGame { get; private set; }
    /// <summary>
    /// This is real time since startup, unaffected by timeScale, so pausing the game doesn't stop
    /// it. It is set in Awake, at the end of startGame, and after each save that reached the end of
    /// its try block.
    /// </summary>
    public float lastSaveTime { get; private set; }
    /// <summary>
    /// Set only for user content the Loader loaded, or for a path the player chose when saving. It
    /// stays null for a new park or a built-in file.
    /// </summary>
    public string loadedSavegamePath { get; private set; }

    // every volume of the settings turned down to nothing
    public bool isAllSoundMuted()
    {
        Settings settings = Settings.Instance;
        return settings.audioGlobalSfxVolume <= 0f && settings.audioAmbianceVolume <= 0f && settings.audioUIVolume <= 0f &&
               settings.audioBackgroundMusicVolume <= 0f && (settings.audioWorldSfxVolume <= 0f ||
               (settings.audioVoicesVolume <= 0f && settings.audioRideMusicVolume <= 0f));
    }

    /// <summary>
    /// The list keeps objects in the order they were added, which is the order of their lines in a
    /// savegame. The set gives constant-time add, remove and contains checks and keeps duplicates
    /// out. addSerializedObject and removeSerializedObject change the two together.
    /// </summary>
    private readonly List<SerializedMonoBehaviour> serializedObjects = new List<SerializedMonoBehaviour>();
    private readonly HashSet<SerializedMonoBehaviour> serializedObjectsSet = new HashSet<SerializedMonoBehaviour>();

    // the last one is the active tool, the ones below it become active again when it is removed
    private readonly List<IMouseTool> mouseTools = new List<IMouseTool>();

    /// <summary>
    /// These are counters, not flags, so nested callers can each push and pop. The pops clamp at
    /// zero.
    /// </summary>
    private int cameraControlLocks;
    private int gameInputLocks;

    /// <summary>
    /// timePlayedBeforeLoad holds the playing time stored in the loaded header.
    /// startPlayingRealtime is when play began in this session, and serializeGame adds the two.
    /// </summary>
    private float timePlayedBeforeLoad;
    private float startPlayingRealtime;

    /// <summary>
    /// Kept so quitGame can unregister exactly the hotkeys this controller registered.
    /// </summary>
    private readonly List<Hotkey> hotkeys = new List<Hotkey>();

    private void Awake()
    {
        // Set first, so code running after this Awake finds the controller.
        Instance = this;
        gameObject.tag = "GameController";

        // Loading counts as in progress from Awake on, so saving and picking do nothing until
        // startGame ends.
        isLoadingGame = true;
        finishedSavingGame = true;
        lastSaveTime = Time.realtimeSinceStartup;
        gameMode = GameMode.NORMAL;

        // This uses an assigned Park, or else one found in the scene, or else creates an empty
        // one. So park has a value after Awake.
        if (park == null)
        {
            park = FindObjectOfType<Park>();
        }
        if (park == null)
        {
            park = new GameObject("Park").AddComponent<Park>();
        }

        if (cameraController == null)
        {
            cameraController = FindObjectOfType<CameraController>();
        }
    }

    private void Start()
    {
        StartCoroutine(startGame());
    }

    private void Update()
    {
        ThreadTime.update();
        pickObjectBelowMouse();
    }

    // a click on an object of the park (a guest, a ride, a shop) opens its window, unless the active mouse tool takes
    // the clicks for itself
    private void pickObjectBelowMouse()
    {
        // A click counts only on the frame the left button goes down, not while it is held, and
        // never while the park is still loading.
        if (isLoadingGame || !Input.GetMouseButtonDown(0) || !UIUtility.isMouseUsable(GameFeature.Picking))
        {
            return;
        }

        // The hit object is cast again; any hit that isn't a SerializedMonoBehaviour gives null
        // and no window opens.
        SerializedMonoBehaviour picked = Utility.getObjectBelowMouse<SerializedMonoBehaviour>().hitObject as SerializedMonoBehaviour;
        if (picked != null)
        {
            picked.onOpenInfoWindow();
        }
    }

    private void OnApplicationQuit()
    {
        // Both this and OnDestroy can run when the application closes. The isQuittingGame check,
        // repeated inside quitGame, makes the second call do nothing.
        if (!isQuittingGame)
        {
            quitGame();
        }
    }

    private void OnDestroy()
    {
        if (!isQuittingGame)
        {
            quitGame();
        }
    }

    #region Starting a park

    // Sets up the shared assets, loads the park, starts its objects and then lets it run.
    private IEnumerator startGame()
    {
        isLoadingGame = true;

        // pools and sorted lists the park's objects use from their first frame on
        ScriptableSingleton<AssetManager>.Instance.onStartGame();
        ScriptableSingleton<UIAssetManager>.Instance.onStartGame();
        ScriptableSingleton<SoundAssetManager>.Instance.onStartGame();

        // the player's own MP3 songs join the ride jukebox (once a run) before the park loads: a saved ride asks for
        // its song when it is initialized and forgets a song the jukebox does not have
        yield return ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.loadCustomMusic();

        instantiateGameObjects();

        Loader loader = Loader.Instance;
        string savegamePath = loader.savegamePath;
        GameMode requestedGameMode = loader.gameMode;
        ParkSettings parkSettings = loader.parkSettings;

        List<SerializedMonoBehaviour> loadedObjects = null;
        // A null or empty path means a new park. A path that fails to load falls back to a new
        // terrain of the default size below.
        if (!string.IsNullOrEmpty(savegamePath))
        {
            loadedObjects = loadSavegame(savegamePath);
            // Only user content keeps its path, so loadedSavegamePath stays null for built-in
            // files.
            if (loadedObjects != null && loader.isUserContent)
            {
                loadedSavegamePath = savegamePath;
            }
        }

        if (loadedObjects == null)
        {
            loadedObjects = new List<SerializedMonoBehaviour>();
            park.createTerrain(Park.defaultSize, Park.defaultSize, Park.defaultLandHeight);
        }

        // This runs after loading because the savegame may have set park.settings. NORMAL then
        // replaces those with the player's chosen settings, and SANDBOX changes them in place.
        applyGameMode(requestedGameMode, parkSettings);

        park.gameObject.SetActive(true);
        park.onParkLoaded();

        // Objects are activated and initialized one at a time, in file order. Entries destroyed
        // since loading compare equal to null under Unity's == and are skipped.
        for (int i = 0; i < loadedObjects.Count; i++)
        {
            SerializedMonoBehaviour loadedObject = loadedObjects[i];
            if (loadedObject == null)
            {
                continue;
            }

            loadedObject.gameObject.SetActive(true);
            // An exception from one object is logged, and the loop goes on with the next object.
            // The failed object stays active in the park.
            try
            {
                loadedObject.Initialize();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // runs the eventStart() of every object over the next frames
        yield return ObjectEventManager.Instance.enableStart();
        // Per-frame object updates start only after every eventStart() has run.
        ObjectEventManager.Instance.updateObjects = true;

        AchievementsTracker.Instance.initialize();

        park.onStartPlayingPark();

        Settings.Instance.applyPostProcessing();
        Settings.Instance.updateAudioMix();
        registerHotkeys();

        // Played time counts from here, after loading, so the loading time isn't added to
        // timePlayed.
        startPlayingRealtime = Time.realtimeSinceStartup;
        lastSaveTime = Time.realtimeSinceStartup;
        // isLoadingGame is cleared before the event is raised, so its handlers can already save or
        // pick.
        isLoadingGame = false;

        EventManager.Instance.RaiseOnStartPlayingPark();
    }

    private void instantiateGameObjects()
    {
        AssetManager assetManager = ScriptableSingleton<AssetManager>.Instance;

        if (assetManager.terrainGridProjectorGO != null)
        {
            terrainGridProjector = Instantiate(assetManager.terrainGridProjectorGO);
        }
        if (assetManager.terrainGridBuilderProjectorGO != null)
        {
            terrainGridBuilderProjector = Instantiate(assetManager.terrainGridBuilderProjectorGO);
        }
        // A SaveController is created only if none exists yet. The other prefabs are instantiated
        // every time a park starts.
        if (assetManager.saveControllerGo != null && SaveController.Instance == null)
        {
            Instantiate(assetManager.saveControllerGo);
        }
        if (assetManager.destructManagerGO != null)
        {
            Instantiate(assetManager.destructManagerGO);
        }
    }

    // Reads a savegame or scenario file into the park. Returns the objects it holds (not yet initialized),
    // or null if the file could not be read.
    private List<SerializedMonoBehaviour> loadSavegame(string path)
    {
        List<SerializedMonoBehaviour> loadedObjects = new List<SerializedMonoBehaviour>();
        SavegameHeader header = null;

        try
        {
            // The using disposes the savegame deserializer. The Deserializer singleton is disposed
            // explicitly, on the success path and in the catch.
            using (SavegameDeserializer savegameDeserializer = new SavegameDeserializer(path, new SerializationContext(SerializationContext.Context.Savegame)))
            {
                Deserializer.Instance.start();

                // Objects are yielded one by one. If reading throws after the header and the
                // terrain were read, the objects read so far are still returned and loaded.
                foreach (ISerialized loadedObject in savegameDeserializer.loadNextObject())
                {
                    if (loadedObject is SavegameHeader)
                    {
                        header = (SavegameHeader)loadedObject;
                        continue;
                    }

                    SerializedMonoBehaviour serializedMonoBehaviour = loadedObject as SerializedMonoBehaviour;
                    // The park's own object is read from the file too, but it is not added here.
                    // It is started separately through park.onParkLoaded.
                    if (serializedMonoBehaviour != null && serializedMonoBehaviour != park)
                    {
                        loadedObjects.Add(serializedMonoBehaviour);
                    }
                }

                Deserializer.Instance.onAfterDeserialization();
                Deserializer.Instance.Dispose();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't load savegame " + path + ": " + e);
            Deserializer.Instance.Dispose();
        }

        // A file counts as a savegame only if it held a header and gave the park a terrain.
        // Otherwise every object read from it is destroyed, and startGame builds a new park.
        if (header == null || !park.hasTerrain())
        {
            Debug.LogError("Not a valid savegame: " + path);
            foreach (SerializedMonoBehaviour loadedObject in loadedObjects)
            {
                if (loadedObject != null)
                {
                    Destroy(loadedObject.gameObject);
                }
            }
            return null;
        }

        timePlayedBeforeLoad = header.timePlayed;

        // Settings and a scenario already on the park are kept; the header only fills them in when
        // they are null. A header without settings gives default ParkSettings.
        if (park.settings == null)
        {
            park.settings = header.parkSettings ?? new ParkSettings();
        }
        if (park.scenario == null)
        {
            park.scenario = header.scenario;
        }

        return loadedObjects;
    }

    // A scenario or savegame is either edited (scenario editor) or played: as stored in it (NO_OVERRIDE),
    // with the settings the player chose for a new game (NORMAL), or on in sandbox mode (SANDBOX).
    private void applyGameMode(GameMode requestedGameMode, ParkSettings parkSettings)
    {
        // Makes sure the sandbox branch and the check at the end have settings to work on.
        if (park.settings == null)
        {
            park.settings = new ParkSettings();
        }

        switch (requestedGameMode)
        {
            case GameMode.SCENARIO:
            case GameMode.SCENARIO_EDITOR:
                gameMode = GameMode.SCENARIO_EDITOR;
                break;
            case GameMode.SANDBOX:
                gameMode = GameMode.SANDBOX;
                park.settings.isSandboxMode = true;
                park.settings.moneyEnabled = Settings.Instance.sandboxMoney;
                park.settings.researchEnabled = false;
                park.settings.goalsEnabled = false;
                break;
            case GameMode.NORMAL:
                gameMode = GameMode.NORMAL;
                if (parkSettings != null)
                {
                    park.settings = parkSettings;
                }
                break;
            default:
                // playing what the file holds; a scenario file opened this way starts a new game
                gameMode = GameMode.NORMAL;
                break;
        }

        // A park whose settings in effect say isSandboxMode runs as SANDBOX even when NORMAL or
        // NO_OVERRIDE was requested. For example, NO_OVERRIDE on a file saved in sandbox mode ends
        // as SANDBOX.
        if (!isInScenarioEditor && park.settings.isSandboxMode && gameMode == GameMode.NORMAL)
        {
            gameMode = GameMode.SANDBOX;
        }
    }

    private void registerHotkeys()
    {
        // Each toggle reads the park's current state and requests the opposite.
        registerHotkey("HotkeyToggleUnderground", delegate
        {
            if (park.undergroundModeRequestEnabled)
            {
                park.userRequestDisableUndergroundMode();
            }
            else
            {
                park.userRequestEnableUndergroundMode();
            }
        });
        registerHotkey("HotkeyToggleScenery", delegate { park.userRequestSetHideScenery(!park.hideSceneryEnabled); });
        registerHotkey("HotkeyTogglePaths", delegate { park.userRequestSetHidePaths(!park.hidePathsEnabled); });
        registerHotkey("HotkeyToggleAttractions", delegate { park.userRequestSetHideAttractions(!park.hideAttractionsEnabled); });
    }

    private void registerHotkey(string keyIdentifier, Hotkey.OnKeyDownHandler onKeyDown)
    {
        KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier);
        // A key identifier with no mapping is skipped without a message, so that toggle simply
        // gets no hotkey.
        if (keyMapping == null)
        {
            return;
        }

        Hotkey hotkey = new Hotkey(keyMapping);
        hotkey.onKeyDown = onKeyDown;
        HotkeyManager.Instance.registerHotkey(hotkey);
        hotkeys.Add(hotkey);
    }

    #endregion

    #region Saving

    public void saveGame(string path, bool chosenByPlayer)
    {
        // The save is ignored while a save, load or quit runs, so two saves never write at once
        // and a half-loaded park is never saved. Neither save event is raised in that case.
        if (isSavingGame || isLoadingGame || isQuittingGame)
        {
            return;
        }

        EventManager.Instance.RaiseOnGameSavingStarted();
        isSavingGame = true;
        finishedSavingGame = false;

        try
        {
            // In the scenario editor the park is saved as a scenario, with its own serialization
            // context and SavegameManager, instead of as a savegame.
            bool isScenario = isInScenarioEditor;
            SerializationContext context = new SerializationContext(isScenario ? SerializationContext.Context.Scenario : SerializationContext.Context.Savegame);
            List<string> lines = serializeGame(context, System.IO.Path.GetFileNameWithoutExtension(path), isScenario);

            // GetFullPath comes first so that a relative path still gives a directory name.
            // CreateDirectory does nothing when the directory already exists.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            writeSavegameFile(path, lines);
            SaveLog.Write(SaveLog.Initiator.MANUAL, SaveLog.Action.WRITE, path);

            // Calls with chosenByPlayer false leave loadedSavegamePath as it was.
            if (chosenByPlayer)
            {
                loadedSavegamePath = path;
            }

            SavegameManager savegameManager = SavegameManager.getManager(isScenario ? SavegameFile.SavegameType.SCENARIO : SavegameFile.SavegameType.SAVEGAME);
            savegameManager.registerFile(path, AbstractGameContent.ContentSource.USER_CREATED);

            lastSaveTime = Time.realtimeSinceStartup;
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't save the game to " + path + ": " + e);
        }
        finally
        {
            isSavingGame = false;
            finishedSavingGame = true;
        }

        EventManager.Instance.RaiseOnGameSaved();
    }

    // One JSON line for the header, one for the park and one for each saved object, as SavegameDeserializer reads them.
    private List<string> serializeGame(SerializationContext context, string name, bool isScenario)
    {
        SavegameHeader header = new SavegameHeader();
        header.name = name;
        header.savegameVersion = (int)SavegameVersion.CURRENT;
        header.gameVersion = gameVersion;
        header.gameVersionName = gameVersionName;
        header.date = DateTime.Now.Ticks;
        header.parkDate = ParkInfo.ParkTime;
        header.money = park.parkInfo.money;
        header.guestCount = park.getGuestCount();
        header.parkRating = park.parkInfo.getOverallRating();
        // The saved time is the loaded time plus the real seconds since play began. For example,
        // 3600 loaded plus 600 since startGame finished saves 4200.
        header.timePlayed = timePlayedBeforeLoad + (Time.realtimeSinceStartup - startPlayingRealtime);
        header.isScenario = isScenario;
        header.parkSettings = park.settings;
        header.scenario = park.scenario;
        context.header = header;

        List<string> objectLines = new List<string>();
        // The park is serialized before the loop, and its line is written second, right after the
        // header.
        string parkLine = park.getJSONString(context);

        // objects may add further objects to the list while they are serialized (see Serializer.nextId)
        for (int i = 0; i < serializedObjects.Count; i++)
        {
            SerializedMonoBehaviour serializedObject = serializedObjects[i];
            // Null or destroyed entries, the park and objects that refuse serialization are
            // skipped, and they are left out of the header too.
            if (serializedObject == null || serializedObject == park || !serializedObject.canBeSerialized())
            {
                continue;
            }

            // The header records each object written, so it can only be serialized after the loop.
            // That is why its line is built last but placed first.
            header.addSerializedObject(serializedObject);
            objectLines.Add(serializedObject.getJSONString(context));
        }

        List<string> lines = new List<string>(objectLines.Count + 2);
        lines.Add(Json.Serialize(Serializer.serialize(context, header)));
        lines.Add(parkLine);
        lines.AddRange(objectLines);
        return lines;
    }

    // written to a temporary file first, so a failed save doesn't destroy the previous one
    private static void writeSavegameFile(string path, List<string> lines)
    {
        string temporaryPath = path + ".tmp";
        // Only a .txt extension gives plain text; any other extension, including none, is
        // gzip-compressed.
        bool compressed = !".txt".Equals(System.IO.Path.GetExtension(path));

        using (FileStream fileStream = new FileStream(temporaryPath, FileMode.Create))
        {
            // Disposing the writer closes the gzip stream, which finishes its output before the
            // outer using closes the file.
            Stream stream = compressed ? (Stream)new GZipOutputStream(fileStream) : fileStream;
            using (StreamWriter writer = new StreamWriter(stream))
            {
                foreach (string line in lines)
                {
                    writer.WriteLine(line);
                }
            }
        }

        // The old file is deleted only after the temporary one is fully written. File.Move throws
        // if the target exists, which is why the delete comes first.
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        File.Move(temporaryPath, path);
    }

    #endregion

    #region Quitting

    // Stops the park: after this the scene may be left. Objects check isQuittingGame to skip their cleanup.
    public void quitGame()
    {
        // Runs once, because both OnApplicationQuit and OnDestroy can call it.
        if (isQuittingGame)
        {
            return;
        }

        isQuittingGame = true;

        foreach (Hotkey hotkey in hotkeys)
        {
            HotkeyManager.Instance.unregisterHotkey(hotkey);
        }
        hotkeys.Clear();

        // The tracker is initialized only near the end of startGame, so quitting while the park is
        // still loading skips its deinitialization.
        if (!isLoadingGame)
        {
            AchievementsTracker.Instance.deInitialize();
        }

        if (park != null)
        {
            park.onQuit();
        }

        Settings.Instance.save();

        ExecuteOnMainThread.cleanup();
        // The time scale is reset so that a paused or fast-forwarded game doesn't carry its speed
        // into the next scene.
        Time.timeScale = 1f;
    }

    public void quitToCampaignMap()
    {
        // The park is stopped before the scene transition begins.
        quitGame();
        LoadingScreen.transitionToScene("campaignMap");
    }

    #endregion

    #region Serialized objects

    public void addSerializedObject(SerializedMonoBehaviour serializedObject)
    {
        // the park is saved on its own line, not among its objects
        if (serializedObject == null || serializedObject is Park || !serializedObjectsSet.Add(serializedObject))
        {
            return;
        }

        // The set accepted the object above, so the list never gets a duplicate.
        serializedObjects.Add(serializedObject);

        if (OnSerializedMonobehaviourAdded != null)
        {
            OnSerializedMonobehaviourAdded(serializedObject);
        }
    }

    public void removeSerializedObject(SerializedMonoBehaviour serializedObject)
    {
        if (!serializedObjectsSet.Remove(serializedObject))
        {
            return;
        }

        // List.Remove searches linearly, and the set check above avoids that search for objects
        // that aren't present.
        serializedObjects.Remove(serializedObject);

        if (OnSerializedMonobehaviourRemoved != null)
        {
            OnSerializedMonobehaviourRemoved(serializedObject);
        }
    }

    public bool hasSerializedObject(SerializedMonoBehaviour serializedObject)
    {
        return serializedObjectsSet.Contains(serializedObject);
    }

    public List<SerializedMonoBehaviour> getSerializedObjects()
    {
        // Returns the live list, not a copy. Changing it directly bypasses the set and both
        // events.
        return serializedObjects;
    }

    #endregion

    #region Mouse tools

    public void enableMouseTool(IMouseTool mouseTool)
    {
        // Enabling the tool that is already active does nothing. A tool that is already lower in
        // the stack is moved to the top.
        if (mouseTool == null || isActiveMouseTool(mouseTool))
        {
            return;
        }

        IMouseTool previousMouseTool = getActiveMouseTool();
        if (previousMouseTool != null)
        {
            // The previous tool is only disabled, not removed, so it becomes active again when
            // this one is removed.
            previousMouseTool.onMouseToolDisable();
        }

        mouseTools.Remove(mouseTool);
        mouseTools.Add(mouseTool);
        mouseTool.onMouseToolEnable();

        InternalEventManager.Instance.RaiseOnActiveMouseToolChanged();
    }

    public void removeMouseTool(IMouseTool mouseTool)
    {
        int index = mouseTools.IndexOf(mouseTool);
        if (index < 0)
        {
            return;
        }

        // Only the top tool is active. Removing one lower in the stack calls neither disable nor
        // enable and raises no change event.
        bool wasActive = index == mouseTools.Count - 1;
        if (wasActive)
        {
            mouseTool.onMouseToolDisable();
        }

        // its disabling may have removed it already (a toggle that goes off with the tool removes it)
        if (!mouseTools.Remove(mouseTool))
        {
            return;
        }

        mouseTool.onMouseToolRemove();

        if (wasActive)
        {
            IMouseTool activeMouseTool = getActiveMouseTool();
            if (activeMouseTool != null)
            {
                activeMouseTool.onMouseToolEnable();
            }

            InternalEventManager.Instance.RaiseOnActiveMouseToolChanged();
        }
    }

    public IMouseTool getActiveMouseTool()
    {
        // tools that were destroyed without removing themselves don't count
        while (mouseTools.Count > 0)
        {
            IMouseTool mouseTool = mouseTools[mouseTools.Count - 1];
            UnityEngine.Object unityObject = mouseTool as UnityEngine.Object;
            // With Unity's ==, a destroyed Unity object compares equal to null, but
            // ReferenceEquals still sees the object. Tools that aren't Unity objects pass the
            // ReferenceEquals check. Destroyed tools are popped without getting their disable or
            // remove callbacks.
            if (mouseTool != null && (ReferenceEquals(unityObject, null) || unityObject != null))
            {
                return mouseTool;
            }

            mouseTools.RemoveAt(mouseTools.Count - 1);
        }

        return null;
    }

    public bool isActiveMouseTool(IMouseTool mouseTool)
    {
        return mouseTool != null && getActiveMouseTool() == mouseTool;
    }

    #endregion

    #region Locks, speed and view

    public void pushCameraControlLock()
    {
        cameraControlLocks++;
    }

    public void popCameraControlLock()
    {
        // Clamped, so three pops after two pushes leave 0, not -1.
        cameraControlLocks = Mathf.Max(0, cameraControlLocks - 1);
    }

    public bool isCameraControlLocked()
    {
        return cameraControlLocks > 0;
    }

    public void pushGameInputLock()
    {
        gameInputLocks++;
    }

    public void popGameInputLock()
    {
        gameInputLocks = Mathf.Max(0, gameInputLocks - 1);
    }

    public bool isGameInputLocked()
    {
        return gameInputLocks > 0;
    }

    /// <summary>
    /// Turns the coordinates drawn at the mouse (CursorDebugViewer) on or off.
    /// </summary>
    public void setMouseInspectorEnabled(bool enabled)
    {
        Global.DRAW_COORDS_AT_MOUSE = enabled;
    }

    public void setGameSpeed(float speed, bool playSound = false)
    {
        float oldSpeed = Time.timeScale;
        // Time.timeScale applies to the whole game; a speed of 0 pauses it.
        Time.timeScale = speed;

        if (playSound)
        {
            SoundAssetManager soundAssetManager = ScriptableSingleton<SoundAssetManager>.Instance;
            CaldavoEvent sound;
            // The thresholds pick the sound: 0 or less pauses, up to 1 plays the first, up to 2
            // the second and anything above the third. For example, a speed of 1.5 plays uiSpeed2.
            if (speed <= 0f)
            {
                sound = soundAssetManager.uiSpeedPause;
            }
            else if (speed <= 1f)
            {
                sound = soundAssetManager.uiSpeed1;
            }
            else if (speed <= 2f)
            {
                sound = soundAssetManager.uiSpeed2;
            }
            else
            {
                sound = soundAssetManager.uiSpeed3;
            }

            if (sound != null)
            {
                sound.play2D();
            }
        }

        // Setting the same speed again still plays the sound if asked, but raises no event.
        if (oldSpeed != speed)
        {
            EventManager.Instance.RaiseOnTimeSpeedChanged(oldSpeed, speed);
        }
    }

    // shows or hides the UI canvases that carry one of the given tags
    public void setUICanvasVisibility(UICanvas.UICanvasTag canvasTags, bool visible)
    {
        // FindObjectsOfType searches the whole scene on each call and returns only active objects.
        foreach (UICanvas uiCanvas in FindObjectsOfType<UICanvas>())
        {
            // canvasTag is treated as flags; a canvas matches if it shares any bit with
            // canvasTags.
            if ((uiCanvas.canvasTag & canvasTags) == 0)
            {
                continue;
            }

            Canvas canvas = uiCanvas.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = visible;
            }
        }
    }

    // the grid the player turned on in the visualizers shows on the whole terrain
    public void enableTerrainGrid(bool enabled)
    {
        Settings.Instance.showGrid = enabled;
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Game mode: " + gameMode);
        GUILayout.Label("Saved objects: " + serializedObjects.Count);
        GUILayout.Label("Active mouse tool: " + getActiveMouseTool());
        GUILayout.Label("Game speed: " + Time.timeScale);
        GUILayout.Label("Savegame: " + loadedSavegamePath);
    }

    #endregion

    #region Paths

    private static string getFolder(string path)
    {
        string fullPath = System.IO.Path.GetFullPath(path);
        // The folder is created on every access, so callers always get an existing directory. The
        // result ends in exactly one forward slash.
        Directory.CreateDirectory(fullPath);
        return fullPath.TrimEnd('/', '\\') + "/";
    }

    public static string savegamesPath
    {
        get { return getFolder(FilePaths.getFolderPath("Saves/Savegames")); }
    }

    public static string scenariosPath
    {
        get { return getFolder(FilePaths.getFolderPath("Saves/Scenarios")); }
    }

    public static string blueprintsPath
    {
        get { return getFolder(FilePaths.getFolderPath("Saves/Blueprints")); }
    }

    // the player puts music here for the ride jukeboxes; it is only read if it exists
    public static string customMusicPath
    {
        // This path doesn't go through getFolder, so the folder isn't created here and GetFullPath
        // doesn't normalize the path.
        get { return FilePaths.getFolderPath("Custom Music") + "/"; }
    }

    public static string builtInSavegamesPath
    {
        // These folders sit under StreamingAssets, and getFolder still calls CreateDirectory on
        // them.
        get { return getFolder(System.IO.Path.Combine(Application.streamingAssetsPath, "Savegames")); }
    }

    public static string builtInScenariosPath
    {
        get { return getFolder(System.IO.Path.Combine(Application.streamingAssetsPath, "Scenarios")); }
    }

    public static string builtInBuildChallengesPath
    {
        get { return getFolder(System.IO.Path.Combine(Application.streamingAssetsPath, "BuildChallenges")); }
    }

    public static string builtInCampaignPath
    {
        get { return getFolder(System.IO.Path.Combine(Application.streamingAssetsPath, "Campaign")); }
    }

    #endregion

    private static NumberFormatInfo __currencyFormat;

    // the park's money is in dollars: "$1,234.50", "-$12"
    public static NumberFormatInfo currencyFormat
    {
        get
        {
            // The format is built once and cached, so every caller shares the same object.
            if (__currencyFormat == null)
            {
                // Cloned because the invariant culture's NumberFormatInfo is read-only. Pattern 0
                // puts the symbol right before the number, and negative pattern 1 puts the minus
                // sign before the symbol.
                NumberFormatInfo format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                format.CurrencySymbol = "$";
                format.CurrencyPositivePattern = 0;
                format.CurrencyNegativePattern = 1;
                __currencyFormat = format;
            }

            return __currencyFormat;
        }
    }
}
