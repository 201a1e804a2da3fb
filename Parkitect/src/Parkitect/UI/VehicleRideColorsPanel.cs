/*
 * Shows a color picker for a vehicle ride's car colors and writes picker changes back to the ride.
 * The whole tab hides itself when the ride has no car colors.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class VehicleRideColorsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		private ColorPickerButton vehicleColorPickerButton;
		[SerializeField]
		private RectTransform vehicleColorsPanel;
		protected bool hasCarColors;
		private VehicleRide vehicleRide
		{
			get;
			set;
		}
		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			this.vehicleRide = (attraction as VehicleRide);
			this.vehicleColorPickerButton.OnColorChanged += new ColorPickerButton.ColorChangeHandler(this.onCarColorsChanged);
			this.updateCarColorsPanel();
			// The panel is refreshed whenever the ride reports that all car colors changed;
			// OnDestroy removes this handler unless the game is quitting.
			this.vehicleRide.OnAllCarColorsChanged += new VehicleRide.OnAllCarColorsChangedHandler(this.updateCarColorsPanel);
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			this.vehicleRide.OnAllCarColorsChanged -= new VehicleRide.OnAllCarColorsChangedHandler(this.updateCarColorsPanel);
		}
		private void updateCarColorsPanel()
		{
			if (this.vehicleRide.carColors != null && this.vehicleRide.carColors.Length > 0)
			{
				this.vehicleColorPickerButton.setPalette(this.vehicleRide.carColors, -1);
				base.gameObject.SetActive(true);
				this.vehicleColorsPanel.gameObject.SetActive(true);
				this.hasCarColors = true;
			}
			else
			{
				base.gameObject.SetActive(false);
				this.vehicleColorsPanel.gameObject.SetActive(false);
				this.hasCarColors = false;
			}
		}
		/// <summary>
		/// The changed index is ignored: the whole palette is copied into the ride's color array
		/// and the ride is then told to update.
		/// </summary>
		private void onCarColorsChanged(int index)
		{
			this.vehicleColorPickerButton.copyColorsTo(this.vehicleRide.carColors);
			this.vehicleRide.onUpdateCarColors();
		}
	}
}
