/// <summary>
/// Adds every non-negative transaction amount to the running progress and ignores negative amounts,
/// so an income of 500 followed by a transaction of -200 raises progress by 500. The handler is
/// attached by initialize and removed by deInitialize.
/// </summary>
public class EarnedXMoneyAchievement : AbstractProgressableAchievement
{
    private float totalEarned = 0;

    public EarnedXMoneyAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
        : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnTransaction += check;
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnTransaction -= check;
    }

    private void check(float value, MonthlyTransactions.Transaction transactionType)
    {
        if (value < 0)
        {
            return;
        }

        setProgress(progress + value);
    }
}
