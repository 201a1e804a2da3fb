/*
 * Lets the player edit general game settings: toggles, the unit system and autosave dropdowns, UI
 * scale and grid-line sliders, and seven audio volume sliders. Awake fills the dropdown option
 * lists once. OnEnable copies the current Settings values into the controls each time the tab
 * opens, and inspector-bound handlers write changes back to Settings and raise events so other
 * systems can react. Two matching switches translate between the autosave dropdown index and the
 * stored interval. The voice and ride-music labels show their volume scaled by the world SFX
 * volume.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{ 
	public class GameSettingsTab : MonoBehaviour
	{
		[SerializeField] private Toggle showTutorialToggle;
		[SerializeField] private Toggle runInBackgroundToggle;

		[SerializeField] private TMP_Dropdown unitSystemDropdown;

		[SerializeField] private Slider uiScaleSlider;
		[SerializeField] private TextMeshProUGUI uiScaleLabel;

		[SerializeField] private Slider gridLineIntensitySlider;
		[SerializeField] private TextMeshProUGUI gridLineIntensityValueLabel;

		[SerializeField] private TMP_Dropdown autosaveIntervalDropdown;

		[SerializeField] private Toggle sandboxMoney;

		[SerializeField] private Slider worldSfxSlider;
		[SerializeField] private TextMeshProUGUI worldSfxValueLabel;

		[SerializeField] private Slider voicesSlider;
		[SerializeField] private TextMeshProUGUI voicesValueLabel;

		[SerializeField] private Slider globalSfxSlider;
		[SerializeField] private TextMeshProUGUI globalSfxValueLabel;

		[SerializeField] private Slider ambianceSlider;
		[SerializeField] private TextMeshProUGUI ambianceValueLabel;

		[SerializeField] private Slider uiSlider;
		[SerializeField] private TextMeshProUGUI uiValueLabel;

		[SerializeField] private Slider backgroundMusicSlider;
		[SerializeField] private TextMeshProUGUI backgroundMusicValueLabel;

		[SerializeField] private Slider rideMusicSlider;
		[SerializeField] private TextMeshProUGUI rideMusicValueLabel;

		private bool shouldGridLinesBeEnabled;


		private void Awake()
		{
			// Options are appended in the order both autosave switches rely on: index 0 is Off, 1
			// is five minutes, 2 is fifteen, 3 is thirty and 4 is one hour.
			this.autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Off")));
			this.autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 5)));
			this.autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 15)));
			this.autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 minute", "{0} minutes", 30)));
			this.autosaveIntervalDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetPluralString("1 hour", "{0} hours", 1)));
			this.autosaveIntervalDropdown.RefreshShownValue();

			// The option index is cast straight to Settings.UnitSystem, so this order must match
			// that enum's values.
			this.unitSystemDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Metric")));
			this.unitSystemDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Imperial")));
			this.unitSystemDropdown.RefreshShownValue();
		}

		private void OnEnable()
		{
			showTutorialToggle.isOn = Settings.Instance.tutorialEnabled;
			runInBackgroundToggle.isOn = Settings.Instance.runInBackground;

			unitSystemDropdown.value = (int)Settings.Instance.unitSystem;
			// Like the grid slider, the UI scale slider holds ten times the setting, and its
			// handler divides by ten.
			uiScaleSlider.value = Settings.Instance.uiScale*10;
			gridLineIntensitySlider.value = Settings.Instance.gridLineIntensity * 10;

			sandboxMoney.isOn = Settings.Instance.sandboxMoney;

			int autosaveIntervalIndex;
			// Only 300, 900, 1800 and 3600 have an option; any other stored interval, including 0,
			// shows as Off. For example, 900 selects index 2, the fifteen-minute entry.
			switch (Settings.Instance.autosaveInterval)
			{
				case 300:
					autosaveIntervalIndex = 1;
					break;
				case 900:
					autosaveIntervalIndex = 2;
					break;
				case 1800:
					autosaveIntervalIndex = 3;
					break;
				case 3600:
					autosaveIntervalIndex = 4;
					break;
				default:
					autosaveIntervalIndex = 0;
					break;
			}

			autosaveIntervalDropdown.value = autosaveIntervalIndex;

			// Volumes are passed unscaled, and their handlers multiply by 100 for the percentage
			// labels.
			globalSfxSlider.value = Settings.Instance.audioGlobalSfxVolume;
			ambianceSlider.value = Settings.Instance.audioAmbianceVolume;
			uiSlider.value = Settings.Instance.audioUIVolume;
			backgroundMusicSlider.value = Settings.Instance.audioBackgroundMusicVolume;
			worldSfxSlider.value = Settings.Instance.audioWorldSfxVolume;
			voicesSlider.value = Settings.Instance.audioVoicesVolume;
			rideMusicSlider.value = Settings.Instance.audioRideMusicVolume;
		}



		public void onShowTutorialChanged(bool value)
		{
			Settings.Instance.changeTutorialEnabled(value);
		}

		public void onRunInBackgroundChanged(bool value)
		{
			Settings.Instance.changeRunInBackground(value);
		}

		public void onUnitSystemChanged(int index)
		{
			Settings.Instance.unitSystem = (Settings.UnitSystem)index;

			// Raised so that listeners of the temperature event can redraw values in the newly
			// chosen units.
			EventManager.Instance.RaiseOnTemperatureChanged();
		}

		public void onUIScaleChanged(float value)
		{
			// Slider 12 gives a scale of 1.2.
			value /= 10;
			Settings.Instance.uiScale = value;

			this.uiScaleLabel.text = TextUtility.formatNumber(value, 2);

			InternalEventManager.Instance.RaiseOnUIScaleChanged();
		}

		public void onGridLineIntensityChanged(float value)
		{
			value /= 10;
			Settings.Instance.gridLineIntensity = value;

			this.gridLineIntensityValueLabel.text = TextUtility.formatNumber(value, 2);

			InternalEventManager.Instance.RaiseOnGridLinesIntensityChanged();
		}

		public void resetGridLineIntensity()
		{
			// A slider value of 10 means an intensity of 1. Setting the value goes through the
			// slider, so its change handler stores the value and updates the label.
			this.gridLineIntensitySlider.value = 10;
		}

		/* used to enable grid on gridLineSlider press */
		public void onGridLineSliderPointerDown()
		{
			// Remembers the grid setting before forcing the terrain grid on, so the intensity
			// change can be seen while dragging; pointer up restores the remembered state. The
			// null check lets the slider work when no GameController exists.
			this.shouldGridLinesBeEnabled = Settings.Instance.showGrid;

			if (GameController.Instance != null)
				GameController.Instance.enableTerrainGrid(true);
		}

		public void onGridLineSliderPointerUp()
		{
			// If pointer up arrives without a preceding pointer down, the field still holds its
			// last value, which is false at first.
			if (GameController.Instance != null)
				GameController.Instance.enableTerrainGrid(this.shouldGridLinesBeEnabled);
		}

		public void onAutosaveIntervalChanged()
		{
			int interval;
			// Inverse of the switch in OnEnable; any index outside 1 to 4 stores 0.
			switch (autosaveIntervalDropdown.value)
			{
				case 1:
					interval = 300;
					break;
				case 2:
					interval = 900;
					break;
				case 3:
					interval = 1800;
					break;
				case 4:
					interval = 3600;
					break;
				default:
					interval = 0;
					break;
			}

			Settings.Instance.autosaveInterval = interval;

			InternalEventManager.Instance.RaiseOnAutoSaveIntervalChanged();
		}

		public void onSandboxMoneyChanged(bool value)
		{
			Settings.Instance.changeSandboxMoney(value);
		}

		public void onWorldSfxValueChanged(float value)
		{
			Settings.Instance.changeAudioWorldSfxVolume(value);
			worldSfxValueLabel.text = Mathf.RoundToInt(value * 100) + "%";

			// The voices and ride-music labels show their own volume times world SFX, so both are
			// refreshed when world SFX changes. For example, voices at 0.5 with world SFX at 0.8
			// shows 40%.
			voicesValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioVoicesVolume * Settings.Instance.audioWorldSfxVolume * 100) + "%";
			rideMusicValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioRideMusicVolume * Settings.Instance.audioWorldSfxVolume * 100) + "%";
		}

		public void onVoicesValueChanged(float value)
		{
			Settings.Instance.changeAudioVoicesVolume(value);
			// Reads the stored volumes back rather than using value, so the label shows what
			// Settings holds after the change.
			voicesValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioVoicesVolume * Settings.Instance.audioWorldSfxVolume * 100) + "%";
		}

		public void onGlobalSfxValueChanged(float value)
		{
			Settings.Instance.changeAudioGlobalSfxVolume(value);
			globalSfxValueLabel.text = Mathf.RoundToInt(value * 100) + "%";
		}

		public void onAmbianceValueChanged(float value)
		{
			Settings.Instance.changeAudioAmbianceVolume(value);
			ambianceValueLabel.text = Mathf.RoundToInt(value * 100) + "%";
		}

		public void onUIValueChanged(float value)
		{
			Settings.Instance.changeAudioUIVolume(value);
			uiValueLabel.text = Mathf.RoundToInt(value * 100) + "%";
		}

		public void onBackgroundMusicValueChanged(float value)
		{
			Settings.Instance.changeAudioBackgroundMusicVolume(value);
			backgroundMusicValueLabel.text = Mathf.RoundToInt(value * 100) + "%";
		}

		public void onRideMusicValueChanged(float value)
		{
			Settings.Instance.changeAudioRideMusicVolume(value);
			rideMusicValueLabel.text = Mathf.RoundToInt(Settings.Instance.audioRideMusicVolume * Settings.Instance.audioWorldSfxVolume * 100) + "%";
		}
	}
}
