/*
 * Caps a UI scale so that a 700x500 reference area still fits on the current screen.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public static class DPIHelper
	{
		public static float scaleDPI(float dpi)
		{
			Vector2 screenSize = new Vector2(Screen.width, Screen.height);
			Vector2 referenceSize = new Vector2(700f, 500f);
			// On a 1400x900 screen this is min(2, 1.8) = 1.8, so a requested 2 becomes 1.8.
			float maxScale = Mathf.Min(screenSize.x / referenceSize.x, screenSize.y / referenceSize.y);
			return Mathf.Min(dpi, maxScale);
		}
	}
}
