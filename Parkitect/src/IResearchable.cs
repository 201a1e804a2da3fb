/// <summary>
/// Something that research teams can unlock (attractions, shops, decoration packages, statistics).
/// </summary>
public interface IResearchable
{
    /// <summary>
    /// The key research refers to it by, unlike the translated name that is shown.
    /// </summary>
    string getResearchReferenceName();

    string getResearchName();

    ResearchCategoryType getResearchCategory();
}
