/*
 * Binds a flat ride's color and toggle settings to its controls. The toggles show and change the
 * ride's fence and light flags, and a color picker appears only for the parts the ride supports.
 * Whenever a picker reports a change, ride colors are written to the ride's CustomColors component
 * and light colors are passed to the ride.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class FlatRideColorsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		ColorPickerButton rideColorPickerButton;
		[SerializeField]
		Toggle disableFencesToggle;

		[SerializeField]
		Transform lightColorSettingsPanel;
		[SerializeField]
		ColorPickerButton lightColorPickerButton;
		[SerializeField]
		Toggle disableLightsToggle;

		private FlatRide flatRide;
		private CustomColors customColors;
		private LightSequence lightSequence;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			this.flatRide = attraction as FlatRide;

			this.disableFencesToggle.isOn = this.flatRide.disableFences;
			this.disableLightsToggle.isOn = this.flatRide.disableLights;
		 
			this.customColors = this.flatRide.GetComponent<CustomColors>();
			// Without a CustomColors component the ride picker is hidden and no handler is
			// attached, so onRideColorsChanged never runs with a null customColors.
			if(this.customColors == null)
			{
				this.rideColorPickerButton.gameObject.SetActive (false);
			} else
			{
				this.rideColorPickerButton.setPalette(this.customColors.getColors());
				this.rideColorPickerButton.OnColorChanged += onRideColorsChanged;
			}

			this.lightSequence = this.flatRide.GetComponent<LightSequence> ();
			// With no light sequence, the whole light section is hidden, including its toggle. A
			// sequence that has no custom colors hides only the picker and keeps the
			// disable-lights toggle.
			if(this.lightSequence == null)
			{
				this.lightColorSettingsPanel.gameObject.SetActive (false);
			} else if(this.lightSequence.customColors.Length == 0) //only set up light color selection device if there actually are colors available
			{
				this.lightColorPickerButton.gameObject.SetActive (false);
			} else
			{
				this.lightColorPickerButton.setPalette(this.lightSequence.customColors);
				this.lightColorPickerButton.OnColorChanged += onLightColorsChanged;
			}
		}

		void onRideColorsChanged(int index)
		{
			this.customColors.setColors(this.rideColorPickerButton.getColors());
		}

		void onLightColorsChanged(int index)
		{
			(this.getObject() as FlatRide).setLightColors(this.lightColorPickerButton.getColors());
		}

		public void onDisableFencesChanged(bool enabled)
		{
			this.flatRide.setDisableFences(enabled);
		}

		public void onDisableLightsChanged(bool enabled)
		{
			this.flatRide.setDisableLights(enabled);
		}
	}
}
