/// <summary>
/// A whole number edited in the scenario editor's number field.
/// </summary>
public interface IEditableNumber : IEditable
{
    int value { get; set; }
    int minValue { get; }
    int maxValue { get; }
    /// <summary>
    /// The step is a float, while value and its bounds are whole numbers.
    /// </summary>
    float changeAmount { get; }
}
