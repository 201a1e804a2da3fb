/*
 * Fronts whichever platform achievement backend is available and gates every call on whether
 * achievements may be recorded in this session. It picks Steam, then GOG Galaxy, and turns
 * achievements off when neither is up or when any mod is enabled. When off, each query or update
 * returns false or 0 without touching the backend. It also keeps per-stat timestamps of the last
 * average-rate update, which the Steam adapter reads and resets to get the span for its averages.
 */
using System.Collections.Generic;
using Galaxy.Api;
using UnityEngine;

public class AchievementController : SerializedRawObject, IAchievementAdapter
{
    /// <summary>
    /// Park time of each stat's last average-rate update, keyed by stat name; the only field marked
    /// [Serialized].
    /// </summary>
    [Serialized] private Dictionary<string, float> updateTimes = new Dictionary<string, float>();

    private bool _achievementsEnabled;
    private IAchievementAdapter achievementAdapter;

    public AchievementController()
    {
        // Steam is checked first, so if both platforms are initialised, Steam receives the stats.
        if (SteamManager.Initialized)
        {
            achievementAdapter = new AchievementAdapterSteam();
        }
        else if (GogGalaxyManager.Instance.IsInitialized() && GogGalaxyManager.Instance?.StatsAndAchievements != null)
        {
            achievementAdapter = new AchievementAdapterGOG();
        }

        if (achievementAdapter == null)
        {
            Debug.Log("Disabling achievements because there is not adapter");
            _achievementsEnabled = false;
            return;
        }
        
        _achievementsEnabled = true;
        // A single enabled mod is enough to switch achievements off for the controller's whole
        // lifetime; the flag is set only in this constructor.
        foreach (ModManager.ModEntry entry in ModManager.Instance.getModEntries())
        {
            if (entry.isEnabled)
            {
                _achievementsEnabled = false;
                break;
            }
        }

        if (!_achievementsEnabled)
        {
            Debug.Log("Disabling achievements because there are mods active");
        }
    }

    public bool achievementsEnabled
    {
        get { return _achievementsEnabled; }
    }

    /// <summary>
    /// Guard used by every forwarded member; a disabled controller answers false for unlock queries
    /// and 0 for stats.
    /// </summary>
    private bool canUpdate
    {
        get { return _achievementsEnabled && achievementAdapter != null; }
    }

    public bool isUnlocked(string achievementName)
    {
        if (!canUpdate)
        {
            return false;
        }

        return achievementAdapter.isUnlocked(achievementName);
    }

    public void unlockAchievement(string achievementName)
    {
        if (!canUpdate)
        {
            return;
        }

        // Skips the backend when the achievement is already unlocked, avoiding a redundant
        // set-and-store round trip.
        if (isUnlocked(achievementName))
        {
            return;
        }

        achievementAdapter.unlockAchievement(achievementName);
    }

    public int updateStat(string statName, int value, Stats.StatMode mode)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateStat(statName, value, mode);
    }

    public float updateStat(string statName, float value, Stats.StatMode mode)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateStat(statName, value, mode);
    }

    public int getIntStat(string statName)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.getIntStat(statName);
    }

    public float getFloatStat(string statName)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.getFloatStat(statName);
    }

    public long getGlobalIntStat(string statName)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.getGlobalIntStat(statName);
    }

    public double getGlobalFloatStat(string statName)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.getGlobalFloatStat(statName);
    }

    public int updateProgress(IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateProgress(progressableAchievement, value, mode);
    }

    public float updateProgress(IProgressableAchievement progressableAchievement, float value, Stats.StatMode mode)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateProgress(progressableAchievement, value, mode);
    }

    public int updateAvg(string statName, int value, float span = 0)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateAvg(statName, value, span);
    }

    public float updateAvg(string statName, float value, float span = 0)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateAvg(statName, value, span);
    }

    public int updateAvg(IProgressableAchievement progressableAchievement, int value)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateAvg(progressableAchievement, value);
    }

    public float updateAvg(IProgressableAchievement progressableAchievement, float value)
    {
        if (!canUpdate)
        {
            return 0;
        }

        return achievementAdapter.updateAvg(progressableAchievement, value);
    }

    /// <summary>
    /// Time since this stat was last averaged, or since the player started this park if it never
    /// was. For example, ParkTime 300 with a recorded 240 gives 60.
    /// </summary>
    public float getStatUpdateSpan(string stat)
    {
        float span;
        if (updateTimes.ContainsKey(stat))
        {
            span = ParkInfo.ParkTime - updateTimes[stat];
        }
        else
        {
            span = ParkInfo.ParkTime - ParkInfo.startPlayingParkTime;
        }

        // A zero span, such as two updates at the same park time, is replaced by the frame's
        // deltaTime so the average-rate update never gets a zero length.
        if (span == 0)
        {
            span = Time.deltaTime;
        }

        return span;
    }

    /// <summary>
    /// Called by the adapter after each average update; adds the key on first use.
    /// </summary>
    public void resetStatUpdateSpan(string stat)
    {
        updateTimes[stat] = ParkInfo.ParkTime;
    }
}
