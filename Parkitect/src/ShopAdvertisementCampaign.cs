/*
 * Advertises one shop, with a cost that depends only on run time and medium; start, tick and end
 * do nothing here.
 */
using UnityEngine;

internal class ShopAdvertisementCampaign : AdvertisingCampaign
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

    public override float getCost()
    {
        float mediumFactor = 4f;
        float averageRatePerGuest = 50f;
        // The number of whole 300 units is integer division, so 600 costs twice as much as 300,
        // while 599 costs the same as 300.
        return runTime / 300 * (averageRatePerGuest * Global.AD_MAX_SHOP_INTEREST_INCREASEMENT) / 2f * mediumFactor * getMediumFactor();
    }

    public override string getName()
    {
        return advertisable != null ? I18N.GetString("{0} advertisement", advertisable.getAdvertisingName()) : I18N.GetString("Shop advertisement");
    }

    public override int[] getRuntimes()
    {
        return new[] { 300, 600, 900 };
    }

    public override Advertisable getAdvertisableType()
    {
        return Advertisable.SHOP;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        // Matches only another shop campaign with the same non-null target.
        ShopAdvertisementCampaign campaign = other as ShopAdvertisementCampaign;
        if (campaign == null) return false;

        return isAdvertisementFor(campaign.advertisable);
    }
}
