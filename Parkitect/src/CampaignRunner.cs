/*
 * Moves each campaign through three lists as it ages: running while its run time lasts, then
 * cooldown for as long again, then past until 7200 park-time units after it ended. startCampaign
 * checks and charges the cost, sets advertising effectiveness from overlapping campaigns, and
 * raises OnCampaignStart. tick must be called regularly: it ticks running campaigns and moves them
 * along the lists. endCampaign posts a notification and raises the end events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Serialization;

public class CampaignRunner : SerializedRawObject
{
    public delegate void OnCampaignStartHandler(AbstractCampaign campaign);

    public delegate void OnCampaignEndHandler(AbstractCampaign campaign);

    [Serialized] public List<AbstractCampaign> runningCampaigns = new List<AbstractCampaign>();
    [Serialized] public List<AbstractCampaign> cooldownCampaigns = new List<AbstractCampaign>();

    [Serialized] private List<AbstractCampaign> pastCampaigns = new List<AbstractCampaign>();

    public List<AdvertisingCampaign> advertisingCampaigns = new List<AdvertisingCampaign>
    {
        new AttractionAdvertisementCampaign(),
        new ShopAdvertisementCampaign(),
        new ParkAdvertisementCampaign()
    };

    public event OnCampaignStartHandler OnCampaignStart;
    public event OnCampaignEndHandler OnCampaignEnd;
    
    #region Runtime Methods
    /// <summary>
    /// Returns false and changes nothing when the park cannot afford getCost. Run time must already
    /// be set, because every cost formula depends on it; getCost is called both for the check and
    /// for the charge.
    /// </summary>
    public bool startCampaign(AbstractCampaign campaign)
    {
        if (!GameController.Instance.park.parkInfo.mayDoPurchase(campaign.getCost())) return false;

        AdvertisingCampaign advertisingCampaign = campaign as AdvertisingCampaign;
        if (advertisingCampaign != null)
        {
            float effectiveness = calculateEffectiveness(advertisingCampaign);
            advertisingCampaign.setEffectiveness(effectiveness);
        }

        campaign.start();
        // started is set after start(), so start() still sees the old value; runningFor and
        // endedFor count from here.
        campaign.started = ParkInfo.ParkTime;

        runningCampaigns.Add(campaign);
        GameController.Instance.park.parkInfo.moneyTransaction(-campaign.getCost(), MonthlyTransactions.Transaction.ADVERTISING);
        
        OnCampaignStart?.Invoke(campaign);

        return true;
    }

    /// <summary>
    /// Starts at 1 and divides once for each matching campaign. A running match divides by 2 when
    /// it has just started, easing to 1.5 at its end (Lerp clamps t to 0..1). A match in cooldown
    /// divides by 1.5 when it has just ended, easing to 1 after a full run time. Example: one match
    /// halfway through gives 1/1.75 ≈ 0.571, and the random factor from 0.5 to 1 then gives about
    /// 0.29 to 0.57.
    /// </summary>
    private float calculateEffectiveness(AdvertisingCampaign advertisingCampaign)
    {
        float effectiveness = 1;

        foreach (var runningCampaign in runningCampaigns.Where(c => c.sameCampaign(advertisingCampaign)))
        {
            effectiveness /= Mathf.Lerp(2f, 1.5f, (float) Mathf.Max(ParkInfo.ParkTime - runningCampaign.started, 1) / (float) runningCampaign.runTime);
        }

        foreach (var cooldownCampaign in cooldownCampaigns.Where(c => c.sameCampaign(advertisingCampaign)))
        {
            effectiveness /= Mathf.Lerp(1.5f, 1f, (float) cooldownCampaign.endedFor / (float) cooldownCampaign.runTime);
        }

        effectiveness *= UnityEngine.Random.Range(0.5f, 1f);

        return effectiveness;
    }

    public void tick()
    {
        //Tick running campaigns & track their ending
        for (var i = runningCampaigns.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards because endCampaign removes the current entry from
            // runningCampaigns.
            AbstractCampaign campaign = runningCampaigns[i];
            campaign.tick();
            if (campaign.runningFor >= campaign.runTime)
            {
                endCampaign(campaign);
            }
        }

        //Update cooldown campaigns
        for (var i = cooldownCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign campaign = cooldownCampaigns[i];
            // A campaign cools down for as long as it ran; one that is no longer fully set up,
            // such as an ad whose target is null, leaves cooldown at once.
            if (campaign.endedFor >= campaign.runTime || !campaign.isFullySetUp())
            {
                cooldownCampaigns.Remove(campaign);
                pastCampaigns.Add(campaign);
            }
        }

        for (var i = pastCampaigns.Count - 1; i >= 0; i--)
        {
            AbstractCampaign campaign = pastCampaigns[i];
            if (campaign.endedFor >= 2 * 60 * 60 || !campaign.isFullySetUp())
            {
                pastCampaigns.Remove(campaign);
            }
        }
    }

    public void endCampaign(AbstractCampaign campaign)
    {
        // end() runs first, so the park ad campaign withdraws its guest bonus before it leaves the
        // running list.
        campaign.end();

        runningCampaigns.Remove(campaign);
        cooldownCampaigns.Add(campaign);

        Notification notification =
            new Notification(campaign.getEndingNotificationText(), campaign.getEndingNotificationAdditionalText(), Notification.Type.AD_CAMPAIGN);
        notification.OnClick += campaign.onEndingNotificationClicked;
        NotificationBar.Instance.addNotification(notification, false);

        EventManager.Instance.RaiseOnCampaignEnded(campaign);

        OnCampaignEnd?.Invoke(campaign);
    }
    #endregion
    
    /// <summary>
    /// Copies cooldownCampaigns into a new list and appends pastCampaigns lazily, with cooldown
    /// entries first.
    /// </summary>
    public IEnumerable<AbstractCampaign> endedCampaigns => new List<AbstractCampaign>(cooldownCampaigns).Concat(pastCampaigns);

}
