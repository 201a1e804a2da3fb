/// <summary>
/// The platform (Steam, GOG Galaxy) that keeps the player's achievements and stats.
/// </summary>
public interface IAchievementAdapter
{
    bool isUnlocked(string achievementName);

    /// <summary>
    /// Once unlocked, an achievement can be checked by name with isUnlocked.
    /// </summary>
    void unlockAchievement(string achievementName);

    /// <summary>
    /// Both updateStat overloads take the same StatMode, so int and float stats are changed the
    /// same way.
    /// </summary>
    int updateStat(string statName, int value, Stats.StatMode mode);

    float updateStat(string statName, float value, Stats.StatMode mode);

    int getIntStat(string statName);

    float getFloatStat(string statName);

    /// <summary>
    /// Global stats are read as long and double, wider types than the player's own int and float
    /// stats.
    /// </summary>
    long getGlobalIntStat(string statName);

    double getGlobalFloatStat(string statName);

    /// <summary>
    /// The stat is named by the achievement itself rather than passed as a string.
    /// </summary>
    int updateProgress(IProgressableAchievement progressableAchievement, int value, Stats.StatMode mode);

    float updateProgress(IProgressableAchievement progressableAchievement, float value, Stats.StatMode mode);

    int updateAvg(string statName, int value, float span = 0);

    float updateAvg(string statName, float value, float span = 0);

    int updateAvg(IProgressableAchievement progressableAchievement, int value);

    float updateAvg(IProgressableAchievement progressableAchievement, float value);
}
