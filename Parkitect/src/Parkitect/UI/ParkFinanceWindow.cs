/*
 * Finance window that hides the loans button in a BuildChallengeScenario, checked on Awake and
 * whenever setButtonsEnabledState is called again.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ParkFinanceWindow : UIWindow {
		
		[SerializeField] private RectTransform loansButton;

		protected override void Awake() {
			base.Awake();

			setButtonsEnabledState();
		}

		public void setButtonsEnabledState() {
			loansButton.gameObject.SetActive(!(GameController.Instance.park.scenario is BuildChallengeScenario));
		}
	}
}
