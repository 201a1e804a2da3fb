/*
 * Counts the park's coasters whose chosen rating reaches a minimum, and is completed once that
 * count reaches coasterCount. A coaster here is a tracked ride that is not a preview and belongs
 * to the coaster research category. optionIndex chooses the rating: excitement, intensity or
 * nausea. isCompleted, progress and progressText each count the park's attractions again whenever
 * they are read.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// The park needs a number of coasters whose excitement, intensity or nausea rating reaches a minimum.
/// </summary>
public class CoastersGoal : ScenarioGoal, IEditableOptions
{
    [Serialized]
    public int coasterCount = 1;

    // the rating as the ride windows show it, divided by 100
    [Serialized]
    public float minimumRatingValue = 0.5f;

    // which rating counts: 0 excitement, 1 intensity, 2 nausea
    [Serialized]
    public int optionIndex { get; set; }

    public string[] getOptions()
    {
        return new string[] { I18N.GetString("Excitement"), I18N.GetString("Intensity"), I18N.GetString("Nausea") };
    }

    public override string editorName
    {
        get { return I18N.GetString("Coasters"); }
    }

    public override string description
    {
        get
        {
            // optionIndex is clamped before it indexes the three option names, so that an
            // out-of-range value cannot throw here. The stored value 0.5 is shown as 50.
            return I18N.GetPluralString("Have {0} coaster with a minimum {1} rating of {2}", "Have {0} coasters with a minimum {1} rating of {2}",
                coasterCount, coasterCount, getOptions()[Mathf.Clamp(optionIndex, 0, 2)].ToLower(), TextUtility.formatNumber(minimumRatingValue * 100f, 0));
        }
    }

    public override bool isCompleted
    {
        get { return getMatchingCoasterCount() >= coasterCount; }
    }

    public override float progress
    {
        // A target of zero or less counts as fully done. For example, 3 matching coasters of 4
        // give 0.75, and 6 of 4 are clamped to 1.
        get { return coasterCount <= 0 ? 1f : Mathf.Clamp01((float)getMatchingCoasterCount() / coasterCount); }
    }

    public override string progressText
    {
        // Capped at the target, so 6 matching coasters of 4 show as "4 of 4".
        get { return I18N.GetString("{0} of {1} coasters", Mathf.Min(getMatchingCoasterCount(), coasterCount), coasterCount); }
    }

    private int getMatchingCoasterCount()
    {
        int count = 0;
        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            // The comparison is >=, so a rating exactly at the minimum counts.
            if (attraction is TrackedRide && !attraction.isPreview && attraction.getResearchCategory() == ResearchCategoryType.COASTER &&
                getRating(attraction) >= minimumRatingValue)
            {
                count++;
            }
        }
        return count;
    }

    private float getRating(Attraction attraction)
    {
        switch (optionIndex)
        {
            case 1:
                return attraction.getIntensityRating();
            case 2:
                return attraction.getNauseaRating();
            // Index 0, and any value other than 1 or 2, reads the excitement rating.
            default:
                return attraction.getExcitementRating();
        }
    }

    public override void addEditorInstances(List<UIEntry<IEditable>> editorInstances)
    {
        GoalCoastersEditorPanel panel = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.coastersEditorPanelGO);
        panel.setObject(this);
        editorInstances.Add(panel);
    }
}
