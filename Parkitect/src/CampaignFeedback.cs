/*
 * Stores per-scenario player feedback in a single JSON file. Instance loads the file once, on
 * first use. getFeedback finds or creates the entry for a scenario GUID, the caller edits its
 * fields directly, and save writes the whole list back. Created or changed entries exist only in
 * memory until save is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

/// <summary>
/// What the player thinks of each campaign scenario (asked in the campaign feedback window): ratings, a comment
/// and how the scenario went. Kept in a file beside the campaign progress.
/// </summary>
public class CampaignFeedback : SerializedRawObject
{
    public class ScenarioFeedback : SerializedRawObject
    {
        [Serialized]
        public string scenarioGUID;

        // 0 (very low) to 4 (very high)
        [Serialized]
        public int difficultyRating = 2;

        /// <summary>
        /// Uses the same 0 to 4 scale as difficulty; both ratings start at 2, the middle.
        /// </summary>
        [Serialized]
        public int funRating = 2;

        [Serialized]
        public string comment = string.Empty;

        [Serialized]
        public bool finished;

        [Serialized]
        public float endMoney;

        // the park time it took to win
        [Serialized]
        public int requiredTime;
    }

    private static CampaignFeedback instance;

    [Serialized]
    private List<ScenarioFeedback> feedbacks = new List<ScenarioFeedback>();

    private readonly string filePath;

    /// <summary>
    /// A missing file leaves feedbacks empty. A file that fails to parse or deserialize is logged
    /// and its contents are ignored.
    /// </summary>
    private CampaignFeedback(string filePath)
    {
        this.filePath = filePath;

        if (!File.Exists(filePath))
        {
            return;
        }

        try
        {
            // The cast throws if the JSON root isn't an object, and the catch turns that into a
            // logged error.
            Dictionary<string, object> values = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(filePath));
            Serializer.deserialize(new SerializationContext(SerializationContext.Context.Savegame), this, values);
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't load campaign feedback file! " + e);
        }
    }

    public static string campaignFeedbackFilePath
    {
        get { return FilePaths.getFolderPath("campaignFeedback"); }
    }

    public static CampaignFeedback Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CampaignFeedback(campaignFeedbackFilePath);
            }
            return instance;
        }
    }

    /// <summary>
    /// Looks up the entry by exact GUID match. If none exists, a new entry with default ratings is
    /// added to the list and returned, so asking for feedback also creates it.
    /// </summary>
    public ScenarioFeedback getFeedback(string scenarioGUID)
    {
        foreach (ScenarioFeedback feedback in feedbacks)
        {
            if (feedback.scenarioGUID == scenarioGUID)
            {
                return feedback;
            }
        }

        ScenarioFeedback newFeedback = new ScenarioFeedback();
        newFeedback.scenarioGUID = scenarioGUID;
        feedbacks.Add(newFeedback);
        return newFeedback;
    }

    public void save()
    {
        try
        {
            // Creates the parent folder first, because WriteAllText fails when the folder is
            // missing.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
            SerializationContext context = new SerializationContext(SerializationContext.Context.Savegame);
            File.WriteAllText(filePath, Json.Serialize(Serializer.serialize(context, this)));
        }
        catch (Exception e)
        {
            Debug.LogError("Couldn't save campaign feedback file! " + e);
        }
    }
}
