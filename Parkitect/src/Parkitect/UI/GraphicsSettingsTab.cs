/*
 * Fills and syncs the graphics tab of the settings window. Awake builds the hardware-dependent
 * option lists once: monitors, framerate caps derived from the refresh rate, anti-aliasing modes
 * and resolution entries. OnEnable reloads toggles, sliders and the color-correction list from
 * Settings.Instance each time the tab is shown. The UI handlers below send each change to a
 * Settings.Instance change method, or straight to Screen or QualitySettings for display mode,
 * resolution and quality level. Several dropdown indexes are used directly as setting values, so
 * option order matters, and monitor switching runs as a coroutine spread over several frames.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class GraphicsSettingsTab : MonoBehaviour
	{
		/// <summary>
		/// Prefab cloned once per distinct width and height by updateResolutions.
		/// </summary>
		public ResolutionEntry resolutionEntryGO;

		[SerializeField] private Toggle fullscreenToggle;
		[SerializeField] private TMP_Dropdown monitorSelectionDropdown;
		[SerializeField] private TextMeshProUGUI graphicsCardName;
		[SerializeField] private TMP_Dropdown framerateCapDropdown;
		[SerializeField] private TMP_Dropdown antiAliasingDropdown;

		[SerializeField] private Toggle vsyncToggle;
		[SerializeField] private Slider tiltShiftIntensitySlider;

		[SerializeField] private Toggle bloomToggle;
		[SerializeField] private Toggle screenSpaceReflectionsToggle;

		[SerializeField] private Toggle rainEffectToggle;

		[SerializeField] private TMP_Dropdown qualityLevelSelectionDropdown;
		[SerializeField] private TMP_Dropdown colorCorrectionFilterDropdown;

		[SerializeField] private RectTransform resolutionsContent;
		[SerializeField] private ToggleGroup resolutionsToggleGroup;

		[SerializeField] private Slider shadowFadeoutDistanceSlider;
		[SerializeField] private Slider lodBiasSlider;
		[SerializeField] private Slider ambientOcclusionSlider;

		private void Awake()
		{
			this.updateResolutions();

			// The monitor dropdown gets one option per display only when there is more than one;
			// its index is the zero-based display index stored under UnitySelectMonitor, shown to
			// the player as a one-based number.
			if (Display.displays.Length > 1)
			{
				for (int i = 0; i < Display.displays.Length; i++)
				{
					monitorSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Monitor {0}", i + 1)));
				}
				monitorSelectionDropdown.RefreshShownValue();
				monitorSelectionDropdown.value = PlayerPrefs.GetInt("UnitySelectMonitor");
			}
			monitorSelectionDropdown.gameObject.SetActive(Display.displays.Length > 1);

			this.graphicsCardName.text = SystemInfo.graphicsDeviceName;

			this.framerateCapDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Uncapped")));
			// Option i (from 1 to max) shows refreshRate / i, so the dropdown index is the vsync
			// divisor and index 0 is Uncapped. Example: at 144 Hz, max becomes 4 and the options
			// are Uncapped, 144, 72, 48, 36; at 60 Hz, max stays 2, giving Uncapped, 60, 30.
			int max = 2;
			if (Screen.currentResolution.refreshRate >= 75)
			{
				max = 3;
			}

			if (Screen.currentResolution.refreshRate >= 100)
			{
				max = 4;
			}
			for (int i = 1; i <= max; i++)
			{
				this.framerateCapDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("{0} FPS", Screen.currentResolution.refreshRate / i)));
			}
			this.framerateCapDropdown.RefreshShownValue();

			// A stored count of 0 or less selects Uncapped; otherwise the count is used directly
			// as the option index, matching onFramerateCapChanged.
			if (Settings.Instance.graphicsVSyncCount <= 0)
			{
				this.framerateCapDropdown.value = 0;
			}
			else
			{
				this.framerateCapDropdown.value = Settings.Instance.graphicsVSyncCount;
			}

			// Option order must follow the numeric values of Settings.AntiAliasing, because the
			// index is cast to and from that enum here and in onAntiAliasingChanged.
			this.antiAliasingDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("None")));
			this.antiAliasingDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Fast Approximate Anti-aliasing (FXAA)")));
			this.antiAliasingDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Temporal Anti-aliasing (TAA)")));
			this.antiAliasingDropdown.RefreshShownValue();
			this.antiAliasingDropdown.value = (int)Settings.Instance.antiAliasing;

			this.shadowFadeoutDistanceSlider.normalizedValue = Settings.Instance.graphicsShadowFadeoutDistance;
			this.ambientOcclusionSlider.normalizedValue = Settings.Instance.graphicsAmbientOcclusionIntensity;
			// The LOD slider works in quarter steps: slider value = bias / 0.25, reversed in
			// onLODBiasChanged. Example: a bias of 1.5 shows as 6.
			this.lodBiasSlider.value = Settings.Instance.graphicsLODBias / 0.25f;
		}

		/// <summary>
		/// Runs on every show after Awake, so these controls pick up settings that changed while
		/// the tab was hidden.
		/// </summary>
		private void OnEnable()
		{
			this.vsyncToggle.isOn = Settings.Instance.graphicsVSync;
			this.tiltShiftIntensitySlider.normalizedValue = Settings.Instance.graphicsTiltShiftIntensity;

			this.bloomToggle.isOn = Settings.Instance.graphicsBloom;
			this.screenSpaceReflectionsToggle.isOn = Settings.Instance.graphicsScreenSpaceReflections;

			this.rainEffectToggle.isOn = Settings.Instance.graphicsRainEffect;

			this.fullscreenToggle.isOn = Screen.fullScreen;


			if (Display.displays.Length == 1)
			{
				this.monitorSelectionDropdown.gameObject.SetActive(false);
			}

			// Cleared first because OnEnable runs each time the tab opens and would otherwise
			// append the filters again.
			this.colorCorrectionFilterDropdown.ClearOptions();
			// Stays at the first filter when no identifier matches; if several match, the last one
			// wins.
			int currentIndex = 0;
			var availableFilters = ScriptableSingleton<AssetManager>.Instance.getColorCorrectionFilters();
			for (int i = 0; i < availableFilters.Count; i++)
			{
				var filter = availableFilters[i];
				this.colorCorrectionFilterDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString(filter.name)));
				if (filter.identifier == Settings.Instance.graphicsColorCorrectionFilterIdentifier)
				{
					currentIndex = i;
				}
			}
			this.colorCorrectionFilterDropdown.RefreshShownValue();
			this.colorCorrectionFilterDropdown.value = currentIndex;
		}

		private void updateResolutions()
		{
			// Unity's Destroy takes effect at the end of the frame, so destroying children while
			// iterating the transform leaves the loop intact.
			foreach (Transform resolutionTF in this.resolutionsContent){
				Destroy(resolutionTF.gameObject);
			}

			// Copying only width and height drops the refresh rate, so modes such as 1920x1080 at
			// 60 Hz and at 144 Hz collapse into one entry under Distinct. The list is sorted by
			// largest width first, with ties broken by larger height.
			var distinctResolutions =
				Screen.resolutions.Select(resolution => new Resolution() {width = resolution.width, height = resolution.height})
					.Distinct()
					.OrderByDescending(resolution => resolution.width)
					.ThenByDescending(resolution => resolution.height);

			foreach (var resolution in distinctResolutions)
			{
				var resolutionEntry = Instantiate(resolutionEntryGO, this.resolutionsContent, false);
				// Sharing one ToggleGroup keeps a single entry selected at a time.
				resolutionEntry.toggle.group = this.resolutionsToggleGroup;
				resolutionEntry.setResolution(resolution);

				// The handler is subscribed after setResolution, so the entry switched on as the
				// current resolution during setup is never reported back to this tab.
				resolutionEntry.OnSelected += onSelectedResolutionChanged;
			}
		}

		public void onSelectedResolutionChanged(ResolutionEntry resolutionEntry)
		{
			// Skips SetResolution when the chosen size already matches the window; the current
			// fullscreen flag is kept either way.
			if (resolutionEntry.resolution.height != Screen.height ||
			    resolutionEntry.resolution.width != Screen.width)
			{
				Screen.SetResolution(resolutionEntry.resolution.width, resolutionEntry.resolution.height, Screen.fullScreen);
			}
		}

		/// <summary>
		/// Keeps the current size and changes only the fullscreen flag; the monitor dropdown stays
		/// visible only in fullscreen with more than one display.
		/// </summary>
		public void onFullscreenChanged(bool enabled)
		{
			if (enabled != Screen.fullScreen)
			{
				Screen.SetResolution(Screen.width, Screen.height, enabled);
				monitorSelectionDropdown.gameObject.SetActive(Display.displays.Length > 1 && enabled);
			}
		}

		public void onQualityLevelChanged(int qualityLevelIndex)
		{
			// Out-of-range indexes are ignored instead of being passed to QualitySettings.
			if (qualityLevelIndex < 0 || qualityLevelIndex >= QualitySettings.names.Length)
				return;

			QualitySettings.SetQualityLevel(qualityLevelIndex);
		}

		public void onAntiAliasingChanged(int index)
		{
			Settings.Instance.changeAntiAliasing((Settings.AntiAliasing) index);
		}

		public void onFramerateCapChanged(int index)
		{
			// The index is the vsync divisor built in Awake, where 0 means uncapped.
			Settings.Instance.changeGraphicsVSyncCount(index);
		}

		public void onVSyncChanged(bool value)
		{
			Settings.Instance.changeGraphicsVSync(value);
		}

		public void onTiltShiftIntensityChanged(float value)
		{
			// Reads normalizedValue instead of the passed value, so the stored setting is 0 to 1
			// whatever the slider's min and max are; OnEnable loads it back through
			// normalizedValue.
			Settings.Instance.changeGraphicsTiltShiftIntensity(this.tiltShiftIntensitySlider.normalizedValue);
		}

		public void resetTiltShiftIntensity()
		{
			// Moves only the slider; Settings changes only if the slider's change event reaches
			// onTiltShiftIntensityChanged.
			this.tiltShiftIntensitySlider.normalizedValue = 0.4f;
		}

		public void onBloomChanged(bool value)
		{
			Settings.Instance.changeGraphicsBloom(value);
		}

		public void onScreenSpaceReflectionsChanged(bool value)
		{
			Settings.Instance.changeGraphicsScreenSpaceReflections(value);
		}

		public void onRainEffectChanged(bool value)
		{
			Settings.Instance.changeRainEffect(value);
		}

		public void onMonitorChanged(int monitorIndex)
		{
			// A selection equal to the stored monitor index is ignored, so choosing the current
			// monitor again does not restart a switch.
			if (monitorIndex != PlayerPrefs.GetInt("UnitySelectMonitor"))
				StartCoroutine(switchMonitor(monitorIndex));
		}

		private IEnumerator switchMonitor(int monitorIndex)
		{
			// Stored before the first yield, so a repeated onMonitorChanged for the same index
			// during the switch returns early.
			PlayerPrefs.SetInt("UnitySelectMonitor", monitorIndex);

			yield return null;
			// Each resize is one frame apart, first to the target display's system size minus one
			// pixel, then plus one, keeping fullscreen. Example: a 1920x1080 display gets
			// 1919x1079, then 1921x1081.
			Screen.SetResolution(Display.displays[monitorIndex].systemWidth - 1, Display.displays[monitorIndex].systemHeight - 1, Screen.fullScreen);
			yield return null;
			Screen.SetResolution(Display.displays[monitorIndex].systemWidth + 1, Display.displays[monitorIndex].systemHeight + 1, Screen.fullScreen);
			yield return null;
			// Rebuilt one frame after the last resize, from Screen.resolutions at that point.
			updateResolutions();
		}

		public void onColorCorrectionFilterChanged(int index)
		{
			var availableFilters = ScriptableSingleton<AssetManager>.Instance.getColorCorrectionFilters();
			// Indexes follow the same AssetManager list order that OnEnable used to fill the
			// dropdown, and out-of-range indexes are ignored.
			if (index < 0 || index >= availableFilters.Count)
				return;

			var filter = availableFilters[index];

			// Choosing the active filter again writes nothing.
			if (Settings.Instance.graphicsColorCorrectionFilterIdentifier == filter.identifier)
				return;

			Settings.Instance.changeGraphicsColorCorrectionFilter(filter.identifier);
		}

		public void onShadowFadeoutDistanceChanged(float value)
		{
			// Stored as 0 to 1 like tilt shift; reset puts it at 0.7.
			Settings.Instance.changeShadowFadeoutDistance(this.shadowFadeoutDistanceSlider.normalizedValue);
		}

		public void resetShadowFadeoutDistance()
		{
			this.shadowFadeoutDistanceSlider.normalizedValue = 0.7f;
		}

		public void onLODBiasChanged(float value)
		{
			// Example: a slider value of 8 becomes a bias of 2.0.
			Settings.Instance.changeLODBios(value * 0.25f);
		}

		public void resetLODBias()
		{
			// A slider value of 8 is a LOD bias of 2.0.
			this.lodBiasSlider.value = 8;
		}

		public void onAmbientOcclusionIntensityChanged(float value)
		{
			Settings.Instance.changeGraphicsAmbientOcclusionIntensity(this.ambientOcclusionSlider.normalizedValue);
		}

		public void resetAmbientOcclusionIntensity()
		{
			this.ambientOcclusionSlider.normalizedValue = 0.8f;
		}
	}
}
