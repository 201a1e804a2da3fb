/*
 * Drives an attraction's main state tab: the entrance fee, open state, guest counts and status
 * colour, plus tools to place entrances and exits, demolish, follow, edit, or save the ride as a
 * blueprint. setObject fills the UI, may start placing an entrance or exit on a ride that is not
 * open, and subscribes to attraction and station events. The state, condition and fee handlers are
 * dropped in onWindowClose and the guest-count handlers in OnDestroy. Any state other than OPENED
 * puts the attraction into editing mode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class AttractionStateTab : ObjectInfoTab<Attraction> {
		[SerializeField] private TextMeshProUGUI infoText = null;
		[SerializeField] private UIUnitInputField entranceFeeInput = null;
		[SerializeField] private AttractionStatusToggles attractionStatusToggles = null;
		[SerializeField] private Button buildEntranceButton = null;
		[SerializeField] private Button buildExitButton = null;
		[SerializeField] private Button demolishButton = null;
		[SerializeField] private TextMeshProUGUI statusText = null;
		[SerializeField] private Image statusBackground = null;
		[SerializeField] private Button saveBlueprintButton = null;
		[SerializeField] private Button editRideButton = null;
		/// <summary>
		/// The entrance or exit builder currently placing; at most one exists, because starting
		/// another destroys the previous one.
		/// </summary>
		private Builder builder;
		/// <summary>
		/// True after onStartEditing until the matching onStopEditing, so state changes call each
		/// only once per transition.
		/// </summary>
		private bool isEditing;
		private int lockedOntoTrainNumber = -1;

		public override void setObject(Attraction attraction) {
			base.setObject(attraction);

			entranceFeeInput.setValue(attraction.entranceFee);
			// The fee cannot be typed when the park setting makes ride entrance fees free.
			entranceFeeInput.inputField.interactable = !GameController.Instance.park.settings.freeRideEntranceFees;

			// A ride that is not open and still needs an entrance starts the entrance builder;
			// otherwise the exit builder starts if it needs an exit.
			if (!attraction.isOpened()) {
				if (attraction.requiresEntrance()) {
					buildEntrance();
				} else if (attraction.requiresExit()) {
					buildExit();
				}
			}

			if (!(attraction is TrackedRide)) {
				saveBlueprintButton.gameObject.SetActive(false);
				editRideButton.gameObject.SetActive(false);
			}

			attractionStatusToggles.setAttraction(attraction);

			updateStateUI();
			updateInfoUI();
			attraction.OnStateChanged.mainThreadEvent += onStateChanged;
			attraction.OnConditionChanged.mainThreadEvent += updateConditionUI;
			attraction.OnEntranceFeeChanged += onEntranceFeeChanged;
			attraction.OnGuestsOnRideChanged.mainThreadEvent += updateInfoUI;
			// Queue changes at each station also refresh the guest line, since that line shows the
			// queue count.
			foreach (StationController stationController in getObject().getStationControllers()) {
				stationController.OnQueueingGuestsChanged.mainThreadEvent += updateInfoUI;
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			getObject().OnGuestsOnRideChanged.mainThreadEvent -= updateInfoUI;
			foreach (StationController stationController in getObject().getStationControllers()) {
				stationController.OnQueueingGuestsChanged.mainThreadEvent -= updateInfoUI;
			}
		}

		private void onStateChanged(Attraction.State previousState) {
			updateStateUI();
		}

		private void updateInfoUI() {
			infoText.text = I18N.GetString("{0} guests on ride, {1} in queue", getObject().getGuestsOnRideCount(),
				getObject().getQueueingGuestsCount());
		}

		private void updateStateUI() {
			updateConditionUI();
			setEntranceExitBuilderButtonState();

			// Any state other than OPENED, such as TESTING or CLOSED, counts as editing.
			if (getObject().state != Attraction.State.OPENED) {
				if (!isEditing) {
					getObject().onStartEditing();
					isEditing = true;
				}
			} else {
				if (isEditing) {
					getObject().onStopEditing();
					isEditing = false;
				}
			}
		}

		private void updateConditionUI() {
			// TESTING is checked first, so a testing ride shows the attention colour even when it
			// is operational.
			if (getObject().state == Attraction.State.TESTING) {
				statusBackground.color = UIAssetManager.Instance.colorStatusAttention;
			} else if (getObject().isOperational()) {
				statusBackground.color = UIAssetManager.Instance.colorStatusGood;
			} else {
				statusBackground.color = UIAssetManager.Instance.colorStatusBad;
			}

			statusText.text = getObject().getStateDescription();
		}

		private void onEntranceFeeChanged() {
			entranceFeeInput.setValue(getObject().entranceFee);
		}

		public void onChangeEntranceFee(float entranceFee) {
			getObject().setEntranceFee(entranceFee);
		}

		protected override void onWindowClose(UIWindowFrame window) {
			base.onWindowClose(window);
			if (builder != null) {
				Destroy(builder.gameObject);
			}

			// Called regardless of isEditing, so closing the window ends editing mode whatever the
			// flag says.
			getObject().onStopEditing();
			getObject().OnStateChanged.mainThreadEvent -= onStateChanged;
			getObject().OnConditionChanged.mainThreadEvent -= updateConditionUI;
			getObject().OnEntranceFeeChanged -= onEntranceFeeChanged;
		}

		private void setEntranceExitBuilderButtonState() {
			// Entrances and exits can only be placed while the attraction is not open.
			buildEntranceButton.interactable = !getObject().isOpened();
			buildExitButton.interactable = !getObject().isOpened();
		}


		public void editRide() {
			TrackedRide attraction = getObject() as TrackedRide;
			if (attraction != null) {
				attraction.tryStartEditingRide();
			}
		}

		public void follow() {
			getObject().followCamera();
		}

		public void demolish() {
			// canBeDestroyedByPlayer is checked when the player confirms, not when the bubble
			// opens.
			ConfirmationBubble.launch(demolishButton.GetComponent<RectTransform>(), () => {
				if (getObject().canBeDestroyedByPlayer()) {
					getObject().destruct();
				} else {
					ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
				}
			});
		}

		public void buildEntrance() {
			if (builder != null) {
				Destroy(builder.gameObject);
			}

			// OnBuilt chains placement: onBuildEntrance and onBuildExit start the next builder.
			builder = getObject().getNewEntranceBuilderInstance();
			builder.OnBuilt += onBuildEntrance;
		}

		public void buildExit() {
			if (builder != null) {
				Destroy(builder.gameObject);
			}

			builder = getObject().getNewExitBuilderInstance();
			builder.OnBuilt += onBuildExit;
		}

		/// <summary>
		/// After an entrance is placed, an exit is preferred if one more is allowed, otherwise
		/// another entrance. If neither is allowed, the chain stops.
		/// </summary>
		private void onBuildEntrance(SerializedMonoBehaviour builtObjectInstance) {
			if (getObject().canHaveAdditionalExit()) {
				buildExit();
			} else if (getObject().canHaveAdditionalEntrance()) {
				buildEntrance();
			}
		}

		/// <summary>
		/// Mirrors onBuildEntrance: after an exit is placed, an entrance is preferred.
		/// </summary>
		private void onBuildExit(SerializedMonoBehaviour builtObjectInstance) {
			if (getObject().canHaveAdditionalEntrance()) {
				buildEntrance();
			} else if (getObject().canHaveAdditionalExit()) {
				buildExit();
			}
		}

		public void saveBlueprint() {
			TrackedRide attraction = getObject() as TrackedRide;

			System.Collections.Generic.List<SerializedMonoBehaviour> serializedObjects =
				new System.Collections.Generic.List<SerializedMonoBehaviour>();

			// The blueprint holds the ride, its track, each track segment, and each station's
			// entrance and exit when present.
			serializedObjects.Add(attraction);
			serializedObjects.Add(attraction.Track);

			foreach (TrackSegment4 trackSegment4 in attraction.Track.trackSegments) {
				serializedObjects.Add(trackSegment4);
			}

			foreach (StationController stationController in attraction.getStationControllers()) {
				if (stationController.getEntrance() != null) {
					serializedObjects.Add(stationController.getEntrance());
				}

				if (stationController.getExit() != null) {
					serializedObjects.Add(stationController.getExit());
				}
			}

			SaveBlueprintWindow saveBlueprintWindow =
				UIWindowsController.Instance.spawnWindowFromPrefab<SaveBlueprintWindow>(
					UIAssetManager.Instance.saveBlueprintWindowGO);

			// The window lists blueprints filtered by this ride's reference name and suggests the
			// ride's customized name as the default.
			saveBlueprintWindow.loadFilteredBy(getObject().getReferenceName());
			saveBlueprintWindow.serializedObjects = serializedObjects;
			saveBlueprintWindow.defaultName = attraction.getCustomizedName();
		}
	}
}
