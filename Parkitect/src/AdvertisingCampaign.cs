/*
 * Adds to the campaign base a target (the advertisable), a medium and an effectiveness factor,
 * which the concrete ad campaigns combine in their cost and effect formulas. The runner sets
 * effectiveness once, when the campaign starts. When the campaign ends, the notification texts and
 * click handler here report that effectiveness and open the finances window on its campaigns tab.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public abstract class AdvertisingCampaign : AbstractCampaign
{
    /// <summary>
    /// Each value is the medium's strength in percent; getMediumFactor divides it by 100, so flyers
    /// give 0.3 and television 1.0.
    /// </summary>
    public enum Medium
    {
        FLYERS = 30,
        BUSSTOPS = 40,
        RADIO = 55,
        BILLBOARDS = 70,
        SOCIAL_MEDIA = 85,
        TV = 100
    }

    public enum Advertisable
    {
        PARK,
        ATTRACTION,
        SHOP
    }

    #region I18N
    /// <summary>
    /// Pairs a translated label with each medium, from weakest to strongest; the static initializer
    /// runs once, so the labels are looked up only once.
    /// </summary>
    public static readonly List<KeyValuePair<string, Medium>> humanReadableMedia = new List<KeyValuePair<string, Medium>>
    {
        new KeyValuePair<string, Medium>(I18N.GetString("Flyers"), Medium.FLYERS),
        new KeyValuePair<string, Medium>(I18N.GetString("Busstops"), Medium.BUSSTOPS),
        new KeyValuePair<string, Medium>(I18N.GetString("Radio"), Medium.RADIO),
        new KeyValuePair<string, Medium>(I18N.GetString("Billboards"), Medium.BILLBOARDS),
        new KeyValuePair<string, Medium>(I18N.GetString("Social media"), Medium.SOCIAL_MEDIA),
        new KeyValuePair<string, Medium>(I18N.GetString("Television"), Medium.TV)
    };
    #endregion

    #region Runtime
    [Serialized] public float effectiveness { get; private set; }
    
    [SerializedReference] public IAdvertisable advertisable { get; private set; }
    
    [Serialized] public Medium medium { get; private set; }

    /// <summary>
    /// A campaign with no target never matches, even when other is also null; the attraction and
    /// shop sameCampaign checks rely on this.
    /// </summary>
    public bool isAdvertisementFor(IAdvertisable other)
    {
        return advertisable != null && other == advertisable;
    }

    #endregion

    #region Setter Advertising specfic

    public void setMedium(Medium medium)
    {
        this.medium = medium;
    }

    public void setAdvertisable(IAdvertisable advertisable)
    {
        this.advertisable = advertisable;
    }

    public virtual void setEffectiveness(float effectiveness)
    {
        this.effectiveness = effectiveness;
    }

    #endregion

    #region Getter Advertising Specific

    /// <summary>
    /// Example: RADIO is 55, so the factor is 0.55; dividing by 100f keeps the fraction after the
    /// integer cast.
    /// </summary>
    public virtual float getMediumFactor()
    {
        return ((int) medium)/100f;
    }
    
    public override string getEndingNotificationText()
    {
        return I18N.GetString("{0} ended.",getName());
    }

    public override string getEndingNotificationAdditionalText()
    {
        // Effectiveness is stored as a fraction, so 0.734 is shown as 73%.
        return I18N.GetString("Effectiveness: {0}%", Mathf.RoundToInt(effectiveness * 100));
    }

    public override void onEndingNotificationClicked()
    {
        ParkFinanceWindow parkFinanceWindowCopy = UIWindowsController.Instance.spawnWindowFromPrefab<ParkFinanceWindow>(ScriptableSingleton<UIAssetManager>.Instance.parkFinanceWindowGo);
        parkFinanceWindowCopy.windowFrame.openTabByTag(UITabSettings.TabTag.CAMPAIGNS);
    }

    /// <summary>
    /// Without a target the campaign counts as unset, and the runner drops such campaigns from
    /// cooldown and past on its next tick.
    /// </summary>
    public override bool isFullySetUp()
    {
        return advertisable != null;
    }

    public abstract Advertisable getAdvertisableType();

    #endregion
    
}
