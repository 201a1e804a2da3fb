/*
 * Holds four loan plans, one per bank index 0 to 3, built in the constructor and replaced by the
 * saved ones when a park is deserialized, which onLoanPlansChanged then reports. LoanPlan asks
 * mayTakeAnotherLoan before a loan is taken and calls raiseActiveLoansChanged after taking or
 * paying. At each month change, onMonthChanged charges every plan's monthly fee to the park's
 * money, booked as loan fees.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loans the banks offer to the park. At most maxLoans of them can be taken at once; the interest
/// on the taken ones is paid at the end of each month.
/// </summary>
public class LoanController : SerializedRawObject
{
    public delegate void OnLoanPlansChangedHandler();

    public delegate void OnActiveLoansChangedHandler();

    public class Bank
    {
        private readonly string name;
        private readonly int logoIndex;

        public Bank(string name, int logoIndex)
        {
            this.name = name;
            this.logoIndex = logoIndex;
        }

        public string getName()
        {
            return I18N.GetString(name);
        }

        public Sprite getLogo()
        {
            // Returns null when the asset manager has no logos, or has no logo at logoIndex.
            Sprite[] logos = ScriptableSingleton<UIAssetManager>.Instance.bankLogos;
            if (logos == null || logoIndex >= logos.Length)
            {
                return null;
            }

            return logos[logoIndex];
        }
    }

    private static readonly Bank[] banks =
    {
        new Bank("Piggy Bank Savings", 0),
        new Bank("Ferris Credit Union", 1),
        new Bank("Loop & Loop Bank", 2),
        new Bank("First Coaster Capital", 3)
    };

    [Serialized] public LoanPlan[] loanPlans { get; private set; }

    public event OnLoanPlansChangedHandler onLoanPlansChanged;

    public event OnActiveLoansChangedHandler onActiveLoansChanged;

    private EventManager eventManager;

    public LoanController()
    {
        // Each plan's bank index is its position in banks. For example, the last plan owes 50000 *
        // 0.03 = 1500 per month while nothing has been paid back.
        loanPlans = new LoanPlan[]
        {
            new LoanPlan(0, 5000f, 0.01f),
            new LoanPlan(1, 10000f, 0.015f),
            new LoanPlan(2, 20000f, 0.02f),
            new LoanPlan(3, 50000f, 0.03f)
        };

        eventManager = EventManager.Instance;
        // Subscribed at construction. onMonthChanged removes the handler itself once this is no
        // longer the played park's controller.
        eventManager.OnMonthChanged += onMonthChanged;
    }

    public int maxLoans
    {
        get
        {
            return 2;
        }
    }

    public Bank getBank(int bankIndex)
    {
        // Clamping keeps a bad index from throwing: 7 gives the last bank and -1 gives the first.
        return banks[Mathf.Clamp(bankIndex, 0, banks.Length - 1)];
    }

    private int getActiveLoansCount()
    {
        int count = 0;
        foreach (LoanPlan loanPlan in loanPlans)
        {
            if (loanPlan.isActive)
            {
                count++;
            }
        }

        return count;
    }

    public bool mayTakeAnotherLoan()
    {
        // With maxLoans at 2, two active plans block a third until one is paid back.
        return getActiveLoansCount() < maxLoans;
    }

    public void raiseActiveLoansChanged()
    {
        if (onActiveLoansChanged != null)
        {
            onActiveLoansChanged();
        }
    }

    private void onMonthChanged()
    {
        // only the controller of the park that is played pays; one that was replaced by a loaded one stops listening
        if (eventManager == null || GameController.Instance == null || GameController.Instance.park == null || GameController.Instance.park.loanController != this)
        {
            if (eventManager != null)
            {
                eventManager.OnMonthChanged -= onMonthChanged;
            }
            return;
        }

        // The scenario editor charges nothing, but the controller keeps listening for later
        // months.
        if (GameController.Instance.isInScenarioEditor)
        {
            return;
        }

        foreach (LoanPlan loanPlan in loanPlans)
        {
            // The fee is rounded to cents, and inactive plans give 0 and are skipped. For example,
            // 12345.67 left at 0.01 gives 123.4567, so 123.46 is charged.
            float fee = (float)System.Math.Round(loanPlan.getMonthlyFee(), 2);
            if (fee > 0f)
            {
                GameController.Instance.park.parkInfo.moneyTransaction(-fee, MonthlyTransactions.Transaction.LOAN_FEES);
            }
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // The base call fills loanPlans from the save, so listeners are told afterwards that the
        // plan array may be new.
        base.deserialize(context, values);

        if (onLoanPlansChanged != null)
        {
            onLoanPlansChanged();
        }
    }
}
