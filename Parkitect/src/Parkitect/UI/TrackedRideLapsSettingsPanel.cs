/*
 * Lets the player set a tracked ride's lap count between 1 and 10 with a slider. A changed count
 * marks the ride's stats as outdated, notifies the ride that train settings may have changed and
 * refreshes the label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackedRideLapsSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		TextMeshProUGUI lapsCountText;

		[SerializeField]
		Slider lapsCountSlider;

		private TrackedRide trackedRide;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			this.trackedRide = attraction as TrackedRide;

			int laps = this.trackedRide.laps;
			this.lapsCountSlider.minValue = 1;
			this.lapsCountSlider.maxValue = 10;
			this.lapsCountSlider.value = laps;
			this.updateLapsCountLabel();
		}

		public void onLapsCountChanged(float value)
		{
			int intVal = Mathf.RoundToInt(value);
			// Slider values such as 2.8 and 3.2 both round to 3, so an unchanged count returns
			// early without invalidating the stats.
			if(intVal == this.trackedRide.laps)
			{
				return;
			}

			this.trackedRide.laps = intVal;
			this.trackedRide.statsAreOutdated = true;
			this.trackedRide.triggerOnTrainSettingsMightHaveChanged();
			this.updateLapsCountLabel();
		}

		private void updateLapsCountLabel()
		{
			lapsCountText.text = trackedRide.laps.ToString();
		}
	}
}
