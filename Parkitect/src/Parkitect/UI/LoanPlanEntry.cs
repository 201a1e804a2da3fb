/*
 * Shows one loan plan in the loan list and lets the player take it or repay part of it. setObject
 * binds the plan and subscribes to its state changes and to changes of the active loan set; unbind
 * removes both handlers. Each of these events refreshes the labels and the take button. Repayment
 * reads the amount field, caps it at the remaining loan and checks it against the park's funds. A
 * preview shows the loan and fee that would remain.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class LoanPlanEntry : UIEntry<LoanPlan>
	{
		[SerializeField] private Image bankLogo;
		[SerializeField] private TextMeshProUGUI nameLabel;
		[SerializeField] private TextMeshProUGUI amountLabel;
		[SerializeField] private TextMeshProUGUI infoLabel;
		[SerializeField] private TextMeshProUGUI repayInfoLabel;
		
		[SerializeField] private Button takeButton;
		
		[SerializeField] private RectTransform repayPanel;
		[SerializeField] private UIUnitInputField repayAmountInput;
		[SerializeField] private InputFieldValidatorInteger repayAmountValidator;

		private UITooltip tooltip;

		void Awake()
		{
			takeButton.onClick.AddListener(clickedTakeButton);
			
			// The tooltip stays disabled except when the loan limit blocks the take button.
			tooltip = takeButton.gameObject.AddComponent<UITooltip>();
		}
		
		void OnGUI()
		{
			// OnGUI can run several times per frame. repay resets the field to 0, so later calls
			// return early at amount 0 and one press pays only once.
			if(Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
				if (repayAmountInput.inputField.isFocused)
					repay();
		}

		public override void setObject(LoanPlan loanPlan)
		{
			base.setObject(loanPlan);
			
			repayAmountInput.setValue(0);
			loanPlan.onLoanPlanStateChanged += updateLabels;
			// Both handlers are removed again in unbind.
			GameController.Instance.park.loanController.onActiveLoansChanged += updateButtonState;
			
			updateLabels();
		}

		protected override void unbind()
		{
			base.unbind();
			
			getObject().onLoanPlanStateChanged -= updateLabels;
			GameController.Instance.park.loanController.onActiveLoansChanged -= updateButtonState;
		}

		private void updateButtonState()
		{
			// Starts from an enabled button with no tooltip, then applies the restrictions below.
			takeButton.interactable = true;
			tooltip.enabled = false;
			if (!getObject().canBeTaken)
			{
				// Plans that cannot be taken show no button at all.
				takeButton.gameObject.SetActive(false);
				return;
			}
			
			takeButton.gameObject.SetActive(true);
			
			// At the loan limit the button stays visible but cannot be clicked, and the tooltip
			// names the limit.
			if (!GameController.Instance.park.loanController.mayTakeAnotherLoan())
			{
				takeButton.interactable = false;
				tooltip.enabled = true;
				
				tooltip.text = I18N.GetString("You may not take more than {0} loans at once", GameController.Instance.park.loanController.maxLoans);
			}

			takeButton.GetComponentInChildren<TextMeshProUGUI>().text = I18N.GetString("Take");
		}

		private void updateLabels()
		{
			LoanController.Bank bank = GameController.Instance.park.loanController.getBank(getObject().bankIndex);
			bankLogo.sprite = bank.getLogo();
			nameLabel.text = bank.getName();
			
			float amountLeft = getObject().amountLeft;
			amountLabel.text = TextUtility.formatMoney(amountLeft);
			// The monthly fee is the remaining amount times the interest; for example, 10000 left
			// at 0.02 gives 200.
			infoLabel.text = I18N.GetString("<b>Monthly Fee:</b> {0}", TextUtility.formatPercentage(getObject().interest, 2)) + "\n" + "= " + TextUtility.formatMoney(amountLeft*getObject().interest);
			
			if (getObject().isActive)
			{
				repayPanel.gameObject.SetActive(true);
				
				// Repay input is limited to the remaining amount, cut to a whole number.
				repayAmountValidator.maxValue = (int)getObject().amountLeft;
			}
			else
				repayPanel.gameObject.SetActive(false);
			
			updateButtonState();
		}

		private void clickedTakeButton()
		{
			// Ignores clicks on a plan that is already active.
			if(!getObject().isActive)
				getObject().take();
		}

		public void repay()
		{
			// Input above the remaining loan is cut down; typing 5000 with 3000 left pays 3000.
			float amount = Mathf.Min(repayAmountInput.getValue(), getObject().amountLeft);
			if (amount <= 0)
				return;

			// The payment is refused with an error message when the park cannot afford the amount.
			if (!GameController.Instance.park.parkInfo.mayDoPurchase(amount))
			{
				ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
				return;
			}
			
			getObject().pay(amount);
			
			repayAmountInput.setValue(0);
			updateLabels();
			
			updateRepayInfo();
		}
		
		private void updateRepayInfo()
		{
			float amount = repayAmountInput.getValue();
			if (amount != 0)
			{
				repayInfoLabel.gameObject.SetActive(true);
				
				// The preview clamps at zero, so typing more than is owed shows a remaining loan
				// of 0 and no fee.
				float newLoan = Mathf.Max(0 , getObject().amountLeft - amount);
				repayInfoLabel.text = I18N.GetString("<b>Remaining loan:</b> {0}", TextUtility.formatMoney(newLoan)) + "\n" + I18N.GetString("<b>Monthly Fee:</b> {0}", TextUtility.formatMoney(newLoan*getObject().interest));
			}
			else
				repayInfoLabel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Public entry point for refreshing the preview as the amount field changes.
		/// </summary>
		public void onRepayAmountChanged()
		{
			updateRepayInfo();
		}
	}
}
