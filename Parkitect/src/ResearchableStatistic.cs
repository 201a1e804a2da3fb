/// <summary>
/// A statistic of the Park Info window that has to be researched before it is shown.
/// </summary>
public class ResearchableStatistic : IResearchable
{
    private readonly string referenceName;
    private readonly string name;

    /// <summary>
    /// Both strings are only stored and handed back. The research category is always STATISTICS.
    /// </summary>
    public ResearchableStatistic(string referenceName, string name)
    {
        this.referenceName = referenceName;
        this.name = name;
    }

    public string getResearchReferenceName()
    {
        return referenceName;
    }

    public string getResearchName()
    {
        return name;
    }

    public ResearchCategoryType getResearchCategory()
    {
        return ResearchCategoryType.STATISTICS;
    }
}
