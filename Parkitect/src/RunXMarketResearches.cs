/*
 * Counts ended campaigns that are market research and completes once their number reaches the
 * threshold; the count is saved and restored under its own key.
 */
using System.Collections.Generic;

public class RunXMarketResearches : AbstractAchievement
{
    private readonly int unlockValue;
    
    public RunXMarketResearches(string name, int unlockValue) : base(name)
    {
        this.unlockValue = unlockValue;
    }

    int researchesCount = 0;
    
    public override void initialize()
    {
        EventManager.Instance.OnCampaignEnded += check;
    }
    
    private void check(AbstractCampaign campaign)
    {
        // Other campaign types end through the same event but leave the count unchanged.
        if (campaign is MarketResearchCampaign)
        {
            // Incremented before the compare, so with a threshold of 2 the second finished
            // research completes it.
            if (++researchesCount >= unlockValue)
            {
                setCompleted();
            }
        }
    }

    public override void deInitialize()
    {
        EventManager.Instance.OnCampaignEnded -= check;
    }
    
    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["researchesCount"] = researchesCount;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        if (values.ContainsKey("researchesCount"))
        {
            // Read back from a boxed long; a missing key keeps the current count.
            researchesCount = (int) ((long) values["researchesCount"]);
        }
    }
}
