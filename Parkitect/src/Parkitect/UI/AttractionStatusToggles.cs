/*
 * Three toggles mirror an attraction's OPENED, TESTING or CLOSED state and set that state when
 * switched on. setAttraction binds to OnStateChanged, whose handler redraws the toggles, and
 * OnDestroy unbinds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
	public class AttractionStatusToggles : MonoBehaviour {
		[SerializeField] private Toggle openedToggle = null;
		[SerializeField] private Toggle testingToggle = null;
		[SerializeField] private Toggle closedToggle = null;

		private Attraction attraction;

		/// <summary>
		/// Unbinds the previous attraction first so that only the current one updates these
		/// toggles. The testing toggle is shown only for attractions with a test mode.
		/// </summary>
		public void setAttraction(Attraction attraction) {
			unbind();
			this.attraction = attraction;

			testingToggle.gameObject.SetActive(attraction.hasTestMode == true);

			updateStateUI();
			attraction.OnStateChanged.mainThreadEvent += onStateChanged;
		}

		private void OnDestroy() {
			unbind();
		}

		private void unbind() {
			if (attraction != null) {
				attraction.OnStateChanged.mainThreadEvent -= onStateChanged;
			}
		}

		private void onStateChanged(Attraction.State previousState) {
			updateStateUI();
		}

		private void updateStateUI() {
			switch (attraction.state) {
				case Attraction.State.OPENED:
					openedToggle.isOn = true;
					testingToggle.isOn = false;
					closedToggle.isOn = false;
					break;
				case Attraction.State.TESTING:
					testingToggle.isOn = true;
					openedToggle.isOn = false;
					closedToggle.isOn = false;
					break;
				case Attraction.State.CLOSED:
					closedToggle.isOn = true;
					testingToggle.isOn = false;
					openedToggle.isOn = false;
					break;
			}
		}

		/// <summary>
		/// Each handler acts only when its toggle turns on. Opening and testing both require
		/// canOpen; on failure the message is shown and the closed toggle is switched back on.
		/// </summary>
		public void onChangeOpened(bool opened) {
			if (opened) {
				string message;
				if (!attraction.canOpen(out message)) {
					ErrorMessageController.showErrorMessage(message);
					closedToggle.isOn = true;
				}else{
					attraction.setState(Attraction.State.OPENED);
				}
			}
		}

		public void onChangeTesting(bool testing) {
			if (testing) {
				string message;
				if (!attraction.canOpen(out message)) {
					ErrorMessageController.showErrorMessage(message);
					closedToggle.isOn = true;
				}else{
					attraction.setState(Attraction.State.TESTING);
				}
			}
		}

		public void onChangeClosed(bool closed) {
			if (closed) {
				attraction.setState(Attraction.State.CLOSED);
			}
		}
	}
}
