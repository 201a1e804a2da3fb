/// <summary>
/// Snapshot of a researchable's category, display name and reference name, read once at
/// construction, keeping the researchable for identity comparisons.
/// </summary>
public class ResearchItem : UnlockableItem
{
	public ResearchCategoryType category { get; private set; }

	public string name { get; private set; }

	public string referenceName { get; private set; }

	public ResearchItem(IResearchable researchable)
	{
		category = researchable.getResearchCategory();
		name = researchable.getResearchName();
		referenceName = researchable.getResearchReferenceName();
		this.researchable = researchable;
	}
}
