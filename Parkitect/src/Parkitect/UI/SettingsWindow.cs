/*
 * Modal settings window. When a GameController exists, Awake registers close with the escape
 * hierarchy, locks game input and camera control and hides the windows canvas. It then reparents
 * the window under the scaled overlay at zero alpha, and Start fades it in. close saves settings,
 * re-resolves window collisions, undoes each lock in pairs and fades out, destroying the object
 * once alpha reaches zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SettingsWindow : UIBehaviour
	{
		public Image background;
		private CanvasGroup canvasGroup;

		protected override void Awake()
		{
			base.Awake();
			// Paired with the remove in close; the GameController locks below are likewise popped
			// there under the same null check.
			EscapeHierarchy.Instance.push(this.close);

			if (GameController.Instance != null)
			{
				GameController.Instance.pushGameInputLock();
				GameController.Instance.pushCameraControlLock();
				GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Windows,false);
			}

			this.canvasGroup = GetComponent<CanvasGroup>();
			this.canvasGroup.alpha = 0;

			transform.SetParent(UIScaledOverlayController.Instance.rectTransform, false);
		}

		protected override void Start()
		{
			base.Start();
			StartCoroutine(animateFadeIn());			
		}
		
		public void close()
		{
			Settings.Instance.save();

			// UIWindowsController may be absent, so it is checked before collisions are
			// re-resolved for each window it returns.
			if(UIWindowsController.Instance != null)
				foreach(var window in UIWindowsController.Instance.getWindows())
					UIWindowsController.Instance.resolveWindowCollisions(window);

			EscapeHierarchy.Instance.remove(this.close);

			if (GameController.Instance != null)
			{
				GameController.Instance.popGameInputLock();
				GameController.Instance.popCameraControlLock();
				GameController.Instance.setUICanvasVisibility(UICanvas.UICanvasTag.Windows, true);
			}
			
			StartCoroutine(animateFadeOut());

			// Clears only the motion-vector flag of the main camera's depth texture mode, keeping
			// any other flags.
			Camera.main.depthTextureMode &= ~DepthTextureMode.MotionVectors;
		}

		IEnumerator animateFadeIn()
		{
			float t = 0;
			while (t < 1)
			{
				// t grows by five times the unscaled frame time, so the fade takes about 0.2 s
				// even when Time.timeScale is 0; lerping from the current alpha reaches exactly 1
				// once t clamps to 1.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha,1, t);
				yield return null;
			}
		}

		IEnumerator animateFadeOut()
		{
			float t = 0;
			while (t < 1)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha,0, t);
				yield return null;
			}

			Destroy(this.gameObject);
		}

		public void openModDocs()
		{
			Utility.openURL("https://docs.example/asset-editor/wiki");
		}
	}
}
