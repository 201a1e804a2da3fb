/*
 * One selectable resolution in the graphics tab. setResolution labels it as widthxheight and turns
 * its toggle on when it matches the current window size, and onSelectionChanged raises OnSelected
 * only when the toggle turns on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Toggle = UnityEngine.UI.Toggle;

namespace Parkitect.UI {

	public class ResolutionEntry : MonoBehaviour
	{
		public delegate void OnSelectedHandler(ResolutionEntry resolutionEntry);
		public event OnSelectedHandler OnSelected;

		public TextMeshProUGUI resolutionText;
		public Toggle toggle;

		public Resolution resolution { get; private set; }
		
		public void setResolution(Resolution resolution)
		{
			this.resolution = resolution;
			this.resolutionText.text = resolution.width + "x" + resolution.height;

			if (resolution.width == Screen.width && resolution.height == Screen.height)
			{
				this.toggle.isOn = true;
			}
		}

		public void onSelectionChanged(bool enabled)
		{
			// Toggles turning off are not reported, so moving the selection within a toggle group
			// raises OnSelected once, for the new entry.
			if (enabled && this.OnSelected != null)
				this.OnSelected(this);
		}
	}
}
