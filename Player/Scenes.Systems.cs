// The systems part of the scenes: the notification bar and the system notifications, the light rig with its mood
// controller, the camera's image effects, the debug windows, the visualizers button with its window, the tutorial's
// controller and the scaled overlay the settings window opens in, put together from the game's components as the
// editor's scenes held them.
using System;
using System.Collections.Generic;
using Parkitect.Tutorial;
using Parkitect.UI;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// Only the overlay and the audio mix are added here. audioMix finds the AudioController
        /// that audio() made, so this must run after audio(), as buildCampaignMap does.
        /// </summary>
        static partial void campaignMapSystems(Canvas menuCanvas)
        {
            scaledOverlay(menuCanvas);
            audioMix();
        }

        /// <summary>
        /// Order matters here: audioMix needs the AudioController from audio(), lightRig needs the
        /// GameController, and cameraEffects needs the main camera. buildPark creates all three
        /// before calling this.
        /// </summary>
        static partial void parkSystems(Canvas canvas)
        {
            scaledOverlay(canvas);
            audioMix();
            notificationBar(canvas);
            RectTransform systemNotifications = Scene.ui<SystemNotificationManager>("System Notifications", canvas.transform).GetComponent<RectTransform>();
            systemNotifications.sizeDelta = new Vector2(320f, 200f);

            lightRig();
            cameraEffects(Camera.main);

            // The Button is added first and VisualizersButton on the same object. Its onClick then
            // persistently calls visualizers.onClick, which has the window as windowGO.
            VisualizersButton visualizers = Scene.ui<Button>("Visualizers", canvas.transform).gameObject.AddComponent<VisualizersButton>();
            visualizers.windowGO = visualizersWindow();
            visualizers.gameObject.AddComponent<UITag>().tagString = "VisualizersButton";
            UnityEventTools.AddPersistentListener(visualizers.GetComponent<Button>().onClick, visualizers.onClick);

            // The tutorial controller sits on its own object, with none of its fields set here.
            new GameObject("Tutorial").AddComponent<TutorialController>();

            // the debug windows, in a park started with the debug preferences' debug drawing on; they draw while it is on
            GameObject debug = new GameObject("Debug");
            // The active state is set before the components are added. When the preference is off,
            // none of the debug components wake until something activates this object, and the
            // preference is read only once, at build time.
            debug.SetActive(ScriptableSingleton<DebugPreferences>.Instance.drawDebugUI);
            foreach (Type window in new[] { typeof(DebugSettingsMenu), typeof(DebugInformation), typeof(DebugObjectToolsMenu), typeof(DebugParkSettings),
                typeof(DebugRideInterests), typeof(DebugShopInterests), typeof(DebugInformationGuests), typeof(CameraPanning),
                EditorAssets.internalType("AchievementsDebugWindow") })
            {
                debug.AddComponent(window);
            }
        }

        // the overlay over everything, scaled with the UI, that the settings window opens in
        private static void scaledOverlay(Canvas canvas)
        {
            // Sized to the screen's pixel width and height as they are when the scene is built.
            RectTransform overlay = Scene.ui<UIScaledOverlayController>("Scaled Overlay", canvas.transform).GetComponent<RectTransform>();
            overlay.sizeDelta = new Vector2(Screen.width, Screen.height);
        }

        // how loud the world's sounds, voices and ambiences are from close up (1) to far out (0)
        private static void audioMix()
        {
            // AnimationCurve.Linear maps zoom 0 to the first value and zoom 1 to 1. Far out,
            // effects play at 0.25, voices at 0 and ambience at 0.5. Halfway (0.5), they play at
            // 0.625, 0.5 and 0.75.
            AudioController audio = UnityEngine.Object.FindObjectOfType<AudioController>();
            audio.SfxVolumeOverZoom = AnimationCurve.Linear(0f, 0.25f, 1f, 1f);
            audio.VoVolumeOverZoom = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            audio.AmbianceVolumeOverZoom = AnimationCurve.Linear(0f, 0.5f, 1f, 1f);
        }

        // the notification bar at the right edge with its toggle button, the peeking notification and a style per notification type
        private static void notificationBar(Canvas canvas)
        {
            // The bar is built inactive and only switched on at the end, so NotificationBar wakes
            // only after every reference and style below is in place.
            GameObject barGO = Scene.inactiveUI("Notification Bar", canvas.transform);
            ((RectTransform)barGO.transform).sizeDelta = new Vector2(320f, 600f);
            NotificationBar bar = barGO.AddComponent<NotificationBar>();

            NotificationPeekEntry peek = Scene.ui<CanvasGroup>("Peek", barGO.transform).gameObject.AddComponent<NotificationPeekEntry>();
            ((RectTransform)peek.transform).sizeDelta = new Vector2(300f, 60f);
            Scene.set(bar, "peekNotification", EditorAssets.fillUI(peek));

            // The toggle lives on the canvas itself, not inside the bar. Its Toggle's value
            // changes persistently call bar.onToggleVisibility.
            NotificationBarToggleButton toggleButton = Scene.ui<CanvasGroup>("Toggle", canvas.transform).gameObject.AddComponent<NotificationBarToggleButton>();
            EditorAssets.fillUI(toggleButton);
            Toggle toggle = toggleButton.gameObject.AddComponent<Toggle>();
            UnityEventTools.AddPersistentListener(toggle.onValueChanged, bar.onToggleVisibility);
            // alertCounter is read from the toggle button only after fillUI has run on it. The
            // same object then serves the bar as its ongoing-notifications counter, with a Count
            // text added under it.
            GameObject counter = Scene.get<GameObject>(toggleButton, "alertCounter");
            Scene.set(bar, "notificationBarToggleButton", toggleButton);
            Scene.set(bar, "ongoingNotificationsCounter", counter);
            Scene.set(bar, "ongoingNotificationsCounterText", Scene.ui<TextMeshProUGUI>("Count", counter.transform));

            // Slide-in and slide-out share one clip, and every notification type shares the chime.
            // Each still gets its own sound event.
            AudioClip slide = EditorAssets.tone("Slide", 660f, 0.2f);
            AudioClip chime = EditorAssets.tone("Chime", 990f, 0.3f);
            Caldavo.MMixerGroup uiGroup = ScriptableSingleton<SoundAssetManager>.Instance.uiSoundsMixerGroup;
            Scene.set(bar, "soundSlideIn", EditorAssets.soundEvent("Notification Slide In", slide, false, uiGroup));
            Scene.set(bar, "soundSlideOut", EditorAssets.soundEvent("Notification Slide Out", slide, false, uiGroup));
            List<NotificationStyle> styles = new List<NotificationStyle>();
            // One style is made per enum value. BROKEN_RIDE and PERSON_DEATH get the red
            // background (0.9, 0.4, 0.4), and every other type gets white. The sound event is
            // named from the type, for example Notification BROKEN_RIDE.
            foreach (Notification.Type type in Enum.GetValues(typeof(Notification.Type)))
            {
                bool alert = type == Notification.Type.BROKEN_RIDE || type == Notification.Type.PERSON_DEATH;
                styles.Add(new NotificationStyle
                {
                    notificationType = type,
                    backgroundColor = alert ? new Color(0.9f, 0.4f, 0.4f) : Color.white,
                    sound = EditorAssets.soundEvent("Notification " + type, chime, false, uiGroup),
                });
            }
            Scene.set(bar, "notificationStyles", styles.ToArray());
            // fillUI runs on the bar only after its fields are set, just before it is activated.
            EditorAssets.fillUI(bar);
            barGO.SetActive(true);
        }

        // the sun (key light) and the sky's fill light, whose mood follows the weather and the time of day
        private static void lightRig()
        {
            // The rig stays inactive while its lights, correction curves and night colour are set,
            // so LightMoodController wakes with all of them assigned.
            GameObject rig = new GameObject("Light Rig");
            rig.SetActive(false);
            Light keyLight = new GameObject("Key Light").AddComponent<Light>();
            keyLight.type = LightType.Directional;
            keyLight.intensity = 1f;
            keyLight.shadowStrength = 0.6f;
            keyLight.transform.SetParent(rig.transform, false);
            keyLight.transform.rotation = Quaternion.Euler(35f, 315f, 0f);
            // The fill light keeps its default local rotation under the rig, so it shines along
            // the rig's forward axis at half the key light's intensity.
            Light fillLight = new GameObject("Fill Light").AddComponent<Light>();
            fillLight.type = LightType.Directional;
            fillLight.intensity = 0.5f;
            fillLight.transform.SetParent(rig.transform, false);
            LightMoodController mood = rig.AddComponent<LightMoodController>();
            mood.keyLight = keyLight;
            mood.fillLight = fillLight;
            mood.c = rig.AddComponent<ColorCorrectionCurves>();
            mood.ambientColorNight = new Color(0.1f, 0.12f, 0.25f);
            // A procedural sky is made only when the scene has no skybox yet, so an existing one
            // is kept.
            if (RenderSettings.skybox == null)
            {
                RenderSettings.skybox = new Material(Shader.Find("Skybox/Procedural")) { name = "Sky" };
                RenderSettings.skybox.SetFloat("_Exposure", 1f);
            }
            rig.SetActive(true);
            // Handed to the GameController that buildPark created, after the rig is active.
            UnityEngine.Object.FindObjectOfType<GameController>().lightRig = rig;
        }

        // the park camera's stats view (for the visualizers) and post processing
        private static void cameraEffects(Camera camera)
        {
            GameObject cameraGO = camera.gameObject;
            // The post processing layer is added with no settings set here. The stats view gets an
            // empty replacement list, so it replaces no shaders, and a single tone serves as both
            // its on and off sound.
            cameraGO.AddComponent<PostProcessLayer>();
            StatsViewImageEffect statsView = cameraGO.AddComponent<StatsViewImageEffect>();
            statsView.shader = Shader.Find("Hidden/StatsView");
            statsView.replacedShaders = new StatsViewImageEffect.ShaderReplacement[0];
            Caldavo.MMixerGroup uiGroup = ScriptableSingleton<SoundAssetManager>.Instance.uiSoundsMixerGroup;
            AudioClip whoosh = EditorAssets.tone("Stats View", 440f, 0.3f);
            statsView.turnOnSound = EditorAssets.soundEvent("Stats View On", whoosh, false, uiGroup);
            statsView.turnOffSound = EditorAssets.soundEvent("Stats View Off", whoosh, false, uiGroup);
        }

        // the visualizers window: view toggles, the see-through slider, the park visualizers and the guests' stat views
        private static ParkVisualizersWindow visualizersWindow()
        {
            // fillUI runs on the window before the wiring, and the toggles, slider and dropdown
            // are then found by the window's field names. The slider's field name,
            // seeThoughObjectsAlphaSlider, is used as it stands.
            ParkVisualizersWindow window = EditorAssets.fillUI(EditorAssets.window<ParkVisualizersWindow>("Visualizers", "ParkVisualizers"));
            EditorAssets.wireToggle(window, "undergroundToggle", window.toggleShowUnderground);
            EditorAssets.wireToggle(window, "terrainGridToggle", window.toggleShowGrid);
            EditorAssets.wireToggle(window, "hideSceneryToggle", window.toggleHideScenery);
            EditorAssets.wireToggle(window, "hidePathsToggle", window.toggleHidePaths);
            EditorAssets.wireToggle(window, "hideAttractionsToggle", window.toggleHideAttractions);
            UnityEventTools.AddPersistentListener(Scene.get<Slider>(window, "seeThoughObjectsAlphaSlider").onValueChanged, window.onChangeSeeThroughObjectsAlpha);
            EditorAssets.wireDropdown(window, "peopleVisualizationDropdown", window.changePeopleVisualization);
            // With allowSwitchOff, at most one park visualizer can be on at a time, and clicking
            // the active one turns them all off. Each toggle is passed this group.
            ToggleGroup parkVisualizers = Scene.ui<ToggleGroup>("Park Visualizers", window.transform);
            parkVisualizers.allowSwitchOff = true;
            EditorAssets.toggle("Decoration", parkVisualizers.transform, window.toggleShowDecoration, parkVisualizers);
            EditorAssets.toggle("Rain Protection", parkVisualizers.transform, window.toggleShowRainProtection, parkVisualizers);
            EditorAssets.toggle("Trash", parkVisualizers.transform, window.toggleShowTrash, parkVisualizers);
            EditorAssets.toggle("Vandalism", parkVisualizers.transform, window.toggleShowVandalism, parkVisualizers);
            return window;
        }
    }
}
