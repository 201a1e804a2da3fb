/*
 * After each month's transactions finish, checks whether the last unlockValue completed months all
 * had a positive operating profit, and completes if so.
 */
using System.Collections.Generic;

public class ProfitForXMonthsAchievement : AbstractAchievement
{
    private readonly int unlockValue;
    
    public ProfitForXMonthsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnMonthlyTransactionsFinished += check;
    }

    private void check()
    {
        List<MonthlyTransactions> monthlyTransactionsList = GameController.Instance.park.parkInfo.getMonthlyTransactions();

        // At least unlockValue plus one entries are needed, because the newest entry is skipped.
        if (monthlyTransactionsList.Count <= unlockValue)
        {
            return;
        }
        
        // With unlockValue 3 and 5 entries the loop checks indexes 3, 2 and 1; a profit of zero or
        // less in any of them ends the check without completing.
        for (int i = monthlyTransactionsList.Count - 2; i >= monthlyTransactionsList.Count - 1 - unlockValue; i--)
        {
            MonthlyTransactions transaction = monthlyTransactionsList[i];
            if (transaction.getOperatingProfit() <= 0f)
            {
                return;
            }
        }

        setCompleted();
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnMonthlyTransactionsFinished -= check;
    }
}
