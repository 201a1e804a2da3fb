/// <summary>
/// An amount of money edited in the scenario editor's money field.
/// </summary>
public interface IEditableMoney : IEditable
{
    float value { get; set; }
    float minValue { get; }
    float maxValue { get; }
    /// <summary>
    /// The step by which the field changes the value, kept between minValue and maxValue.
    /// </summary>
    float changeAmount { get; }
}
