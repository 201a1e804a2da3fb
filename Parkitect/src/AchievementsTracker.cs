using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Lazy singleton holding the local progress of every achievement. It persists to its own file,
/// separate from savegames.
/// </summary>
public class AchievementsTracker : SerializedRawObject
{
    public static AchievementsTracker __instance;

    private AchievementsTracker()
    {
        this.achievements = new List<IUnlockableAchievement>()
        {
            Achievements.guestInParkForXTimeAchievement,
            Achievements.coasterWithXIntensity,
            Achievements.profitForXMonths,
            Achievements.earnXInYearTier1,
            Achievements.earnXInYearTier2,
            Achievements.earnXInYearTier3,
            Achievements.paybackXLoansAchievement,
            Achievements.haveXMoney,
            Achievements.mrBones,
            Achievements.runXTvCampaigns,
            Achievements.runXMarketResearches,
            Achievements.teamVisited,
            Achievements.coasterXExcitement,
            Achievements.buildEveryRide,
            Achievements.getXGuestsAchievementTier1,
            Achievements.getXGuestsAchievementTier2,
            Achievements.getXGuestsAchievementTier3,
            Achievements.getXGuestsTotal,
            Achievements.banXVandals,
            Achievements.cleanXShops,
            Achievements.xParkRating,
            Achievements.popXBalloonsTier1,
            Achievements.popXBalloonsTier2,
            Achievements.popBalloonDrink,
            Achievements.happinessOverlay,
            Achievements.earnedXMoney,
            Achievements.buildXRides,
            Achievements.researchXRides,
            Achievements.sellXFoods,
            Achievements.hireXEmployees,
            Achievements.campaignModeCompleted,
            Achievements.campaignModeFullyCompleted
        };


        // The file holds one JSON object per line, and each line is applied on top of the previous
        // ones. A missing file loads nothing.
        try
        {
            if (File.Exists(achievementsFilePath))
            {
                using (StreamReader streamReader = new StreamReader(achievementsFilePath))
                {
                    string input;
                    SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);

                    while ((input = streamReader.ReadLine()) != null)
                    {
                        Dictionary<string, object> chunk = (Dictionary<string, object>) Json.Deserialize(input);
                        Serializer.deserialize(context, this, chunk);
                    }

                    streamReader.Close();
                }
            }
        }
        catch (Exception e)
        {
            // Any read or parse failure is logged and stops loading. Lines already applied stay
            // applied.
            Debug.LogError("Couldn't properly load achievements progress file! " + e);
        }
    }

    /// <summary>
    /// Created on first access. deInitialize clears the instance, so the next access reads the file
    /// again.
    /// </summary>
    public static AchievementsTracker Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = new AchievementsTracker();
            }

            return __instance;
        }
    }

    public static string achievementsFilePath
    {
        get { return FilePaths.getFolderPath("prgrs.ach"); }
    }

    public List<IUnlockableAchievement> achievements { get; private set; }

    public IUnlockableAchievement getAchievement(string apiName)
    {
        foreach (IUnlockableAchievement achievement in achievements)
        {
            if (achievement.name == apiName)
            {
                return achievement;
            }
        }

        return null;
    }

    /// <summary>
    /// Requires GameController.Instance.park to exist. The controller is assigned before initialize
    /// so each achievement can use it while subscribing.
    /// </summary>
    public void initialize()
    {
        foreach (IUnlockableAchievement achievement in achievements)
        {
            achievement.achievementController = GameController.Instance.park.achievementController;
            achievement.initialize();
        }
    }

    public void save()
    {
        SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);

        // FileMode.Create truncates the file, so after a save it holds exactly one line.
        using (FileStream fileStream = new FileStream(achievementsFilePath, FileMode.Create))
        {
            using (StreamWriter streamWriter = new StreamWriter(fileStream))
            {
                Dictionary<string, object> dictionary = Serializer.serialize(context, this);
                streamWriter.WriteLine(Json.Serialize(dictionary));
            }
        }
    }

    /// <summary>
    /// Achievements are unhooked first, then progress is written, then the instance is dropped.
    /// </summary>
    public void deInitialize()
    {
        foreach (IUnlockableAchievement achievement in achievements)
        {
            achievement.deInitialize();
        }

        save();

        __instance = null;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        foreach (IUnlockableAchievement achievement in achievements)
        {
            // Each achievement gets its own sub-dictionary keyed by name, so two achievements with
            // the same name would overwrite each other.
            values[achievement.name] = new Dictionary<string, object>();
            achievement.serialize(context, (Dictionary<string, object>) values[achievement.name]);
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        foreach (IUnlockableAchievement achievement in achievements)
        {
            object o = new object();
            // On a miss TryGetValue sets o to null, so an achievement with no saved entry keeps
            // its current state.
            values.TryGetValue(achievement.name, out o);
            if (o != null)
            {
                achievement.deserialize(context, (Dictionary<string, object>) o);
            }
        }
    }
}
