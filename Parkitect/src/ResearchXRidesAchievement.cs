/// <summary>
/// On each research unlock, looks the unlocked item up by reference name in the current scenario's
/// research. Progress goes up by one only when that item is an attraction, so other kinds of
/// research are ignored.
/// </summary>
public class ResearchXRidesAchievement : AbstractIntegerProgressableAchievement
{
    public ResearchXRidesAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
        : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        EventManager.Instance.OnResearchUnlock += check;
    }

    private void check(string referenceName)
    {
        UnlockableItem item = GameController.Instance.park.scenario.research.getItem(referenceName);
        if (item.researchable is Attraction)
        {
            setProgress(progress + 1);
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnResearchUnlock -= check;
    }
}
