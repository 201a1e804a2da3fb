/*
 * Holds park-wide economic and rating state: the balance, guest counters, a monthly ledger,
 * smoothed ratings and averages, and a static play clock. onStartPlayingPark hooks up weekly
 * rating recalculation and guest counting and sets up wages. finishMonthlyTransactions closes the
 * latest ledger entry once the calendar month has moved on, then opens a new one. moneyTransaction
 * changes the balance and the current month's entry together under a lock. Serialization stores
 * the clock and, outside scenario context, the ledger as base64 protobuf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Parkitect.UI;
using ProtoBuf;
using UnityEngine;

public class ParkInfo : SerializedRawObject
{
    [Serialized] public float money { get; private set; }
    [System.NonSerialized] [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] public int guestsLeftCount;
    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] public int totalGuests { get; private set; }
    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] public int customersMissedLastMonth { get; private set; }
    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] public int customersMissedCurrentMonth { get; private set; }
    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] public int customersLastMonth { get; private set; }
    [Serialized] [DontSerializeIn(SerializationContext.Context.Scenario)] public int customersCurrentMonth { get; private set; }
    [System.NonSerialized] [Serialized] public float parkEntranceFee = 1.0f;
    [Serialized] public float landTilePrice = 25f;
    [Serialized] private WagesPaymentProcessor wagesPaymentProcessor;

    /// <summary>
    /// Holds at least one entry after construction, and the last entry is the current month. It is
    /// not tagged [Serialized]; serialize and deserialize write and read it by hand as protobuf.
    /// </summary>
    private List<MonthlyTransactions> monthlyTransactions = new List<MonthlyTransactions>();

    [Serialized] private float ratingPriceSatisfaction = 0.5f;
    [Serialized] private float ratingExperiences = 0.5f;
    [Serialized] private float ratingDecoration = 0.5f;
    [Serialized] private float ratingCleanliness = 0.5f;
    [Serialized] private float ratingHappiness = 0.5f;
    [Serialized] private float ratingTiredness = 0.5f;
    [Serialized] private float ratingHunger = 0.5f;
    [Serialized] private float ratingThirst = 0.5f;
    /// <summary>
    /// A value of 1 means no recent crashes; rateRecentCrashes adds up to 0.75 per attraction. The
    /// default of 1 is left out when saving.
    /// </summary>
    [Serialized, DontSerializeIfValue(1)] private float ratingRecentCrashes = 1.0f; // used as divider for overall rating

    /// <summary>
    /// A value of -1 marks "no sample yet": the first sample replaces it, and the public getters
    /// clamp it to 0.
    /// </summary>
    [Serialized] private float averageTimeInPark = -1f;
    [Serialized] private float averageMoneySpent = -1f;
    [Serialized] private float averageRidesVisited = -1f;
    [Serialized] private float averageFoodConsumed = -1f;

    /// <summary>
    /// Also resets the static clock: timeOfLastSave goes to 0 and loadingFinishedTime to now, so
    /// ParkTime starts from 0 for a new park unless deserialize later overwrites timeOfLastSave.
    /// </summary>
    public ParkInfo()
    {
        // a new park has loaded, so set loadingFinishedTime accordingly.
        loadingFinishedTime = ThreadTime.time;

        money = 25000f;
        monthlyTransactions.Add(new MonthlyTransactions(Calendar.getMonth(), Calendar.getYear()));
        timeOfLastSave = 0;
    }

    public float RatingPriceSatisfaction { get { return ratingPriceSatisfaction; } }
    public float RatingExperiences { get { return ratingExperiences; } }
    public float RatingDecoration { get { return ratingDecoration; } }
    public float RatingCleanliness { get { return ratingCleanliness; } }
    public float RatingHappiness { get { return ratingHappiness; } }
    public float RatingTiredness { get { return ratingTiredness; } }
    public float RatingHunger { get { return ratingHunger; } }
    public float RatingThirst { get { return ratingThirst; } }

    public float AverageTimeInPark { get { return Mathf.Max(0,averageTimeInPark); } }
    public float AverageMoneySpent { get { return Mathf.Max(0,averageMoneySpent); } }
    public float AverageRidesVisited { get { return Mathf.Max(0,averageRidesVisited); } }
    public float AverageFoodConsumed { get { return Mathf.Max(0,averageFoodConsumed); } }

    public static int startPlayingParkTime { get; private set; }

    private static int timeOfLastSave = 0;
    private static float loadingFinishedTime = -1;

    /// <summary>
    /// Returns the saved time plus the time elapsed since loading, truncated to int. Example: saved
    /// 100, loaded at 10.0, now 25.7 gives 100 + 15 = 115. In the scenario editor or a build
    /// challenge it stays at timeOfLastSave. The setter changes only timeOfLastSave, not the load
    /// point.
    /// </summary>
    public static int ParkTime
    {
        get
        {
            if (GameController.Instance != null)
            {
                /* if scenario editor is open, or current scenario is a build challenge */
                if (GameController.Instance.isInScenarioEditor ||
                    (GameController.Instance.park != null && GameController.Instance.park.scenario is BuildChallengeScenario))
                {
                    return timeOfLastSave; /* ignore currently running time to stop time */
                }
            }

            return timeOfLastSave + (int)(ThreadTime.time - loadingFinishedTime);
        }
        set { timeOfLastSave = value; }
    }


    /// <summary>
    /// Records the start time, subscribes to weekly and guest-entry events, and raises money and
    /// rating events so listeners get current values. It also creates a wages processor if none was
    /// loaded, then initializes it.
    /// </summary>
    public void onStartPlayingPark()
    {
        startPlayingParkTime = ParkTime;
        EventManager.Instance.OnWeekChanged += OnWeekChangedHandler;
        EventManager.Instance.OnGuestEnteredPark += onGuestEntered;

        EventManager.Instance.RaiseOnMoneyChanged(money);
        EventManager.Instance.RaiseOnParkRatingChanged();

        if (wagesPaymentProcessor == null)
        {
            wagesPaymentProcessor = new WagesPaymentProcessor();
        }

        wagesPaymentProcessor.initialize();
    }

    /// <summary>
    /// Does nothing while the last entry still matches the calendar month, so it can be called
    /// repeatedly. Otherwise it stores the closing balance, profit events, ratings and guest count
    /// in the old entry, opens a new one, and moves the current-month customer counters into the
    /// last-month counters.
    /// </summary>
    public void finishMonthlyTransactions()
    {
        var historyCurMonth = monthlyTransactions[monthlyTransactions.Count - 1];
        if (historyCurMonth.month == Calendar.getMonth() && historyCurMonth.year == Calendar.getYear())
        {
            return;
        }

        historyCurMonth.endOfMonthBalance = money;
        EventManager.Instance.RaiseOnProfitChanged(historyCurMonth.getProfit());
        EventManager.Instance.RaiseOnOperatingProfitChanged(historyCurMonth.getOperatingProfit());
        historyCurMonth.endOfMonthRatingPriceSatisfaction = RatingPriceSatisfaction;
        historyCurMonth.endOfMonthRatingExperiences = RatingExperiences;
        historyCurMonth.endOfMonthRatingDecoration = RatingDecoration;
        historyCurMonth.endOfMonthRatingCleanliness = RatingCleanliness;
        historyCurMonth.endOfMonthRatingHappiness = RatingHappiness;
        historyCurMonth.endOfMonthRatingTiredness = RatingTiredness;
        historyCurMonth.endOfMonthRatingHunger = RatingHunger;
        historyCurMonth.endOfMonthRatingThirst = RatingThirst;
        historyCurMonth.endOfMonthRatingOverall = getOverallRating();
        historyCurMonth.endOfMonthParkPopulation = GameController.Instance.park.getGuestCount();

        monthlyTransactions.Add(new MonthlyTransactions(Calendar.getMonth(), Calendar.getYear()));

        customersMissedLastMonth = customersMissedCurrentMonth;
        customersMissedCurrentMonth = 0;

        customersLastMonth = customersCurrentMonth;
        customersCurrentMonth = 0;

        EventManager.Instance.RaiseOnMonthlyTransactionsFinished();
    }

    void OnWeekChangedHandler(int newWeek)
    {
        triggerRecalculateCurrentRatings();
    }

    /// <summary>
    /// Allowed when the amount is zero, the balance stays non-negative, money is disabled, or the
    /// scenario editor is open. Example: with 100 in hand, 150 is refused unless one of the last
    /// two holds.
    /// </summary>
    public bool mayDoPurchase(float value)
    {
        return value == 0 || money - value >= 0f || !GameController.Instance.park.settings.moneyEnabled || GameController.Instance.isInScenarioEditor;
    }

    public void moneyTransaction(float value, MonthlyTransactions.Transaction transactionType)
    {
        // In the editor, neither the balance nor the ledger changes.
        if (GameController.Instance.isInScenarioEditor)
        {
            //basically means that there is only made a transaction for preview purposes anyway
            return;
        }

        // The lock keeps the balance update and the ledger entry together; both events are raised
        // while the lock is held.
        lock (monthlyTransactions)
        {
            var curMonth = monthlyTransactions[monthlyTransactions.Count - 1];
            money += value;
            curMonth.addTransaction(transactionType, value);

            EventManager.Instance.RaiseOnTransaction(value, transactionType);
            EventManager.Instance.RaiseOnMoneyChanged(money);
        }
    }

    public List<MonthlyTransactions> getMonthlyTransactions()
    {
        return monthlyTransactions;
    }

    /// <summary>
    /// Exponential moving average with weight 0.05. Example: average 0.5 and new value 1.0 give
    /// 0.525. A NaN input is logged, but the method does not return before blending.
    /// </summary>
    private void addToAverage(ref float average, float newValue)
    {
        if (float.IsNaN(newValue))
        {
            Debug.LogError("Trying to add a NaN value to an average!");
        }

        average = average*0.95f + newValue*0.05f;
    }

    /// <summary>
    /// The first sample is taken as-is because -1 marks an empty average; the other three add
    /// methods follow the same pattern.
    /// </summary>
    public void addTimeInParkToAverage(float timeInPark)
    {
        if (averageTimeInPark < 0f)
        {
            averageTimeInPark = timeInPark;
        }
        else
        {
            addToAverage(ref averageTimeInPark, timeInPark);
        }
    }

    public void addMoneySpentToAverage(float moneySpent)
    {
        if (averageMoneySpent < 0f)
        {
            averageMoneySpent = moneySpent;
        }
        else
        {
            addToAverage(ref averageMoneySpent, moneySpent);
        }
    }

    public void addRidesVisitedToAverage(float ridesVisited)
    {
        if (averageRidesVisited < 0f)
        {
            averageRidesVisited = ridesVisited;
        }
        else
        {
            addToAverage(ref averageRidesVisited, ridesVisited);
        }
    }

    public void addFoodConsumedToAverage(float foodConsumed)
    {
        if (averageFoodConsumed < 0f)
        {
            averageFoodConsumed = foodConsumed;
        }
        else
        {
            addToAverage(ref averageFoodConsumed, foodConsumed);
        }
    }

    public void onGuestEntered(Guest guest)
    {
        // Counts both the all-time total and this month's customers; the latter is reset by
        // finishMonthlyTransactions.
        totalGuests++;
        customersCurrentMonth++;
    }

    public void addMissedCustomer()
    {
        customersMissedCurrentMonth++;
    }

    /// <summary>
    /// Called each week through OnWeekChangedHandler.
    /// </summary>
    private void triggerRecalculateCurrentRatings()
    {
        rateGuestNeeds();
        rateRecentCrashes();
        EventManager.Instance.RaiseOnParkRatingChanged();
    }

    /// <summary>
    /// Resets the eight blended ratings to 0.5; ratingRecentCrashes and the averages are left
    /// unchanged.
    /// </summary>
    public void resetRatings()
    {
        ratingHappiness = 0.5f;
        ratingTiredness = 0.5f;
        ratingHunger = 0.5f;
        ratingThirst = 0.5f;

        ratingCleanliness = 0.5f;
        ratingDecoration = 0.5f;
        ratingExperiences = 0.5f;
        ratingPriceSatisfaction = 0.5f;
    }

    /// <summary>
    /// Below 50 guests, six ratings are held at 0.5. Price satisfaction and experiences are
    /// untouched here. Otherwise, a guest above a need threshold counts as 1, or else as 0.65 × the
    /// value, and the rating is InverseLerp over 1 minus the mean. Example: 100 guests with hunger
    /// sum 40 give 1 - 0.4 = 0.6, and InverseLerp(0.2, 0.8, 0.6) ≈ 0.667.
    /// </summary>
    private void rateGuestNeeds()
    {
        var guestcount = GameController.Instance.park.getGuests().Count;
        if (guestcount < 50)
        {
            ratingHappiness = 0.5f;
            ratingTiredness = 0.5f;
            ratingHunger = 0.5f;
            ratingThirst = 0.5f;
            ratingCleanliness = 0.5f;
            ratingDecoration = 0.5f;

            return;
        }

        float happiness = 0;
        float tiredness = 0;
        float hunger = 0;
        float thirst = 0;
        float cleanliness = 0;
        float decoration = 0;

        foreach (Guest g in GameController.Instance.park.getGuests())
        {
            happiness += g.Happiness;
            if (g.Tiredness > Person.tirednessThresholdIsTired) tiredness += 1;
            else tiredness += g.Tiredness*0.65f;
            if (g.Hunger > Person.hungerThresholdIsHungry) hunger += 1;
            else hunger += g.Hunger*0.65f;
            if (g.Thirst > Person.thirstThresholdIsThirsty) thirst += 1;
            else thirst += g.Thirst*0.65f;
            cleanliness += g.getCleanlinessRating();
            decoration += g.getDecorationRating();
        }

        // Mathf.InverseLerp clamps to 0–1. For example, a mean happiness of 0.55 maps to 0.5.
        // Cleanliness and decoration below are plain means.
        ratingHappiness = Mathf.InverseLerp(0.3f, 0.8f, happiness/guestcount);
        ratingTiredness = Mathf.InverseLerp(0.25f, 0.8f, 1f - tiredness/guestcount);
        ratingHunger = Mathf.InverseLerp(0.2f, 0.8f, 1f - hunger/guestcount);
        ratingThirst = Mathf.InverseLerp(0.2f, 0.8f, 1f - thirst/guestcount);
        ratingCleanliness = cleanliness/guestcount;
        ratingDecoration = decoration/guestcount;
    }

    private void rateRecentCrashes()
    {
        ratingRecentCrashes = 1.0f;

        foreach (Attraction attraction in GameController.Instance.park.getAttractions())
        {
            // Lerp clamps its t, so a crash just now adds 0.75, one 900 time units ago adds 0.375,
            // and one 1800 or more ago adds 0. Example: one recent crash at 900 gives a divider of
            // 1.375.
            ratingRecentCrashes += Mathf.Lerp(0.75f, 0, (ParkTime - attraction.lastCrashTime)/1800f);
        }
    }

    /// <summary>
    /// These four blend one guest's rating into the park value through addToAverage, with weight
    /// 0.05.
    /// </summary>
    public void ratePriceSatisfaction(float rating)
    {
        addToAverage(ref ratingPriceSatisfaction, rating);
    }

    public void rateExperiences(float rating)
    {
        addToAverage(ref ratingExperiences, rating);
    }

    public void rateDecoration(float rating)
    {
        addToAverage(ref ratingDecoration, rating);
    }

    public void rateCleanliness(float rating)
    {
        addToAverage(ref ratingCleanliness, rating);
    }

    public float getOverallRating()
    {
        // The weighted mean of the eight ratings divided by the crash divider. Example: a mean of
        // 0.8 with divider 1.375 gives about 0.58.
        return calculateOverallRating(ratingPriceSatisfaction, ratingExperiences, ratingDecoration, ratingCleanliness, ratingHappiness, ratingTiredness, ratingHunger, ratingThirst) / ratingRecentCrashes;
    }

    /// <summary>
    /// Static, so callers can rate any set of values. It returns the weighted sum divided by the
    /// sum of the weights.
    /// </summary>
    public static float calculateOverallRating(float ratingPriceSatisfaction, float ratingExperiences, float ratingDecoration, float ratingCleanliness, float ratingHappiness, float ratingTiredness, float ratingHunger, float ratingThirst)
    {
        return (ratingPriceSatisfaction*Global.PARK_RATING_WEIGHT_PRICESATISFACTION +
                ratingExperiences*Global.PARK_RATING_WEIGHT_EXPERIENCES +
                ratingDecoration*Global.PARK_RATING_WEIGHT_DECORATION +
                ratingCleanliness*Global.PARK_RATING_WEIGHT_CLEANLINESS +
                ratingHappiness*Global.PARK_RATING_WEIGHT_HAPPINESS +
                ratingTiredness*Global.PARK_RATING_WEIGHT_TIREDNESS +
                ratingHunger*Global.PARK_RATING_WEIGHT_HUNGER +
                ratingThirst*Global.PARK_RATING_WEIGHT_THIRST)/
               (Global.PARK_RATING_WEIGHT_PRICESATISFACTION + Global.PARK_RATING_WEIGHT_EXPERIENCES + Global.PARK_RATING_WEIGHT_DECORATION + Global.PARK_RATING_WEIGHT_CLEANLINESS +
                Global.PARK_RATING_WEIGHT_HAPPINESS + Global.PARK_RATING_WEIGHT_TIREDNESS + Global.PARK_RATING_WEIGHT_HUNGER + Global.PARK_RATING_WEIGHT_THIRST);
    }

    /// <summary>
    /// Keeps at most the four newest ratings; the oldest is dropped once a fifth arrives.
    /// </summary>
    private List<Rating> recentParkRatings = new List<Rating>();

    /// <summary>
    /// Only the name, price and experience ratings are stored in the Rating; the cleanliness and
    /// decoration arguments are not used.
    /// </summary>
    public void addParkRatingThought(Person ratingPerson, float cleanlinessRating, float pricesRating, float experiencesRating, float decorationRating)
    {
        var rating = new Rating();
        rating.ratingPersonName = ratingPerson.getName();
        rating.pricesRating = pricesRating;
        rating.experiencesRating = experiencesRating;
        recentParkRatings.Add(rating);

        if (recentParkRatings.Count > 4)
        {
            recentParkRatings.RemoveAt(0);
        }

        EventManager.Instance.RaiseOnNewParkRating(rating);
    }

    public List<Rating> getRecentParkRatings()
    {
        return recentParkRatings;
    }

    /// <summary>
    /// Sets the balance directly, without a ledger entry and without the editor check done by
    /// moneyTransaction.
    /// </summary>
    public void setMoney(float money)
    {
        this.money = money;

        EventManager.Instance.RaiseOnMoneyChanged(money);
    }

    public override string getReferenceName()
    {
        return "ParkInfo";
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        // Saves the live ParkTime, so on load it becomes timeOfLastSave, and the clock continues
        // from it.
        values.Add("time", ParkTime);

        if (!context.isContext(SerializationContext.Context.Scenario))
        {
            string transactions;

            using (MemoryStream stream = new MemoryStream())
            {
                // The ledger is written as protobuf bytes and then encoded as base64, so it fits
                // in the values dictionary as a string.
                ProtoBuf.Serializer.Serialize(stream, monthlyTransactions);
                stream.Flush();//optional
                stream.Position = 0;//optional

                transactions = Convert.ToBase64String(stream.ToArray());
            }

            values.Add("transactions", transactions);
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Unboxed as long and then narrowed to int, so the stored value must be a boxed long.
        timeOfLastSave = (int) (long) values["time"];
        
        // When this is skipped, the single ledger entry created by the constructor remains.
        if (!context.isContext(SerializationContext.Context.Scenario) && values.ContainsKey("transactions"))
        {
            byte[] bytes = Convert.FromBase64String((string)values["transactions"]);
            
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                monthlyTransactions = ProtoBuf.Serializer.Deserialize<List<MonthlyTransactions>>(stream);
            }
        }
    }
}

/// <summary>
/// One guest's park rating, kept in recentParkRatings and passed to OnNewParkRating listeners.
/// </summary>
public class Rating
{
    public string ratingPersonName;
    public float pricesRating;
    public float experiencesRating;
}
