/*
 * Settings tab for a vehicle ride's car type and train count, shown as a dropdown and a slider.
 * Both controls are locked while the ride is open, when the close-first panel is shown instead,
 * and this is re-checked on every state change. Any accepted change goes through
 * onSettingsChanged, which respawns vehicles during testing and marks the ride's stats outdated.
 * Subclasses hook in through the protected virtual methods.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class VehicleRideVehicleSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField]
		private CloseAttractionInfoPanel closeFirstInfoPanel;
		[SerializeField]
		private Slider trainCountSlider;
		[SerializeField]
		private TextMeshProUGUI trainCountText;
		[SerializeField]
		private TMP_Dropdown vehicleTypesDropdown;

		private VehicleRide vehicleRide
		{
			get;
			set;
		}

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);
			this.vehicleRide = (attraction as VehicleRide);
			this.vehicleTypesDropdown.options.Clear();
			// The dropdown lists car types in array order, so an option index equals its carTypes
			// index; if the current type is not found, the dropdown value is left unchanged.
			int selectedIndex = -1;
			int index = 0;
			CoasterCarInstantiator[] carTypes = this.vehicleRide.carTypes;
			for (int i = 0; i < carTypes.Length; i++)
			{
				CoasterCarInstantiator coasterCarInstantiator = carTypes[i];
				TMP_Dropdown.OptionData item = new TMP_Dropdown.OptionData();
				item.text = coasterCarInstantiator.getDisplayName();
				this.vehicleTypesDropdown.options.Add(item);
				if (coasterCarInstantiator.getReferenceName().Equals(this.vehicleRide.carType))
				{
					selectedIndex = index;
				}
				index++;
			}
			this.vehicleTypesDropdown.RefreshShownValue();
			if (selectedIndex >= 0)
			{
				this.vehicleTypesDropdown.value = selectedIndex;
			}
			this.closeFirstInfoPanel.attraction = attraction;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (this.vehicleRide != null)
			{
				this.vehicleRide.OnStateChanged.mainThreadEvent += new MainThreadEvent<Attraction.State>.EventHandler(this.onStateChanged);
				// Listeners are removed before the slider range and value are set, so setting them
				// up does not feed back into the ride, and re-enabling does not add a second
				// handler.
				this.trainCountSlider.onValueChanged.RemoveAllListeners();
				this.updateMaxTrainCount();
				this.updateCanModify();
				this.trainCountSlider.value = this.vehicleRide.trainCount;
				this.updateTrainCountLabel();
				this.trainCountSlider.onValueChanged.AddListener(new UnityAction<float>(this.onTrainCountChanged));
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// During shutdown the state-change handler is left attached.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			if (this.vehicleRide != null)
			{
				this.vehicleRide.OnStateChanged.mainThreadEvent -= new MainThreadEvent<Attraction.State>.EventHandler(this.onStateChanged);
			}
		}

		private void onStateChanged(Attraction.State previousState)
		{
			this.updateCanModify();
		}

		protected virtual void updateCanModify()
		{
			this.vehicleTypesDropdown.interactable = !this.vehicleRide.isOpened();
			this.trainCountSlider.interactable = !this.vehicleRide.isOpened();
			this.closeFirstInfoPanel.gameObject.SetActive(this.vehicleRide.isOpened());
		}

		public void onCarTypeChanged(int selectedCarTypeIndex)
		{
			// Out-of-range indexes and re-selecting the current type are ignored.
			if (selectedCarTypeIndex < 0 || selectedCarTypeIndex >= this.vehicleRide.carTypes.Length)
			{
				return;
			}
			string referenceName = this.vehicleRide.carTypes[selectedCarTypeIndex].getReferenceName();
			if (referenceName.Equals(this.vehicleRide.carType))
			{
				return;
			}
			this.vehicleRide.setCarType(referenceName);
			this.onCarTypeChanged();
		}

		protected virtual void onCarTypeChanged()
		{
			this.updateMaxTrainCount();
			this.onSettingsChanged();
		}

		public void onTrainCountChanged(float value)
		{
			// The slider value is truncated to a whole train count; an unchanged count returns
			// early.
			int newTrainCount = (int)value;
			if (newTrainCount == this.vehicleRide.trainCount)
			{
				return;
			}
			this.vehicleRide.trainCount = newTrainCount;
			this.onTrainCountChanged();
		}

		protected virtual void onTrainCountChanged()
		{
			this.onSettingsChanged();
			this.updateTrainCountLabel();
		}

		protected void onSettingsChanged()
		{
			// Vehicles are despawned and respawned only in testing, so running trains are rebuilt
			// with the new settings; stats are marked outdated in every state.
			if (this.vehicleRide.state == Attraction.State.TESTING)
			{
				this.vehicleRide.despawnVehicles();
				this.vehicleRide.spawnVehicles();
			}
			this.vehicleRide.statsAreOutdated = true;
		}

		protected void updateMaxTrainCount()
		{
			// The maximum comes from the ride; e.g. a maximum of 5 with 2 selected shows "2 / 5".
			this.trainCountSlider.maxValue = this.vehicleRide.calculateMaxTrainCount();
			this.updateTrainCountLabel();
		}

		private void updateTrainCountLabel()
		{
			this.trainCountText.text = this.trainCountSlider.value + " / " + this.trainCountSlider.maxValue;
		}
	}
}
