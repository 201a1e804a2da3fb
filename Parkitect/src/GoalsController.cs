using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// The goals of a scenario. The park goals (the ones that aren't optional) win the scenario once they are all
/// completed and, with a time restraint, have stayed completed for that long; an optional goal hands out its
/// rewards as soon as it is completed. checkGoals() is to be called regularly while the park runs.
/// </summary>
public class GoalsController : SerializedRawObject
{
    public delegate void OnGoalsChangedHandler();

    public event OnGoalsChangedHandler onGoalsChanged;

    [Serialized]
    private List<IScenarioGoal> goals = new List<IScenarioGoal>();

    // park time (300 a month) the park goals must be held at 100% to win; 0: won as soon as they are completed
    [Serialized]
    public int timeRestraint;

    // park time since when all park goals are completed, -1 while they aren't
    [Serialized]
    private int goalsCompletedSince = -1;

    /// <summary>
    /// Only winScenario sets this, and nothing here clears it; after a win, checkGoals only keeps
    /// the campaign progress up to date.
    /// </summary>
    [Serialized]
    public bool hasWonScenario { get; private set; }

    // the goals that were completed at the last check, to tell the player once about each newly completed one
    private readonly HashSet<IScenarioGoal> completedGoals = new HashSet<IScenarioGoal>();

    /// <summary>
    /// Not saved, so after loading, the first checkGoals sets up the goals again and refills
    /// completedGoals from what is already completed.
    /// </summary>
    private bool initialized;

    public int goalCount
    {
        get { return goals.Count; }
    }

    public int timeLeft
    {
        get
        {
            if (goalsCompletedSince < 0)
            {
                // While any park goal is open, the full restraint is left.
                return timeRestraint;
            }
            // E.g. restraint 600, completed since 1000, park time 1450: 600 - 450 = 150 left; from
            // 1600 on it stays at 0.
            return Mathf.Max(0, timeRestraint - (ParkInfo.ParkTime - goalsCompletedSince));
        }
    }

    /// <summary>
    /// Lets the goals set themselves up for the running park.
    /// </summary>
    private void initialize()
    {
        initialized = true;
        foreach (IScenarioGoal goal in goals)
        {
            goal.initialize();
            // Goals already completed at setup are marked as known, so a loaded game doesn't
            // announce them again.
            if (goal.isCompleted)
            {
                completedGoals.Add(goal);
            }
        }
    }

    public ReadOnlyCollection<IScenarioGoal> getGoals()
    {
        return goals.AsReadOnly();
    }

    /// <summary>
    /// One goal of each kind there is, for the scenario editor to choose from.
    /// </summary>
    public IScenarioGoal[] getGoalTypes()
    {
        return new IScenarioGoal[] { new CoastersGoal() };
    }

    /// <summary>
    /// One reward of each kind there is, for the scenario editor to choose from.
    /// </summary>
    public IScenarioGoalReward[] getRewardTypes()
    {
        return new IScenarioGoalReward[] { new TerrainGoalReward() };
    }

    public void addGoal(IScenarioGoal goal)
    {
        goals.Add(goal);
        // Keeps the list in the goals' own order; List.Sort needs the goals to be comparable.
        goals.Sort();
        // Goals added before the first check are set up together in initialize().
        if (initialized)
        {
            goal.initialize();
        }
        raiseOnGoalsChanged();
    }

    public void removeGoal(IScenarioGoal goal)
    {
        if (goals.Remove(goal))
        {
            // A goal added again later counts as newly completed and is announced again.
            completedGoals.Remove(goal);
            raiseOnGoalsChanged();
        }
    }

    private void raiseOnGoalsChanged()
    {
        if (onGoalsChanged != null)
        {
            onGoalsChanged();
        }
    }

    public int getParkGoalCount()
    {
        int count = 0;
        foreach (IScenarioGoal goal in goals)
        {
            if (!goal.isOptional)
            {
                count++;
            }
        }
        return count;
    }

    public int getCompletedParkGoalCount()
    {
        int count = 0;
        foreach (IScenarioGoal goal in goals)
        {
            if (!goal.isOptional && goal.isCompleted)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// How far the park goals are, from 0 to 1.
    /// </summary>
    public float getProgress()
    {
        if (hasWonScenario)
        {
            return 1f;
        }

        float progress = 0f;
        int count = 0;
        foreach (IScenarioGoal goal in goals)
        {
            if (!goal.isOptional)
            {
                progress += Mathf.Clamp01(goal.progress);
                count++;
            }
        }
        // No park goals gives 0 rather than dividing by zero; clamping stops one goal over 100%
        // from making up for another, e.g. 0.5 and 1.4 give (0.5 + 1) / 2 = 0.75.
        return count == 0 ? 0f : progress / count;
    }

    public string getGoalDescriptions()
    {
        StringBuilder sb = new StringBuilder();
        foreach (IScenarioGoal goal in goals)
        {
            if (sb.Length > 0)
            {
                sb.Append("\n");
            }
            sb.Append("• ").Append(goal.description);
            if (goal.isOptional)
            {
                sb.Append(" ").Append(I18N.GetString("(optional)"));
            }
        }
        return sb.ToString();
    }

    public void checkGoals()
    {
        // In the editor or with goals off, nothing is checked and the goals aren't set up.
        if (GameController.Instance.isInScenarioEditor || !GameController.Instance.park.settings.goalsEnabled)
        {
            return;
        }

        if (!initialized)
        {
            initialize();
        }

        bool allParkGoalsCompleted = true;
        bool allOptionalGoalsCompleted = true;
        foreach (IScenarioGoal goal in goals)
        {
            bool completed = goal.isCompleted;
            // Add is true only on the first check a goal is completed, so each completion is
            // announced once, and only if the goal still has rewards due or, for a park goal, asks
            // for it.
            if (completed && completedGoals.Add(goal) && (goal.isOptional ? !goal.hasReceivedRewards : goal.showNotificationForParkGoal))
            {
                addNotification(I18N.GetString("Goal completed"), goal.description, Notification.Type.GOAL);
            }
            else if (!completed)
            {
                // A goal that stops being completed is forgotten, so completing it again is
                // announced again.
                completedGoals.Remove(goal);
            }

            if (goal.isOptional)
            {
                // An optional goal that has given its rewards counts as done even if it no longer
                // holds.
                allOptionalGoalsCompleted &= goal.hasReceivedRewards || completed;
                if (completed)
                {
                    // This runs on every check while the goal is completed.
                    goal.reward();
                }
            }
            else if (!completed)
            {
                allParkGoalsCompleted = false;
                // Game over only before a win and only while the park isn't already over.
                if (!hasWonScenario && !goal.canStillBeCompleted && !GameController.Instance.park.isGameOver)
                {
                    GameOverMenu.launch(I18N.GetString("The goal \"{0}\" can't be completed anymore.", goal.description));
                }
            }
        }

        if (hasWonScenario)
        {
            // an optional goal completed after winning completes the scenario fully
            if (allOptionalGoalsCompleted)
            {
                // Runs on every check after the win; updateCampaignProgress returns early once the
                // scenario is marked fully completed.
                updateCampaignProgress(true);
            }
            return;
        }

        // A scenario without park goals is never won; any park goal failing restarts the hold from
        // zero.
        if (!allParkGoalsCompleted || getParkGoalCount() == 0)
        {
            goalsCompletedSince = -1;
            showHoldGoalsMessage(false);
            return;
        }

        // Set only on the first check of an unbroken completed run.
        if (goalsCompletedSince < 0)
        {
            goalsCompletedSince = ParkInfo.ParkTime;
        }

        // With a restraint of 0, timeLeft is 0 and the scenario is won on this same check.
        if (timeLeft > 0)
        {
            showHoldGoalsMessage(true);
            return;
        }

        showHoldGoalsMessage(false);
        winScenario(allOptionalGoalsCompleted);
    }

    private void winScenario(bool allOptionalGoalsCompleted)
    {
        hasWonScenario = true;
        foreach (IScenarioGoal goal in goals)
        {
            if (!goal.isOptional)
            {
                goal.reward();
            }
        }

        updateCampaignProgress(allOptionalGoalsCompleted);
        addNotification(I18N.GetString("Scenario completed!"), I18N.GetString("You have completed all goals!"), Notification.Type.SCENARIO_COMPLETE);
    }

    private static void updateCampaignProgress(bool fullyCompleted)
    {
        Scenario scenario = GameController.Instance.park.scenario;
        if (!CampaignProgress.Instance.isCampaignScenario(scenario.guid))
        {
            return;
        }

        // Skips only a repeated full completion, so the time recorded for the first one stays.
        if (fullyCompleted && CampaignProgress.Instance.isScenarioFullyCompleted(scenario.guid))
        {
            return;
        }

        CampaignProgress.Instance.setScenarioCompleted(scenario.guid, ParkInfo.ParkTime, fullyCompleted);
    }

    private void showHoldGoalsMessage(bool visible)
    {
        if (UIMenuController.Instance == null || UIMenuController.Instance.holdGoalsMessage == null)
        {
            return;
        }

        if (visible)
        {
            // E.g. restraint 600 with 150 left shows 0.75; this is only reached with timeLeft
            // above 0, so timeRestraint isn't 0 here.
            UIMenuController.Instance.holdGoalsMessage.update(1f - (float)timeLeft / timeRestraint);
        }
        else
        {
            UIMenuController.Instance.holdGoalsMessage.hide();
        }
    }

    private static void addNotification(string headerText, string additionalText, Notification.Type type)
    {
        // Without a notification bar the notification is dropped.
        if (NotificationBar.Instance != null)
        {
            NotificationBar.Instance.addNotification(new Notification(headerText, additionalText, type));
        }
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Goals: " + getCompletedParkGoalCount() + "/" + getParkGoalCount() + " park goals completed, " + goalCount + " goals");
        GUILayout.Label("Time restraint: " + timeRestraint + ", time left: " + timeLeft);
        GUILayout.Label("Won scenario: " + hasWonScenario);
    }
}
