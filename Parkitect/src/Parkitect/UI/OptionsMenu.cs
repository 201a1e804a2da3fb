/*
 * Provides the in-game pause menu, with at most one instance at a time. Awake pushes input and
 * camera locks, hides most UI canvases, pauses game speed, blurs the camera and forces the default
 * cursor. hide reverses the canvas visibility and game speed, then starts a fade-out coroutine
 * that destroys the menu and clears the static instance. OnDestroy pops the locks and restores the
 * cursor. The save and load windows take the menu's escape handler off the escape hierarchy and
 * push it back when they close. Button states are recomputed at Start and after every game save.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
    public class OptionsMenu : MonoBehaviour
    {
        /// <summary>
        /// The static instance is assigned in launch and cleared only at the end of animateHide, so
        /// it stays set while the menu is fading out.
        /// </summary>
        public static OptionsMenu instance { get; private set; }

        public Button quitButton;
        public Button saveButton;
        public Button statsButton;

        [SerializeField] private CanvasGroup canvasGroup;
        
        [SerializeField] private RectTransform stillSavingMessageContent;
        [SerializeField] private RectTransform saveWarningMessageContent;
        [SerializeField] private TextMeshProUGUI saveWarningMessage;

        private RectTransform rectTransform;

        /// <summary>
        /// Holds Time.timeScale as read in show, so hide can restore the speed the game had before
        /// the menu paused it.
        /// </summary>
        private float gameSpeed;
        private CursorType ingameCursorType;

        /// <summary>
        /// Returns the existing instance when there is one, so repeated calls never stack menus.
        /// </summary>
        public static OptionsMenu launch()
        {
            if (instance == null)
                instance = Instantiate(UIAssetManager.Instance.optionsMenuGO);

            return instance;
        }

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();

            // These locks are popped in OnDestroy, so each menu pushes and pops exactly one of
            // each.
            GameController.Instance.pushGameInputLock();
            GameController.Instance.pushCameraControlLock();

            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the new parent.
            rectTransform.SetParent(UIWindowsController.Instance.transform, false);

            // The stats button shows only when Steam is initialized and the park has achievements
            // enabled.
            statsButton.gameObject.SetActive(SteamManager.Initialized && GameController.Instance.park.achievementController.achievementsEnabled);

            show();

            // The cursor in use before the menu opened is stored first, so OnDestroy can put it
            // back after the forced default.
            ingameCursorType = CursorManager.Instance.cursorType;
            CursorManager.Instance.setCursorType(CursorType.DEFAULT_FORCE);

            EventManager.Instance.OnGameSaved += onGameSaved;
        }

        private void onGameSaved()
        {
            updateButtonStates();
        }

        private void Start()
        {
            updateButtonStates();
        }

        /// <summary>
        /// Save is blocked when the scenario editor check fails or while a save is still in
        /// progress; quit is blocked only while saving.
        /// </summary>
        private void updateButtonStates()
        {
            bool canSave = true;
            bool canQuit = true;

            if (GameController.Instance.isInScenarioEditor)
            {
                ScenarioSaveChecker.ScenarioSaveResult result = ScenarioSaveChecker.check();
                if (!result.canSave)
                {
                    canSave = false;
                    // In the scenario editor, the check's error text is attached to the save
                    // button so the reason it is disabled is shown next to it.
                    FormValidation.showError(saveButton.GetComponent<RectTransform>(), result.error, false);
                }
            }

            // if game is still saving, disable buttons
            if (!GameController.Instance.finishedSavingGame)
            {
                canSave = false;
                canQuit = false;
            }

            // The still-saving message is visible exactly while finishedSavingGame is false.
            stillSavingMessageContent.gameObject.SetActive(!GameController.Instance.finishedSavingGame);

            // The save-age warning is updated only when quitting is allowed, so while saving it
            // keeps whatever state it had before.
            if(canQuit)
            {
                // Update save message
                int secondsSinceSave = Mathf.RoundToInt(MathUtility.floorToNearest(Time.realtimeSinceStartup - GameController.Instance.lastSaveTime, 60));
                if (secondsSinceSave >= 300)
                {
                    saveWarningMessageContent.gameObject.SetActive(true);
                    saveWarningMessage.text = I18N.GetString("The last time this park has been saved is {0} ago", TextUtility.formatTimeMinutes(secondsSinceSave));
                }
                else
                    saveWarningMessageContent.gameObject.SetActive(false);
            }

            saveButton.interactable = canSave;
            quitButton.interactable = canQuit;
        }

        private void OnDestroy()
        {
            // The escape handler is removed here as well, for a menu destroyed without going
            // through hide; removing it twice is the same call either way.
            EscapeHierarchy.Instance.remove(hide);

            GameController.Instance.popGameInputLock();
            GameController.Instance.popCameraControlLock();
            
            // use previous cursor type
            CursorManager.Instance.setCursorType(ingameCursorType);

            EventManager.Instance.OnGameSaved -= onGameSaved;
        }

        private void show()
        {
            EscapeHierarchy.Instance.push(hide);

            GameController.Instance.setUICanvasVisibility(
                UICanvas.UICanvasTag.Menu |
                UICanvas.UICanvasTag.Notification |
                UICanvas.UICanvasTag.WorldOverlay |
                UICanvas.UICanvasTag.WorldSpace |
                UICanvas.UICanvasTag.Tutorial
            , false);

            // Running coroutines are stopped first so the show animation does not compete with an
            // earlier one on alpha and blur.
            StopAllCoroutines();
            StartCoroutine(animateShow());

            // The current time scale is captured before the game is paused, so hide can restore
            // it.
            gameSpeed = Time.timeScale;
            GameController.Instance.setGameSpeed(0);
        }

        public void hide()
        {
            EscapeHierarchy.Instance.remove(hide);

            GameController.Instance.setUICanvasVisibility(
                UICanvas.UICanvasTag.Menu |
                UICanvas.UICanvasTag.Notification |
                UICanvas.UICanvasTag.WorldOverlay |
                UICanvas.UICanvasTag.WorldSpace |
                UICanvas.UICanvasTag.Tutorial
            , true);

            // The menu is not destroyed here; animateHide destroys it after the fade finishes.
            StartCoroutine(animateHide());
            GameController.Instance.setGameSpeed(gameSpeed);
        }

        public void onSave()
        {
            // The escape handler is taken off while the save window is open, so Escape is not
            // handled by this menu; it is pushed back when that window closes.
            EscapeHierarchy.Instance.remove(hide);

            var window = UIWindowsController.Instance.spawnWindowFromPrefab<SaveGameWindow>(UIAssetManager.Instance.saveGameWindowGO);
            window.windowFrame.centerToScreen();
            window.windowFrame.OnClose += delegate(UIWindowFrame windowFrame)
            {
                EscapeHierarchy.Instance.push(hide);
            };
        }

        public void onLoad()
        {
            EscapeHierarchy.Instance.remove(hide);

            var window = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(UIAssetManager.Instance.loadGameWindowGO);
            window.windowFrame.centerToScreen();

            // The scenario editor lists and loads scenarios in scenario mode; otherwise normal
            // savegames are loaded in normal mode.
            SavegameManager savegameManager = GameController.Instance.isInScenarioEditor ? SavegameManager.Scenarios : SavegameManager.Savegames;
            window.savegamePicker.setSavegameManager(savegameManager);

            window.OnLoad += delegate(SavegameFile savegameFile)
            {
                GameController.GameMode gameMode = GameController.Instance.isInScenarioEditor? GameController.GameMode.SCENARIO: GameController.GameMode.NORMAL;
                // The last argument is true for any savegame whose content source is not built-in.
                Loader.Instance.loadSavegame(savegameFile.path, gameMode, null, savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN);
            };

            window.windowFrame.OnClose += delegate(UIWindowFrame windowFrame){
                EscapeHierarchy.Instance.push(hide);
            };
        }

        public void openSettings()
        {
            Instantiate(UIAssetManager.Instance.settingsWindowGO);
        }

        public void onOpenStatsWindow()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<StatWindow>(UIAssetManager.Instance.statWindowGO);
            // Each of these windows opens first, then the menu hides, which also restores canvas
            // visibility and game speed.
            hide();
        }

        public void onOpenAchievementsWindow()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(UIAssetManager.Instance.achievementWindowGO);
            hide();
        }

        public void onOpenContentManager()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<ContentManagerWindow>(UIAssetManager.Instance.contentManagerWindowGO);
            hide();
        }

        public void onQuit()
        {
            // Quitting needs a confirmation bubble anchored to the quit button before the game
            // returns to the campaign map.
            ConfirmationBubble.launch(quitButton.transform as RectTransform, delegate
            {
                GameController.Instance.quitToCampaignMap();
            });
        }

        /// <summary>
        /// Fades the menu in over about a fifth of a second of unscaled time. For example, at 60
        /// frames per second t rises by about 0.083 per frame and reaches 1 after 12 frames, while
        /// the blur size goes from 0 to 3.
        /// </summary>
        private System.Collections.IEnumerator animateShow()
        {
            BlurOptimized blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
            blur.enabled = true;

            // Show UI
            var windows = UIWindowsController.Instance.getWindows();

            float t = 0;
            while (t < 1)
            {
                // Unscaled delta time is not affected by Time.timeScale, and the clamp makes the
                // last step land exactly on 1.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);

                // fade in game menu
                canvasGroup.alpha = t;

                // smoothly fade out ui windows
                for (int i = 0; i < windows.Count; i++)
                {
                    UIWindowFrame frame = windows[i];
                    // Min only ever lowers a window's alpha, so windows that are already fainter
                    // are not brightened during the fade-in.
                    frame.canvasGroup.alpha = Mathf.Min(frame.canvasGroup.alpha, 1 - t);
                }

                // smoothly blur the background to 3
                blur.blurSize = t * 3;

                yield return null;
            }
        }

        private System.Collections.IEnumerator animateHide()
        {
            BlurOptimized blur = Camera.main.gameObject.GetComponent<BlurOptimized>();

            var windows = UIWindowsController.Instance.getWindows();

            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);

                // fade out game menu
                canvasGroup.alpha = 1 - t;

                for (int i = 0; i < windows.Count; i++)
                {
                    UIWindowFrame frame = windows[i];

                    // fade in ui windows
                    frame.canvasGroup.alpha = Mathf.Min(frame.getTargetAlpha(), Mathf.Max(t, frame.canvasGroup.alpha));
                }

                // remove blur from background
                blur.blurSize = 3 - 3 * t;

                yield return null;
            }

            // After the loop every window is set exactly to its target alpha, in case the capped
            // fade stopped short of it.
            for (int i = 0; i < windows.Count; ++i)
            {
                UIWindowFrame frame = windows[i];
                frame.canvasGroup.alpha = frame.getTargetAlpha();
            }

            // Clearing the instance after destruction lets launch create a new menu the next time
            // one is requested.
            blur.enabled = false;
            Destroy(gameObject);
            instance = null;
        }
    }

    public class OptionsMenuButton : MonoBehaviour
    {
        /// <summary>
        /// Opens the menu when none exists; otherwise it hides the existing one, which also happens
        /// while that menu is still fading out.
        /// </summary>
        public void onOpenOptionsMenu()
        {
            if (OptionsMenu.instance == null)
                OptionsMenu.launch();
            else
                OptionsMenu.instance.hide();
        }
    }
}
