/*
 * Runs the menu shown at launch. Awake starts the global managers and loads mods. When Steam is
 * not initialized, it hides the Steam-only UI and fetches a version file to show an update banner.
 * The menu slides off to the left to reveal the campaign map and slides back again. show and hide
 * flip the visible flag, swap between splash and map music, and restart one tracked slide
 * coroutine so two slides never run at once. While the menu is hidden, the escape fallback points
 * to show. Buttons open one sub-menu at a time, savegame windows or the settings window, and pass
 * the chosen file to the Loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SplashMenu : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup canvasGroup;
		[SerializeField]
		private TextMeshProUGUI versionNameText;
		[SerializeField]
		private RectTransform newestAvailableVersionPanel;
		[SerializeField]
		private TextMeshProUGUI newestAvailableVersionNameText;
		[SerializeField]
		private Button steamButton;
		[SerializeField]
		private RectTransform buildChallengePanel;
		[SerializeField]
		private GameObject playSubMenu;
		[SerializeField]
		private GameObject scenarioSubMenu;
		[SerializeField]
		private GameObject logoAnimator;
		private RectTransform rectTransform;
		public bool visible { get; private set; } = true;
		/// <summary>
		/// Holds the running slide coroutine so show and hide can stop it before starting the
		/// opposite slide.
		/// </summary>
		private Coroutine showHideCoroutine;
		/// <summary>
		/// Each music handle is created on first play and afterwards only paused and resumed, so
		/// each track keeps a single instance.
		/// </summary>
		private MHandle backgroundMusicSplashInstance;
		public MHandle backgroundMusicMapInstance { get; private set; }
		/// <summary>
		/// The one sub-menu currently open, or null; openSubMenu and closeSubMenu keep at most one
		/// active.
		/// </summary>
		private GameObject activeSubMenu;
		private void Awake()
		{
			this.rectTransform = this.GetComponent<RectTransform>();
			this.newestAvailableVersionPanel.gameObject.SetActive(false);
			this.playSubMenu.SetActive(false);
			this.scenarioSubMenu.SetActive(false);
			string gameVersion = "1.4";
			this.versionNameText.text = "Version " + gameVersion;
			HotkeyManager.setup();
			// Without Steam the Steam button is hidden, and outside the editor the build challenge
			// panel is hidden too.
			if (!SteamManager.Initialized)
			{
				this.steamButton.gameObject.SetActive(false);
				if (!Application.isEditor)
					this.buildChallengePanel.gameObject.SetActive(false);
				GogGalaxyManager.Instance.IsInitialized();
			}
			ContentProviderManager contentProviderManager = ContentProviderManager.Instance;
			GameSessionManager session = GameSessionManager.Instance;
			Settings.Instance.canBeReferenced();
			ExceptionWatcher.Instance.start();
			ModManager.Instance.loadMods();
			EventManager.Instance.OnLocaleChanged.immediateEvent += this.onLocaleChanged;
			// The online version check runs only when Steam is not initialized.
			if (!SteamManager.Initialized)
			{
				this.StartCoroutine(this.checkVersion());
			}
		}
		private void Start()
		{
			Settings.Instance.updateAudioMix();
		}
		private void OnDestroy()
		{
			// Delegates compare equal when they share target and method, so the escape fallback is
			// cleared only if it still points at this menu's show, leaving any other handler in
			// place.
			if (EscapeHierarchy.Instance.fallbackAction == new EscapeHierarchy.OnEscapeHandler(show))
			{
				EscapeHierarchy.Instance.fallbackAction = null;
			}
			EventManager.Instance.OnLocaleChanged.immediateEvent -= this.onLocaleChanged;
			// Settings are saved and both music tracks stopped whenever the menu is destroyed,
			// including the scene reload triggered by onLocaleChanged.
			Settings.Instance.save();
			if (this.backgroundMusicSplashInstance != null)
				this.backgroundMusicSplashInstance.Stop(10);
			if (this.backgroundMusicMapInstance != null)
				this.backgroundMusicMapInstance.Stop(10);
		}
		
		/// <summary>
		/// Hides at once with no slide and no music change: it applies the same fixed-width layout
		/// as animateSlideOut and parks the panel one screen width to the left.
		/// </summary>
		public void setHidden()
		{
			this.onHide();
			this.rectTransform.anchorMax = new Vector2(0, 1);
			this.rectTransform.sizeDelta = new Vector2(this.GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta.x, 0);
			Vector3 pos = this.rectTransform.position;
			pos.x = -Screen.width;
			this.rectTransform.position = pos;
			this.logoAnimator.gameObject.SetActive(false);
		}
		private void onHide()
		{
			this.visible = false;
			this.closeSubMenu();
			// While the menu is hidden, escape with nothing else to close brings it back.
			EscapeHierarchy.Instance.fallbackAction = this.show;
		}
		public void toggle()
		{
			if (this.visible)
				this.hide();
			else
				this.show();
		}
		public void show()
		{
			if (this.visible) return;
			this.visible = true;
			if(EscapeHierarchy.Instance.fallbackAction == new EscapeHierarchy.OnEscapeHandler(show))
			{
				EscapeHierarchy.Instance.fallbackAction = null;
			}
			this.playSplashMusic();
			if(this.showHideCoroutine != null)
				this.StopCoroutine(this.showHideCoroutine);
			
			this.showHideCoroutine = this.StartCoroutine(this.animateSlideIn());
		}
		public void hide()
		{
			if (!this.visible) return;
			this.onHide();
			this.playMapMusic();
			
			if(this.showHideCoroutine != null)
				this.StopCoroutine(this.showHideCoroutine);

			this.showHideCoroutine = this.StartCoroutine(this.animateSlideOut());
		}

		private IEnumerator animateSlideOut()
		{
			// Pinning anchorMax to the left edge and giving the panel the canvas width keeps it
			// full size while its x position moves; animateSlideIn restores the stretched anchors
			// afterwards.
			this.rectTransform.anchorMax = new Vector2(0, 1);
			this.rectTransform.sizeDelta = new Vector2(this.GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta.x, 0);
			
			float t = 0;
			while (t < 1)
			{
				// Unscaled time keeps the slide at about one second regardless of the game's time
				// scale.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
				Vector3 pos = this.rectTransform.position;
				pos.x = Mathfx.Lerp(-Screen.width, 0, this.interp(t));
				this.rectTransform.position = pos;
				
				yield return null;
			}
			
			this.logoAnimator.gameObject.SetActive(false);
			
			// The campaign map is told to start only after the slide has finished.
			CampaignMapController.Instance.onStartPlaying();
		}

		/// <summary>
		/// Easing curve from 1 at x = 0 to 0 at x = 1. At x = 0 the sine argument is -π/2, so
		/// |−1·1| = 1 and the panel sits at 0. At x = 1 the (1 - x) factor gives 0, so the panel
		/// ends at -Screen.width. In between, the sine swings with shrinking amplitude, so the
		/// panel wobbles back toward its start before leaving.
		/// </summary>
		private float interp(float x)
		{
			return Mathf.Abs(Mathf.Sin(1.1f*((x+1f)*(x+1f)) - 1.1f - Mathf.PI*0.5f)*(1-x));
		}

		private IEnumerator animateSlideIn()
		{
			this.logoAnimator.gameObject.SetActive(true);
			
			float t = 0;
			while (t < 1)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
				Vector3 pos = this.rectTransform.position;
				// Lerping from the current x with a growing t closes part of the remaining gap
				// each frame and lands exactly on 0 once t reaches 1.
				pos.x = Mathfx.Lerp(pos.x, 0, t);
				this.rectTransform.position = pos;
				
				yield return null;
			}
			
			// Restores the stretched layout that animateSlideOut and setHidden replaced.
			this.rectTransform.anchorMax = new Vector2(1, 1);
			this.rectTransform.sizeDelta = new Vector2(0, 0);
		}
		
		private void onLocaleChanged()
		{
			// A locale change reloads the whole active scene rather than updating texts in place.
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}

		public void clickMail()
		{
			Utility.openURL("mailto:feedback@studio.example?subject=Pre-alpha%20feedback");
		}

		public void clickReddit()
		{
			Utility.openURL("http://www.reddit.com/r/ExampleGameCommunity");
		}

		public void clickDiscord()
		{
			Utility.openURL("https://discord.gg/EXAMPLE_INVITE");
		}

		public void clickHelpTranslate()
		{
			Utility.openURL("http://translate.studio.example/projects/game/strings/");
		}

		public void clickSteamForums()
		{
			// The forum address is built from the app id reported by the Steam API.
			Utility.openURL("http://steamcommunity.com/app/" + Steamworks.SteamUtils.GetAppID() + "/discussions/");
		}

		public void clickNewPark()
		{
			NewGameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.newGameWindowGO);
			window.windowFrame.centerToScreen();
			window.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
			// The chosen scenario starts in normal mode, and the window's settings are passed on
			// to the loader.
			window.OnStart += (savegameFile, settings) =>
			{
				Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NORMAL, settings);
			};
		}
		
		public void clickStartBuildChallenge()
		{
			NewGameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<NewGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.newGameWindowGO);
			// Build challenges cannot be played in sandbox mode and are listed in fixed date
			// order; unlike clickNewPark, no settings reach the loader.
			window.setCanPlayInSandboxMode(false);
			window.windowFrame.centerToScreen();
			window.savegamePicker.setSavegameManager(SavegameManager.BuildChallenges);
			window.savegamePicker.setFixedSortOrder(Settings.SavegameSortOrder.DATE);
			window.OnStart += (savegameFile, settings) =>
			{
				Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NORMAL);
			};
		}

		public void clickPlay()
		{
			this.openSubMenu(this.playSubMenu);
		}

		public void clickScenarioEditor()
		{
			this.openSubMenu(this.scenarioSubMenu);
		}

		private void openSubMenu(GameObject gameObject)
		{
			// Opening the sub-menu that is already open does nothing, so a second click does not
			// close it.
			if (gameObject.activeSelf) return;
			
			this.closeSubMenu();
			this.activeSubMenu = gameObject;
			this.activeSubMenu.SetActive(true);
		}

		private void closeSubMenu()
		{
			if (this.activeSubMenu != null)
			{
				this.activeSubMenu.SetActive(false);
				this.activeSubMenu = null;
			}
		}

		public void clickNewScenario()
		{
			Loader.Instance.load(GameController.GameMode.SCENARIO_EDITOR);
			// Blocks further clicks on the menu while the editor loads.
			this.canvasGroup.interactable = false;
		}

		public void clickLoadScenario()
		{
			LoadGameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO);
			window.windowFrame.centerToScreen();
			window.savegamePicker.setSavegameManager(SavegameManager.Scenarios);
			window.OnLoad += (savegameFile) =>
			{
				// The last argument is true for any scenario whose content source is not built in.
				Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.SCENARIO_EDITOR, null, savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN);
			};
		}

		public void clickSettings()
		{
			this.closeSubMenu();
			SettingsWindow settingsWindow = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.settingsWindowGO);
			Color color = settingsWindow.background.color;
			// Forces the settings window background to full opacity.
			color.a = 1;
			settingsWindow.background.color = color;
		}

		public void clickQuit()
		{
			Application.Quit();
		}

		public void playSplashMusic()
		{
			// Pausing rather than stopping lets playMapMusic resume the same instance later.
			if(this.backgroundMusicMapInstance != null)
				this.backgroundMusicMapInstance.Pause(10);
			// World sound effects are muted while the splash is shown; playMapMusic restores them
			// to full volume.
			ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = 0;
			if(this.backgroundMusicSplashInstance != null)
				this.backgroundMusicSplashInstance.Play(0.5f);
			else
				this.backgroundMusicSplashInstance = ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusicSplashScreen.play2D();
		}

		public void playMapMusic()
		{
			if(this.backgroundMusicSplashInstance != null)
				this.backgroundMusicSplashInstance.Pause(10);
			ScriptableSingleton<SoundAssetManager>.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = 1;
			if (this.backgroundMusicMapInstance != null)
				this.backgroundMusicMapInstance.Play(0.5f);
			else
			{
				// The track is chosen only once, when the map music instance is first created,
				// from the local month and day: one window picks the spooky track, another the
				// winter track, and any other day the default.
				DateTime n = DateTime.Now;

				if (n.Month == 10 && n.Day >= 25)
				{
					this.backgroundMusicMapInstance = ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusicCampaignMapSpooky.play2D();
				}
				else if (n.Month == 12 && n.Day >= 23 && n.Day <= 27)
				{
					this.backgroundMusicMapInstance = ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusicCampaignMapWinter.play2D();
				}
				else
				{
					this.backgroundMusicMapInstance = ScriptableSingleton<SoundAssetManager>.Instance.backgroundMusicCampaignMap.play2D();
				}
			}
		}

		public void clickLoad()
		{
			LoadGameWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO);
			window.windowFrame.centerToScreen();
			window.savegamePicker.setSavegameManager(SavegameManager.Savegames);
			window.OnLoad += savegameFile =>
			{
				Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NO_OVERRIDE, null, savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN);
			};
		}

		private IEnumerator checkVersion()
		{
			WWW www = new WWW("http://www.studio.example/version.json");
			
			// Waits for the download; on any error the version panel simply stays hidden.
			yield return www;
			
			if (!string.IsNullOrEmpty(www.error))
			{
				yield break;
			}

			// MiniJSON returns whole numbers as long, so the value is unboxed to long before
			// narrowing to int.
			Dictionary<string, object> values = (Dictionary<string, object>) Json.Deserialize(www.text);

			int versionNumber = 0;
			if (values.ContainsKey("newestVersionNumber"))
				versionNumber = (int) (long) values["newestVersionNumber"];
			
			string versionName = "?";
			if (values.ContainsKey("newestVersionName"))
				versionName = (string)values["newestVersionName"];

			// A newest version number above 75 shows the update message; otherwise the panel says
			// the game is up to date and is tinted grey.
			if (versionNumber > 75)
			{
				this.newestAvailableVersionNameText.text = I18N.GetString("{0} available!\n<size=9>Download it from the link you received after purchase</size>", versionName);
			}
			else
			{
				this.newestAvailableVersionNameText.text = I18N.GetString("Game is up to date");
				this.newestAvailableVersionPanel.GetComponent<Image>().color = new Color(0.6f,0.6f,0.6f);
			}

			this.newestAvailableVersionPanel.gameObject.SetActive(true);
			
			// The panel fades in over about one second of unscaled time.
			CanvasGroup canvasGroup = this.newestAvailableVersionPanel.GetComponent<CanvasGroup>();
			float t = 0;
			while (t < 1)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
				canvasGroup.alpha = t;
				
				yield return null;
			}
		}
	}
}
