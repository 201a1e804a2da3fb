/*
 * Turns game events into running statistics held by the park's achievement controller. These are
 * counters that are added to, running maxima that are set only when exceeded, and averages updated
 * per transaction or per month. The constructor takes the controller from the current park and
 * subscribes eighteen handlers to the event manager; stop removes the same eighteen. Until stop
 * runs, the event manager keeps references to these handlers and keeps calling them. Transaction
 * events fan out from OnTransaction into per-category helpers, and product sales use a per-name
 * cache to tell food from drinks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

// a class that listens to events and keeps track of the Stats
public class StatTracker
{
    /// <summary>
    /// Taken once in the constructor, so every handler writes to the controller of the park that
    /// existed when the tracker was created.
    /// </summary>
    readonly AchievementController achievementController;

    // keeps track of whether every consumable is food
    Dictionary<string, bool> foods = new Dictionary<string, bool>();

    public StatTracker ()
    {
        achievementController = GameController.Instance.park.achievementController;
        
        // Each subscription here has a matching removal in stop; a handler added here without one
        // there stays attached after stop.
        EventManager.Instance.OnTransaction += OnTransaction;
        EventManager.Instance.OnAttractionRepaired += OnAttractionRepaired;
        EventManager.Instance.OnGuestEnteredPark += OnGuestEnter;
        EventManager.Instance.OnToiletCleaned += ToiletCleaned;
        EventManager.Instance.OnToiletUsed += OnToiletVisit;
        EventManager.Instance.OnTrashCleaned += OnTrashCleaned;
        EventManager.Instance.OnVandalBanned += OnVandalBanned;
        EventManager.Instance.OnGuestEntertained += OnGuestEntertained;
        EventManager.Instance.OnBinEmptied += OnBinEmptied;
        EventManager.Instance.OnCrateDelivered += OnCrateDelivered;        
        EventManager.Instance.OnBuildableObjectBuilt += BuildableObjectBuilt;
        EventManager.Instance.OnResearchUnlock += OnResearchUnlock;
        EventManager.Instance.OnCampaignEnded += OnCampaignEnded;
        EventManager.Instance.OnMoneyWithdrawn += OnMoneyWithdrawn;
        EventManager.Instance.OnProductBought += OnProductBought;
        EventManager.Instance.OnEmployeeHired += OnEmployeeHired;
        EventManager.Instance.OnMonthChanged += OnMonthChange;
        EventManager.Instance.OnPersonDied += OnPersonDied;
    }

    public void stop()
    {
        EventManager.Instance.OnTransaction -= OnTransaction;
        EventManager.Instance.OnAttractionRepaired -= OnAttractionRepaired;
        EventManager.Instance.OnGuestEnteredPark -= OnGuestEnter;
        EventManager.Instance.OnToiletCleaned -= ToiletCleaned;
        EventManager.Instance.OnToiletUsed -= OnToiletVisit;
        EventManager.Instance.OnTrashCleaned -= OnTrashCleaned;
        EventManager.Instance.OnVandalBanned -= OnVandalBanned;
        EventManager.Instance.OnGuestEntertained -= OnGuestEntertained;
        EventManager.Instance.OnBinEmptied -= OnBinEmptied;
        EventManager.Instance.OnCrateDelivered -= OnCrateDelivered;        
        EventManager.Instance.OnBuildableObjectBuilt -= BuildableObjectBuilt;
        EventManager.Instance.OnResearchUnlock -= OnResearchUnlock;
        EventManager.Instance.OnCampaignEnded -= OnCampaignEnded;
        EventManager.Instance.OnMoneyWithdrawn -= OnMoneyWithdrawn;
        EventManager.Instance.OnProductBought -= OnProductBought;
        EventManager.Instance.OnEmployeeHired -= OnEmployeeHired;
        EventManager.Instance.OnMonthChanged -= OnMonthChange;
        EventManager.Instance.OnPersonDied -= OnPersonDied;
    }
    
    /// <summary>
    /// The type checks form an else-if chain, so only the first match counts; an employee of none
    /// of these types changes no stat.
    /// </summary>
    private void OnEmployeeHired(Employee employee)
    {
        if (employee is Janitor)
        {
            achievementController.updateStat("TOTAL_JANITORS", 1, Stats.StatMode.ADD);
        }
        else if (employee is Handyman)
        {
            achievementController.updateStat("TOTAL_HAULERS", 1, Stats.StatMode.ADD);
        }
        else if (employee is Mechanic)
        {
            achievementController.updateStat("TOTAL_MECHANICS", 1, Stats.StatMode.ADD);
        }
        else if (employee is Entertainer)
        {
            achievementController.updateStat("TOTAL_ENTERTAINERS", 1, Stats.StatMode.ADD);
        }
        else if (employee is Shopkeeper)
        {
            achievementController.updateStat("TOTAL_SHOPKEEPERS", 1, Stats.StatMode.ADD);
        }
        else if (employee is Security)
        {
            achievementController.updateStat("TOTAL_SECURITY", 1, Stats.StatMode.ADD);
        }
    }

    /// <summary>
    /// Adds the withdrawn amount itself, not a count, so two withdrawals of 50 add 100.
    /// </summary>
    private void OnMoneyWithdrawn(float amount)
    {
        achievementController.updateStat("CASH_WITHDRAWN", amount, Stats.StatMode.ADD);
    }
    
    private void OnResearchUnlock(string referenceName)
    {
        // The reference name is resolved through the scenario's research list; only items whose
        // researchable is an attraction add to UNLOCKED_RIDES.
        ResearchItem item = GameController.Instance.park.scenario.research.getItem(referenceName);
        if (item.researchable is Attraction)
        {
            achievementController.updateStat("UNLOCKED_RIDES", 1, Stats.StatMode.ADD);
        }
    }

    private void OnCrateDelivered(ResourceDelivery delivery)
    {
        achievementController.updateStat("CRATES_DELIVERED", 1, Stats.StatMode.ADD);
    }

    private void OnBinEmptied(TrashBin bin)
    {
        achievementController.updateStat("BINS_EMPTIED", 1, Stats.StatMode.ADD);
    }

    private void OnGuestEntertained(Guest entertained)
    {
        achievementController.updateStat("GUESTS_ENTERTAINED", 1, Stats.StatMode.ADD);
    }
    private void OnVandalBanned(Guest vandal, bool manually)
    {
        achievementController.updateStat("VANDALS_BANNED", 1, Stats.StatMode.ADD);
    }

    private void OnTrashCleaned(Trash trash)
    {
        // Only vomit counts; cleaning any other trash adds nothing.
        if (trash is Vomit)
        {
            achievementController.updateStat("PUKES_CLEANED", 1, Stats.StatMode.ADD);
        }
    }

    private void ToiletCleaned(Toilet toilet)
    {
        achievementController.updateStat("TOILETS_CLEANED", 1, Stats.StatMode.ADD);
    }

    private void OnAttractionRepaired(Attraction attraction)
    {
        achievementController.updateStat("RIDES_REPAIRED", 1, Stats.StatMode.ADD);
    }

    /// <summary>
    /// Every transaction feeds the average, the money maximum and either the income or the expense
    /// total. The type checks below each compare against a distinct value, so a transaction reaches
    /// at most one category helper.
    /// </summary>
    public void OnTransaction(float value, MonthlyTransactions.Transaction transactionType)
    {
        achievementController.updateAvg("AVERAGE_INCOME", value, 0);

        // HIGHEST_MONEY is a running maximum of the park balance, not of the transaction value:
        // with 5000 stored and 6200 in the park it becomes 6200, while a balance of 4000 leaves it
        // unchanged.
        float currentMoney = achievementController.getFloatStat("HIGHEST_MONEY");
        float currentMax = GameController.Instance.park.parkInfo.money;
        if (currentMoney < currentMax)
        {
            achievementController.updateStat("HIGHEST_MONEY", currentMax, Stats.StatMode.SET);
        }
        
        // Negative values are stored as positive amounts, so -250 adds 250 to TOTAL_EXPENSES; a
        // value of exactly zero goes to TOTAL_INCOME.
        if (value < 0)
        {
            achievementController.updateStat("TOTAL_EXPENSES", -value, Stats.StatMode.ADD);
        }
        else
        {
            achievementController.updateStat("TOTAL_INCOME", value, Stats.StatMode.ADD);
        };

        if (transactionType == MonthlyTransactions.Transaction.LOAN)
        {
            OnLoanTransaction(value);
        }
        
        if (transactionType == MonthlyTransactions.Transaction.WAGES)
        {
            OnWagesTransaction(value);
        }
        
        // Ride and building maintenance share one total.
        if (transactionType == MonthlyTransactions.Transaction.RIDE_MAINTENANCE || transactionType == MonthlyTransactions.Transaction.BUILDING_MAINTENANCE)
        {
            OnMaintenanceTransaction(value);
        }
        
        if (transactionType == MonthlyTransactions.Transaction.RIDE_ADMISSION)
        {
            OnRideRevenue(value);
        }

        if (transactionType == MonthlyTransactions.Transaction.SHOP_ADMISSION ||
            transactionType == MonthlyTransactions.Transaction.TOILET_USE ||
            transactionType == MonthlyTransactions.Transaction.SOUVENIR)
        {
            OnShopRevenue(value);
        }
    }

    /// <summary>
    /// A positive loan transaction adds to LOAN_TAKEN; a negative one adds its absolute amount to
    /// LOAN_PAID, so -500 adds 500.
    /// </summary>
    private void OnLoanTransaction(float value)
    {
        if (value < 0)
        {
            achievementController.updateStat("LOAN_PAID", -value, Stats.StatMode.ADD);
        }
        else
        {
            achievementController.updateStat("LOAN_TAKEN", value, Stats.StatMode.ADD);
        }
    }

    private void OnWagesTransaction(float value)
    {
        // The value is negated so that a wage transaction of -120 adds 120.
        achievementController.updateStat("WAGES_PAID", -value, Stats.StatMode.ADD);
    }

    private void OnMaintenanceTransaction(float value)
    {
        // Negated like wages, so a maintenance cost of -80 adds 80.
        achievementController.updateStat("TOTAL_MAINTENANCE", -value, Stats.StatMode.ADD);
    }
    
    private void OnShopRevenue(float value)
    {
        achievementController.updateStat("SHOP_REVENUE", value, Stats.StatMode.ADD);
    }

    private void OnRideRevenue(float value)
    {
        achievementController.updateStat("RIDE_REVENUE", value, Stats.StatMode.ADD);
    }

    /// <summary>
    /// Keeps HIGHEST_GUESTS as a running maximum of the park's current guest count, counts every
    /// arrival in TOTAL_GUESTS, and separately counts arrivals of staff identities; an ID of -1 is
    /// rejected before the staff lookup.
    /// </summary>
    public void OnGuestEnter(Guest guest)
    {
        int currentGuests = achievementController.getIntStat("HIGHEST_GUESTS");
        int parkVisitorsCurrently = GameController.Instance.park.getGuestCount();
        if (currentGuests < parkVisitorsCurrently)
        {
            achievementController.updateStat("HIGHEST_GUESTS", parkVisitorsCurrently, Stats.StatMode.SET);
        }
        
        achievementController.updateStat("TOTAL_GUESTS", 1, Stats.StatMode.ADD);

        if (guest.uniqueID != -1 && ScriptableSingleton<UniquePersonManager>.Instance.isParkitectStaff(guest.uniqueID))
        {
            achievementController.updateStat("PARKITECT_STAFF_VISITS", 1, Stats.StatMode.ADD);
        }
    }

    public void OnMonthChange()
    {
        // Samples the guest count once per month, so AVERAGE_GUESTS averages the headcount at each
        // month change rather than the arrivals.
        int visitorsCurrently = GameController.Instance.park.getGuestCount();
        achievementController.updateAvg("AVERAGE_GUESTS", visitorsCurrently, 300);
    }

    public void OnProductBought(Product product)
    {
        // Balloons are checked first, so a balloon is never counted as food or drink; products
        // that are neither balloons nor consumables add nothing.
        if (product is Balloon)
        {
            achievementController.updateStat("SOLD_BALLOONS", 1, Stats.StatMode.ADD);
        }
        else if (product is ConsumableProduct)
        {
            achievementController.updateStat(isFood((ConsumableProduct)product) ? "SOLD_FOOD" : "SOLD_DRINKS",
                1, Stats.StatMode.ADD);
        }
    }

    /// <summary>
    /// Caches the food check by product name. The first product seen with a name decides the answer
    /// for every later product with that name, so isFood is called only once per name.
    /// </summary>
    private bool isFood(ConsumableProduct consumable)
    {
        if (!foods.ContainsKey(consumable.name))
        {
            foods[consumable.name] = consumable.isFood();
        }
        return foods[consumable.name];
    }

    public void OnToiletVisit(Person person)
    {
        achievementController.updateStat("TOILET_VISITS", 1, Stats.StatMode.ADD);
    }

    public void BuildableObjectBuilt(BuildableObject buildableObject)
    {
        // The checks are independent ifs, so an object matching several of these types is counted
        // under each; other buildable objects add nothing.
        if (buildableObject is Deco)
        {
            achievementController.updateStat("BUILT_DECO", 1, Stats.StatMode.ADD);
        }

        if (buildableObject is FlatRide)
        {
            achievementController.updateStat("BUILT_FLATRIDES", 1, Stats.StatMode.ADD);
        }

        if (buildableObject is Coaster)
        {
            achievementController.updateStat("BUILT_COASTERS", 1, Stats.StatMode.ADD);
        }

        if (buildableObject is Shop)
        {
            achievementController.updateStat("BUILT_SHOPS", 1, Stats.StatMode.ADD);
        }
    }

    public void OnCampaignEnded(AbstractCampaign campaign)
    {
        // Every ended campaign of any type adds to ADVERTISEMENTS_RAN, market research included.
        achievementController.updateStat("ADVERTISEMENTS_RAN", 1, Stats.StatMode.ADD);
    }

    private void OnPersonDied(Person person, DeathReason reason)
    {
        // Only coaster crashes and drownings are counted; deaths for other reasons change no stat.
        if (reason == DeathReason.COASTER_CRASHED)
        {
            achievementController.updateStat("GUESTS_CRASHED", 1, Stats.StatMode.ADD);
        }
        if (reason == DeathReason.DROWNED)
        {
            achievementController.updateStat("GUESTS_DROWNED", 1, Stats.StatMode.ADD);
        }
    }
}
