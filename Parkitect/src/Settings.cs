/*
 * Holds the player's settings as serialized fields with defaults, plus key mappings and window
 * layouts kept in private dictionaries. The first use of Instance creates the object, fills it
 * from the settings file through the Serializer and then applies the settings that act on the
 * engine directly. The change… methods store a new value and push it to the engine, mixer or
 * controller it affects, if that exists yet. Nothing is written to disk until save() is called, so
 * changes made without it last only for the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.PostProcessing;

// The player's settings. They are kept like the other progress files of the game (campaign progress, achievements):
// one JSON line in the game's documents folder, read the first time Settings.Instance is used and written by save().
public class Settings : SerializedRawObject
{
    public enum UnitSystem
    {
        METRIC,
        IMPERIAL
    }

    public enum CameraRotationMode
    {
        SNAP,
        FREE
    }

    public enum SavegameSortOrder
    {
        DATE,
        FILE_NAME
    }

    public enum AntiAliasing
    {
        NONE,
        FXAA,
        TAA
    }

    // Position and size a window had when it was last closed
    public class WindowSettings
    {
        public Vector2 position;
        public Vector2 size;
    }

    /// <summary>
    /// Stamped into version on every save; loading reads whatever version the file holds.
    /// </summary>
    private const int settingsVersion = 1;

    [Serialized] public int version;

    [Serialized] public string localeIsoCode;
    [Serialized] public bool tutorialEnabled = true;
    [Serialized] public bool runInBackground = false;
    [Serialized] public UnitSystem unitSystem = UnitSystem.METRIC;
    [Serialized] public float uiScale = 1f;
    [Serialized] public int autosaveInterval = 300;
    [Serialized] public bool sandboxMoney = false;
    [Serialized] public bool disableAllMods = false;
    [Serialized] public string blueprintManufacturerName;

    [Serialized] public bool showGrid = false;
    [Serialized] public float gridLineIntensity = 1f;
    [Serialized] public float seeThroughObjectsAlpha = 0.5f;
    [Serialized] public bool sideMenuIsHidden = false;
    [Serialized] public bool trackBuilderShowHeightmarks = true;
    [Serialized] public bool trackBuilderShowGhostStats = true;

    [Serialized] public int attractionSortOrder;
    [Serialized] public int shopSortOrder;
    [Serialized] public int employeeSortOrder;
    [Serialized] public SavegameSortOrder savegameSortOrder = SavegameSortOrder.DATE;

    /// <summary>
    /// The Serialized lists start empty, so a missing file or a missing entry leaves them as empty
    /// lists rather than null.
    /// </summary>
    [Serialized] public List<MonthlyTransactions.Group> closedFinanceGroups = new List<MonthlyTransactions.Group>();
    [Serialized] public List<string> collapsedDecoCategories = new List<string>();
    [Serialized] public List<string> collapsedBlueprintsCategories = new List<string>();
    [Serialized] public List<string> filteredThemes = new List<string>();

    [Serialized] public float audioGlobalSfxVolume = 1f;
    [Serialized] public float audioAmbianceVolume = 1f;
    [Serialized] public float audioUIVolume = 1f;
    [Serialized] public float audioBackgroundMusicVolume = 1f;
    [Serialized] public float audioWorldSfxVolume = 1f;
    [Serialized] public float audioVoicesVolume = 1f;
    [Serialized] public float audioRideMusicVolume = 1f;

    [Serialized] public float cameraPanSpeed = 0.5f;
    [Serialized] public float cameraZoomSpeed = 0.5f;
    [Serialized] public float cameraRotationSpeed = 0.5f;
    [Serialized] public CameraRotationMode cameraRotationMode = CameraRotationMode.FREE;
    [Serialized] public float cameraRotationSnapAngle = 26.57f;
    [Serialized] public bool controlsEdgeScrolling = true;
    [Serialized] public bool controlsLockCursor = false;

    [Serialized] public bool graphicsVSync = true;
    [Serialized] public int graphicsVSyncCount = 1;
    [Serialized] public AntiAliasing antiAliasing = AntiAliasing.FXAA;
    [Serialized] public float graphicsTiltShiftIntensity = 0.4f;
    [Serialized] public bool graphicsBloom = true;
    [Serialized] public bool graphicsScreenSpaceReflections = false;
    [Serialized] public bool graphicsRainEffect = true;
    [Serialized] public string graphicsColorCorrectionFilterIdentifier = "";
    [Serialized] public float graphicsShadowFadeoutDistance = 0.7f;
    [Serialized] public float graphicsLODBias = 2f;
    [Serialized] public float graphicsAmbientOcclusionIntensity = 0.8f;

    /// <summary>
    /// These two dictionaries are not marked Serialized, so serialize and deserialize write and
    /// read them by hand.
    /// </summary>
    private Dictionary<string, KeyCode> keyMappings = new Dictionary<string, KeyCode>();
    private Dictionary<string, WindowSettings> windowSettings = new Dictionary<string, WindowSettings>();

    private static Settings instance;

    /// <summary>
    /// load runs before apply, so the values applied come from the file, or from the field defaults
    /// when there is none.
    /// </summary>
    public static Settings Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Settings();
                instance.load();
                instance.apply();
            }

            return instance;
        }
    }

    public static string settingsFilePath
    {
        get { return FilePaths.getFolderPath("settings.json"); }
    }

    /// <summary>
    /// With no file, or with content that is not a JSON object, nothing is read and every field
    /// keeps its default. Any exception while reading is logged and not rethrown, so a broken file
    /// never stops the game from starting.
    /// </summary>
    private void load()
    {
        if (!File.Exists(settingsFilePath))
        {
            return;
        }

        try
        {
            string line = File.ReadAllText(settingsFilePath);
            Dictionary<string, object> values = Json.Deserialize(line) as Dictionary<string, object>;
            if (values != null)
            {
                // A Savegame context is used here as well, though the data is not a savegame.
                Serializer.deserialize(new SerializationContext(SerializationContext.Context.Savegame), this, values);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't properly load settings file! " + e);
        }
    }

    /// <summary>
    /// The directory is created first, so a missing documents folder does not make the first save
    /// fail. A failed write is logged and the file on disk stays as it was.
    /// </summary>
    public void save()
    {
        version = settingsVersion;

        try
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(settingsFilePath));
            SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
            File.WriteAllText(settingsFilePath, Json.Serialize(Serializer.serialize(context, this)));
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't save settings file! " + e);
        }
    }

    // puts the loaded settings into effect
    private void apply()
    {
        changeGraphicsVSync(graphicsVSync);
        changeLODBios(graphicsLODBias);
        changeRunInBackground(runInBackground);
        changeLockCursor(controlsLockCursor);
    }

    /// <summary>
    /// A fixed name, so the stored data does not depend on the class's full type name.
    /// </summary>
    public override string getReferenceName()
    {
        return "Settings";
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        Dictionary<string, object> keys = new Dictionary<string, object>();
        foreach (KeyValuePair<string, KeyCode> keyMapping in keyMappings)
        {
            // Key codes are stored by name, e.g. "Space", so the file stays readable and
            // deserialize can parse the name back.
            keys[keyMapping.Key] = keyMapping.Value.ToString();
        }
        values["keyMappings"] = keys;

        Dictionary<string, object> windows = new Dictionary<string, object>();
        foreach (KeyValuePair<string, WindowSettings> window in windowSettings)
        {
            // Each window is stored as four numbers in a fixed order: position x, position y, size
            // x, size y.
            windows[window.Key] = new float[] { window.Value.position.x, window.Value.position.y, window.Value.size.x, window.Value.size.y };
        }
        values["windows"] = windows;
    }

    /// <summary>
    /// Entries are merged into the existing dictionaries without clearing them first. A key whose
    /// value is not a KeyCode name is dropped, so that key falls back to its default.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        object keysObject;
        if (values.TryGetValue("keyMappings", out keysObject) && keysObject is Dictionary<string, object>)
        {
            foreach (KeyValuePair<string, object> keyMapping in (Dictionary<string, object>)keysObject)
            {
                string keyName = keyMapping.Value as string;
                if (keyName != null && Enum.IsDefined(typeof(KeyCode), keyName))
                {
                    keyMappings[keyMapping.Key] = (KeyCode)Enum.Parse(typeof(KeyCode), keyName);
                }
            }
        }

        object windowsObject;
        if (values.TryGetValue("windows", out windowsObject) && windowsObject is Dictionary<string, object>)
        {
            foreach (KeyValuePair<string, object> window in (Dictionary<string, object>)windowsObject)
            {
                List<object> numbers = window.Value as List<object>;
                // Entries with fewer than four numbers are skipped rather than read with missing
                // parts.
                if (numbers == null || numbers.Count < 4)
                {
                    continue;
                }

                WindowSettings settings = new WindowSettings();
                // Convert.ToSingle accepts the numbers in whatever numeric type the JSON parser
                // returned for them.
                settings.position = new Vector2(Convert.ToSingle(numbers[0]), Convert.ToSingle(numbers[1]));
                settings.size = new Vector2(Convert.ToSingle(numbers[2]), Convert.ToSingle(numbers[3]));
                windowSettings[window.Key] = settings;
            }
        }
    }

    /// <summary>
    /// A saved mapping comes first. Without one, the InputManager default is returned; it is not
    /// stored, so an unchanged key follows later changes to the default. An identifier the
    /// InputManager does not know gives KeyCode.None.
    /// </summary>
    public KeyCode getKeyMapping(string keyIdentifier)
    {
        KeyCode keyCode;
        if (keyMappings.TryGetValue(keyIdentifier, out keyCode))
        {
            return keyCode;
        }

        KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(keyIdentifier);
        return keyMapping != null ? keyMapping.defaultKeyCode : KeyCode.None;
    }

    public void setKeyMapping(string keyIdentifier, KeyCode keyCode)
    {
        keyMappings[keyIdentifier] = keyCode;
    }

    /// <summary>
    /// The first request for a window stores a new entry with zero position and size. The caller is
    /// handed that same object to change in place, and any change is saved with the next save().
    /// </summary>
    public WindowSettings getWindowSettings(string windowName)
    {
        WindowSettings settings;
        if (!windowSettings.TryGetValue(windowName, out settings))
        {
            settings = new WindowSettings();
            windowSettings[windowName] = settings;
        }

        return settings;
    }

    public void changeTutorialEnabled(bool enabled)
    {
        tutorialEnabled = enabled;
    }

    public void changeRunInBackground(bool value)
    {
        runInBackground = value;
        Application.runInBackground = value;
    }

    public void changeSandboxMoney(bool value)
    {
        sandboxMoney = value;
    }

    public void changeLockCursor(bool value)
    {
        controlsLockCursor = value;
        // Confined keeps the cursor inside the game window but still lets it move.
        Cursor.lockState = value ? CursorLockMode.Confined : CursorLockMode.None;
    }

    /// <summary>
    /// The event tells listeners such as the camera to take the new angle at once.
    /// </summary>
    public void changeCameraRotationSnapAngle(float angle)
    {
        cameraRotationSnapAngle = angle;
        InternalEventManager.Instance.RaiseOnCameraSnapAngledChanged();
    }

    public void changeAudioGlobalSfxVolume(float value)
    {
        audioGlobalSfxVolume = value;
        updateAudioMix();
    }

    public void changeAudioAmbianceVolume(float value)
    {
        audioAmbianceVolume = value;
        updateAudioMix();
    }

    public void changeAudioUIVolume(float value)
    {
        audioUIVolume = value;
        updateAudioMix();
    }

    public void changeAudioBackgroundMusicVolume(float value)
    {
        audioBackgroundMusicVolume = value;
        updateAudioMix();
    }

    public void changeAudioWorldSfxVolume(float value)
    {
        audioWorldSfxVolume = value;
        updateAudioMix();
    }

    public void changeAudioVoicesVolume(float value)
    {
        audioVoicesVolume = value;
        updateAudioMix();
    }

    public void changeAudioRideMusicVolume(float value)
    {
        audioRideMusicVolume = value;
        updateAudioMix();
    }

    // Sets the exposed volume parameters of the master mixer from the volume settings.
    // Voices and ride music are mixed below the world sounds, so their volume is relative to it.
    public void updateAudioMix()
    {
        AudioMixer mixer = ScriptableSingleton<SoundAssetManager>.Instance.masterMixer;
        if (mixer == null)
        {
            return;
        }

        mixer.SetFloat("GlobalSfxVolume", Utility.percentToDb(audioGlobalSfxVolume));
        mixer.SetFloat("AmbianceVolume", Utility.percentToDb(audioAmbianceVolume));
        mixer.SetFloat("UIVolume", Utility.percentToDb(audioUIVolume));
        mixer.SetFloat("BackgroundMusicVolume", Utility.percentToDb(audioBackgroundMusicVolume));
        mixer.SetFloat("WorldSfxVolume", Utility.percentToDb(audioWorldSfxVolume));
        mixer.SetFloat("VoicesVolume", Utility.percentToDb(audioVoicesVolume));
        mixer.SetFloat("RideMusicVolume", Utility.percentToDb(audioRideMusicVolume));
    }

    public void changeGraphicsVSync(bool value)
    {
        graphicsVSync = value;
        // When enabled, at least one vertical blank is waited for, even if graphicsVSyncCount is
        // 0.
        QualitySettings.vSyncCount = value ? Mathf.Max(1, graphicsVSyncCount) : graphicsVSyncCount;
    }

    /// <summary>
    /// The vsync setting is applied again so that a new count takes effect at once while vsync is
    /// on.
    /// </summary>
    public void changeGraphicsVSyncCount(int count)
    {
        graphicsVSyncCount = count;
        changeGraphicsVSync(graphicsVSync);
    }

    public void changeAntiAliasing(AntiAliasing value)
    {
        antiAliasing = value;
        setAntiAliasingState();
    }

    /// <summary>
    /// Does nothing while there is no main camera or no PostProcessLayer on it; the stored value is
    /// applied later by applyPostProcessing.
    /// </summary>
    public void setAntiAliasingState()
    {
        Camera camera = Camera.main;
        if (camera == null)
        {
            return;
        }

        PostProcessLayer postProcessLayer = camera.GetComponent<PostProcessLayer>();
        if (postProcessLayer == null)
        {
            return;
        }

        switch (antiAliasing)
        {
            case AntiAliasing.FXAA:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
                break;
            case AntiAliasing.TAA:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
                break;
            // NONE, and any value outside the enum, turns anti-aliasing off.
            default:
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
                break;
        }
    }

    public void changeGraphicsTiltShiftIntensity(float value)
    {
        graphicsTiltShiftIntensity = value;

        // The null checks let the value be changed when no park or camera is loaded; it is then
        // stored for later use.
        if (GameController.Instance != null && GameController.Instance.cameraController != null)
        {
            GameController.Instance.cameraController.updateTiltShift();
        }
    }

    public void changeGraphicsBloom(bool value)
    {
        graphicsBloom = value;

        if (PostProcessingController.Instance != null)
        {
            PostProcessingController.Instance.enableBloom(value);
        }
    }

    public void changeGraphicsScreenSpaceReflections(bool value)
    {
        graphicsScreenSpaceReflections = value;

        if (PostProcessingController.Instance != null)
        {
            PostProcessingController.Instance.enableScreenSpaceReflections(value);
        }
    }

    public void changeGraphicsAmbientOcclusionIntensity(float value)
    {
        graphicsAmbientOcclusionIntensity = value;

        if (PostProcessingController.Instance != null)
        {
            PostProcessingController.Instance.setAmbientOcclusionIntensity(value);
        }
    }

    public void changeRainEffect(bool value)
    {
        graphicsRainEffect = value;

        if (GameController.Instance != null && GameController.Instance.park != null && GameController.Instance.park.weatherController != null)
        {
            GameController.Instance.park.weatherController.onRainEffectSettingChanged(value);
        }
    }

    /// <summary>
    /// This method and the shadow one below only store the value; they do not touch the renderer.
    /// </summary>
    public void changeGraphicsColorCorrectionFilter(string identifier)
    {
        graphicsColorCorrectionFilterIdentifier = identifier;
    }

    public void changeShadowFadeoutDistance(float value)
    {
        graphicsShadowFadeoutDistance = value;
    }

    public void changeLODBios(float value)
    {
        graphicsLODBias = value;
        QualitySettings.lodBias = value;
    }

    // Post processing lives on the park's camera, so it takes the settings when a park starts
    public void applyPostProcessing()
    {
        changeGraphicsBloom(graphicsBloom);
        changeGraphicsScreenSpaceReflections(graphicsScreenSpaceReflections);
        changeGraphicsAmbientOcclusionIntensity(graphicsAmbientOcclusionIntensity);
        setAntiAliasingState();
    }
}
