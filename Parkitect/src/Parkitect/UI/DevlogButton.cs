/*
 * Click handler that opens the devlog window from a prefab, centred on screen.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class DevlogButton : MonoBehaviour
	{
		public UIWindow windowContentGO;

		public void onClick()
		{
			UIWindow window = UIWindowsController.Instance.spawnWindowFromPrefab(windowContentGO);
			window.windowFrame.centerToScreen();
		}
	}
}
