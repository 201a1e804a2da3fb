/*
 * Sets progress to the number of completed scenarios whenever campaign progress changes. The value
 * is an absolute count rather than an increment, so a repeated event doesn't inflate it.
 */
using UnityEngine;

internal class CampaignModeCompletedAchievement : AbstractIntegerProgressableAchievement
{
    public CampaignModeCompletedAchievement(string statName, string name, uint[] progressTicks, uint unlockValue)
        : base(statName, name, progressTicks, unlockValue)
    {
    }

    public override void initialize()
    {
        InternalEventManager.Instance.OnCampaignProgressChanged += check;
    }

    private void check()
    {
        setProgress(CampaignProgress.Instance.getCompletedScenariosCount());
    }

    public override void deInitialize()
    {
        InternalEventManager.Instance.OnCampaignProgressChanged -= check;
    }
}
