/// <summary>
/// A choice of one of a few options, edited with the scenario editor's dropdown.
/// </summary>
public interface IEditableOptions : IEditable
{
    /// <summary>
    /// An index into the array getOptions returns, so it must stay below that array's length.
    /// </summary>
    int optionIndex { get; set; }

    string[] getOptions();
}
