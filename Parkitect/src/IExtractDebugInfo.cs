/// <summary>
/// An object that can describe its state for the debug cursor viewer.
/// </summary>
public interface IExtractDebugInfo
{
    /// <summary>
    /// A text describing the current state, for the debug cursor viewer.
    /// </summary>
    string getDebugInfo();
}
