/*
 * Implements the achievement interface on top of Steam's user-stats API. Every write reads the
 * current Steam value, computes the new one, sets it and calls StoreStats straight away.
 * Progressable updates wrap the plain stat and average updates and capture the value before the
 * change, so checkAchievementProgress can tell which progress tick was just crossed and show a
 * Steam progress notice. Average-rate updates take their time span from the park's
 * achievementController and reset it afterwards, so GameController.Instance.park must be set up
 * whenever those are called.
 */
using Steamworks;
using UnityEngine;
using Debug = UnityEngine.Debug;

internal class AchievementAdapterSteam : IAchievementAdapter
{
    /// <summary>
    /// Starts the asynchronous fetch of the local user's stats and of global stats with 30 days of
    /// history; the getters below read whatever Steam has received by then.
    /// </summary>
    public AchievementAdapterSteam()
    {
        SteamUserStats.RequestCurrentStats();
        SteamUserStats.RequestGlobalStats(30);
    }

    public bool isUnlocked(string achievementName)
    {
        bool result;
        SteamUserStats.GetAchievement(achievementName, out result);
        return result;
    }

    public void unlockAchievement(string achievementName)
    {
        // SetAchievement only changes the local copy; StoreStats pushes it to Steam.
        SteamUserStats.SetAchievement(achievementName);
        SteamUserStats.StoreStats();
    }

    public int updateStat(string statName, int value, Stats.StatMode mode)
    {
        int currentValue;
        // Read-modify-write: the stored value is fetched first so ADD mode can build on it, e.g.
        // current 10 with value 5 stores 15, while any other mode stores 5.
        SteamUserStats.GetStat(statName, out currentValue);
        int newValue = calculateNewValue(currentValue, value, mode);
        SteamUserStats.SetStat(statName, newValue);
        SteamUserStats.StoreStats();
        return newValue;
    }

    public float updateStat(string statName, float value, Stats.StatMode mode)
    {
        float currentValue;
        SteamUserStats.GetStat(statName, out currentValue);
        float newValue = calculateNewValue(currentValue, value, mode);
        SteamUserStats.SetStat(statName, newValue);
        SteamUserStats.StoreStats();
        return newValue;
    }

    public int getIntStat(string statName)
    {
        int result;
        SteamUserStats.GetStat(statName, out result);
        return result;
    }

    public float getFloatStat(string statName)
    {
        float result;
        SteamUserStats.GetStat(statName, out result);
        return result;
    }

    public long getGlobalIntStat(string statName)
    {
        long result;
        SteamUserStats.GetGlobalStat(statName, out result);
        return result;
    }

    public double getGlobalFloatStat(string statName)
    {
        double result;
        SteamUserStats.GetGlobalStat(statName, out result);
        return result;
    }

    public int updateProgress(IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode)
    {
        // Read before the update so the tick check sees both sides of the change.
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
        // A span of 0 means "work it out": the controller returns the park time since this stat's
        // last average update. An explicit span of exactly 0 therefore can't be passed through.
        if (span == 0)
        {
            span = GameController.Instance.park.achievementController.getStatUpdateSpan(statName);
        }

        SteamUserStats.UpdateAvgRateStat(statName, value, span);
        SteamUserStats.StoreStats();
        // Resetting after the store makes the next automatic span start from now.
        GameController.Instance.park.achievementController.resetStatUpdateSpan(statName);

        int newValue;
        // Steam computes the average itself, so the result is read back rather than derived here.
        SteamUserStats.GetStat(statName, out newValue);
        return newValue;
    }

    public float updateAvg(string statName, float value, float span = 0)
    {
        if (span == 0)
        {
            span = GameController.Instance.park.achievementController.getStatUpdateSpan(statName);
        }

        SteamUserStats.UpdateAvgRateStat(statName, value, span);
        SteamUserStats.StoreStats();
        GameController.Instance.park.achievementController.resetStatUpdateSpan(statName);

        float newValue;
        SteamUserStats.GetStat(statName, out newValue);
        return newValue;
    }

    public int updateAvg(IProgressableAchievement progressableAchievement, int value)
    {
        int oldValue;
        SteamUserStats.GetStat(progressableAchievement.statName, out oldValue);
        // No span is passed, so progressable averages always use the controller-tracked span.
        int newValue = updateAvg(progressableAchievement.statName, value);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);
        return newValue;
    }

    public float updateAvg(IProgressableAchievement progressableAchievement, float value)
    {
        float oldValue;
        SteamUserStats.GetStat(progressableAchievement.statName, out oldValue);
        float newValue = updateAvg(progressableAchievement.statName, value);
        checkAchievementProgress(progressableAchievement, oldValue, newValue);
        return newValue;
    }

    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, int oldValue, int newValue)
    {
        var currentValue = 0;
        SteamUserStats.GetStat(progressableAchievement.statName, out currentValue);

        uint[] progressTicks = progressableAchievement.getProgressTicks();
        // Notifies on the first tick crossed between old and new, then stops. With ticks {1, 25,
        // 50} and unlock 100, going from 24 to 26 reports 26 of 100, and a jump from 0 to 60
        // crosses all three ticks but reports only once.
        for (int i = 0; i < progressTicks.Length; i++)
        {
            var tick = (int)progressTicks[i];
            if (oldValue < tick && newValue >= tick)
            {
                SteamUserStats.IndicateAchievementProgress(progressableAchievement.name, (uint) newValue, progressableAchievement.getAchievementUnlockValue());
                break;
            }
        }
    }

    private void checkAchievementProgress(IProgressableAchievement progressableAchievement, float oldValue, float newValue)
    {
        uint[] progressTicks = progressableAchievement.getProgressTicks();
        for (int i = 0; i < progressTicks.Length; i++)
        {
            var tick = (int)progressTicks[i];
            if (oldValue < tick && newValue >= tick)
            {
                SteamUserStats.IndicateAchievementProgress(progressableAchievement.name, (uint) newValue, progressableAchievement.getAchievementUnlockValue());
                break;
            }
        }
    }

    /// <summary>
    /// Combines a stat with an update: ADD sums, and every other mode replaces the stored value
    /// with the new one.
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
