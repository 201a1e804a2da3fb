/*
 * Adds track color selection to the vehicle color panel. When the ride has track colors, the
 * picker edits that array in place and the ride is told to refresh them. Otherwise the picker is
 * hidden, and the panel stays visible only if the base panel found car colors.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackedRideColorsPanel : VehicleRideColorsPanel
	{
		[SerializeField]
		ColorPickerButton trackColorPickerButton;
		[SerializeField]
		RectTransform trackColorsPanel;

		private TrackedRide trackedRide;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			this.trackedRide = attraction as TrackedRide;

			if(this.trackedRide.trackColors != null && this.trackedRide.trackColors.Length > 0)
			{
				this.trackColorPickerButton.setPalette(this.trackedRide.trackColors);
				this.trackColorPickerButton.OnColorChanged += onTrackColorsChanged;

				this.gameObject.SetActive(true);
			} else
			{
				this.trackColorPickerButton.gameObject.SetActive(false);
				this.gameObject.SetActive(this.hasCarColors);
			}
		}

		void onTrackColorsChanged(int index)
		{
			this.trackColorPickerButton.copyColorsTo(this.trackedRide.trackColors);
			this.trackedRide.onUpdateTrackColors();
		}
	}
}
