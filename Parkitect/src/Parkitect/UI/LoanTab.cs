/*
 * Loan tab of the finance window. It lists one entry per loan plan and shows how many loans are
 * active against the limit and the total still owed. With money disabled in the park settings, it
 * shows only a notice and never subscribes to loan events. Otherwise, while enabled, it rebuilds
 * the list when the plans change and recounts the labels when active loans change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class LoanTab : MonoBehaviour
	{
		[SerializeField]
		private RectTransform tabContent;
		
		[SerializeField] 
		private RectTransform loansContent;
		[SerializeField]
		private LoanPlanEntry loanPlanEntryGO;
		
		[SerializeField]
		private TextMeshProUGUI disabledText;
		public TextMeshProUGUI activeLoansLabel;
		public TextMeshProUGUI totalPaymentLabel;
		
		void Awake()
		{
			// Only one of the notice and the content is shown, depending on the park's money
			// setting.
			disabledText.gameObject.SetActive(!GameController.Instance.park.settings.moneyEnabled);
			tabContent.gameObject.SetActive(GameController.Instance.park.settings.moneyEnabled);
		}
		
		void OnEnable()
		{
			// Uses the same check as OnDisable, so handlers are added and removed in pairs.
			if(!GameController.Instance.park.settings.moneyEnabled)
				return;
			
			GameController.Instance.park.loanController.onLoanPlansChanged += refreshPlans;
			GameController.Instance.park.loanController.onActiveLoansChanged += refreshLabels;
			
			refreshPlans();
			refreshLabels();
		}

		void OnDisable()
		{
			if(!GameController.Instance.park.settings.moneyEnabled)
				return;
			
			GameController.Instance.park.loanController.onLoanPlansChanged -= refreshPlans;
			GameController.Instance.park.loanController.onActiveLoansChanged -= refreshLabels;
		}

		private void refreshLabels()
		{
			int amountActiveLoans = 0;
			float totalPayment = 0;
			for (int i = 0; i < GameController.Instance.park.loanController.loanPlans.Length; i++)
			{
				LoanPlan loanPlan = GameController.Instance.park.loanController.loanPlans[i];
				if (loanPlan.isActive)
				{
					amountActiveLoans++;
					// The total owed is the sum of amountLeft over the active plans.
					totalPayment += loanPlan.amountLeft;
				}
			}

			// Shown as active loans over the maximum, e.g. 2/3.
			activeLoansLabel.text = amountActiveLoans+"/"+GameController.Instance.park.loanController.maxLoans;
			totalPaymentLabel.text = TextUtility.formatMoney(totalPayment);
		}

		private void refreshPlans()
		{
			foreach (LoanPlanEntry loanPlanEntry in loansContent.GetComponentsInChildren<LoanPlanEntry>())
			{
				// Old entries are destroyed before new ones are made, one for each plan.
				Destroy(loanPlanEntry.gameObject);
			}
			
			foreach (LoanPlan loanPlan in GameController.Instance.park.loanController.loanPlans)
			{
				LoanPlanEntry loanPlanEntry = Instantiate(loanPlanEntryGO);
				// Each entry is bound to its plan before it is parented under loansContent.
				loanPlanEntry.setObject(loanPlan);
				loanPlanEntry.transform.SetParent(loansContent, false);
			}
		}
	}
}
