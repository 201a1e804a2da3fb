/*
 * Advertises one attraction, with a cost that grows with run time, the attraction's capacity, how
 * much a matching rider would enjoy it, and the medium; start, tick and end do nothing here.
 */
using UnityEngine;

internal class AttractionAdvertisementCampaign : AdvertisingCampaign
{
    public override void tick()
    {
    }

    public override void start()
    {
    }

    public override void end()
    {
    }

    /// <summary>
    /// Costs nothing when the target is missing or is not an attraction. The fun rating comes from
    /// a dummy rider whose preferred intensity equals the ride's own, scaled by 0.8. Run time
    /// counts in units of 300, so with the same inputs a 900 run costs three times a 300 run.
    /// </summary>
    public override float getCost()
    {
        Attraction attraction = advertisable as Attraction;
        if (attraction == null) return 0;

        DummyAttractionRider testRider = new DummyAttractionRider();
        testRider.setPreferredIntensity(attraction.getIntensityRating());

        float funRating = attraction.calculateValueFor(testRider) * 0.8f;
        return Mathf.Round(runTime / 300f * Mathf.Round(attraction.getMaxCustomersPerMonth() * Global.AD_MAX_ATTRACTION_INTEREST_INCREASEMENT / 2f) * funRating * getMediumFactor());
    }

    public override string getName()
    {
        return advertisable != null ? I18N.GetString("{0} advertisement", advertisable.getAdvertisingName()) : I18N.GetString("Attraction advertisement");
    }

    public override int[] getRuntimes()
    {
        return new int[] { 300, 900, 1800 };
    }

    public override Advertisable getAdvertisableType()
    {
        return Advertisable.ATTRACTION;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        AttractionAdvertisementCampaign campaign = other as AttractionAdvertisementCampaign;
        if (campaign == null) return false;

        return isAdvertisementFor(campaign.advertisable);
    }
}
