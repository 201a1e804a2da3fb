/// <summary>
/// Listens for guests entering attractions and completes when a coaster not loaded from a save has
/// at least the required number of customers and an intensity rating at or above the threshold. The
/// check runs on every entry, so it passes at the first entry where both conditions hold.
/// </summary>
public class CoasterWithXIntensityWithXVisitorsAchivement : AbstractAchievement
{
    private readonly float unlockValue;
    private readonly int visitorsRequired;

    public CoasterWithXIntensityWithXVisitorsAchivement(string name, float unlockValue, int visitorsRequired) : base(name)
    {
        this.unlockValue = unlockValue;
        this.visitorsRequired = visitorsRequired;
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnGuestEnteredAttraction += check;
    }
    
    private void check(Guest guest, Attraction attraction)
    {
        if (attraction is Coaster && !attraction.isDeserialized && attraction.customersCount >= visitorsRequired && attraction.getIntensityRating() >= unlockValue)
        {
            setCompleted();
        }
    }
    
    public override void deInitialize()
    {
        EventManager.Instance.OnGuestEnteredAttraction -= check;
    }
}
