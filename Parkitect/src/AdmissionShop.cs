/*
 * Base for shops that charge an entrance fee instead of selling goods. The fee lives in an
 * AdmissionShopSettings created on first access and starting at defaultPrice. getPrice returns 0
 * when the shop has no entrance price. On Initialize, a park with free shop products sets the fee
 * to 0; otherwise a newly built synchronized shop copies the fee of another synchronized shop with
 * the same reference name. buyAdmission charges the guest and records the sale, and subclasses
 * supply the value estimates.
 */
using UnityEngine;

/// <summary>
/// A shop that sells no products: guests pay an entrance fee to use it (toilet, first aid room).
/// </summary>
public abstract class AdmissionShop : Shop
{
    public bool hasEntrancePrice = true;

    public float defaultPrice;

    private AdmissionShopSettings settings;

    public abstract float calculateRealisticValueFor(Person person);

    public abstract float calculatePerceivedValueFor(Person person);

    public override void Initialize()
    {
        base.Initialize();

        // Previews and fee-less shops keep their settings as they are.
        if (isPreview || !hasEntrancePrice)
        {
            return;
        }

        if (gameController.park.settings.freeShopProducts)
        {
            setPrice(0);
        }
        else if (!isDeserialized && ((AdmissionShopSettings)getSettings()).synchronizedPrice)
        {
            // a new shop charges what the others of its kind charge
            foreach (Shop shop in gameController.park.getShops())
            {
                AdmissionShop other = shop as AdmissionShop;
                // Only another synchronized shop with the same reference name counts, and the
                // first one found sets the price; loaded shops keep their saved price.
                if (other != null && other != this && other.getReferenceName() == getReferenceName() &&
                    ((AdmissionShopSettings)other.getSettings()).synchronizedPrice)
                {
                    ((AdmissionShopSettings)getSettings()).price = other.getPrice();
                    break;
                }
            }
        }
    }

    public override ShopSettings getSettings()
    {
        // Created lazily, so defaultPrice is used only once, when the settings are first made.
        if (settings == null)
        {
            settings = new AdmissionShopSettings();
            settings.price = defaultPrice;
        }

        return settings;
    }

    public float getPrice()
    {
        if (!hasEntrancePrice)
        {
            return 0;
        }

        return ((AdmissionShopSettings)getSettings()).price;
    }

    public void setPrice(float price)
    {
        AdmissionShopSettings admissionShopSettings = (AdmissionShopSettings)getSettings();
        // Negative prices become 0 before the comparison, so setting -5 on a shop already at 0
        // changes nothing and starts no sync.
        price = Mathf.Max(0, price);
        if (admissionShopSettings.price == price)
        {
            return;
        }

        admissionShopSettings.price = price;

        // A real price change reaches the park, which handles the other synchronized shops;
        // previews are left out.
        if (admissionShopSettings.synchronizedPrice && !isPreview)
        {
            gameController.park.setSynchronizedAdmissionPrice(this, admissionShopSettings.price);
        }
    }

    public bool canSellTo(Person person)
    {
        // A guest with exactly the fee can pay; with no entrance price the fee is 0.
        return person.Money >= getPrice();
    }

    /// <summary>
    /// The guest pays the entrance fee.
    /// </summary>
    public void buyAdmission(Person person)
    {
        // Read once so the guest is charged the same amount that is recorded.
        float price = getPrice();

        increaseCustomersCount();
        person.makePurchase(getTransactionType(), price);
        transactionHistories.addTransaction(getReferenceName(), price);
    }

    protected override MonthlyTransactions.Transaction getTransactionType()
    {
        return MonthlyTransactions.Transaction.SHOP_ADMISSION;
    }

    /// <summary>
    /// What a use is worth to the given guest, after their generosity.
    /// </summary>
    protected float getIndividuallyAdjustedValue(float value, Person person)
    {
        // A value of 2 for a guest with multiplier 1.5 becomes 3.
        return value * person.getGenerosityMultiplicator();
    }
}
