/// <summary>
/// A share from 0 to 1 edited with the scenario editor's percentage slider.
/// </summary>
public interface IEditablePercentage : IEditable
{
    /// <summary>
    /// Kept as a fraction, so 0.25 stands for 25 percent.
    /// </summary>
    float value { get; set; }
}
