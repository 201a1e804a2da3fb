/// <summary>
/// Completes when a tracked ride's stats change and its duration is strictly longer than the
/// required duration. An equal duration does not qualify, and no progress is stored.
/// </summary>
public class MrBonesAchievement : AbstractAchievement
{
    public readonly int durationRequired;
    
    public MrBonesAchievement(string name, int durationRequired) : base(name)
    {
        this.durationRequired = durationRequired;
    }
    
    public override void initialize()
    {
        InternalEventManager.Instance.OnTrackedRideStatsChanged += check;
    }

    private void check(TrackedRide trackedRide)
    {
        if (trackedRide.duration > durationRequired)
        {
            setCompleted();
        }
    }

    public override void deInitialize()
    {
        InternalEventManager.Instance.OnTrackedRideStatsChanged -= check;
    }
}
