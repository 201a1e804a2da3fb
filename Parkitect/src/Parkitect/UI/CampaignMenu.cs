/*
 * Drives a campaign menu drawn as a scroll that unrolls and rolls up. An Animator clip plays while
 * a coroutine widens or narrows a mask rectangle. The menu's full width is recorded once in Awake,
 * and every animation lerps between zero and that width using unscaled time. Only one show or hide
 * coroutine is kept at a time. The buttons open new-game, load, settings or scenario-editor flows,
 * and disable the canvas group once a load begins.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class CampaignMenu : MonoBehaviour
	{
		public TextMeshProUGUI versionNameText;
		public RectTransform maskRect;
		public Animator scrollAnimator;
		public CanvasGroup canvasGroup;

		/// <summary>
		/// The whole roll animation lasts 0.65 s. The first 0.22 s is a delay before the mask
		/// starts moving, so the mask moves for 0.43 s.
		/// </summary>
		private const float scrollRollAnimationDuration = 0.65f;
		private const float scrollRollAnimationDelay = 0.22f;

		/// <summary>
		/// Full width of the mask. It must be captured before any animation collapses the mask to
		/// zero.
		/// </summary>
		private float maskRectWidth;

		private Coroutine showHideCoroutine;

		private bool visible;

		void Awake()
		{
            string textAticulo = "Version 1.4";
            versionNameText.text = textAticulo;

            // Awake runs before Start's unroll sets the width to 0, so this reads the full width
            // from the layout.
            maskRectWidth = maskRect.sizeDelta.x;
		}

		void Start()
		{
			StartCoroutine( animateUnroll() );
		}

		public void toggle()
		{
			if ( visible )
			{
				hide();
			}
			else
			{
				show();
			}
		}

		/// <summary>
		/// Reactivates the object first, because animateRoll deactivates it at the end and a
		/// coroutine cannot start on an inactive object.
		/// </summary>
		public void show()
		{
			visible = true;

			gameObject.SetActive( true );

			// The running animation is stopped so two coroutines never write maskRect.sizeDelta in
			// the same frame.
			if ( showHideCoroutine != null )
			{
				StopCoroutine( showHideCoroutine );
			}

			showHideCoroutine = StartCoroutine( animateUnroll() );
		}

		/// <summary>
		/// The mask is collapsed at once, then widened from 0 to maskRectWidth over 0.43 s after
		/// the 0.22 s delay. Both waits use real time, so they run even when the game's timeScale
		/// is zero.
		/// </summary>
		private IEnumerator animateUnroll()
		{
			Vector2 size = maskRect.sizeDelta;
			size.x               = 0;
			maskRect.sizeDelta = size;

			scrollAnimator.Play( "Unroll" );

			float duration = scrollRollAnimationDuration - scrollRollAnimationDelay;
			yield return new WaitForSecondsRealtime( scrollRollAnimationDelay );

			float t = 0;
			while ( t < 1f )
			{
				// t advances by the fraction of the 0.43 s that has passed and is clamped at 1, so
				// the last frame lands exactly on the full width.
				t                  = Mathf.Clamp01( t + Time.unscaledDeltaTime / duration );
				size.x             = Mathf.Lerp( 0, maskRectWidth, t );
				maskRect.sizeDelta = size;

				yield return null;
			}
		}

		public void hide()
		{
			visible = false;

			if ( showHideCoroutine != null )
			{
				StopCoroutine( showHideCoroutine );
			}

			showHideCoroutine = StartCoroutine( animateRoll() );
		}

		/// <summary>
		/// The mirror of animateUnroll. It starts at full width, waits 0.15 s, narrows to 0 over
		/// 0.43 s, then waits 0.2 s more before deactivating the object.
		/// </summary>
		private IEnumerator animateRoll()
		{
			Vector2 size = maskRect.sizeDelta;
			size.x             = maskRectWidth;
			maskRect.sizeDelta = size;

			scrollAnimator.Play( "Roll" );

			yield return new WaitForSecondsRealtime( 0.15f );

			float duration = scrollRollAnimationDuration - scrollRollAnimationDelay;
			float t        = 0;
			while ( t < 1f )
			{
				t                  = Mathf.Clamp01( t + Time.unscaledDeltaTime / duration );
				size.x             = Mathf.Lerp( maskRectWidth, 0, t );
				maskRect.sizeDelta = size;

				yield return null;
			}

			yield return new WaitForSecondsRealtime( 0.2f );
			gameObject.SetActive( false );
		}

		public void clickStart()
		{
			var newGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab <NewGameWindow>( ScriptableSingleton < UIAssetManager >.Instance.newGameWindowGO );
			newGameWindow.windowFrame.centerToScreen();
			newGameWindow.savegamePicker.setSavegameManager( SavegameManager.Scenarios );
			// Scenario files are loaded in NORMAL mode with the settings chosen in the window. The
			// menu then stops taking input while loading proceeds.
			newGameWindow.OnStart +=
				( savegameFile, settings ) =>
				{
					Loader.Instance.loadSavegame( savegameFile.path, GameController.GameMode.NORMAL, settings, false, true );

					canvasGroup.interactable = false;
				};
		}

		public void clickLoad()
		{
			var loadGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab <LoadGameWindow>( ScriptableSingleton < UIAssetManager >.Instance.loadGameWindowGO );
			loadGameWindow.windowFrame.centerToScreen();
			loadGameWindow.savegamePicker.setSavegameManager( SavegameManager.Savegames );
			loadGameWindow.OnLoad +=
				savegameFile =>
				{
                    // The last argument is true for any savegame whose content did not come from
                    // built-in content.
                    Loader.Instance.loadSavegame(savegameFile.path, GameController.GameMode.NO_OVERRIDE, null, savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN);

                    canvasGroup.interactable = false;
                };
		}

		public void clickScenarioEditor()
		{
			Loader.Instance.load( GameController.GameMode.SCENARIO_EDITOR );
			canvasGroup.interactable = false;
		}

		public void clickSettings()
		{
			var settingsWindow = Instantiate <SettingsWindow>( ScriptableSingleton < UIAssetManager >.Instance.settingsWindowGO );

			// The settings window's background is forced fully opaque when it is opened from this
			// menu.
			var bgColor = settingsWindow.background.color;
			bgColor.a                       = 1f;
			settingsWindow.background.color = bgColor;
		}

		public void clickQuit()
		{
			Application.Quit();
		}
	}
}
