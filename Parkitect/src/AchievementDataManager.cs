/*
 * Singleton asset holding all achievement display data; getAchievementData searches it linearly by
 * API name and returns null when none matches.
 */
using UnityEngine;

public class AchievementDataManager : ScriptableSingleton<AchievementDataManager> {
    [SerializeField] private AchievementData[] achievementData;

    public void OnEnable() {
    }

    public AchievementData getAchievementData(string apiName) {
        foreach (AchievementData data in this.achievementData) {
            if (data.apiName == apiName) return data;
        }
        
        return null;
    }
}
