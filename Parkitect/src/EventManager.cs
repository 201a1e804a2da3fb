/*
 * Relays the park's game events from the code that changes something to any code that listens.
 * Each event has its own delegate type, a public event that listeners add handlers to, and a Raise
 * method that invokes those handlers. Raising runs every subscribed handler at once, on the
 * calling thread, in the order they were added. The only state is the subscriber lists and the
 * single instance. The static Instance getter creates the manager on first use, and creates a new
 * one after the old one is destroyed, so handlers added to the old one are lost.
 */
using UnityEngine;

// The game's events: objects raise them through RaiseOn..., listeners subscribe with EventManager.Instance.On... += handler.
// The manager lives in the loaded scene, so the subscriptions of a scene end with it.
public class EventManager : MonoBehaviour
{
    /// <summary>
    /// This is a field rather than an event, so any code can read it or assign a new object to it.
    /// Listeners attached to a replaced object stay with that object.
    /// </summary>
    public MainThreadEvent OnLocaleChanged = new MainThreadEvent();

    /// <summary>
    /// Each event has a delegate type of its own, so a handler's parameters must match it exactly.
    /// Two delegates with the same parameters, such as the guest added and removed handlers, are
    /// still different types.
    /// </summary>
    public delegate void OnStartPlayingParkHandler();

    /// <summary>
    /// The event keyword means code outside this class can only add or remove handlers with += and
    /// -=. Invoking the event goes through RaiseOnStartPlayingPark. GameController raises it as the
    /// last step of starting a park, after isLoadingGame has turned false.
    /// </summary>
    public event OnStartPlayingParkHandler OnStartPlayingPark;

    public void RaiseOnStartPlayingPark()
    {
        // The ?. reads the delegate once and skips the call when nothing is subscribed, so raising
        // with no listeners does nothing. If a handler throws, the handlers after it don't run and
        // the exception reaches the caller of the Raise method. The same holds for every Raise
        // method here.
        OnStartPlayingPark?.Invoke();
    }

    public delegate void OnMonthChangedHandler();

    public event OnMonthChangedHandler OnMonthChanged;

    public void RaiseOnMonthChanged()
    {
        OnMonthChanged?.Invoke();
    }

    public delegate void OnWeekChangedHandler(int newWeek);

    public event OnWeekChangedHandler OnWeekChanged;

    public void RaiseOnWeekChanged(int newWeek)
    {
        OnWeekChanged?.Invoke(newWeek);
    }

    public delegate void OnMoneyChangedHandler(float newMoney);

    public event OnMoneyChangedHandler OnMoneyChanged;

    public void RaiseOnMoneyChanged(float newMoney)
    {
        OnMoneyChanged?.Invoke(newMoney);
    }

    public delegate void OnMoneyWithdrawnHandler(float amount);

    public event OnMoneyWithdrawnHandler OnMoneyWithdrawn;

    public void RaiseOnMoneyWithdrawn(float amount)
    {
        OnMoneyWithdrawn?.Invoke(amount);
    }

    /// <summary>
    /// The transaction type is an enum nested in MonthlyTransactions and is passed beside the
    /// amount, so a listener can sort amounts by that value.
    /// </summary>
    public delegate void OnTransactionHandler(float value, MonthlyTransactions.Transaction transactionType);

    public event OnTransactionHandler OnTransaction;

    public void RaiseOnTransaction(float value, MonthlyTransactions.Transaction transactionType)
    {
        OnTransaction?.Invoke(value, transactionType);
    }

    public delegate void OnProfitChangedHandler(float profit);

    public event OnProfitChangedHandler OnProfitChanged;

    public void RaiseOnProfitChanged(float profit)
    {
        OnProfitChanged?.Invoke(profit);
    }

    public delegate void OnOperatingProfitChangedHandler(float operatingProfit);

    public event OnOperatingProfitChangedHandler OnOperatingProfitChanged;

    public void RaiseOnOperatingProfitChanged(float operatingProfit)
    {
        OnOperatingProfitChanged?.Invoke(operatingProfit);
    }

    public delegate void OnMonthlyTransactionsFinishedHandler();

    public event OnMonthlyTransactionsFinishedHandler OnMonthlyTransactionsFinished;

    public void RaiseOnMonthlyTransactionsFinished()
    {
        OnMonthlyTransactionsFinished?.Invoke();
    }

    public delegate void OnParkRatingChangedHandler();

    public event OnParkRatingChangedHandler OnParkRatingChanged;

    public void RaiseOnParkRatingChanged()
    {
        OnParkRatingChanged?.Invoke();
    }

    /// <summary>
    /// OnParkRatingChanged above carries no data, so its handlers must read the rating back
    /// themselves. This event hands the Rating object straight to its handlers.
    /// </summary>
    public delegate void OnNewParkRatingHandler(Rating rating);

    public event OnNewParkRatingHandler OnNewParkRating;

    public void RaiseOnNewParkRating(Rating rating)
    {
        OnNewParkRating?.Invoke(rating);
    }

    public delegate void OnGuestAddedHandler(Guest guest);

    public event OnGuestAddedHandler OnGuestAdded;

    public void RaiseOnGuestAdded(Guest guest)
    {
        OnGuestAdded?.Invoke(guest);
    }

    public delegate void OnGuestRemovedHandler(Guest guest);

    public event OnGuestRemovedHandler OnGuestRemoved;

    public void RaiseOnGuestRemoved(Guest guest)
    {
        OnGuestRemoved?.Invoke(guest);
    }

    /// <summary>
    /// Guests have two pairs of events: added and removed, and entered and left park. Each Raise
    /// method only forwards its guest, so the order in which listeners see these events depends on
    /// the raising code alone.
    /// </summary>
    public delegate void OnGuestEnteredParkHandler(Guest guest);

    public event OnGuestEnteredParkHandler OnGuestEnteredPark;

    public void RaiseOnGuestEnteredPark(Guest guest)
    {
        OnGuestEnteredPark?.Invoke(guest);
    }

    public delegate void OnGuestLeftParkHandler(Guest guest);

    public event OnGuestLeftParkHandler OnGuestLeftPark;

    public void RaiseOnGuestLeftPark(Guest guest)
    {
        OnGuestLeftPark?.Invoke(guest);
    }

    /// <summary>
    /// The new count arrives as a value, so a handler needn't query the park for it.
    /// </summary>
    public delegate void OnGuestCountChangedHandler(int newGuestCount);

    public event OnGuestCountChangedHandler OnGuestCountChanged;

    public void RaiseOnGuestCountChanged(int newGuestCount)
    {
        OnGuestCountChanged?.Invoke(newGuestCount);
    }

    /// <summary>
    /// Handlers get both the guest and the attraction, so one handler can serve every attraction
    /// without subscribing to each ride.
    /// </summary>
    public delegate void OnGuestEnteredAttractionHandler(Guest guest, Attraction attraction);

    public event OnGuestEnteredAttractionHandler OnGuestEnteredAttraction;

    public void RaiseOnGuestEnteredAttraction(Guest guest, Attraction attraction)
    {
        OnGuestEnteredAttraction?.Invoke(guest, attraction);
    }

    public delegate void OnGuestLeftAttractionHandler(Guest guest, Attraction attraction);

    public event OnGuestLeftAttractionHandler OnGuestLeftAttraction;

    public void RaiseOnGuestLeftAttraction(Guest guest, Attraction attraction)
    {
        OnGuestLeftAttraction?.Invoke(guest, attraction);
    }

    public delegate void OnGuestEntertainedHandler(Guest guest);

    public event OnGuestEntertainedHandler OnGuestEntertained;

    public void RaiseOnGuestEntertained(Guest guest)
    {
        OnGuestEntertained?.Invoke(guest);
    }

    /// <summary>
    /// The bool tells handlers whether the ban was manual. OnShopCleaned passes the same kind of
    /// flag.
    /// </summary>
    public delegate void OnVandalBannedHandler(Guest guest, bool manually);

    public event OnVandalBannedHandler OnVandalBanned;

    public void RaiseOnVandalBanned(Guest guest, bool manually)
    {
        OnVandalBanned?.Invoke(guest, manually);
    }

    public delegate void OnNewThoughtHandler(Person person);

    public event OnNewThoughtHandler OnNewThought;

    public void RaiseOnNewThought(Person person)
    {
        OnNewThought?.Invoke(person);
    }

    /// <summary>
    /// The DeathReason value the raiser chose is forwarded unchanged; this class neither checks nor
    /// maps it.
    /// </summary>
    public delegate void OnPersonDiedHandler(Person person, DeathReason reason);

    public event OnPersonDiedHandler OnPersonDied;

    public void RaiseOnPersonDied(Person person, DeathReason reason)
    {
        OnPersonDied?.Invoke(person, reason);
    }

    public delegate void OnFirstAidRoomUsedHandler(Person person);

    public event OnFirstAidRoomUsedHandler OnFirstAidRoomUsed;

    public void RaiseOnFirstAidRoomUsed(Person person)
    {
        OnFirstAidRoomUsed?.Invoke(person);
    }

    public delegate void OnToiletUsedHandler(Person person);

    public event OnToiletUsedHandler OnToiletUsed;

    public void RaiseOnToiletUsed(Person person)
    {
        OnToiletUsed?.Invoke(person);
    }

    public delegate void OnToiletCleanedHandler(Toilet toilet);

    public event OnToiletCleanedHandler OnToiletCleaned;

    public void RaiseOnToiletCleaned(Toilet toilet)
    {
        OnToiletCleaned?.Invoke(toilet);
    }

    public delegate void OnTrashCleanedHandler(Trash trash);

    public event OnTrashCleanedHandler OnTrashCleaned;

    public void RaiseOnTrashCleaned(Trash trash)
    {
        OnTrashCleaned?.Invoke(trash);
    }

    public delegate void OnBinEmptiedHandler(TrashBin bin);

    public event OnBinEmptiedHandler OnBinEmptied;

    public void RaiseOnBinEmptied(TrashBin bin)
    {
        OnBinEmptied?.Invoke(bin);
    }

    public delegate void OnEmployeeAddedHandler(Employee employee);

    public event OnEmployeeAddedHandler OnEmployeeAdded;

    public void RaiseOnEmployeeAdded(Employee employee)
    {
        OnEmployeeAdded?.Invoke(employee);
    }

    public delegate void OnEmployeeRemovedHandler(Employee employee);

    public event OnEmployeeRemovedHandler OnEmployeeRemoved;

    public void RaiseOnEmployeeRemoved(Employee employee)
    {
        OnEmployeeRemoved?.Invoke(employee);
    }

    public delegate void OnEmployeeHiredHandler(Employee employee);

    public event OnEmployeeHiredHandler OnEmployeeHired;

    public void RaiseOnEmployeeHired(Employee employee)
    {
        OnEmployeeHired?.Invoke(employee);
    }

    public delegate void OnEmployeeAssignedToZoneHandler(Employee employee, Zone zone);

    public event OnEmployeeAssignedToZoneHandler OnEmployeeAssignedToZone;

    public void RaiseOnEmployeeAssignedToZone(Employee employee, Zone zone)
    {
        OnEmployeeAssignedToZone?.Invoke(employee, zone);
    }

    public delegate void OnEmployeeTrainingStateChangedHandler(Employee employee);

    public event OnEmployeeTrainingStateChangedHandler OnEmployeeTrainingStateChanged;

    public void RaiseOnEmployeeTrainingStateChanged(Employee employee)
    {
        OnEmployeeTrainingStateChanged?.Invoke(employee);
    }

    public delegate void OnAttractionAddedHandler(Attraction attraction);

    public event OnAttractionAddedHandler OnAttractionAdded;

    public void RaiseOnAttractionAdded(Attraction attraction)
    {
        OnAttractionAdded?.Invoke(attraction);
    }

    public delegate void OnAttractionRemovedHandler(Attraction attraction);

    public event OnAttractionRemovedHandler OnAttractionRemoved;

    public void RaiseOnAttractionRemoved(Attraction attraction)
    {
        OnAttractionRemoved?.Invoke(attraction);
    }

    public delegate void OnAttractionRepairedHandler(Attraction attraction);

    public event OnAttractionRepairedHandler OnAttractionRepaired;

    public void RaiseOnAttractionRepaired(Attraction attraction)
    {
        OnAttractionRepaired?.Invoke(attraction);
    }

    public delegate void OnShopAddedHandler(Shop shop);

    public event OnShopAddedHandler OnShopAdded;

    public void RaiseOnShopAdded(Shop shop)
    {
        OnShopAdded?.Invoke(shop);
    }

    public delegate void OnShopRemovedHandler(Shop shop);

    public event OnShopRemovedHandler OnShopRemoved;

    public void RaiseOnShopRemoved(Shop shop)
    {
        OnShopRemoved?.Invoke(shop);
    }

    public delegate void OnShopCleanedHandler(Shop shop, bool manually);

    public event OnShopCleanedHandler OnShopCleaned;

    public void RaiseOnShopCleaned(Shop shop, bool manually)
    {
        OnShopCleaned?.Invoke(shop, manually);
    }

    public delegate void OnUtilityBuildingAddedHandler(UtilityBuilding utilityBuilding);

    public event OnUtilityBuildingAddedHandler OnUtilityBuildingAdded;

    public void RaiseOnUtilityBuildingAdded(UtilityBuilding utilityBuilding)
    {
        OnUtilityBuildingAdded?.Invoke(utilityBuilding);
    }

    public delegate void OnBuildableObjectBuiltHandler(BuildableObject buildableObject);

    public event OnBuildableObjectBuiltHandler OnBuildableObjectBuilt;

    public void RaiseOnBuildableObjectBuilt(BuildableObject buildableObject)
    {
        OnBuildableObjectBuilt?.Invoke(buildableObject);
    }

    public delegate void OnProductBoughtHandler(Product product);

    public event OnProductBoughtHandler OnProductBought;

    public void RaiseOnProductBought(Product product)
    {
        OnProductBought?.Invoke(product);
    }

    public delegate void OnCrateDeliveredHandler(ResourceDelivery delivery);

    public event OnCrateDeliveredHandler OnCrateDelivered;

    public void RaiseOnCrateDelivered(ResourceDelivery delivery)
    {
        OnCrateDelivered?.Invoke(delivery);
    }

    public delegate void OnBalloonPoppedHandler(Balloon balloon);

    public event OnBalloonPoppedHandler OnBalloonPopped;

    public void RaiseOnBalloonPopped(Balloon balloon)
    {
        OnBalloonPopped?.Invoke(balloon);
    }

    public delegate void OnBalloonKnockedAwayHandler(Balloon balloon, Person person);

    public event OnBalloonKnockedAwayHandler OnBalloonKnockedAway;

    public void RaiseOnBalloonKnockedAway(Balloon balloon, Person person)
    {
        OnBalloonKnockedAway?.Invoke(balloon, person);
    }

    public delegate void OnCampaignEndedHandler(AbstractCampaign campaign);

    public event OnCampaignEndedHandler OnCampaignEnded;

    public void RaiseOnCampaignEnded(AbstractCampaign campaign)
    {
        OnCampaignEnded?.Invoke(campaign);
    }

    public delegate void OnLoanPaidBackHandler(LoanPlan loanPlan);

    public event OnLoanPaidBackHandler OnLoanPaidBack;

    public void RaiseOnLoanPaidBack(LoanPlan loanPlan)
    {
        OnLoanPaidBack?.Invoke(loanPlan);
    }

    /// <summary>
    /// Research unlocks are identified by a reference name string rather than an object, so
    /// handlers compare names. A null or empty string is forwarded as given.
    /// </summary>
    public delegate void OnResearchUnlockHandler(string referenceName);

    public event OnResearchUnlockHandler OnResearchUnlock;

    public void RaiseOnResearchUnlock(string referenceName)
    {
        OnResearchUnlock?.Invoke(referenceName);
    }

    public delegate void OnWeatherChangedHandler();

    public event OnWeatherChangedHandler OnWeatherChanged;

    public void RaiseOnWeatherChanged()
    {
        OnWeatherChanged?.Invoke();
    }

    /// <summary>
    /// Only the new state is passed. OnWeatherChanged and OnTemperatureChanged carry nothing, so
    /// their handlers read the current values themselves.
    /// </summary>
    public delegate void OnRainingChangedHandler(bool isRaining);

    public event OnRainingChangedHandler OnRainingChanged;

    public void RaiseOnRainingChanged(bool isRaining)
    {
        OnRainingChanged?.Invoke(isRaining);
    }

    public delegate void OnNightModeChangedHandler(bool isNight);

    public event OnNightModeChangedHandler OnNightModeChanged;

    public void RaiseOnNightModeChanged(bool isNight)
    {
        OnNightModeChanged?.Invoke(isNight);
    }

    public delegate void OnTemperatureChangedHandler();

    public event OnTemperatureChangedHandler OnTemperatureChanged;

    public void RaiseOnTemperatureChanged()
    {
        OnTemperatureChanged?.Invoke();
    }

    /// <summary>
    /// GameController.setGameSpeed raises this only when Time.timeScale actually changes. It passes
    /// the old and the new scale, for example 1 then 0 when the game is paused.
    /// </summary>
    public delegate void OnTimeSpeedChangedHandler(float oldSpeed, float newSpeed);

    public event OnTimeSpeedChangedHandler OnTimeSpeedChanged;

    public void RaiseOnTimeSpeedChanged(float oldSpeed, float newSpeed)
    {
        OnTimeSpeedChanged?.Invoke(oldSpeed, newSpeed);
    }

    /// <summary>
    /// GameController.saveGame raises this before it sets isSavingGame. It doesn't raise it at all
    /// while a save, load or quit is already under way.
    /// </summary>
    public delegate void OnGameSavingStartedHandler();

    public event OnGameSavingStartedHandler OnGameSavingStarted;

    public void RaiseOnGameSavingStarted()
    {
        OnGameSavingStarted?.Invoke();
    }

    /// <summary>
    /// This is raised after saveGame's finally block has cleared isSavingGame. That happens both
    /// when the file was written and when the save threw and was logged, so this event alone
    /// doesn't tell success.
    /// </summary>
    public delegate void OnGameSavedHandler();

    public event OnGameSavedHandler OnGameSaved;

    public void RaiseOnGameSaved()
    {
        OnGameSaved?.Invoke();
    }

    /// <summary>
    /// Set only by the Instance getter below.
    /// </summary>
    private static EventManager __instance;

    /// <summary>
    /// Raisers and listeners reach the manager through this property, so they share the one object
    /// it returns at that moment.
    /// </summary>
    public static EventManager Instance
    {
        get
        {
            // Unity's overloaded == reports a destroyed component as null. So after the scene
            // holding the manager unloads, the next access builds a new manager with no
            // subscribers.
            if (__instance == null)
            {
                GameObject obj = new GameObject("EventManager");
                // The new GameObject goes into the currently active scene without
                // DontDestroyOnLoad, so it is destroyed along with that scene.
                __instance = obj.AddComponent<EventManager>();
            }

            return __instance;
        }
    }
}
