using System;
using System.Collections.Generic;
using Parkitect.UI;

/// <summary>
/// Base of the scenario goals: a goal is optional or one of the park goals that win the scenario, and it hands out
/// its rewards once. Subclasses say what is to be reached and how far the park is.
/// </summary>
public abstract class ScenarioGoal : SerializedRawObject, IScenarioGoal
{
    public delegate void OnRewardsChangedHandler();

    public event OnRewardsChangedHandler OnRewardsChanged;

    [Serialized]
    public bool isOptional { get; set; }

    [Serialized]
    public bool hasReceivedRewards { get; private set; }

    [Serialized]
    private List<IScenarioGoalReward> goalRewards = new List<IScenarioGoalReward>();

    public abstract string description { get; }

    public abstract string editorName { get; }

    public abstract bool isCompleted { get; }

    public virtual bool canStillBeCompleted
    {
        get { return true; }
    }

    public abstract string progressText { get; }

    public abstract float progress { get; }

    public virtual bool showNotificationForParkGoal
    {
        get { return true; }
    }

    public List<IScenarioGoalReward> rewards
    {
        get { return goalRewards; }
    }

    public virtual void initialize()
    {
    }

    public void reward()
    {
        // Rewards are handed out at most once. The flag is saved and set before the loop, so
        // reloading or a re-entrant call pays nothing again.
        if (hasReceivedRewards)
        {
            return;
        }

        hasReceivedRewards = true;
        foreach (IScenarioGoalReward goalReward in goalRewards)
        {
            goalReward.reward();
        }
    }

    public void addReward(IScenarioGoalReward reward)
    {
        // Duplicates are not rejected; the same reward added twice pays twice.
        goalRewards.Add(reward);
        raiseOnRewardsChanged();
    }

    public void removeReward(IScenarioGoalReward reward)
    {
        if (goalRewards.Remove(reward))
        {
            raiseOnRewardsChanged();
        }
    }

    private void raiseOnRewardsChanged()
    {
        if (OnRewardsChanged != null)
        {
            OnRewardsChanged();
        }
    }

    public abstract void addEditorInstances(List<UIEntry<IEditable>> editorInstances);

    // the park goals first, then the optional ones
    public int CompareTo(object obj)
    {
        IScenarioGoal other = obj as IScenarioGoal;
        if (other == null)
        {
            // Anything that is not a goal sorts after this one.
            return -1;
        }
        if (isOptional != other.isOptional)
        {
            return isOptional ? 1 : -1;
        }
        // Within the same group, goals sort by editorName, ignoring case.
        return string.Compare(editorName, other.editorName, StringComparison.OrdinalIgnoreCase);
    }
}
