/*
 * On each month change, sums the overall revenue of the twelve entries before the newest one and
 * completes once that sum meets the threshold.
 */
using System.Collections.Generic;

public class EarnXInYearAchievement : AbstractAchievement
{
    public EarnXInYearAchievement(string name, float unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }

    protected float unlockValue { get; set; }

    public override void initialize()
    {
        EventManager.Instance.OnMonthChanged += check;
    }

    private void check()
    {
        List<MonthlyTransactions> monthlyTransactionsList = GameController.Instance.park.parkInfo.getMonthlyTransactions();
        
        float lastYear = 0;

        // At least 13 entries are needed because the newest entry is left out of the sum.
        if (monthlyTransactionsList.Count >= 13)
        {
            // With 13 entries the loop covers indexes 0 to 11, which is twelve months, and skips
            // index 12, the latest.
            for (int i = monthlyTransactionsList.Count - 13; i < monthlyTransactionsList.Count - 1; i++)
            {
                MonthlyTransactions transaction = monthlyTransactionsList[i];
                lastYear += transaction.getRevenue(MonthlyTransactions.Group.OVERALL);
            }

            if (lastYear >= unlockValue)
            {
                setCompleted();
            }
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnMonthChanged -= check;
    }
}
