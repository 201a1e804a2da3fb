/*
 * Counts ended TV advertising campaigns and marks the achievement complete once the count reaches
 * unlockValue; the count is saved and restored with the achievement.
 */
using System.Collections.Generic;

public class RunXTvCampaignsAchievement : AbstractAchievement
{
	private readonly int unlockValue;
	private int campaignCount;

	public RunXTvCampaignsAchievement(string name, int unlockValue) : base(name)
	{
		this.unlockValue = unlockValue;
	}

	public override void initialize()
	{
		EventManager.Instance.OnCampaignEnded += check;
	}

	private void check(AbstractCampaign campaign)
	{
		// The && chain increments only for TV campaigns, so other ended campaigns leave the count
		// unchanged.
		if (campaign is AdvertisingCampaign && ((AdvertisingCampaign)campaign).medium == AdvertisingCampaign.Medium.TV && ++campaignCount >= unlockValue)
		{
			setCompleted();
		}
	}

	public override void deInitialize()
	{
		EventManager.Instance.OnCampaignEnded -= check;
	}

	public override void serialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.serialize(context, values);
		values["campaignCount"] = campaignCount;
	}

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		if (values.ContainsKey("campaignCount"))
		{
			// The cast to long means the stored value must be a long; a save without the key keeps
			// the count at zero.
			campaignCount = (int)(long)values["campaignCount"];
		}
	}
}
