/*
 * Toggle group that can remember which toggles were on, optionally switch them all off, and later
 * switch them back on.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackBuilderToggleGroup : ToggleGroup
	{
		private List<Toggle> activeToggles = new List<Toggle>();

		public void pushState()
		{
			// While a saved state exists, later pushes keep the first snapshot until restoreState
			// clears it.
			if (this.activeToggles.Count > 0)
			{
				return;
			}

			foreach (Toggle toggle in this.ActiveToggles())
			{
				this.activeToggles.Add(toggle);
			}
		}

		public void pushStateAndTurnOff()
		{
			this.pushState();
			this.SetAllTogglesOff();
		}

		public void restoreState()
		{
			// The saved toggles come back only if nothing was switched on in the meantime; the
			// snapshot is cleared either way.
			if (!this.AnyTogglesOn())
			{
				foreach (Toggle toggle in this.activeToggles)
				{
					toggle.isOn = true;
				}
			}

			this.activeToggles.Clear();
		}
	}
}
