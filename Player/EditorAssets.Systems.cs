// The systems part's editor assets: the key mappings of the InputManager, the audio (Caldavo config, the master
// mixer and its groups, a placeholder sound for every sound event), weather and rain, the screenshot camera and the
// UI prefabs of the settings window, content manager, notifications, visualizer legend and tutorial window, put
// together from the game's real components as the editor's assets held them. Art and sounds are blank placeholders
// (sounds are short generated tones).
using System;
using System.Collections.Generic;
using System.Reflection;
using Caldavo;
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    public static partial class EditorAssets
    {
        // made with the audio config, first in each setUp, and shared by the sound assets
        private static AudioMixer mixer;

        #region Key mappings

        // The keys the game's code asks the InputManager for, with their defaults (fixed keys work besides the
        // player's binding), in the groups of the controls settings.
        private static void keyMappings()
        {
            // There are five groups. Each mapping below names its group by one of these
            // identifiers, so an identifier that matches no group here leaves that mapping without
            // a group in the controls settings.
            List<KeyGroup> groups = new List<KeyGroup>
            {
                keyGroup("camera", "Camera"),
                keyGroup("building", "Building"),
                keyGroup("view", "View"),
                keyGroup("windows", "Windows"),
                keyGroup("general", "General"),
            };
            // Each mapping takes an identifier, a group identifier, a display name, a default key
            // and a fixed key. For example, moving the camera forward defaults to W, while UpArrow
            // always works as well; KeyCode.None means there is no fixed key. Pan drag and Cancel
            // pass false for canRebind. Identifiers given as string literals instead of
            // InputManager constants must match the exact strings the game's code asks for.
            List<KeyMapping> mappings = new List<KeyMapping>
            {
                keyMapping(InputManager.KeyCameraMoveUp, "camera", "Move camera forward", KeyCode.W, KeyCode.UpArrow),
                keyMapping(InputManager.KeyCameraMoveDown, "camera", "Move camera back", KeyCode.S, KeyCode.DownArrow),
                keyMapping(InputManager.KeyCameraMoveLeft, "camera", "Move camera left", KeyCode.A, KeyCode.LeftArrow),
                keyMapping(InputManager.KeyCameraMoveRight, "camera", "Move camera right", KeyCode.D, KeyCode.RightArrow),
                keyMapping(InputManager.KeyCameraRotateLeft, "camera", "Rotate camera left", KeyCode.Q, KeyCode.None),
                keyMapping(InputManager.KeyCameraRotateRight, "camera", "Rotate camera right", KeyCode.E, KeyCode.None),
                keyMapping(InputManager.KeyCameraZoomIn, "camera", "Zoom in", KeyCode.PageUp, KeyCode.KeypadPlus),
                keyMapping(InputManager.KeyCameraZoomOut, "camera", "Zoom out", KeyCode.PageDown, KeyCode.KeypadMinus),
                keyMapping(InputManager.KeyCameraRotateDrag, "camera", "Rotate camera (hold and drag)", KeyCode.Mouse2, KeyCode.None),
                keyMapping(InputManager.KeyCameraPanDrag, "camera", "Move camera (hold and drag)", KeyCode.Mouse1, KeyCode.None, false),
                keyMapping("CameraMapView", "camera", "Map view", KeyCode.M, KeyCode.None),
                keyMapping(InputManager.KeyBuildingRotateObject, "building", "Rotate object", KeyCode.R, KeyCode.None),
                keyMapping(InputManager.KeyBuildingChangeHeight, "building", "Change height (hold)", KeyCode.LeftShift, KeyCode.None),
                keyMapping(InputManager.KeyBuildingSnapToHeight, "building", "Snap to height of object under cursor (hold)", KeyCode.LeftControl, KeyCode.None),
                keyMapping(InputManager.KeyBuildingIncreaseObjectSize, "building", "Increase size", KeyCode.Period, KeyCode.None),
                keyMapping(InputManager.KeyBuildingDecreaseObjectSize, "building", "Decrease size", KeyCode.Comma, KeyCode.None),
                keyMapping("PipetteTool", "building", "Pick object (pipette)", KeyCode.P, KeyCode.None),
                keyMapping("HotkeyToggleUnderground", "view", "Toggle underground view", KeyCode.U, KeyCode.None),
                keyMapping("HotkeyToggleScenery", "view", "Hide scenery", KeyCode.H, KeyCode.None),
                keyMapping("HotkeyTogglePaths", "view", "Hide paths", KeyCode.J, KeyCode.None),
                keyMapping("HotkeyToggleAttractions", "view", "Hide attractions", KeyCode.K, KeyCode.None),
                keyMapping("BuildPaths", "windows", "Paths", KeyCode.Alpha1, KeyCode.None),
                keyMapping("BuildAttractions", "windows", "Attractions", KeyCode.Alpha2, KeyCode.None),
                keyMapping("BuildShops", "windows", "Shops", KeyCode.Alpha3, KeyCode.None),
                keyMapping("BuildDeco", "windows", "Scenery", KeyCode.Alpha4, KeyCode.None),
                keyMapping("BuildTerraform", "windows", "Terraforming", KeyCode.Alpha5, KeyCode.None),
                keyMapping("BuildBlueprints", "windows", "Blueprints", KeyCode.Alpha6, KeyCode.None),
                keyMapping("NextTab", "windows", "Next tab", KeyCode.Tab, KeyCode.None),
                keyMapping("PreviousTab", "windows", "Previous tab", KeyCode.BackQuote, KeyCode.None),
                keyMapping("Quicksave", "general", "Quicksave", KeyCode.F5, KeyCode.None),
                keyMapping(InputManager.KeyGeneralCancelAction, "general", "Cancel", KeyCode.Escape, KeyCode.None, false),
            };
            // The lambda captures both lists, so the InputManager asset receives these instances
            // as its private default mappings and groups.
            PlayerLoopHost.LoadAsset<InputManager>(input =>
            {
                Scene.set(input, "defaultKeyMappings", mappings);
                Scene.set(input, "defaultKeyGroups", groups);
            });
        }

        private static KeyGroup keyGroup(string identifier, string name)
        {
            return new KeyGroup(identifier) { keyGroupName = name };
        }

        /// <summary>
        /// canRebind defaults to true, so only mappings that pass false are locked against
        /// rebinding.
        /// </summary>
        private static KeyMapping keyMapping(string identifier, string group, string name, KeyCode defaultKey, KeyCode fixedKey, bool canRebind = true)
        {
            return new KeyMapping(identifier, defaultKey, fixedKey) { keyName = name, keyGroupIdentifier = group, canRebind = canRebind };
        }

        #endregion

        #region Audio

        /// <summary>
        /// The mixer made here is kept in the static field that soundAssetsSystems reads later, so
        /// this method must run first, or masterMixer is set to null. The five config groups are
        /// new AudioMixerGroups, separate from the buses that mixerGroup() creates.
        /// </summary>
        static partial void fillAudioConfig(MConfig config)
        {
            mixer = new AudioMixer { name = "Master" };
            config.Mixer = mixer;
            config.MASTER = new AudioMixerGroup { name = "Master" };
            config.SFX = new AudioMixerGroup { name = "SFX" };
            config.MX = new AudioMixerGroup { name = "Music" };
            config.UI = new AudioMixerGroup { name = "UI" };
            config.VO = new AudioMixerGroup { name = "Voices" };
        }

        // The master mixer with its groups, and a placeholder sound for each sound event: for each music a looping tone of
        // its own (each plays its own song), a shared looping one for ambiences, a short one for the rest, each played
        // through its mixer group.
        static partial void soundAssetsSystems(SoundAssetManager sound)
        {
            sound.masterMixer = mixer;
            // The default and underground snapshots are bare named objects.
            sound.defaultMixSnapshot = new AudioMixerSnapshot { name = "Default" };
            sound.undergroundMixSnapshot = new AudioMixerSnapshot { name = "Underground" };
            // There are six MMixerGroups, each with its own UnityBus of the same name.
            sound.backgroundMusicMixerGroup = mixerGroup("Background Music");
            sound.ambianceMixerGroup = mixerGroup("Ambiance");
            sound.uiSoundsMixerGroup = mixerGroup("UI");
            sound.voicesMixerGroup = mixerGroup("Voices");
            sound.worldSoundEffectsMixerGroup = mixerGroup("World SFX");
            sound.rideMusicMixerGroup = mixerGroup("Ride Music");

            // At the 8000 Hz rate in tone, the shared loop is 32000 samples (220 Hz for 4 s) and
            // the effect tone is 2000 samples (880 Hz for 0.25 s).
            AudioClip loop = tone("Loop", 220f, 4f);
            AudioClip shortTone = tone("Effect", 880f, 0.25f);
            // Reflection visits every public instance field of SoundAssetManager. Only fields
            // typed CaldavoEvent are given a value, and each of them is overwritten whether or not
            // it already held one.
            foreach (FieldInfo field in typeof(SoundAssetManager).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.FieldType != typeof(CaldavoEvent))
                {
                    continue;
                }
                string name = field.Name;
                // A field counts as music by its name prefix; music and ambient fields loop and
                // the rest play once.
                bool music = name.StartsWith("backgroundMusic") || name.StartsWith("introMusic");
                bool looping = music || name.StartsWith("ambient");
                // The first matching test wins. For example, "ambientBirds" goes to ambiance,
                // "confirmSound" to UI, a name starting with "guest" to voices, and any name
                // matching no test to world SFX.
                MMixerGroup group = music ? sound.backgroundMusicMixerGroup
                    : name.StartsWith("ambient") ? sound.ambianceMixerGroup
                    : name.StartsWith("ui") || name == "confirmSound" || name == "cancelSound" || name == "buildError" || name.StartsWith("campaign") ? sound.uiSoundsMixerGroup
                    : name.StartsWith("person") || name.StartsWith("security") || name.StartsWith("guest") || name.StartsWith("entertainer") ? sound.voicesMixerGroup
                    : sound.worldSoundEffectsMixerGroup;
                // Each music field gets a fresh 4 s tone named after the field, whereas every
                // ambient field shares one loop clip and every other field shares the short tone.
                field.SetValue(sound, soundEvent(name, music ? tone(name, 220f, 4f) : looping ? loop : shortTone, looping, group));
            }
        }

        private static MMixerGroup mixerGroup(string name)
        {
            MMixerGroup group = ScriptableObject.CreateInstance<MMixerGroup>();
            group.name = name;
            // The Caldavo group wraps a Unity mixer group of the same name, and that group becomes
            // its UnityBus.
            group.UnityBus = new AudioMixerGroup { name = name };
            return group;
        }

        /// <summary>A sound event of the game playing a placeholder sound through Caldavo.</summary>
        public static CaldavoEvent soundEvent(string name, AudioClip clip, bool looping, MMixerGroup group)
        {
            // Each event gets its own MSound asset with one playable clip. The sound's looping
            // flag and output group decide how Caldavo plays it, and the CaldavoEvent only holds
            // the sound as its mObject.
            MSound sound = ScriptableObject.CreateInstance<MSound>();
            sound.name = name;
            sound.AudioProp.Looping = looping;
            sound.OutputGroup = group;
            sound.AddPlayableItem(clip);
            return new CaldavoEvent { mObject = sound };
        }

        /// <summary>A sine tone as placeholder sound.</summary>
        public static AudioClip tone(string name, float frequency, float seconds)
        {
            // The clip is mono at 8000 samples per second. The sample count rounds up, so 0.25 s
            // gives exactly 2000 samples and any fractional length gains a sample.
            const int rate = 8000;
            float[] samples = new float[Mathf.CeilToInt(rate * seconds)];
            for (int i = 0; i < samples.Length; i++)
            {
                // The amplitude is a quarter of full scale. At 880 Hz one cycle spans 8000 / 880,
                // about 9.09 samples; at 220 Hz it spans about 36.36.
                samples[i] = 0.25f * Mathf.Sin(2f * Mathf.PI * frequency * i / rate);
            }
            // The clip is created with stream set to false, and SetData at offset 0 writes every
            // generated sample from the start of the clip.
            AudioClip clip = AudioClip.Create(name, samples.Length, 1, rate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        #endregion

        #region Weather, light and screenshots

        static partial void prefabsSystems(Dictionary<Prefabs, GameObject> prefabs)
        {
            // the weather of the park with its cloud shadows (an image effect it fades with the cloudiness)
            GameObject weatherGO = blank(Prefabs.WeatherController.ToString());
            ScreenSpaceCloudShadow clouds = child("Cloud Shadows", weatherGO.transform).gameObject.AddComponent<ScreenSpaceCloudShadow>();
            // Shader.Find returns null when no shader of that name is available, so the cloud
            // shadow effect then has no shader.
            clouds.shader = Shader.Find("Hidden/CloudShadow");
            WeatherController weather = weatherGO.AddComponent<WeatherController>();
            weather.cloudShadows = clouds;
            // There is one sprite for each of the four weather states: sunny, cloudy, rain and
            // storm.
            weather.sunnySprite = sprite("Sunny");
            weather.cloudySprite = sprite("Cloudy");
            weather.rainSprite = sprite("Rain");
            weather.stormySprite = sprite("Storm");
            prefabs[Prefabs.WeatherController] = weatherGO;
        }

        static partial void assetsSystems(AssetManager assets)
        {
            // The default key mappings are registered before any of the other system assets.
            keyMappings();

            assets.tutorialGUID = "b7a3e6f0-7c1d-4d2a-9c4e-5f0a1b2c3d4e";
            assets.rainControllerGO = prefab<RainController>("Rain");
            assets.rainSheetsGO = prefab<ParticleSystem>("Rain Sheets");
            assets.lightningStrikeGO = prefab<ParticleSystem>("Lightning Strike");
            // The LightningBolt is added to the object that already carries the LineRenderer from
            // prefab<LineRenderer>.
            LightningBolt bolt = prefab<LineRenderer>("Lightning Bolt").gameObject.AddComponent<LightningBolt>();
            assets.lightningBoltGO = bolt;
            LightningImpact impact = prefab<LightningImpact>("Lightning Impact");
            // The impact has two children: a Flash light of intensity 4 and a Sparks particle
            // system.
            child("Flash", impact.transform).gameObject.AddComponent<Light>().intensity = 4f;
            child("Sparks", impact.transform).gameObject.AddComponent<ParticleSystem>();
            assets.lightningImpactGO = impact;

            GameObject screenshotGO = blank("Park Screenshot Camera");
            Transform screenshotCamera = child("Camera", screenshotGO.transform);
            // The child camera looks down at 45° of pitch and is turned 45° around the vertical.
            screenshotCamera.rotation = Quaternion.Euler(45f, 45f, 0f);
            // The camera is disabled, so Unity does not render it every frame. The
            // ParkScreenshotCamera component sits on the parent object, not on the camera child.
            screenshotCamera.gameObject.AddComponent<Camera>().enabled = false;
            assets.parkScreenshotCameraGO = screenshotGO.AddComponent<ParkScreenshotCamera>();

            assets.dataViewMaterial = material("Data View");
            assets.dataViewMaterialInstanced = material("Data View Instanced");
            // The palette runs from red at 0 through yellow at 0.5 to green at 1 and stays fully
            // opaque. A value of 0.25 therefore evaluates halfway between red and yellow.
            assets.negativeToPositiveColorPalette = ScriptableObject.CreateInstance<PaletteGradient>();
            assets.negativeToPositiveColorPalette.gradient = new Gradient();
            assets.negativeToPositiveColorPalette.gradient.SetKeys(
                new[] { new GradientColorKey(new Color(0.8f, 0f, 0f), 0f), new GradientColorKey(new Color(0.9f, 0.8f, 0f), 0.5f), new GradientColorKey(new Color(0f, 0.8f, 0f), 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        }

        #endregion

        #region UI prefabs

        static partial void uiAssetsSystems(UIAssetManager ui)
        {
            // The two textures are 2×2 placeholders that differ only in their names.
            ui.noImageTexture = new Texture2D(2, 2) { name = "No Image" };
            ui.steamWorkshopProviderIcon = new Texture2D(2, 2) { name = "Steam Workshop" };
            ui.colorMessageBubbleBackgroundError = new Color(0.8f, 0.2f, 0.2f);
            ui.messageBubbleGO = messageBubble();
            ui.confirmationBubbleGO = confirmationBubble();

            ui.keyRebindEntryGO = keyRebindEntry();
            // The stored prefab is the GameObject that carries the header text, not the text
            // component.
            ui.keyRebindGroupHeaderEntryGO = uiPrefab<TextMeshProUGUI>("Key Group Header").gameObject;
            ui.settingsWindowGO = settingsWindow();

            ui.contentManagerItemEntryGO = contentManagerItemEntry();
            // fillUI creates a child for each of the entry's empty serialized references; the
            // Button of the "Shared To" prefab is on the entry's own object.
            ui.contentManagerSharedToEntryGO = fillUI(uiPrefab<Button>("Shared To").gameObject.AddComponent<ContentManagerSharedToEntry>());
            ui.contentManagerWindowGO = contentManagerWindow();
            ui.shareItemWindowGO = shareItemWindow();
            ui.steamWorkshopProviderSpecificContentGO = uiPrefab<SteamWorkshopProviderSpecificContent>("Steam Workshop Terms");

            ui.notificationBarEntryGO = fillUI(uiPrefab<NotificationBarEntry>("Notification Entry"));
            SystemNotification systemNotification = fillUI(uiPrefab<CanvasGroup>("System Notification").gameObject.AddComponent<SystemNotification>());
            ((RectTransform)systemNotification.transform).sizeDelta = new Vector2(300f, 60f);
            ui.systemNotificationGO = systemNotification;

            ui.legendGO = fillUI(uiPrefab<Legend>("Legend"));
            ui.legendEntryGO = fillUI(uiPrefab<LegendEntry>("Legend Entry"));
            TutorialWindow tutorial = fillUI(window<TutorialWindow>("Tutorial", "Tutorial"));
            // Scene.get reads the next button that fillUI created on the line above; wiring it
            // before that fill would find no button.
            UnityEventTools.AddPersistentListener(Scene.get<Button>(tutorial, "nextButton").onClick, tutorial.next);
            ui.tutorialWindowGO = tutorial;
            // Only the RectTransform of the Highlight image is stored.
            ui.highlightGO = uiPrefab<Image>("Highlight").rectTransform;
        }

        // the settings window: its tabs (game, graphics, controls, mods) switched by the toggles of its tab bar
        private static SettingsWindow settingsWindow()
        {
            CanvasGroup root = uiPrefab<CanvasGroup>("Settings Window");
            SettingsWindow window = root.gameObject.AddComponent<SettingsWindow>();
            window.background = Scene.ui<Image>("Background", root.transform);
            // The background is dark grey at 80% opacity.
            window.background.color = new Color(0.1f, 0.1f, 0.1f, 0.8f);
            RectTransform tabBar = Scene.ui<RectTransform>("Tabs", root.transform);
            // The tab bar's ToggleGroup is handed to every settingsWindowTab call, so the tab
            // toggles are grouped together.
            ToggleGroup tabGroup = tabBar.gameObject.AddComponent<ToggleGroup>();
            button("Close", root.transform, window.close);

            // Only the Game tab is passed true, so the window opens on it and the other three tabs
            // start hidden.
            GameSettingsTab game = settingsWindowTab<GameSettingsTab>("Game", root.transform, tabGroup, true);
            wireToggle(game, "showTutorialToggle", game.onShowTutorialChanged);
            wireToggle(game, "runInBackgroundToggle", game.onRunInBackgroundChanged);
            wireToggle(game, "sandboxMoney", game.onSandboxMoneyChanged);
            wireDropdown(game, "unitSystemDropdown", game.onUnitSystemChanged);
            UnityEventTools.AddPersistentListener(Scene.get<TMP_Dropdown>(game, "autosaveIntervalDropdown").onValueChanged, game.onAutosaveIntervalChanged);
            // UI scale ranges from 5 to 20, while the volume sliders below all range from 0 to 1.
            wireSlider(game, "uiScaleSlider", game.onUIScaleChanged, 5f, 20f);
            wireSlider(game, "gridLineIntensitySlider", game.onGridLineIntensityChanged, 0f, 10f);
            wireSlider(game, "worldSfxSlider", game.onWorldSfxValueChanged, 0f, 1f);
            wireSlider(game, "voicesSlider", game.onVoicesValueChanged, 0f, 1f);
            wireSlider(game, "globalSfxSlider", game.onGlobalSfxValueChanged, 0f, 1f);
            wireSlider(game, "ambianceSlider", game.onAmbianceValueChanged, 0f, 1f);
            wireSlider(game, "uiSlider", game.onUIValueChanged, 0f, 1f);
            wireSlider(game, "backgroundMusicSlider", game.onBackgroundMusicValueChanged, 0f, 1f);
            wireSlider(game, "rideMusicSlider", game.onRideMusicValueChanged, 0f, 1f);

            GraphicsSettingsTab graphics = settingsWindowTab<GraphicsSettingsTab>("Graphics", root.transform, tabGroup, false);
            ResolutionEntry resolution = uiPrefab<ResolutionEntry>("Resolution");
            // The toggle is assigned before fillUI runs, so fillUI finds the field filled and does
            // not add a second Toggle child.
            resolution.toggle = resolution.gameObject.AddComponent<Toggle>();
            UnityEventTools.AddPersistentListener(resolution.toggle.onValueChanged, resolution.onSelectionChanged);
            fillUI(resolution);
            // The GraphicsSettingsTab was filled back in settingsWindowTab, but its
            // resolutionEntryGO field ends in "GO", which fillUI skips, so this prefab reference
            // is set here instead.
            graphics.resolutionEntryGO = resolution;
            wireToggle(graphics, "fullscreenToggle", graphics.onFullscreenChanged);
            wireToggle(graphics, "vsyncToggle", graphics.onVSyncChanged);
            wireToggle(graphics, "bloomToggle", graphics.onBloomChanged);
            wireToggle(graphics, "screenSpaceReflectionsToggle", graphics.onScreenSpaceReflectionsChanged);
            wireToggle(graphics, "rainEffectToggle", graphics.onRainEffectChanged);
            wireDropdown(graphics, "monitorSelectionDropdown", graphics.onMonitorChanged);
            wireDropdown(graphics, "framerateCapDropdown", graphics.onFramerateCapChanged);
            wireDropdown(graphics, "antiAliasingDropdown", graphics.onAntiAliasingChanged);
            wireDropdown(graphics, "qualityLevelSelectionDropdown", graphics.onQualityLevelChanged);
            wireDropdown(graphics, "colorCorrectionFilterDropdown", graphics.onColorCorrectionFilterChanged);
            wireSlider(graphics, "tiltShiftIntensitySlider", graphics.onTiltShiftIntensityChanged, 0f, 1f);
            wireSlider(graphics, "shadowFadeoutDistanceSlider", graphics.onShadowFadeoutDistanceChanged, 0f, 1f);
            // The LOD bias slider ranges from 1 to 16.
            wireSlider(graphics, "lodBiasSlider", graphics.onLODBiasChanged, 1f, 16f);
            wireSlider(graphics, "ambientOcclusionSlider", graphics.onAmbientOcclusionIntensityChanged, 0f, 1f);

            ControlSettingsTab controls = settingsWindowTab<ControlSettingsTab>("Controls", root.transform, tabGroup, false);
            wireToggle(controls, "edgeScrollingToggle", controls.onEdgeScrollingChanged);
            wireToggle(controls, "lockCursorToggle", controls.onCursorLockChanged);
            // Snap and free rotation share this group on the tab's own object, so the two toggles
            // exclude each other.
            ToggleGroup rotationGroup = controls.gameObject.AddComponent<ToggleGroup>();
            wireToggle(controls, "cameraSnapRotationToggle", controls.onCameraSnapRotationChanged).group = rotationGroup;
            wireToggle(controls, "cameraFreeRotationToggle", controls.onCameraFreeRotationChanged).group = rotationGroup;
            // The two snap-angle toggles form a separate group on a "Snap Angles" child,
            // independent of the rotation pair.
            ToggleGroup snapGroup = Scene.ui<ToggleGroup>("Snap Angles", controls.transform);
            wireToggle(controls, "cameraSnapDefaultToggle", controls.onCameraSnapAngleDefaultChanged).group = snapGroup;
            wireToggle(controls, "cameraSnapIsoToggle", controls.onCameraSnapAngleIsoChanged).group = snapGroup;
            // All three camera speed sliders range from 0 to 10.
            wireSlider(controls, "panSpeedSlider", controls.onPanSpeedValueChanged, 0f, 10f);
            wireSlider(controls, "zoomSpeedSlider", controls.onZoomSpeedValueChanged, 0f, 10f);
            wireSlider(controls, "cameraRotationSpeedSlider", controls.onRotationSpeedValueChanged, 0f, 10f);

            ModsSettingsTab mods = settingsWindowTab<ModsSettingsTab>("Mods", root.transform, tabGroup, false);
            wireToggle(mods, "disableAllMods", mods.onDisableAllModsChanged);
            return window;
        }

        // a tab of the settings window and the toggle of the tab bar that shows it
        private static T settingsWindowTab<T>(string name, Transform window, ToggleGroup tabGroup, bool visible) where T : MonoBehaviour
        {
            // The tab is filled first, so the fields wired after the call already hold their
            // controls.
            T tab = fillUI(Scene.ui<T>(name, window));
            tab.gameObject.SetActive(visible);
            // The tab toggle's bool goes straight to SetActive on the tab's object. Picking
            // Graphics turns its toggle on, which shows Graphics, and the group turns Game's
            // toggle off, which hides Game.
            toggle(name, tabGroup.transform, tab.gameObject.SetActive, tabGroup, visible);
            return tab;
        }

        private static KeyRebindEntry keyRebindEntry()
        {
            KeyRebindEntry entry = uiPrefab<KeyRebindEntry>("Key Rebind Entry");
            // fillUI must run before the Scene.get calls below, because it creates the rebind,
            // reset and clear buttons that they read.
            fillUI(entry);
            UnityEventTools.AddPersistentListener(Scene.get<Button>(entry, "rebindButton").onClick, entry.toggleIsListening);
            Button reset = Scene.get<Button>(entry, "resetButton");
            // The reset and clear buttons each get their own CanvasGroup on the button's object.
            reset.gameObject.AddComponent<CanvasGroup>();
            UnityEventTools.AddPersistentListener(reset.onClick, entry.resetKey);
            Button clear = Scene.get<Button>(entry, "clearButton");
            clear.gameObject.AddComponent<CanvasGroup>();
            UnityEventTools.AddPersistentListener(clear.onClick, entry.clearKey);
            return entry;
        }

        private static ContentManagerWindow contentManagerWindow()
        {
            ContentManagerWindow window = fillUI(window<ContentManagerWindow>("Content Manager", "ContentManager"));
            // Each of the four tab buttons calls the window's own loader for its kind of content.
            RectTransform tabs = Scene.ui<RectTransform>("Tabs", window.transform);
            button("Blueprints", tabs, window.loadBlueprints);
            button("Parks", tabs, window.loadSavegames);
            button("Scenarios", tabs, window.loadScenarios);
            button("Mods", tabs, window.loadMods);
            return window;
        }

        private static ContentManagerItemEntry contentManagerItemEntry()
        {
            ContentManagerItemEntry entry = uiPrefab<ContentManagerItemEntry>("Content Entry");
            // The delete button is assigned before fillUI, so fillUI leaves that field alone; the
            // share button is created by fillUI and wired after it.
            Scene.set(entry, "deleteButton", deleteButton("deleteButton", entry.transform));
            fillUI(entry);
            UnityEventTools.AddPersistentListener(Scene.get<Button>(entry, "shareButton").onClick, entry.onShare);
            return entry;
        }

        private static ShareItemWindow shareItemWindow()
        {
            ShareItemWindow window = fillUI(window<ShareItemWindow>("Share", "ShareItem"));
            // The upload button and the provider dropdown are read only after fillUI has created
            // them.
            UnityEventTools.AddPersistentListener(Scene.get<Button>(window, "uploadButton").onClick, window.onShare);
            wireDropdown(window, "providerSelectionDropdown", window.onChangeSelectedContentProvider);
            return window;
        }

        private static MessageBubble messageBubble()
        {
            MessageBubble bubble = uiPrefab<MessageBubble>("Message Bubble");
            // The arrow is set before fillUI, so fillUI does not add a second arrow child.
            bubble.arrow = Scene.ui<Image>("Arrow", bubble.transform).rectTransform;
            return fillUI(bubble);
        }

        private static ConfirmationBubble confirmationBubble()
        {
            // The confirmation bubble is not passed through fillUI, so only its arrow and two
            // buttons are built.
            ConfirmationBubble bubble = uiPrefab<ConfirmationBubble>("Confirmation Bubble");
            bubble.arrow = Scene.ui<Image>("Arrow", bubble.transform).rectTransform;
            button("Confirm", bubble.transform, bubble.confirm);
            button("Cancel", bubble.transform, bubble.cancel);
            return bubble;
        }

        /// <summary>
        /// Each serialized reference of the component to a UI object that is still empty gets a child object carrying
        /// the field's type, named after the field (the game's components among them filled the same way; buttons and
        /// toggles with a label), as the editor's prefab or scene held them. Prefab references (…GO) are left alone.
        /// </summary>
        public static T fillUI<T>(T component) where T : Component
        {
            // A depth of 3 fills the component's own references plus two further levels of the
            // game's components inside them.
            fillUI(component, 3);
            return component;
        }

        private static void fillUI(Component component, int depth)
        {
            // The walk goes up the base types and stops before MonoBehaviour. DeclaredOnly visits
            // each field once, with the type that declares it, and a chain that never reaches
            // MonoBehaviour stops at null.
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type fieldType = field.FieldType;
                    // Abstract component types are left out because AddComponent cannot create
                    // them.
                    bool isUIReference = fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract);
                    // The cast to UnityEngine.Object makes the comparison use Unity's null check,
                    // so a reference to a destroyed object counts as empty and gets replaced.
                    if (!isUIReference || !isSerialized(field) || field.Name.EndsWith("GO") || (field.GetValue(component) as Object) != null)
                    {
                        continue;
                    }

                    // The child is named after the field and has a RectTransform from the start.
                    GameObject child = new GameObject(field.Name, typeof(RectTransform));
                    child.transform.SetParent(component.transform, false);
                    if (fieldType == typeof(GameObject))
                    {
                        field.SetValue(component, child);
                        continue;
                    }

                    // A Transform or RectTransform field takes the child's own transform, because
                    // a second transform cannot be added; any other type is added as a new
                    // component.
                    Component value = fieldType == typeof(RectTransform) || fieldType == typeof(Transform) ? child.transform : child.AddComponent(fieldType);
                    if (value is Button || value is Toggle)
                    {
                        Scene.ui<TextMeshProUGUI>("Label", child.transform);
                    }
                    // Only types from the game's assembly are descended into. In this trace,
                    // fillUI(top, 3) recurses at depth 2, that call recurses at depth 1, and the
                    // depth-1 call fills its fields but goes no deeper, so a type holding a field
                    // of its own type cannot recurse without end.
                    if (depth > 1 && value.GetType().Assembly == typeof(GameController).Assembly)
                    {
                        fillUI(value, depth - 1);
                    }
                    if (value is ProgressIcon)
                    {
                        progressStates((ProgressIcon)value);
                    }
                    // The field is set after the child has been filled, so the component receives
                    // a value that is complete.
                    field.SetValue(component, value);
                }
            }
        }

        // the component's serialized control (filled by fillUI), wired to call as the inspector wires it
        public static Toggle wireToggle(Component component, string field, UnityAction<bool> call)
        {
            // The field must already hold a Toggle, either from fillUI or from an earlier
            // assignment. The toggle is returned so that callers can put it into a ToggleGroup.
            Toggle toggle = Scene.get<Toggle>(component, field);
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, call);
            return toggle;
        }

        private static void wireSlider(Component component, string field, UnityAction<float> call, float min, float max)
        {
            Slider slider = Scene.get<Slider>(component, field);
            // The range is set before the listener is added, and the same min and max are baked
            // into the prefab's slider.
            slider.minValue = min;
            slider.maxValue = max;
            UnityEventTools.AddPersistentListener(slider.onValueChanged, call);
        }

        public static void wireDropdown(Component component, string field, UnityAction<int> call)
        {
            // The dropdown passes the selected option's index as the int to the call.
            UnityEventTools.AddPersistentListener(Scene.get<TMP_Dropdown>(component, field).onValueChanged, call);
        }

        #endregion
    }
}
