/*
 * Keeps the park's visualization panel in step with the park and creates the overlay objects it
 * selects. Awake copies the current park and settings state into the controls, adds hotkey
 * tooltips, fills the people dropdown and subscribes to the park's visibility events; OnDestroy
 * undoes the subscriptions and removes any overlays still active. The public handlers turn control
 * changes into park requests or create a new visualizer on its own GameObject. Park overlays and
 * people overlays each have one slot, so choosing a new one first removes the previous one of the
 * same kind. Park events push changes back into the toggles without re-running their listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkVisualizersWindow : UIWindow
	{
		[SerializeField] Toggle undergroundToggle;
		[SerializeField] Toggle terrainGridToggle;

		[SerializeField] Toggle hideSceneryToggle;
		[SerializeField] Toggle hidePathsToggle;
		[SerializeField] Toggle hideAttractionsToggle;
		[SerializeField] Slider seeThoughObjectsAlphaSlider;

		[SerializeField] TMPro.TMP_Dropdown peopleVisualizationDropdown;

		/// <summary>
		/// One slot for the map overlays (decoration, rain protection, trash, vandalism), so
		/// enabling one replaces whichever is showing.
		/// </summary>
		StatVisualizer activeParkVisualizer = null;
		/// <summary>
		/// Separate slot for the guest stat overlay, so a map overlay and a guest overlay can be
		/// shown together.
		/// </summary>
		StatVisualizer activePeopleVisualizer = null;

		protected override void Awake()
		{
			base.Awake();

			// Shows the requested underground state, matching what onUndergroundModeEnabledChanged
			// writes later.
			undergroundToggle.isOn = GameController.Instance.park.undergroundModeRequestEnabled;
			terrainGridToggle.isOn = Settings.Instance.showGrid;

			hideSceneryToggle.isOn = GameController.Instance.park.hideSceneryEnabled;
			hidePathsToggle.isOn = GameController.Instance.park.hidePathsEnabled;
			hideAttractionsToggle.isOn = GameController.Instance.park.hideAttractionsEnabled;
			seeThoughObjectsAlphaSlider.value = Settings.Instance.seeThroughObjectsAlpha;

			// Each tooltip names the default key of its hotkey mapping, not any key the player
			// rebound.
			undergroundToggle.gameObject.AddComponent<UITooltip>().text =
				I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyToggleUnderground").defaultKeyCode);
			hideSceneryToggle.gameObject.AddComponent<UITooltip>().text =
				I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyToggleScenery").defaultKeyCode);
			hidePathsToggle.gameObject.AddComponent<UITooltip>().text =
				I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyTogglePaths").defaultKeyCode);
			hideAttractionsToggle.gameObject.AddComponent<UITooltip>().text =
				I18N.GetString("Hotkey: {0}", InputManager.Instance.getKeyMapping("HotkeyToggleAttractions").defaultKeyCode);
			
			// The order of these options is the index mapping used by changePeopleVisualization: 0
			// None, 1 Happiness, through 7 Immersion.
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("None")));
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("Happiness")));
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("Tiredness")));
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("Hunger")));
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("Thirst")));
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("Toilet")));
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("Nausea")));
			peopleVisualizationDropdown.options.Add(new TMPro.TMP_Dropdown.OptionData(I18N.GetString("Immersion")));
			// Redraws the caption so it reflects the options added at runtime.
			peopleVisualizationDropdown.RefreshShownValue();

			// These subscriptions keep the toggles in step when visibility changes by hotkey or
			// elsewhere; OnDestroy removes them.
			GameController.Instance.park.OnUndergroundModeEnabledChanged += onUndergroundModeEnabledChanged;

			GameController.Instance.park.OnSceneryVisibilityChanged += onHideSceneryChanged;
			GameController.Instance.park.OnPathsVisibilityChanged += onHidePathsChanged;
			GameController.Instance.park.OnAttractionsVisibilityChanged += onHideAttractionsChanged;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// While the game is quitting, unsubscribing and overlay cleanup are skipped.
			if (GameController.Instance.isQuittingGame)
				return;

			GameController.Instance.park.OnUndergroundModeEnabledChanged -= onUndergroundModeEnabledChanged;

			GameController.Instance.park.OnSceneryVisibilityChanged -= onHideSceneryChanged;
			GameController.Instance.park.OnPathsVisibilityChanged -= onHidePathsChanged;
			GameController.Instance.park.OnAttractionsVisibilityChanged -= onHideAttractionsChanged;

			disableActiveParkVisualizer();
			disableActivePeopleVisualizer();
		}

		/// <summary>
		/// Writes the park's requested underground state into the toggle, not the effective value
		/// passed in. For changes the user did not request, the toggle's event is swapped for an
		/// empty one around the write, so its listeners do not run and send a new user request back
		/// to the park. The original event is restored afterwards.
		/// </summary>
		void onUndergroundModeEnabledChanged(bool undergroundModeEnabled, bool wasRequestedByUser)
		{
			// Kept so the swapped-out listeners can be put back once isOn has been written.
			var oldValue = undergroundToggle.onValueChanged;

			if (!wasRequestedByUser)
				undergroundToggle.onValueChanged = new Toggle.ToggleEvent();

			undergroundToggle.isOn = GameController.Instance.park.undergroundModeRequestEnabled;

			if (!wasRequestedByUser)
				undergroundToggle.onValueChanged = oldValue;
		}

		/// <summary>
		/// Same as the underground handler, but shows the passed value. Listeners are muted only
		/// when the change did not come from the user.
		/// </summary>
		void onHideSceneryChanged(bool hideScenery, bool wasRequestedByUser)
		{
			var oldValue = hideSceneryToggle.onValueChanged;

			if (!wasRequestedByUser)
				hideSceneryToggle.onValueChanged = new Toggle.ToggleEvent();

			hideSceneryToggle.isOn = hideScenery;

			if (!wasRequestedByUser)
				hideSceneryToggle.onValueChanged = oldValue;
		}

		/// <summary>
		/// Same pattern as onHideSceneryChanged for the paths toggle.
		/// </summary>
		void onHidePathsChanged(bool hidePaths, bool wasRequestedByUser)
		{
			var oldValue = hidePathsToggle.onValueChanged;

			if (!wasRequestedByUser)
				hidePathsToggle.onValueChanged = new Toggle.ToggleEvent();

			hidePathsToggle.isOn = hidePaths;

			if (!wasRequestedByUser)
				hidePathsToggle.onValueChanged = oldValue;
		}

		/// <summary>
		/// Same pattern as onHideSceneryChanged for the attractions toggle.
		/// </summary>
		void onHideAttractionsChanged(bool hideAttractions, bool wasRequestedByUser)
		{
			var oldValue = hideAttractionsToggle.onValueChanged;

			if (!wasRequestedByUser)
				hideAttractionsToggle.onValueChanged = new Toggle.ToggleEvent();

			hideAttractionsToggle.isOn = hideAttractions;

			if (!wasRequestedByUser)
				hideAttractionsToggle.onValueChanged = oldValue;
		}

        /// <summary>
        /// Enabling creates a new overlay object and gives it the shared data-view material before
        /// it takes the park slot. Disabling removes whatever park overlay is active, even if
        /// another toggle created it.
        /// </summary>
        public void toggleShowDecoration(bool enabled)
		{
			if (enabled)
			{
				var go = new GameObject("DecorationVisualizer");

				var visualizer = go.AddComponent<DecorationStatVisualizer>();
				visualizer.material = AssetManager.Instance.dataViewMaterial;

				setActiveParkVisualizer(visualizer);
			}
			else
			{
				disableActiveParkVisualizer();
			}
		}

        public void toggleShowRainProtection(bool enabled)
        {
            if (enabled)
            {
                var go = new GameObject("RainProtectionVisualizer");

                var visualizer = go.AddComponent<RainProtectionVisualizer>();
                visualizer.material = AssetManager.Instance.dataViewMaterial;

                setActiveParkVisualizer(visualizer);
            }
            else
            {
                disableActiveParkVisualizer();
            }
        }
        
		public void toggleShowTrash(bool enabled)
		{
			if (enabled)
			{
				var go = new GameObject("TrashVisualizer");

				var visualizer = go.AddComponent<TrashStatVisualizer>();
				visualizer.material = AssetManager.Instance.dataViewMaterial;
				
				setActiveParkVisualizer(visualizer);
			}
			else
			{
				disableActiveParkVisualizer();
			}
		}

		public void toggleShowVandalism(bool enabled)
		{
			if (enabled)
			{
				var go = new GameObject("VandalismVisualizer");

				var visualizer = go.AddComponent<VandalismStatVisualizer>();
				visualizer.material = AssetManager.Instance.dataViewMaterial;

				setActiveParkVisualizer(visualizer);
			}
			else
			{
				disableActiveParkVisualizer();
			}
		}

		/// <summary>
		/// Maps the dropdown index to a guest stat visualizer. Index 0 only removes the current
		/// guest overlay. Indices 1 to 7 create the matching visualizer; for example, 3 follows the
		/// option order from Awake and gives Hunger. Any other index leaves the visualizer null, so
		/// none is set.
		/// </summary>
		public void changePeopleVisualization(int index)
		{
            if (index == 0)//none
            {
				disableActivePeopleVisualizer();
                return;
            }

            var go = new GameObject("PeopleStatVisualizer");

            StatVisualizer visualizer = null;
            
			if (index == 1)
			    visualizer = go.AddComponent<PersonStatVisualizerHappiness>();
            else if (index == 2)
                visualizer = go.AddComponent<PersonStatVisualizerTiredness>();
            else if (index == 3)
                visualizer = go.AddComponent<PersonStatVisualizerHunger>();
            else if (index == 4)
                visualizer = go.AddComponent<PersonStatVisualizerThirst>();
            else if (index == 5)
                visualizer = go.AddComponent<PersonStatVisualizerToilet>();
            else if (index == 6)
                visualizer = go.AddComponent<PersonStatVisualizerNausea>();
            else if (index == 7)
                visualizer = go.AddComponent<PersonStatVisualizerImmersion>();

            if (visualizer != null)
            {
                // Guest visualizers get both the plain and the instanced data-view material; the
                // park overlays above set only the plain one.
                visualizer.material = AssetManager.Instance.dataViewMaterial;
                visualizer.materialInstanced = AssetManager.Instance.dataViewMaterialInstanced;

                setActivePeopleVisualizer(visualizer);
            }
		}

		public void toggleShowGrid(bool enabled)
		{
			// Delegated to GameController; nothing here writes Settings.Instance.showGrid, which
			// Awake reads for the initial state.
			GameController.Instance.enableTerrainGrid(enabled);
		}

		public void toggleShowUnderground(bool enabled)
		{
			// Maps the toggle to separate enable and disable requests on the park, which later
			// answer through OnUndergroundModeEnabledChanged.
			if (enabled)
				GameController.Instance.park.userRequestEnableUndergroundMode();
			else
				GameController.Instance.park.userRequestDisableUndergroundMode();
		}

		public void toggleHideScenery(bool enabled)
		{
			GameController.Instance.park.userRequestSetHideScenery(enabled);
		}

		public void toggleHidePaths(bool enabled)
		{
			GameController.Instance.park.userRequestSetHidePaths(enabled);
		}

		public void toggleHideAttractions(bool enabled)
		{
			GameController.Instance.park.userRequestSetHideAttractions(enabled);
		}

		public void onChangeSeeThroughObjectsAlpha(float value)
		{
			GameController.Instance.park.setSeeThroughObjectAlpha(value);			
		}

		/// <summary>
		/// Removes the previous occupant before storing the new one, so only one park overlay
		/// exists at a time.
		/// </summary>
		void setActiveParkVisualizer(StatVisualizer visualizer)
		{
			disableActiveParkVisualizer();
			activeParkVisualizer = visualizer;
		}

		void setActivePeopleVisualizer(StatVisualizer visualizer)
		{
			disableActivePeopleVisualizer();
			activePeopleVisualizer = visualizer;
		}

		void disableActiveParkVisualizer()
		{
			// Removes the overlay by destroying its whole GameObject. The field keeps the
			// reference.
			if (activeParkVisualizer != null)
				Object.Destroy(activeParkVisualizer.gameObject);
		}

		void disableActivePeopleVisualizer()
		{
			// Guest overlays are ended through Kill rather than destroyed here.
			if (activePeopleVisualizer != null)
			    activePeopleVisualizer.Kill();
		}
	}
}
