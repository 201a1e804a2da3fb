/// <summary>
/// A park date (in park time, see ParkInfo.ParkTime) edited with the scenario editor's month and year fields.
/// </summary>
public interface IEditableDate : IEditable
{
    /// <summary>
    /// One whole number of park time, which the editor splits into a month and a year.
    /// </summary>
    int value { get; set; }
}
