/*
 * Counts repaid loans and completes once the count reaches the threshold; the counter is kept in
 * the save data under its own key.
 */
using System.Collections.Generic;

public class PaybackXLoansAchievement : AbstractAchievement
{
    int paidBackCount = 0;
    
    private readonly int unlockValue;
    
    public PaybackXLoansAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnLoanPaidBack += check;
    }

    private void check(LoanPlan loanPlan)
    {
        // Each repayment event adds one whatever the loan plan; with a threshold of 3 the third
        // repayment completes it.
        if (++paidBackCount >= unlockValue)
        {
            setCompleted();    
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnLoanPaidBack -= check;
    }
    
    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["paidBackCount"] = paidBackCount;
    }
    
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.ContainsKey("paidBackCount"))
        {
            // Restored from a boxed long; without the key the counter keeps its current value.
            paidBackCount = (int)(long)values["paidBackCount"];
        }
    }
}
