/*
 * Adapts achievement and stat calls to the Galaxy StatsAndAchievements interface reached through
 * GogGalaxyManager.Instance. Stat updates are read-modify-write: the current value is fetched,
 * combined with the given one according to the StatMode and written back, with separate int and
 * float paths. Progress updates run the same update on the achievement's statName, capturing the
 * old value first.
 */
using System;
using Galaxy.Api;

/// <summary>
/// Do NOT use this class! Unless you have a really good reason to.
/// Use the AchievementController instead!
/// </summary>
public class AchievementAdapterGOG : IAchievementAdapter
{
    public bool isUnlocked(String achievementName)
    {
        bool achieved = GogGalaxyManager.Instance.StatsAndAchievements.GetAchievement(achievementName);
        return achieved;
    }

    public void unlockAchievement(String achievementName)
    {
        GogGalaxyManager.Instance.StatsAndAchievements.SetAchievement(achievementName);
    }

    /// <summary>
    /// The read and the write are separate calls, so the returned value is the one this method
    /// computed and wrote, not a fresh read.
    /// </summary>
    public int updateStat(string statName, int value, Stats.StatMode mode)
    {
        int currentValue = GogGalaxyManager.Instance.StatsAndAchievements.GetStatInt(statName);
        int newValue = calculateNewValue(currentValue, value, mode);
        GogGalaxyManager.Instance.StatsAndAchievements.SetStatInt(statName, newValue);
        return newValue;
    }

    public float updateStat(string statName, float value, Stats.StatMode mode)
    {
        // Same flow as the int overload, through the float stat getter and setter.
        var currentValue = GogGalaxyManager.Instance.StatsAndAchievements.GetStatFloat(statName);
        float newValue = calculateNewValue(currentValue, value, mode);
        GogGalaxyManager.Instance.StatsAndAchievements.SetStatFloat(statName, newValue);
        return newValue;
    }

    public int getIntStat(String statName)
    {
        int value = GogGalaxyManager.Instance.StatsAndAchievements.GetStatInt(statName);
        return value;
    }

    public float getFloatStat(String statName)
    {
        float value = GogGalaxyManager.Instance.StatsAndAchievements.GetStatFloat(statName);
        return value;
    }

    public long getGlobalIntStat(string statName)
    {
        return 0;
    }

    public double getGlobalFloatStat(string statName)
    {
        return 0;
    }

    public int updateProgress(IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode)
    {
        // The old value must be read before updateStat overwrites the stat, so that both values
        // can be passed to checkAchievementProgress.
        int oldValue = getIntStat(progressableAchievement.statName);
        int newValue = updateStat(progressableAchievement.statName, value, mode);

        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    public float updateProgress(IProgressableAchievement progressableAchievement, float value, Stats.StatMode mode)
    {
        float oldValue = getFloatStat(progressableAchievement.statName);
        float newValue = updateStat(progressableAchievement.statName, value, mode);

        checkAchievementProgress(progressableAchievement, oldValue, newValue);

        return newValue;
    }

    public int updateAvg(string statName, int value, float span = 0)
    {
        return 0;
    }

    public float updateAvg(string statName, float value, float span = 0)
    {
        return (float)0.0;
    }

    public int updateAvg(IProgressableAchievement progressableAchievement, int value)
    {
        return 0;
    }

    public float updateAvg(IProgressableAchievement progressableAchievement, float value)
    {
        return (float)0.0;
    }

    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, int oldValue, int newValue)
    {
    }

    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, float oldValue, float newValue)
    {
    }

    /// <summary>
    /// ADD adds to the current value and any other mode replaces it: with current 7 and value 3,
    /// ADD gives 10 and SET gives 3.
    /// </summary>
    private int calculateNewValue(int currentValue, int newValue, Stats.StatMode mode)
    {
        if (mode == Stats.StatMode.ADD)
        {
            return currentValue + newValue;
        }
        return newValue;
    }

    private float calculateNewValue(float currentValue, float newValue, Stats.StatMode mode)
    {
        if (mode == Stats.StatMode.ADD)
        {
            return currentValue + newValue;
        }
        return newValue;
    }
}
