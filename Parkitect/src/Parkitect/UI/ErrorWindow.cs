using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	// Token: 0x020004F2 RID: 1266
	public class ErrorWindow : UIWindow
	{
		// Token: 0x04001C30 RID: 7216
		[SerializeField]
		protected TextMeshProUGUI textComponent;

		// Token: 0x0600251B RID: 9499 RVA: 0x0016EBEE File Offset: 0x0016CDEE
		public void close()
		{
			this.windowFrame.close();
		}

		// Token: 0x0600251C RID: 9500 RVA: 0x0016EBFB File Offset: 0x0016CDFB
		public void initialize(string text)
		{
			this.textComponent.text = text;
			// The error text is also put on the system clipboard so it can be pasted elsewhere.
			GUIUtility.systemCopyBuffer = text;
		}

		// Token: 0x0600251D RID: 9501 RVA: 0x0016EC10 File Offset: 0x0016CE10
		public static ErrorWindow launch(string text, string windowTitle = null)
		{
			ErrorWindow errorWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ErrorWindow>(ScriptableSingleton<UIAssetManager>.Instance.errorWindowGO, null);
			errorWindow.initialize(text);
			// windowTitle defaults to null and is passed to setTitle as it is.
			errorWindow.windowFrame.setTitle(windowTitle);
			return errorWindow;
		}
	}
}
