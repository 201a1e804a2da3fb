/*
 * Binds one attraction's settings to its controls. setObject fills the controls from the
 * attraction, and the public on... handlers write edits back, several through a scale factor that
 * both directions must share. Attraction events keep the wait-time inputs, the safety display and
 * the maintain button in step; those subscriptions are made in setObject and dropped in
 * onWindowClose, while the synchronized-stations hook follows OnEnable and OnDisable. Update also
 * redraws the safety text every frame.
 */
using System;
using System.Collections.Generic;
using static Jukebox;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class AttractionSettingsPanel : ObjectInfoTab<Attraction> {
		[SerializeField] private TMP_Dropdown rideMusicDropdown = null;
		[SerializeField] private Slider rideMusicVolumeSlider = null;
		[SerializeField] private TextMeshProUGUI rideMusicVolumeValue = null;

		[SerializeField] private UIUnitInputField maintenanceIntervalInput = null;
		[SerializeField] private PaletteGradient safetySliderColorPaletteGradient = null;
		[SerializeField] private Slider safetySlider = null;
		[SerializeField] private TextMeshProUGUI safetyLabel = null;
		[SerializeField] private UIUnitInputField minimumWaitTimeInput = null;
		[SerializeField] private RectTransform minimumWaitTimeContent = null;
		[SerializeField] private UIUnitInputField maximumWaitTimeInput = null;
		[SerializeField] private RectTransform maximumWaitTimeContent = null;
		[SerializeField] private TextMeshProUGUI additionalSafetyInfoText = null;
		[SerializeField] private JobStatusButton maintainButton = null;
		[SerializeField] private TMP_Dropdown fillAmountWaitDropdown = null;
		[SerializeField] private RectTransform synchronizedStationsContent = null;
		[SerializeField] private Slider chainLiftSpeedSlider = null;
		[SerializeField] private RectTransform chainLiftSpeedContent = null;
		[SerializeField] private TextMeshProUGUI chainLiftSpeedValue = null;
		[SerializeField] private Slider maintenanceBudgetSlider = null;
		[SerializeField] private TextMeshProUGUI maintenanceBudgetValue = null;

		/// <summary>
		/// Scene object created on the first refresh and destroyed in OnDisable; it is null while
		/// the panel is disabled or not yet refreshed.
		/// </summary>
		private SynchronizedStationsVisualization synchronizedStationsVisualization;

		public override void setObject(Attraction attraction) {
			base.setObject(attraction);

			// The input shows the interval divided by 60 and onMaintenanceIntervalChanged
			// multiplies by 60, so a stored 600 shows as 10, and entering 10 stores 600 again.
			maintenanceIntervalInput.setValue(attraction.maintenanceInterval / 60);
			// Rows the attraction does not support are hidden instead of filled.
			if (attraction.canHaveMinimumWaitTime) {
				minimumWaitTimeInput.setValue(attraction.minimumWaitTime);
			} else {
				minimumWaitTimeContent.gameObject.SetActive(false);
			}

			if (attraction.canHaveMaximumWaitTime) {
				maximumWaitTimeInput.setValue(attraction.maximumWaitTime);
			} else {
				maximumWaitTimeContent.gameObject.SetActive(false);
			}

			TrackedRide trackedRide = attraction as TrackedRide;
			if (trackedRide != null && trackedRide.canAdjustLiftSpeeds) {
				// The slider runs in units 3.6 times the stored lift speed, with bounds floored
				// and ceiled outward so the rounded current value fits. A stored 5.0 shows as 18,
				// and onChainLiftSpeedChanged divides by 3.6 on the way back.
				chainLiftSpeedSlider.minValue = Mathf.FloorToInt (trackedRide.minLiftSpeed * 3.6f);
				chainLiftSpeedSlider.maxValue = Mathf.CeilToInt(trackedRide.maxLiftSpeed*3.6f);
				chainLiftSpeedSlider.value = Mathf.RoundToInt(trackedRide.liftSpeed * 3.6f);
				updateChainLiftSpeedLabel();
			} else {
				chainLiftSpeedContent.gameObject.SetActive(false);
			}
			
			// The budget slider holds four times the stored budget, so 0.5 becomes 2. Calling
			// onBudgetChanged directly draws the percentage label and writes back the same value.
			maintenanceBudgetSlider.value = attraction.maintenanceBudget * 4.0f;
			onBudgetChanged(attraction.maintenanceBudget * 4.0f);
		
			IList<IPlayableSong> songs = SoundAssetManager.Instance.rideJukebox.getSongs();
			IPlayableSong currentSong = SoundAssetManager.Instance.rideJukebox.getSong(attraction.rideMusicReferenceName);
			// Option 0 is None and song i sits at option i + 1. If the current song is not found,
			// the index stays 0 and the dropdown value is left untouched.
			int currentSongOptionIndex = 0;
			rideMusicDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("None")));
			for (int i = 0; i < songs.Count; i++) {
				rideMusicDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetParticularString("Music", songs[i].songTitle)));
				if (currentSong == songs[i]) {
					currentSongOptionIndex = i + 1;
				}
			}
			rideMusicDropdown.RefreshShownValue();
			if (currentSongOptionIndex > 0) {
				rideMusicDropdown.value = currentSongOptionIndex;
			}

			// The volume slider is twenty times the stored volume, matching the division in
			// onRideMusicVolumeChanged; 0.5 shows as 10.
			rideMusicVolumeSlider.value = attraction.rideMusicVolume * 20.0f;
			
			string[] fillAmountWaitStrings = Attraction.GetFillAmountWaitStrings;
			for (int i = 0; i < fillAmountWaitStrings.Length; i++) {
				fillAmountWaitDropdown.options.Add(new TMP_Dropdown.OptionData(fillAmountWaitStrings[i]));
			}
			// The dropdown index is the enum value cast to int, so the strings must be in enum
			// order; onFillAmountWaitChanged casts back the same way.
			fillAmountWaitDropdown.value = (int) attraction.fillAmountWait;
			fillAmountWaitDropdown.RefreshShownValue();

			fillAmountWaitDropdown.interactable = attraction.canChangeFillAmountWait;

			// Adds one entry for each pair of a station and a station it is synchronized with.
			foreach (StationController stationController in attraction.getStationControllers()) {
				foreach (StationController synchronizedStation in stationController.getSynchronizedStations()) {
					SynchronizedStationEntry entry =
						Instantiate(UIAssetManager.Instance.synchronizedStationEntryGO);
					entry.setAttractionAndStations(attraction, stationController, synchronizedStation);
					entry.transform.SetParent(synchronizedStationsContent, false);
				}
			}

			updateSafetyUI();
			// Each handler added here is removed in onWindowClose. maintainButton also gets the
			// current job directly, since the event only reports jobs started later.
			attraction.OnMinimumWaitTimeChanged += onAttractionMinimumWaitTimeSettingChanged;
			attraction.OnMaximumWaitTimeChanged += onAttractionMaximumWaitTimeSettingChanged;
			attraction.OnSafetyChanged.mainThreadEvent += updateSafetyUI;
			attraction.OnMaintainAttractionJobStarted.mainThreadEvent += maintainButton.setJob;
			maintainButton.setJob(attraction.getMaintainAttractionJob());
		}

		protected override void onWindowClose(UIWindowFrame window) {
			base.onWindowClose(window);

			getObject().OnMinimumWaitTimeChanged -= onAttractionMinimumWaitTimeSettingChanged;
			getObject().OnMaximumWaitTimeChanged -= onAttractionMaximumWaitTimeSettingChanged;
			getObject().OnSafetyChanged.mainThreadEvent -= updateSafetyUI;
			getObject().OnMaintainAttractionJobStarted.mainThreadEvent -= maintainButton.setJob;
		}

		/// <summary>
		/// Runs only once an object is set, so the visualization appears on enables after
		/// setObject; the subscription is paired with the removal in OnDisable.
		/// </summary>
		protected override void OnEnable() {
			base.OnEnable();
			if (getObject() != null) {
				updateSynchronizedStationsVisualization();
				getObject().OnSynchronizedStationsChanged += updateSynchronizedStationsVisualization;
			}
		}

		protected override void OnDisable() {
			base.OnDisable();

			// Destroying the visualization and nulling the field makes the next
			// updateSynchronizedStationsVisualization build a new one.
			if (synchronizedStationsVisualization != null) {
				Destroy(synchronizedStationsVisualization.gameObject);
				synchronizedStationsVisualization = null;
			}

			if (getObject() != null) {
				getObject().OnSynchronizedStationsChanged -= updateSynchronizedStationsVisualization;
			}
		}

		private void updateSynchronizedStationsVisualization() {
			if (synchronizedStationsVisualization == null) {
				synchronizedStationsVisualization = Instantiate(UIAssetManager.Instance.synchronizedStationsVisualizationGO);
				synchronizedStationsVisualization.setAttraction(getObject());
			} else {
				synchronizedStationsVisualization.updateVisualization();
			}
		}

		private void onAttractionMinimumWaitTimeSettingChanged(int newValue) {
			minimumWaitTimeInput.setValue(newValue);
		}

		private void onAttractionMaximumWaitTimeSettingChanged(int newValue) {
			maximumWaitTimeInput.setValue(newValue);
		}

		/// <summary>
		/// Redraws every frame as well as on OnSafetyChanged, which keeps the time since the last
		/// inspection advancing with park time.
		/// </summary>
		private void Update() {
			updateSafetyUI();
		}

		private void updateSafetyUI() {
			// The slider's normalized value clamps safety to 0..1, and the fill colour samples the
			// gradient at that position. The label rounds safety times 100, so 0.874 shows as 87%.
			safetySlider.normalizedValue = getObject().getSafety();
			safetySlider.fillRect.GetComponent<Image>().color = safetySliderColorPaletteGradient.gradient.Evaluate(safetySlider.normalizedValue);
			safetyLabel.text = Mathf.RoundToInt(getObject().getSafety() * 100) + "%";

			string infoText = I18N.GetString("<b>Last issue:</b> {0}", getObject().getBreakReason());
			// Elapsed time is the current park time minus the attraction's last inspection time.
			infoText += "\n" + I18N.GetString("<b>Last maintenance:</b> {0} ago", TextUtility.formatTime(ParkInfo.ParkTime - getObject().lastInspectionTime));
			additionalSafetyInfoText.text = infoText;
		}

		public void onMaintenanceIntervalChanged(int maintenanceInterval) {
			getObject().maintenanceInterval = maintenanceInterval * 60;
		}

		public void onMinimumWaitTimeChanged(int waitingTime) {
			getObject().setMinimumWaitTime(waitingTime);
		}

		public void onMaximumWaitTimeChanged(int waitingTime) {
			getObject().setMaximumWaitTime(waitingTime);
		}

		public void onFillAmountWaitChanged(int optionIndex) {
			getObject().fillAmountWait = (Attraction.FillAmountWait) optionIndex;
		}

		public void onChainLiftSpeedChanged(float speed) {
			TrackedRide trackedRide = getObject() as TrackedRide;
			if (trackedRide != null) {
				// Converts slider units back to stored speed, so 18 becomes 5.0. The label is
				// redrawn from the stored value, not from the slider.
				trackedRide.liftSpeed = speed * (1f / 3.6f);
				updateChainLiftSpeedLabel();
			}
		}

		private void updateChainLiftSpeedLabel() {
			TrackedRide trackedRide = getObject() as TrackedRide;
			if (trackedRide != null) {
				chainLiftSpeedValue.text = TextUtility.formatVelocity(trackedRide.liftSpeed);
			}
		}

		public void onBudgetChanged(float level) {
			// The slider level divided by four is the stored budget: level 3 stores 0.75.
			float value = level / 4.0f;
			maintenanceBudgetValue.text = TextUtility.formatPercentage(value);
			getObject().maintenanceBudget = value;
		}

		public void onRideMusicChanged(int optionIndex) {
			// The option index minus one is the jukebox song index; option 0 (None) clears the
			// music.
			int songIndex = optionIndex - 1;
			if (songIndex < 0) {
				getObject().setRideMusic(null);
				return;
			}
			IPlayableSong song = SoundAssetManager.Instance.rideJukebox.getSong(songIndex);
			// setRideMusic runs only when the chosen song's reference name differs from the
			// current one, so re-selecting the playing song leaves it alone.
			if (song != null && !song.getReferenceName().Equals(getObject().rideMusicReferenceName)) {
				getObject().setRideMusic(song.getReferenceName());
			}
		}

		public void onRideMusicVolumeChanged() {
			// The label is drawn from the attraction's volume after setRideMusicVolume, not from
			// the slider value.
			getObject().setRideMusicVolume(rideMusicVolumeSlider.value / 20.0f);
			rideMusicVolumeValue.text = TextUtility.formatPercentage(getObject().rideMusicVolume);
		}

		public void onAddSynchronizedStation() {
			// Adds an entry with both stations unset for the player to fill in, and does nothing
			// for an attraction without stations.
			if (getObject().getStationControllers().Count <= 0) {
				return;
			}

			SynchronizedStationEntry entry = Instantiate(UIAssetManager.Instance.synchronizedStationEntryGO);
			entry.setAttractionAndStations(getObject(), null, null);
			entry.transform.SetParent(synchronizedStationsContent, false);
		}

		public void triggerMaintenance() {
			getObject().scheduleMaintenance();
		}
	}
}
