/// <summary>
/// Something guests rate (attractions, shops): the opinions tab shows its satisfaction rate and updates on changes.
/// </summary>
public interface IOpinionableObject
{
    /// <summary>
    /// A main-thread event, so the opinions tab can update its UI when it fires.
    /// </summary>
    MainThreadEvent OnSatisfactionRateChanged { get; }

    float getSatisfactionRate();
}
