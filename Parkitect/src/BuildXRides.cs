/// <summary>
/// Counts attractions the player builds by subscribing to the attraction-added event. Each new one
/// raises progress by one, while attractions restored from a save are skipped. initialize and
/// deInitialize must be paired so the handler isn't attached twice.
/// </summary>
internal class BuildXRides : AbstractIntegerProgressableAchievement
{
    public BuildXRides(string statName, string name, uint[] progressTicks, uint unlockValue)
        : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnAttractionAdded += check;
    }

    private void check(Attraction attraction)
    {
// don't check for deserialized attractions, the achievement is supposed to track player progress
        if (attraction.isDeserialized)
        {
            return;
        }

        setProgress(progress + 1);
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnAttractionAdded -= check;
    }
}
