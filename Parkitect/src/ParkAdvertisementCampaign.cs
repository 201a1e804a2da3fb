/*
 * Advertises the whole park by adding a guest bonus to the park's advertisementGuestIncreasement,
 * recomputes that bonus each tick and withdraws it when the campaign ends.
 */
using Parkitect.UI;
using UnityEngine;

internal class ParkAdvertisementCampaign : AdvertisingCampaign
{
    [Serialized] private int guestGrowth;
	private const int averageMoneySpentPerGuest = 60;

    public override void tick()
    {
        // The last tick's bonus is taken back first, so the park total holds only this campaign's
        // latest value. Example: currentGuestCount 400 on radio caps the bonus at 330; a 900 run
        // costs 6600, and 6600/60 × 1.2 = 132; effectiveness 0.75 then gives 99.
        GameController.Instance.park.advertisementGuestIncreasement -= guestGrowth;
        int currentGuestCount = GameController.Instance.park.calculateMaxGuestCount(false);
        float maxGuestIncreasement = Mathf.RoundToInt(currentGuestCount * Mathf.Lerp(0, 1.5f, getMediumFactor()));
        guestGrowth = Mathf.RoundToInt(Mathf.Min(maxGuestIncreasement,
            getCost() / averageMoneySpentPerGuest * (Mathf.Sqrt(currentGuestCount) / 100 + 1)));
        guestGrowth = Mathf.RoundToInt(guestGrowth * effectiveness);
        GameController.Instance.park.advertisementGuestIncreasement += guestGrowth;
        
    }

    public override void start()
    {
    }

    public override void end()
    {
        GameController.Instance.park.advertisementGuestIncreasement -= guestGrowth;
    }

    public override float getCost()
    {
        // runTime / 300 is integer division; a 900 run on flyers costs 3 × 4000 × 0.3 = 3600.
        return runTime / 300 * 4000 * getMediumFactor();
    }

    public override string getName()
    {
        return I18N.GetString("Park Advertisement");
    }

    public override int[] getRuntimes()
    {
        return new[] { 900, 1800, 3600 };
    }

    public override Advertisable getAdvertisableType()
    {
        return Advertisable.PARK;
    }

    public override bool sameCampaign(AbstractCampaign other)
    {
        return other is ParkAdvertisementCampaign;
    }
}
