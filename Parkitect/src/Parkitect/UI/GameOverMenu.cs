using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Parkitect.UI
{
	// Token: 0x020004F3 RID: 1267
	public class GameOverMenu : MonoBehaviour
	{
		// Token: 0x04001C31 RID: 7217
		private RectTransform rectTransform;

		// Token: 0x04001C32 RID: 7218
		[SerializeField]
		private CanvasGroup canvasGroup;

		// Token: 0x04001C33 RID: 7219
		[SerializeField]
		private TextMeshProUGUI gameOverText;

		// Token: 0x17000253 RID: 595
		// (get) Token: 0x0600251F RID: 9503 RVA: 0x0016ED3D File Offset: 0x0016CF3D
		// (set) Token: 0x06002520 RID: 9504 RVA: 0x0016ED44 File Offset: 0x0016CF44
		public static GameOverMenu instance { get; private set; }

		// Token: 0x06002521 RID: 9505 RVA: 0x0016ED4C File Offset: 0x0016CF4C
		public static GameOverMenu launch(string gameOverReason)
		{
			// Only one game-over menu exists. A later launch reuses it and only replaces the
			// reason text.
			if (GameOverMenu.instance == null)
			{
				// For an active prefab, Awake runs inside Instantiate, so the locks and the pause
				// take effect before the text is set.
				GameOverMenu.instance = UnityEngine.Object.Instantiate<GameOverMenu>(ScriptableSingleton<UIAssetManager>.Instance.gameOverMenuGO);
			}
			GameOverMenu.instance.gameOverText.text = gameOverReason;
			return GameOverMenu.instance;
		}

		// Token: 0x06002522 RID: 9506 RVA: 0x0016ED82 File Offset: 0x0016CF82
		private void Awake()
		{
			this.rectTransform = base.GetComponent<RectTransform>();
			// Each push here is popped in OnDestroy; keep the pairs balanced.
			GameController.Instance.pushGameInputLock();
			GameController.Instance.pushCameraControlLock();
			GameController.Instance.park.isGameOver = true;
			this.rectTransform.SetParent(UIWindowsController.Instance.transform, false);
			this.show();
			ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT_FORCE);
			// Destroying the hotkey manager stops keyboard shortcuts from acting behind the
			// game-over menu.
			UnityEngine.Object.Destroy(HotkeyManager.Instance.gameObject);
		}

		// Token: 0x06002523 RID: 9507 RVA: 0x0016EDBD File Offset: 0x0016CFBD
		private void OnDestroy()
		{
			GameController.Instance.popGameInputLock();
			GameController.Instance.popCameraControlLock();
		}

		// Token: 0x06002524 RID: 9508 RVA: 0x0016EDD8 File Offset: 0x0016CFD8
		private void show()
		{
			// Game speed is set to 0, which is why the fade below uses unscaled time.
			GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Menu | UICanvas.UICanvasTag.Notification | UICanvas.UICanvasTag.WorldOverlay | UICanvas.UICanvasTag.WorldSpace | UICanvas.UICanvasTag.Tutorial, false);
			// This stops a show animation that is still running before a new one starts.
			base.StopAllCoroutines();
			base.StartCoroutine(this.animateShow());
			GameController.Instance.setGameSpeed(0f, false);
		}

		// Token: 0x06002525 RID: 9509 RVA: 0x0016EE10 File Offset: 0x0016D010
		public void onLoad()
		{
			LoadGameWindow loadGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<LoadGameWindow>(ScriptableSingleton<UIAssetManager>.Instance.loadGameWindowGO, null);
			loadGameWindow.windowFrame.centerToScreen();
			// In the scenario editor, files come from the scenario saves and reopen in editor
			// mode; otherwise they open in sandbox.
			SavegameManager savegameManager = GameController.Instance.isInScenarioEditor ? SavegameManager.Scenarios : SavegameManager.Savegames;
			loadGameWindow.savegamePicker.setSavegameManager(savegameManager);
			loadGameWindow.OnLoad += delegate(SavegameFile savegameFile)
			{
				GameController.GameMode mode = GameController.Instance.isInScenarioEditor ? GameController.GameMode.SCENARIO_EDITOR : GameController.GameMode.SANDBOX;
				Loader.Instance.loadSavegame(savegameFile.path, mode, null, savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN, false);
			};
		}

		// Token: 0x06002526 RID: 9510 RVA: 0x0016EE4B File Offset: 0x0016D04B
		public void onQuit()
		{
			GameController.Instance.quitGame();
			LoadingScreen.transitionToScene("campaignMap");
		}

		// Token: 0x06002527 RID: 9511 RVA: 0x0016EE62 File Offset: 0x0016D062
		private IEnumerator animateShow()
		{
			BlurOptimized blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
			blur.enabled = true;
			IList<UIWindowFrame> windows = UIWindowsController.Instance.getWindows();
			float t = 0f;
			while (t < 1f)
			{
				// At a rate of 5 per second the fade completes in about 0.2 s, and the blur size
				// ramps from 0 to 3 over the same time.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);
				this.canvasGroup.alpha = t;
				for (int i = 0; i < windows.Count; i++)
				{
					UIWindowFrame uiwindowFrame = windows[i];
					// Min means windows only ever fade out. At t = 0.4, every window's alpha is at
					// most 0.6.
					uiwindowFrame.canvasGroup.alpha = Mathf.Min(uiwindowFrame.canvasGroup.alpha, 1f - t);
				}
				blur.blurSize = t * 3f;
				yield return null;
			}
			yield break;
		}
	}
}
