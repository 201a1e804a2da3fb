/// <summary>
/// Completes as soon as a reported current guest count reaches the threshold. The count is compared
/// at each change and nothing is kept between events, so nothing is saved.
/// </summary>
public class GetXGuestsAchievement : AbstractAchievement
{
    private readonly int unlockValue;

    public GetXGuestsAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }

    public override void initialize()
    {
        EventManager.Instance.OnGuestCountChanged += check;
    }

    private void check(int newGuestCount)
    {
        if (newGuestCount >= unlockValue)
        {
            setCompleted();
        }
    }
    
    public override void deInitialize()
    {
        EventManager.Instance.OnGuestCountChanged -= check;
    }
}
