/// <summary>
/// A tool that takes over the mouse while it is the active tool of the GameController.
/// </summary>
public interface IMouseTool
{
    void onMouseToolEnable();

    void onMouseToolDisable();

    void onMouseToolRemove();

    bool canEscapeMouseTool();

    /// <summary>
    /// The game features that stay blocked while this tool is active.
    /// </summary>
    GameController.GameFeature getDisallowedFeatures();
}
