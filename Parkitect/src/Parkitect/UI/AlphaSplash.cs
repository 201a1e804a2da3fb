/*
 * Drives the main-menu splash screen. Awake sets up hotkeys, forces several singletons to
 * initialise, starts exception watching and mod loading, picks the background music and sends a
 * startup analytics event with hardware details. The public click methods are button handlers.
 * They open URLs, start the scenario editor, or spawn new-game, build-challenge or load windows
 * whose callbacks hand the chosen savegame path to Loader. When Steam is not initialised, the
 * Steam button is hidden and a coroutine fetches version data for an update panel. A locale change
 * reloads the active scene, and OnDestroy unhooks that handler and saves settings.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using Steamworks;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class AlphaSplash : MonoBehaviour
    {
        public AudioClip regularMusic;
        public AudioClip spookyMusic;
        public CanvasGroup canvasGroup;
        public AudioSource backgroundMusicSource;
        public TMPro.TextMeshProUGUI versionNameText;
        public RectTransform newestAvailableVersionPanel;
        public TMPro.TextMeshProUGUI newestAvailableVersionNameText;
        public TMPro.TextMeshProUGUI newsText;
        public Button steamButton;
        public RectTransform buildChallengePanel;

        private void Awake()
        {
            // Kept hidden until checkVersion has a result. When Steam is initialised that
            // coroutine never runs, so the panel stays hidden.
            newestAvailableVersionPanel.gameObject.SetActive(false);

            versionNameText.text = "Version 1.4";

            HotkeyManager.setup();

            //steam disabled
            if (!SteamManager.Initialized)
            {
                // Without Steam the Steam button is removed, and outside the editor the
                // build-challenge panel is hidden as well.
                steamButton.gameObject.SetActive(false);

                if (Application.isEditor == false)
                    buildChallengePanel.gameObject.SetActive(false);
            }

            ContentProviderManager contentProviderManager = ContentProviderManager.Instance; //force initialize ContentProviderManager since it caches saved content
            // As with the line above, the instance is fetched only so the singleton gets created.
            GameSessionManager gameSessionManager = GameSessionManager.Instance;

            I18N.GetInstance(); //force initialize I18n

            Settings.Instance.canBeReferenced();

            ExceptionWatcher.Instance.start();
            ModManager.Instance.loadMods();

            // Paired with the removal in OnDestroy, so each splash instance holds one
            // subscription.
            EventManager.Instance.OnLocaleChanged.immediateEvent += onLocaleChanged;

            if (!SteamManager.Initialized)
            {
                // Only runs when Steam is not initialised.
                StartCoroutine(checkVersion());
                GogGalaxyManager.Instance.IsInitialized();
            }

            //spooooky
            System.DateTime now = System.DateTime.Now;
            // Compares against local time. On one fixed calendar day the spooky clip replaces the
            // regular music before playback settings apply.
            if (now.Month == 10 && now.Day == 31)
            {
                backgroundMusicSource.clip = spookyMusic;
            }

            // Sent on every splash Awake, so the scene reload after a locale change sends it
            // again.
            Analytics.CustomEvent("gameStart",
                new Dictionary<string, object> {
                    {"operatingSystem", SystemInfo.operatingSystem},
                    {"graphicsDeviceType", SystemInfo.graphicsDeviceType},
                    {"graphicsDeviceID", SystemInfo.graphicsDeviceID},
                    {"graphicsDeviceName", SystemInfo.graphicsDeviceName},
                    {"processorCount", SystemInfo.processorCount},
                    {"supports2DArrayTextures", SystemInfo.supports2DArrayTextures},
                    {"supportsInstancing", SystemInfo.supportsInstancing},
                    {"steam", SteamManager.Initialized}
                });
        }

        void OnDestroy()
        {
            EventManager.Instance.OnLocaleChanged.immediateEvent -= onLocaleChanged;
            // Settings are saved whenever the splash is destroyed, including on the reload caused
            // by a locale change.
            Settings.Instance.save();
        }

        private void onLocaleChanged()
        {
            // Reloads the current scene by its build index, so the whole menu is rebuilt under the
            // new locale.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        public void clickMail()
        {
            Utility.openURL("mailto:feedback@studio.example?subject=Pre-alpha%20feedback");
        }

        public void clickReddit()
        {
            Utility.openURL("http://www.reddit.com/r/ExampleGame");
        }

        public void clickHelpTranslate()
        {
            Utility.openURL("http://translate.studio.example/projects/game/strings/");
        }

        public void clickSteamForums()
        {
            Utility.openURL("http://steamcommunity.com/app/" + SteamUtils.GetAppID() + "/discussions/");
        }

        public void clickStart()
        {
            // The window lists scenario savegames. Its start callback passes the chosen file path
            // and the park settings to Loader in NORMAL mode.
            NewGameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(UIAssetManager.Instance.newGameWindowGO);
            window.windowFrame.centerToScreen();
            window.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
            window.OnStart += delegate(SavegameFile savegameFile, ParkSettings settings)
            {
                Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NORMAL, settings);
            };
        }

        public void clickStartBuildChallenge()
        {
            NewGameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(UIAssetManager.Instance.newGameWindowGO);
            // Same flow as clickStart, except sandbox play is turned off and the list comes from
            // the build-challenge savegame manager.
            window.setCanPlayInSandboxMode(false);
            window.windowFrame.centerToScreen();
            window.savegamePicker.setSavegameManager(SavegameManager.BuildChallenges);
            window.OnStart += delegate(SavegameFile savegameFile, ParkSettings settings)
            {
                Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NORMAL);
            };
        }

        public void clickNewScenario()
        {
            Loader.Instance.load(GameController.GameMode.SCENARIO_EDITOR);

            // Blocks further button presses on the splash while the editor loads.
            canvasGroup.interactable = false;
        }

        public void clickSettings()
        {
            SettingsWindow settingsWindow = Instantiate(UIAssetManager.Instance.settingsWindowGO);
            //they should fade in simultaneously but since animations are done with transitions we can't choose the starting color of the background so we just instantly cover the splash screen contents so they don't know they already fade in
            Color c = settingsWindow.background.color;
            c.a = 1f;
            settingsWindow.background.color = c;
        }

        public void clickQuit()
        {
            Application.Quit();
        }

        //continue is a reserved keyword so I do it like this!
        public void clickContinue()
        {
            LoadGameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(UIAssetManager.Instance.loadGameWindowGO);
            window.windowFrame.centerToScreen();
            window.savegamePicker.setSavegameManager(SavegameManager.Savegames);
            window.OnLoad += delegate(SavegameFile savegameFile)
            {
                // Loads with GameMode.NO_OVERRIDE. The fourth argument is true for any savegame
                // whose content source isn't built-in.
                Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NO_OVERRIDE, null, savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN, false);
            };
        }

        /// <summary>
        /// Downloads the version data and shows either the newer version's name or an up-to-date
        /// message, then fades the panel in. A network error ends the coroutine silently and leaves
        /// the panel hidden. A missing key falls back to 0 or "?", and 0 counts as up to date.
        /// Example: newestVersionNumber 80 is above 75, so the panel names newestVersionName; 75 or
        /// below shows the up-to-date text on a grey panel.
        /// </summary>
        IEnumerator checkVersion()
        {
            WWW www = new WWW("http://www.studio.example/version.json");
            yield return www;

            if (!string.IsNullOrEmpty(www.error)) yield break; //not sure if it should warn about version

            Dictionary<string, object> values = (Dictionary<string, object>)Json.Deserialize(www.text);

            int versionNumber = 0;
            // The JSON parser returns whole numbers boxed as long, so the value is unboxed to long
            // before narrowing to int.
            if (values.ContainsKey("newestVersionNumber")) versionNumber = (int) ((long) values["newestVersionNumber"]);

            string versionName = "?";
            if (values.ContainsKey("newestVersionName")) versionName = (string)values["newestVersionName"];

            if (versionNumber > 75)
            {
                newestAvailableVersionNameText.text = I18N.GetString("{0} available!\n<size=9>Download it from the link you received after purchase</size>" ,versionName);
            }
            else
            {
                newestAvailableVersionNameText.text = I18N.GetString("Game is up to date");
                newestAvailableVersionPanel.GetComponent<Image>().color = new Color(0.6f ,0.6f ,0.6f);
            }

            newestAvailableVersionPanel.gameObject.SetActive(true);
            CanvasGroup canvasGroup = newestAvailableVersionPanel.GetComponent<CanvasGroup>();

            // Alpha rises by real elapsed seconds and is clamped at 1, so the fade lasts about one
            // second whatever the time scale and ends fully opaque.
            float t = 0;
            while (t < 1)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                canvasGroup.alpha = t;
                yield return null;
            }
        }

        /// <summary>
        /// Fills newsText with at most the first three entries of the "news" list. Each entry is a
        /// bold, enlarged title followed by its text, with blank lines between entries. A network
        /// error ends quietly, while a null result or a missing "news" key logs a warning. A null
        /// entry is skipped but still uses up one of the three slots.
        /// </summary>
        IEnumerator loadNews()
        {
            WWW www = new WWW("http://www.studio.example/news.json");
            yield return www;

            if (!string.IsNullOrEmpty(www.error)) yield break;

            Dictionary<string, object> values = (Dictionary<string, object>)Json.Deserialize(www.text);

            if (values == null || !values.ContainsKey("news"))
            {
                Debug.LogWarning("Failed to load news.");
                yield break;
            }

            var newsBuilder = new System.Text.StringBuilder();
            List<object> news = (List<object>)values["news"];
            for (int i = 0; i < news.Count && i < 3; i++)//max 3 entries
            {
                Dictionary<string, object> article = (Dictionary<string, object>)news[i];
                if (article == null) continue;

                if (i > 0)
                {
                    newsBuilder.AppendLine();
                    newsBuilder.AppendLine();
                }

                if (article.ContainsKey("title") )
                    newsBuilder.AppendLine("<b><size=22>" + (string) article["title"] + "</size></b>");

                if (article.ContainsKey("text"))
                    newsBuilder.AppendLine((string)article["text"]);
            }

            newsText.text = newsBuilder.ToString();
        }
    }
}
