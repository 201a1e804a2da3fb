/// <summary>
/// Once per week, walks all guests in the park and completes when any of them has spent strictly
/// more than the threshold in the park. A guest exactly at the threshold does not count, and
/// nothing is saved.
/// </summary>
public class GuestInParkForXTimeAchievement : AbstractAchievement
{
    private readonly int unlockValue;
    
    public GuestInParkForXTimeAchievement(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnWeekChanged += checkGuests;
    }
    
    void checkGuests(int newweek)
    {
        foreach (var guest in GameController.Instance.park.getGuests())
        {
            if (guest.getTimeSpentInPark() > unlockValue)
            {
                setCompleted();
            }
        }
    }
    
    public override void deInitialize()
    {
        EventManager.Instance.OnWeekChanged -= checkGuests;
    }
}
