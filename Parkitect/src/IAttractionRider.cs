/// <summary>
/// Someone whose interest in an attraction can be gauged: the intensity they like, and their history with rides.
/// </summary>
public interface IAttractionRider
{
    float getMinIntensity();

    float getMaxIntensity();

    /// <summary>
    /// Seconds since they last rode something.
    /// </summary>
    int getTimeSinceLastRideVisit();

    /// <summary>
    /// Both results come back as out parameters: how often they rode this attraction, and when they
    /// last did.
    /// </summary>
    void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime);

    Attraction getFavoriteAttraction();
}
