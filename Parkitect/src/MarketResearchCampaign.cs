/*
 * Runs a market research campaign that, when it ends, surveys a share of the current guests and
 * stores the graph results on the park as the latest research. Reach grows by 0.25 per 300 units
 * of run time, and the sampled population is the guest count times that reach. ResearchResults
 * stamps its creation time and, once reach is set, calculates every graph result from that same
 * reach.
 */
using Parkitect.UI;
using UnityEngine;

public class MarketResearchCampaign : AbstractCampaign
{
    public ResearchResults results;
    
    public override void tick()
    {
    }

    public override void start()
    {
        
    }

    public override void end()
    {
        // reach is assigned before calculate because every result reads it; the new results
        // replace the park's previous ones.
        results = new ResearchResults();
        results.reach = reach();
        results.population = Mathf.RoundToInt((GameController.Instance.park.getGuestCount() * reach()));
        results.calculate();
        GameController.Instance.park.lastMarketResearchResults = results;
    }

    /// <summary>
    /// The three offered run times get discounted prices; any other run time costs 500 per whole
    /// 300 units, so 1200 gives 2000 and 400 gives 500 by integer division.
    /// </summary>
    public override float getCost()
    {
        switch (runTime)
        {
            case 5 * 60:
                return 500;
            case 10 * 60:
                return 750;
            case 15 * 60:
                return 875;
            default:
                return (runTime / 300) * 500;
        }
    }

    public override string getName()
    {
        return I18N.GetString("Market research");
    }

    /// <summary>
    /// Always set up, so the runner keeps it in cooldown for its full run time.
    /// </summary>
    public override bool isFullySetUp()
    {
        return true;
    }

    public override int[] getRuntimes()
    {
        return new[] {300, 600, 900};
    }

    public override string getEndingNotificationText()
    {
        return I18N.GetString("Market research was finished");
    }

    public override string getEndingNotificationAdditionalText()
    {
        return string.Empty;
    }

    public override void onEndingNotificationClicked()
    {
        ResearchWindow researchWindowCopy = UIWindowsController.Instance.spawnWindowFromPrefab<ResearchWindow>(ScriptableSingleton<UIAssetManager>.Instance.researchWindowGo);
        researchWindowCopy.windowFrame.openTabByTag(UITabSettings.TabTag.MARKET_RESEARCH);
    }

    /// <summary>
    /// Any two market research campaigns count as the same, whatever their run times.
    /// </summary>
    public override bool sameCampaign(AbstractCampaign other)
    {
        return other is MarketResearchCampaign;
    }

    /// <summary>
    /// Integer division: 300 gives 0.25, 600 gives 0.5, 900 gives 0.75, and 299 would give 0.
    /// </summary>
    public float reach()
    {
        return 0.25f * (runTime / 300);
    }
    
    
    public class ResearchResults : SerializedRawObject
    {
        [Serialized] public int researchedAt;
        [Serialized] public int population;
        public float reach;
        
        [Serialized] public readonly SatisfactionResult overallSatisfaction = new SatisfactionResult();
        [Serialized] public readonly PriceResult priceSatisfaction = new PriceResult();
        [Serialized] public readonly IntensityDistributionResult intensityDistribution = new IntensityDistributionResult();
        [Serialized] public readonly HungerResult hunger = new HungerResult();
        [Serialized] public readonly ThirstResult thirst = new ThirstResult();
        [Serialized] public readonly CleanlinessResult cleanlinessSatisfaction = new CleanlinessResult();
        [Serialized] public readonly DecorationResult decorationSatisfaction = new DecorationResult(); 
        [Serialized] public readonly VandalismResult vandalism = new VandalismResult();
        [Serialized] public readonly ThoughtsResult thoughts = new ThoughtsResult();

        /// <summary>
        /// researchedAt records the park time at creation, which end() reaches as the campaign
        /// finishes.
        /// </summary>
        public ResearchResults()
        {
            researchedAt = ParkInfo.ParkTime;
        }

        public void calculate()
        {
            overallSatisfaction.calculate(reach);
            intensityDistribution.calculate(reach);
            priceSatisfaction.calculate(reach);
            hunger.calculate(reach);
            thirst.calculate(reach);
            cleanlinessSatisfaction.calculate(reach);
            decorationSatisfaction.calculate(reach);
            vandalism.calculate(reach);
            thoughts.calculate(reach);
        }
    }
}
