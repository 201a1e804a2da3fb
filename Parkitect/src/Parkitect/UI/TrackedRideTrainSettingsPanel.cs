/*
 * Extends the vehicle settings tab with a train length slider for tracked rides. The slider's
 * minimum comes from the car instantiator and its maximum from the track. Train length and train
 * count limit each other: changing the length recomputes the maximum train count, and changing the
 * count recomputes the maximum length. The length panel is hidden when the length cannot vary, and
 * the slider is locked while the ride is open.
 */
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class TrackedRideTrainSettingsPanel : VehicleRideVehicleSettingsPanel
	{
		[SerializeField]
		private RectTransform trainLengthPanel;
		[SerializeField]
		private Slider trainLengthSlider;
		[SerializeField]
		private TextMeshProUGUI trainLengthText;

		private TrackedRide trackedRide
		{
			get;
			set;
		}

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			// Stays null for a non-tracked attraction, but updateCanChangeTrainLength reads it
			// directly, so only TrackedRide objects may be passed.
			this.trackedRide = (attraction as TrackedRide);
			this.updateCanChangeTrainLength();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (this.trackedRide != null)
			{
				// Runtime listeners are removed before the slider is set up, so setting its range
				// and value does not write back to the ride, and re-enabling never stacks a second
				// handler.
				this.trainLengthSlider.onValueChanged.RemoveAllListeners();
				this.updateMinTrainLength();
				this.updateMaxTrainLength();
				this.trainLengthSlider.value = this.trackedRide.trainLength;
				this.updateTrainLengthLabel();
				this.trackedRide.OnTrainSettingsMightHaveChanged += new TrackedRide.OnTrainSettingsMightHaveChangedHandler(this.onTrainSettingsMightHaveChanged);
				this.trainLengthSlider.onValueChanged.AddListener(new UnityAction<float>(this.onTrainLengthChanged));
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (this.trackedRide != null)
			{
				this.trackedRide.OnTrainSettingsMightHaveChanged -= new TrackedRide.OnTrainSettingsMightHaveChangedHandler(this.onTrainSettingsMightHaveChanged);
			}
		}

		private void onTrainSettingsMightHaveChanged()
		{
			this.updateMinTrainLength();
			this.updateMaxTrainLength();
			this.updateMaxTrainCount();
		}

		protected override void updateCanModify()
		{
			base.updateCanModify();
			this.trainLengthSlider.interactable = !this.trackedRide.isOpened();
		}

		protected override void onCarTypeChanged()
		{
			base.onCarTypeChanged();
			this.updateCanChangeTrainLength();
			this.updateMinTrainLength();
			this.updateMaxTrainLength();
		}

		private void updateCanChangeTrainLength()
		{
			// The panel is hidden when trains are at most one car long or the car type fixes the
			// length, e.g. a minimum and maximum of 3.
			if (this.trackedRide.getVehicleInstantiator().maxTrainLength == 1 || this.trackedRide.getVehicleInstantiator().minTrainLength == this.trackedRide.getVehicleInstantiator().maxTrainLength)
			{
				this.trainLengthPanel.gameObject.SetActive(false);
			}
			else
			{
				this.trainLengthPanel.gameObject.SetActive(true);
			}
		}

		protected override void onTrainCountChanged()
		{
			base.onTrainCountChanged();
			this.updateMaxTrainLength();
		}

		public void onTrainLengthChanged(float value)
		{
			// The float slider value is truncated to whole cars; an unchanged length returns early
			// without respawning or marking stats outdated.
			int newTrainLength = (int)value;
			if (newTrainLength == this.trackedRide.trainLength)
			{
				return;
			}
			this.trackedRide.trainLength = newTrainLength;
			this.updateMaxTrainCount();
			this.onSettingsChanged();
			this.updateTrainLengthLabel();
		}

		private void updateMinTrainLength()
		{
			this.trainLengthSlider.minValue = this.trackedRide.getVehicleInstantiator().minTrainLength;
			this.updateTrainLengthLabel();
		}

		private void updateMaxTrainLength()
		{
			this.trainLengthSlider.maxValue = this.trackedRide.Track.calculateMaxTrainLength();
			this.updateTrainLengthLabel();
		}

		private void updateTrainLengthLabel()
		{
			// Shows the value over the maximum, e.g. "4 / 6".
			this.trainLengthText.text = this.trainLengthSlider.value + " / " + this.trainLengthSlider.maxValue;
		}
	}
}
