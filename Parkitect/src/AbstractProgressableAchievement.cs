/*
 * Achievement driven by a numeric stat: setProgress stores the value, completes the achievement
 * once it reaches unlockValue and forwards the value to the controller under statName. The
 * progress value is saved alongside the completed flag.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractProgressableAchievement : AbstractAchievement, IProgressableAchievement
{
    private readonly uint[] progressTicks;
    protected uint unlockValue;

    public AbstractProgressableAchievement(string statName, string name, uint[] progressTicks, uint unlockValue) : base(name)
    {
        this.statName = statName;
        this.progressTicks = progressTicks;
        this.unlockValue = unlockValue;
    }

    public string statName { get; private set; }
    protected float progress { get; private set; }

    protected void setProgress(float progress)
    {
        this.progress = progress;

        // Completion is checked before reporting, and setCompleted runs again on every later call
        // at or above unlockValue.
        if (progress >= unlockValue)
            setCompleted();

        awardProgress();
    }

    protected virtual void awardProgress()
    {
        achievementController.updateProgress(this, progress, Stats.StatMode.SET);
    }

    public virtual uint[] getProgressTicks()
    {
        return progressTicks;
    }

    public uint getAchievementUnlockValue()
    {
        return unlockValue;
    }

    public float getUnlockProgress()
    {
        // Progress 30 against unlockValue 120 gives 0.25; anything past the unlock value is
        // clamped to 1.
        return Mathf.Clamp01(progress / unlockValue);
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        values["progress"] = progress;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        if (values.ContainsKey("progress"))
        {
            // The stored value is expected back as a boxed double; unboxing needs that exact type
            // before the value can be narrowed to float.
            progress = (float)(double)values["progress"];
        }
    }
}
