/*
 * Renders one advertising campaign as a list row. setCampaign chooses the label once, based on
 * whether the campaign still runs (endedFor below zero). Update then refreshes either the time
 * left and progress, or the time since the campaign ended, every frame. setCampaign must be called
 * before the first Update.
 */
using System;
using UnityEngine.UI;
using System.Linq;

namespace Parkitect.UI {
    public class CampaignEntry : UnityEngine.MonoBehaviour {
        public TMPro.TextMeshProUGUI campaignText;

        public TMPro.TextMeshProUGUI timeLeftText;

        public Slider timeLeftSlider;

        private AdvertisingCampaign campaign;

        public void setCampaign(AdvertisingCampaign campaign) {
            this.campaign = campaign;

            timeLeftSlider.gameObject.SetActive(campaign.endedFor < 0);

            if(campaign.endedFor < 0) {//campaign is still running
                // Finds the medium's label by reverse lookup in humanReadableMedia, matching on
                // Value; First throws if no entry matches.
                String mediumName = AdvertisingCampaign.humanReadableMedia.First(m => m.Value == campaign.medium).Key;
                campaignText.text = campaign.advertisable.getAdvertisingName() + " - " + mediumName;
            } else {
                campaignText.text = campaign.advertisable.getAdvertisingName() + " - " + UnityEngine.Mathf.RoundToInt(campaign.effectiveness * 100) + "%";
            }
        }

        private void Update() {
            if(campaign.endedFor < 0) {
                timeLeftText.text = TextUtility.formatTimespan(campaign.runTime-campaign.runningFor);
                // Elapsed fraction of the run: runTime 120 and runningFor 30 put the slider at
                // 0.25.
                timeLeftSlider.value = (1/ campaign.runTime) * campaign.runningFor;
            } else {
                timeLeftText.text = I18N.GetString("{0} ago",TextUtility.formatTimespan(campaign.endedFor));
            }
        }
    }
}
