/// <summary>
/// Runs on each tracked-ride stats change and completes when a coaster not loaded from a save has
/// an excitement rating at or above the threshold while its intensity and nausea stay at or below
/// their maximums. All four conditions must hold in the same check: excitement 7 with an intensity
/// limit of 5 fails if intensity is 5.5.
/// </summary>
public class CoasterXExcitementAchievement : AbstractAchievement
{
    private readonly float unlockValue;
    private readonly float maxIntensity;
    private readonly float maxNausea;

    public CoasterXExcitementAchievement(string name, float unlockValue, float maxIntensity, float maxNausea) : base(name)
    {
        this.unlockValue = unlockValue;
        this.maxIntensity = maxIntensity;
        this.maxNausea = maxNausea;
    }

    public override void initialize()
    {
        InternalEventManager.Instance.OnTrackedRideStatsChanged += check;
    }
    
    private void check(Attraction attraction)
    {
        if (attraction is Coaster
            && !attraction.isDeserialized
            && attraction.getExcitementRating() >= unlockValue
            && attraction.getIntensityRating() <= maxIntensity
            && attraction.getNauseaRating() <= maxNausea)
        {
            setCompleted();
        }
    }
    
    public override void deInitialize()
    {
        InternalEventManager.Instance.OnTrackedRideStatsChanged -= check;
    }
}
