using UnityEngine;

/// <summary>
/// A made-up rider who has never been on any ride and likes the given intensity (give or take half a typical guest's
/// intensity range), for estimating how attractive an attraction is to the guests it suits.
/// </summary>
public class DummyAttractionRider : IAttractionRider
{
    /// <summary>
    /// 0.1375 on either side; for example, 0.5 gives 0.3625 to 0.6375, clamped to 0..1.
    /// </summary>
    private const float intensityRange = 0.275f / 2f;

    private float minIntensity;

    private float maxIntensity = 1f;

    public void setPreferredIntensity(float intensity)
    {
        minIntensity = Mathf.Clamp01(intensity - intensityRange);
        maxIntensity = Mathf.Clamp01(intensity + intensityRange);
    }

    public float getMinIntensity()
    {
        return minIntensity;
    }

    public float getMaxIntensity()
    {
        return maxIntensity;
    }

    public int getTimeSinceLastRideVisit()
    {
        return 0;
    }

    public void getPreviousVisitsInfo(Attraction attraction, out int previousVisitsCount, out int lastVisitTime)
    {
        previousVisitsCount = 0;
        // int.MinValue stands for a visit infinitely long ago.
        lastVisitTime = int.MinValue;
    }

    public Attraction getFavoriteAttraction()
    {
        return null;
    }
}
