/*
 * Reports progress to the controller as an integer, rounding down, so a progress of 4.7 is sent as
 * 4.
 */
using UnityEngine;

public abstract class AbstractIntegerProgressableAchievement : AbstractProgressableAchievement
{
    public AbstractIntegerProgressableAchievement(string statName, string name, uint[] progressTicks, uint unlockValue) : base(statName, name, progressTicks, unlockValue)
    {
    }

    protected override void awardProgress()
    {
        achievementController.updateProgress(this, Mathf.FloorToInt(progress), Stats.StatMode.SET);
    }
}
