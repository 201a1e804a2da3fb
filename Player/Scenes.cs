// The scenes that the game's code loads. Unity scenes are editor-made assets; here each scene is the
// code that puts its objects together with the game's real components and the references the editor
// would have set, as the Unity player would load them.
using System.Linq;
using Caldavo;
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        public const string campaignMap = "campaignMap";
        public const string credits = "credits";

        /// <summary>Registers the scenes in the build's order, with the stand-in's data folder at dataRoot.</summary>
        public static void register(string dataRoot)
        {
            PlayerLoopHost.DataRoot = dataRoot;
            PlayerLoopHost.RegisterScene(campaignMap, 0, buildCampaignMap);
            PlayerLoopHost.RegisterScene(Loader.parkSceneName, 1, buildPark);
            PlayerLoopHost.RegisterScene(credits, 2, buildCredits);
        }

        // The boot scene: the campaign map with the splash menu over it.
        private static void buildCampaignMap()
        {
            EditorAssets.setUp();

            Canvas menuCanvas = Scene.canvas("Menu Canvas");
            UIWindowsController windows = Scene.ui<UIWindowsController>("Windows", menuCanvas.transform);
            Scene.eventSystem();

            SplashMenu splashMenu = Scene.ui<SplashMenu>("Splash Menu", menuCanvas.transform);
            Scene.set(splashMenu, "canvasGroup", splashMenu.gameObject.AddComponent<CanvasGroup>());
            Scene.set(splashMenu, "versionNameText", Scene.ui<TextMeshProUGUI>("Version", splashMenu.transform));
            RectTransform versionPanel = Scene.ui<RectTransform>("Newest Version", splashMenu.transform);
            Scene.set(splashMenu, "newestAvailableVersionPanel", versionPanel);
            Scene.set(splashMenu, "newestAvailableVersionNameText", Scene.ui<TextMeshProUGUI>("Newest Version Name", versionPanel));
            splashMenuButtons(splashMenu);

            CampaignUIController campaignUI = Scene.ui<CampaignUIController>("Campaign UI", menuCanvas.transform);

            CampaignMapController map = new GameObject("Campaign Map").AddComponent<CampaignMapController>();
            map.menuCanvas = menuCanvas;
            map.splashMenu = splashMenu;
            map.scenarioTree = new GameObject("Scenario Tree");
            map.clouds = new GameObject("Clouds").AddComponent<CloudLayer>();
            map.clouds.cloudGOs = new[] { EditorAssets.blank("Cloud") };
            map.clouds.sizeX = 8;
            map.clouds.sizeZ = 4;
            map.confettiParticles = new GameObject("Confetti").AddComponent<ParticleSystem>();
            map.trophyUnlockCamera = new GameObject("Trophy Camera").AddComponent<Camera>().gameObject.AddComponent<TrophyUnlockCamera>();
            map.cloudMaterial = new Material(Shader.Find("Standard"));
            map.grassMaterial = new Material(Shader.Find("Standard"));
            map.snowTexture = new Texture2D(2, 2);
            campaignMarkers(map.scenarioTree.transform);

            // looking down on the map from in front of the first markers, panned as far as the last one
            GameObject cameraGO = mainCamera();
            cameraGO.transform.position = new Vector3(0f, 12f, -12f);
            cameraGO.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
            cameraGO.AddComponent<CameraControllerCampaignMap>().maxPos = map.scenarioTree.GetComponentsInChildren<ScenarioMarker>().Max(marker => marker.transform.position.x);

            audio();
            campaignMapStart(menuCanvas);
            campaignMapSystems(menuCanvas);
        }

        // The park scene: the GameController (which finds or makes the Park), its camera and the park's UI.
        private static void buildPark()
        {
            EditorAssets.setUp();

            Canvas canvas = Scene.canvas("UI Canvas");
            Scene.ui<UIWindowsController>("Windows", canvas.transform);
            Scene.eventSystem();

            new GameObject("Game Controller").AddComponent<GameController>();
            new GameObject("Event Manager").AddComponent<EventManager>();
            new GameObject("Scenario Editor").AddComponent<ScenarioEditorController>();

            // the narrow view of the game's camera, which the controller's zoom numbers are made for (as the campaign map's);
            // its listener hears the park from near what the zoomed-in camera looks at: 15 ahead, the nearest zoom (25) less 10
            GameObject parkCamera = mainCamera();
            parkCamera.GetComponent<Camera>().fieldOfView = 14f;
            parkCamera.AddComponent<CameraController>();
            parkCamera.GetComponentInChildren<AudioListener>().transform.localPosition = Vector3.forward * 15f;

            audio();
            parkStart(canvas);
            parkBuilding(canvas);
            parkRides(canvas);
            parkPeople(canvas);
            parkManagement(canvas);
            parkSystems(canvas);
        }

        // Each part of the game adds the objects it needs to a scene in its own file (Scenes.<Part>.cs).
        static partial void campaignMapStart(Canvas menuCanvas);
        static partial void campaignMapSystems(Canvas menuCanvas);
        static partial void parkStart(Canvas canvas);
        static partial void parkBuilding(Canvas canvas);
        static partial void parkRides(Canvas canvas);
        static partial void parkPeople(Canvas canvas);
        static partial void parkManagement(Canvas canvas);
        static partial void parkSystems(Canvas canvas);

        private static void buildCredits()
        {
            EditorAssets.setUp();

            Canvas canvas = Scene.canvas("Credits Canvas");
            Scene.eventSystem();
            CreditsController creditsController = Scene.ui<CreditsController>("Credits", canvas.transform);
            ScrollRect scrollRect = Scene.ui<ScrollRect>("Scroll View", creditsController.transform);
            scrollRect.content = Scene.ui<RectTransform>("Content", scrollRect.transform);
            Scene.set(creditsController, "scrollRect", scrollRect);
            Scene.set(creditsController, "screenHeightSpacer", Scene.ui<LayoutElement>("Spacer", scrollRect.content));
            Scene.set(creditsController, "screenHeightHalfSpacers", new LayoutElement[0]);
            Scene.set(creditsController, "scrollbarCanvasGroup", Scene.ui<CanvasGroup>("Scrollbar", creditsController.transform));
            creditsController.fadeBackgroundToColor = Color.black;
            creditsLines(scrollRect.content);

            mainCamera();
            audio();
        }

        private static GameObject mainCamera()
        {
            GameObject cameraGO = new GameObject("Main Camera");
            cameraGO.tag = "MainCamera";
            cameraGO.AddComponent<Camera>();
            new GameObject("Audio Listener").AddComponent<AudioListener>().transform.SetParent(cameraGO.transform, false);
            return cameraGO;
        }

        // the game's sounds, played through Caldavo with the audio config
        private static void audio()
        {
            AudioController audio = new GameObject("Audio").AddComponent<AudioController>();
            audio.Config = EditorAssets.audioConfig;
        }
    }
}
