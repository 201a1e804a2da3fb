/// <summary>
/// Completes when a money change reports a balance at or above the threshold. Only the new balance
/// at each change is compared, and there is no saved state.
/// </summary>
public class HaveXMoneyAchievement : AbstractAchievement
{
    private readonly float unlockValue;
    
    public HaveXMoneyAchievement(string name, float unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnMoneyChanged += check;
    }

    void check(float newMoney)
    {
        if (newMoney >= unlockValue)
        {
            setCompleted();    
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnMoneyChanged -= check;
    }
}
