using System.Collections.Generic;

/// <summary>
/// A loan a bank offers: while it is taken, the park pays the monthly interest on what is left of it
/// and can pay it back in parts. Once paid back it is offered again.
/// </summary>
public class LoanPlan : SerializedRawObject
{
    public delegate void OnLoanPlanStateChangedHandler();

    [Serialized] public int bankIndex { get; private set; }

    [Serialized] public float amount { get; private set; }

    // monthly interest, as a fraction of the amount left
    [Serialized] public float interest { get; private set; }

    [Serialized] public bool isActive { get; private set; }

    /// <summary>
    /// This only holds a value while isActive. Otherwise amountLeft reports the full amount.
    /// </summary>
    [Serialized] private float _amountLeft;

    public event OnLoanPlanStateChangedHandler onLoanPlanStateChanged;

    public LoanPlan()
    {
    }

    public LoanPlan(int bankIndex, float amount, float interest)
    {
        this.bankIndex = bankIndex;
        this.amount = amount;
        this.interest = interest;
    }

    /// <summary>
    /// What is left to pay back, or the amount on offer while the loan is not taken.
    /// </summary>
    public float amountLeft
    {
        get
        {
            return isActive ? _amountLeft : amount;
        }
    }

    public bool canBeTaken
    {
        get
        {
            return !isActive && GameController.Instance.park.settings.loansEnabled;
        }
    }

    public float getMonthlyFee()
    {
        return isActive ? amountLeft * interest : 0f;
    }

    public void take()
    {
        LoanController loanController = GameController.Instance.park.loanController;
        // The call quietly does nothing when loans are disabled, the plan is already taken, or
        // maxLoans plans are active.
        if (!canBeTaken || !loanController.mayTakeAnotherLoan())
        {
            return;
        }

        isActive = true;
        _amountLeft = amount;
        GameController.Instance.park.parkInfo.moneyTransaction(amount, MonthlyTransactions.Transaction.LOAN);

        raiseStateChanged();
        loanController.raiseActiveLoansChanged();
    }

    public void pay(float payment)
    {
        if (!isActive || payment <= 0f)
        {
            return;
        }

        // Overpaying is capped at what is left, so paying 1000 on 600 left takes only 600 from the
        // park.
        payment = System.Math.Min(payment, _amountLeft);
        GameController.Instance.park.parkInfo.moneyTransaction(-payment, MonthlyTransactions.Transaction.LOAN);
        _amountLeft -= payment;

        // Anything below a cent counts as paid back, because float subtraction can leave a tiny
        // remainder. The plan is then offered again for its full amount.
        bool paidBack = _amountLeft < 0.01f;
        if (paidBack)
        {
            isActive = false;
            _amountLeft = 0f;
        }

        raiseStateChanged();
        GameController.Instance.park.loanController.raiseActiveLoansChanged();

        // The paid-back event comes after the state listeners, so its handlers see the plan
        // inactive.
        if (paidBack)
        {
            EventManager.Instance.RaiseOnLoanPaidBack(this);
        }
    }

    private void raiseStateChanged()
    {
        if (onLoanPlanStateChanged != null)
        {
            onLoanPlanStateChanged();
        }
    }
}
