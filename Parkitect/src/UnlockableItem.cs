/// <summary>
/// An item that can be unlocked in a scenario: the researchable object it stands for.
/// </summary>
public abstract class UnlockableItem
{
    /// <summary>
    /// Only subclasses can set this; everyone else reads it.
    /// </summary>
    public IResearchable researchable { get; protected set; }
}
