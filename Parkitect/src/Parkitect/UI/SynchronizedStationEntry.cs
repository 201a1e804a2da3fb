/*
 * Drives one row in a list of station synchronization links, each tying a station of an attraction
 * to a station on another attraction. The dropdown picks which of the attraction's own stations
 * holds the link. The button starts a StationPickerTool so the player can click a station in the
 * world. Each change first removes the link from the current attraction station and then adds the
 * new pair, so that station holds only the row's current link; deleting the row removes it. This
 * component's Update ticks the picker while it is the active mouse tool, and the picker removes
 * itself after a successful pick.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class SynchronizedStationEntry : MonoBehaviour
	{
		[SerializeField]
		private TMP_Dropdown attractionStationSelectDropdown;
		[SerializeField]
		private Button otherStationSelectButton;

		private Attraction attraction;
		private StationController attractionStation;
		private StationController otherStation;

		private StationPickerTool stationPickerTool;

		public void setAttractionAndStations(Attraction attraction, StationController attractionStation = null, StationController otherStation = null)
		{
			// With no station given, the attraction's first station is used, so the attraction
			// must have at least one.
			if (attractionStation == null)
				attractionStation = attraction.getStationControllers()[0];

			this.attraction = attraction;
			this.attractionStation = attractionStation;
			this.otherStation = otherStation;

			this.updateOtherStationSelectButtonLabel();

			this.attractionStationSelectDropdown.ClearOptions();
			// Dropdown indices follow getStationControllers order, which onChangeAttractionStation
			// relies on when it maps an index back to a station.
			int selectedOption = 0;
			int i = 0;
			foreach (StationController stationController in attraction.getStationControllers())
			{
				this.attractionStationSelectDropdown.options.Add(new TMP_Dropdown.OptionData(stationController.getName()));

				if (stationController == attractionStation)
					selectedOption = i;

				++i;
			}
			this.attractionStationSelectDropdown.RefreshShownValue();
			this.attractionStationSelectDropdown.value = selectedOption;
		}

		private void Update()
		{
			// The picker has no update loop of its own; it reacts to clicks only while it is the
			// active mouse tool.
			if (GameController.Instance.isActiveMouseTool(this.stationPickerTool))
				this.stationPickerTool.tick();
		}

		public void onChangeAttractionStation(int stationIndex)
		{
			StationController newAttractionStation = this.attraction.getStationControllers()[stationIndex];
			if (newAttractionStation == this.attractionStation) return;

			this.attractionStation.removeSynchronizedStation(this.otherStation);

			this.attractionStation = newAttractionStation;
			this.attractionStation.addSynchronizedStation(this.otherStation);
		}
		
		public void onOtherStationSelected(StationController newOtherStation)
		{
			if (newOtherStation == otherStation) return;

			this.attractionStation.removeSynchronizedStation(otherStation);

			this.otherStation = newOtherStation;
			this.attractionStation.addSynchronizedStation(newOtherStation);

			this.updateOtherStationSelectButtonLabel();
		}

		private void updateOtherStationSelectButtonLabel()
		{
			if (this.otherStation != null)
			{
				// A station on a multi-station attraction shows the attraction's custom name, a
				// comma and the station name; a single-station attraction shows only its name.
				string label = this.otherStation.getAttraction().getCustomizedName();
				if (this.otherStation.getAttraction().getStationControllersCount() > 1)
					label += ", " + this.otherStation.getName();

				this.otherStationSelectButton.GetComponentInChildren<TextMeshProUGUI>().text = label;
			}
			else
			{
				this.otherStationSelectButton.GetComponentInChildren<TextMeshProUGUI>().text = I18N.GetString("Select station");
			}
		}

		public void onDelete()
		{
			this.attractionStation.removeSynchronizedStation(this.otherStation);

			Destroy(this.gameObject);
		}

		public void onStartSelectingOtherStation()
		{
			// The tool is created and subscribed only once, so repeated clicks do not add
			// duplicate handlers.
			if (this.stationPickerTool == null)
			{
				this.stationPickerTool = new StationPickerTool();
				this.stationPickerTool.OnStationPicked += onOtherStationSelected;
			}

			// The button toggles picking: pressing it again while picking cancels.
			if (!GameController.Instance.isActiveMouseTool(this.stationPickerTool))
				GameController.Instance.enableMouseTool(this.stationPickerTool);
			else
				GameController.Instance.removeMouseTool(this.stationPickerTool);
		}
		
		/// <summary>
		/// Removes the tool so picking does not stay active after the row is gone.
		/// </summary>
		private void OnDestroy()
		{
			GameController.Instance.removeMouseTool(this.stationPickerTool);
		}
	}

	/// <summary>
	/// Mouse tool that turns a left click on a path-layer object into a station and reports it
	/// through OnStationPicked.
	/// </summary>
	class StationPickerTool : AbstractMouseTool
	{
		public delegate void OnStationPickedHandler(StationController pickedStation);

		public event OnStationPickedHandler OnStationPicked;
		
		public StationPickerTool()
		{
		}

		public void tick()
		{
			if (Input.GetMouseButtonDown(0))
			{
				// Only objects on the paths layer are hit-tested.
				Utility.ObjectBelowMouseInfo hit = Utility.getObjectBelowMouse<SerializedMonoBehaviour>(LayerMasks.PATHS);

				if (hit.hitObject != null)
				{
					StationController picked = null;
					
					// A hit under an attraction platform resolves to that platform's station.
					// Tracked rides need the hit to be inside a Station, and other attractions
					// fall back to their first station.
					AttractionPlatform platform = hit.hitObject.gameObject.GetComponentInParent<AttractionPlatform>();
					if (platform != null)
					{
						picked = platform.getStationController();
					}
					else
					{
						Attraction attraction = hit.hitObject.gameObject.GetComponentInParent<Attraction>();

						if (attraction != null)
						{
							if (attraction is TrackedRide)
							{
								Station station = hit.hitObject.gameObject.GetComponentInParent<Station>();
								if (station != null)
								{
									picked = station.stationController;
								}
							}
							else
							{
								picked = attraction.getStationControllers()[0];
							}
						}
					}

					// A click that resolves to no station keeps the tool active; a successful pick
					// fires the event and then removes the tool, so each activation picks once.
					if (picked != null)
					{
						if (this.OnStationPicked != null)
							this.OnStationPicked.Invoke(picked);

						GameController.Instance.removeMouseTool(this);
					}
				}
			}
		}

		public override void onMouseToolEnable()
		{
			base.onMouseToolEnable();
			ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
		}

		public override void onMouseToolDisable()
		{
			base.onMouseToolDisable();

			// Resets the cursor only if it still shows the picking cursor, leaving any cursor set
			// by another tool.
			if(ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING)
				ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
		}

		public override bool canEscapeMouseTool()
		{
			return true;
		}

		public override GameController.GameFeature getDisallowedFeatures()
		{
			return GameController.GameFeature.Picking;
		}
	}
}
