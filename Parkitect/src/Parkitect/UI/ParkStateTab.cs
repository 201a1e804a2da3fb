/*
 * Keeps a park settings tab in step with the park held by GameController: the park name, entrance
 * fee, open/closed state and a scenario description. Start fills all controls once. OnEnable
 * subscribes to the park's state and name events so the controls follow changes made elsewhere,
 * and OnDisable removes the same handlers. The public handlers write control values back into the
 * park. In the scenario editor, the open and closed handlers refuse the change and switch the UI
 * to the send-guests-home toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ParkStateTab : MonoBehaviour
	{
		[SerializeField]
		private TMP_InputField nameInput;

		[SerializeField]
		private UIUnitInputField entranceFeeInput;

		[SerializeField]
		private Toggle openedToggle;

		[SerializeField]
		private Toggle closedToggle;

		[SerializeField]
		private Toggle closedSendGuestsHomeToggle;

		[SerializeField]
		private TextMeshProUGUI statusText;

		[SerializeField]
		private Image statusBackground;

		[SerializeField]
		private TMP_Text descriptionText;

		private void Start()
		{
			this.entranceFeeInput.setValue(GameController.Instance.park.parkInfo.parkEntranceFee);
			// The fee field is editable unless the park settings lock the fee. Inside the scenario
			// editor it stays editable either way.
			this.entranceFeeInput.inputField.interactable = (!GameController.Instance.park.settings.cantChangeParkEntranceFee || GameController.Instance.isInScenarioEditor);
			this.updateNameInputUI();
			this.updateStateUI();
			this.updateDescriptionUI();
		}

		private void OnEnable()
		{
			// OnEnable only subscribes and does not refresh, so while the tab is disabled the
			// controls keep what Start or the last handler call set.
			GameController.Instance.park.OnStateChanged.mainThreadEvent += this.onStateChanged;
			GameController.Instance.park.OnNameChanged += this.onParkNameChanged;
		}

		private void OnDisable()
		{
			GameController.Instance.park.OnStateChanged.mainThreadEvent -= this.onStateChanged;
			GameController.Instance.park.OnNameChanged -= this.onParkNameChanged;
		}

		public void onParkEntranceFeeChanged(float parkEntranceFee)
		{
			GameController.Instance.park.parkInfo.parkEntranceFee = parkEntranceFee;
		}

		private void onStateChanged(Park.State previousState)
		{
			this.updateStateUI();
		}

		private void updateNameInputUI()
		{
			this.nameInput.text = GameController.Instance.park.parkName;
		}

		private void updateDescriptionUI()
		{
			Scenario scenario = GameController.Instance.park.scenario;
			// The goal text is appended only when goals are enabled and at least one exists. The
			// blank-line separator is added only after a non-empty description, so an empty
			// description leaves just the goal descriptions.
			string @string = I18N.GetString(scenario.description);
			if (GameController.Instance.park.settings.goalsEnabled && scenario.goals.getGoals().Count > 0)
			{
				if (!string.IsNullOrEmpty(@string))
				{
					@string += "\n\n";
				}
				@string += scenario.goals.getGoalDescriptions();
			}
			this.descriptionText.text = @string;
		}

		private void updateStateUI()
		{
			// Each state turns on its own toggle and sets a status colour. A state outside these
			// three leaves the toggles, text and colour as they were.
			switch (GameController.Instance.park.state)
			{
			case Park.State.OPENED:
				this.openedToggle.isOn = true;
				this.statusText.text = I18N.GetString("Opened");
				this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusGood;
				break;
			case Park.State.CLOSED:
				this.closedToggle.isOn = true;
				this.statusText.text = I18N.GetString("Closed for new guests");
				this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusAttention;
				break;
			case Park.State.CLOSED_SEND_GUESTS_HOME:
				this.closedSendGuestsHomeToggle.isOn = true;
				this.statusText.text = I18N.GetString("Closed and send guests home");
				this.statusBackground.color = ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad;
				break;
			}
		}

		private void onParkNameChanged(string oldName, string newName)
		{
			this.updateNameInputUI();
		}

		public void onNameChanged(string value)
		{
			GameController.Instance.park.setParkName(value);
		}

		/// <summary>
		/// A false value is ignored, so a toggle switching off does not change the park state; only
		/// the toggle being turned on acts.
		/// </summary>
		public void onChangeOpened(bool opened)
		{
			if (!this.checkCanChangeState())
			{
				return;
			}
			if (opened)
			{
				GameController.Instance.park.setState(Park.State.OPENED);
			}
		}

		public void onChangeClosed(bool closed)
		{
			if (!this.checkCanChangeState())
			{
				return;
			}
			if (closed)
			{
				GameController.Instance.park.setState(Park.State.CLOSED);
			}
		}

		public void onChangeClosedSendGuestsHome(bool closedSendGuestsHome)
		{
			if (closedSendGuestsHome)
			{
				GameController.Instance.park.setState(Park.State.CLOSED_SEND_GUESTS_HOME);
			}
		}

		/// <summary>
		/// In the scenario editor this shows an error, forces the send-guests-home toggle on and
		/// returns false, so the caller drops the requested state.
		/// </summary>
		private bool checkCanChangeState()
		{
			if (GameController.Instance.isInScenarioEditor)
			{
				ErrorMessageController.showErrorMessage(I18N.GetString("You can't open the park in the scenario editor. Save your scenario and start a new park from it."));
				this.closedSendGuestsHomeToggle.isOn = true;
				return false;
			}
			return true;
		}
	}
}
