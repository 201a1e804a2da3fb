/// <summary>
/// A field of research: how long researching one of its items takes (in park seconds at the default budget)
/// and the stages a team goes through while doing so.
/// </summary>
public class ResearchCategory
{
    public ResearchCategoryType categoryType { get; private set; }

    public string name { get; private set; }

    /// <summary>
    /// Base time in seconds; ResearchTeam.getDuration scales it down as the budget rises.
    /// </summary>
    public float duration { get; private set; }

    public string[] stages { get; private set; }

    public ResearchCategory(ResearchCategoryType categoryType, string name, float duration, string[] stages)
    {
        this.categoryType = categoryType;
        this.name = name;
        this.duration = duration;
        this.stages = stages;
    }
}
