/// <summary>
/// A mouse tool that is no MonoBehaviour and so needs to be ticked every frame while it is the active tool.
/// </summary>
public interface IMouseToolTicked
{
    /// <summary>
    /// Called every frame, and only while this is the active tool.
    /// </summary>
    void tick();
}
