/// <summary>
/// A component that is told when a preview image of its object has been rendered.
/// </summary>
public interface IOnPreviewRendered
{
    /// <summary>
    /// Called once the preview image has been rendered, not before.
    /// </summary>
    void onPreviewRendered();
}
