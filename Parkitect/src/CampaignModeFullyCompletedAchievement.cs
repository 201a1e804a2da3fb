/*
 * Sets progress to the campaign token count whenever campaign progress changes. Until the whole
 * campaign is completed, the progress ticks are replaced by the single value 520, far above the
 * unlock value of 52, so the adapter's tick check never reports crossing one.
 */
using UnityEngine;

internal class CampaignModeFullyCompletedAchievement : AbstractIntegerProgressableAchievement
{
    private int tokenCount = 0;

    public CampaignModeFullyCompletedAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
        : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        InternalEventManager.Instance.OnCampaignProgressChanged += check;
    }

    private void check()
    {
        setProgress(CampaignProgress.Instance.getTokenCount());
    }

    public override void deInitialize()
    {
        InternalEventManager.Instance.OnCampaignProgressChanged -= check;
    }

    public override uint[] getProgressTicks()
    {
        if (!CampaignProgress.Instance.isCampaignCompleted())
        {
            return new[] {520u}; // unreachable token count
        }

        return base.getProgressTicks();
    }
}
