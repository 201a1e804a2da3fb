/// <summary>
/// Central registry of achievement API names and of the single static tracker object for each
/// achievement. Simple achievements get a name and a threshold. Progressable ones get a separate
/// stat name (the _PROGRESS constant), the achievement name, the stat values at which a progress
/// notice is shown, and the value that unlocks the achievement. Because the instances are static
/// readonly, each tracker and any state it keeps is shared by the whole process rather than held
/// per park.
/// </summary>
class Achievements
{
    /// <summary>
    /// The constants in this first group are repeated as string literals in the constructors below,
    /// so a rename must change both.
    /// </summary>
    public const string GUEST_IN_PARK_FOR_X_TIME = "GUEST_IN_PARK_FOR_X_TIME";
    public const string COASTER_X_INTENSITY = "COASTER_X_INTENSITY";
    public const string PROFIT_FOR_X_MONTHS = "PROFIT_FOR_X_MONTHS";
    public const string EARN_X_IN_YEAR_TIER_1 = "EARN_X_IN_YEAR_TIER_1";
    public const string EARN_X_IN_YEAR_TIER_2 = "EARN_X_IN_YEAR_TIER_2";
    public const string EARN_X_IN_YEAR_TIER_3 = "EARN_X_IN_YEAR_TIER_3";
    public const string PAYBACK_X_LOANS = "PAYBACK_X_LOANS";
    public const string HAVE_X_MONEY = "HAVE_X_MONEY";
    public const string MR_BONES = "MR_BONES";
    public const string RUN_X_CAMPAIGNS = "RUN_X_CAMPAIGNS";
    public const string RUN_X_MARKET_RESEARCHES = "RUN_X_MARKET_RESEARCHES";
    public const string TEAM_VISITED = "TEAM_VISITED";
    public const string COASTER_X_EXCITEMENT = "COASTER_X_EXCITEMENT";
    public const string BUILD_EVERY_RIDE = "BUILD_EVERY_RIDE";
    public const string GET_X_GUESTS_TIER_1 = "GET_X_GUESTS_TIER_1";
    public const string GET_X_GUESTS_TIER_2 = "GET_X_GUESTS_TIER_2";
    public const string GET_X_GUESTS_TIER_3 = "GET_X_GUESTS_TIER_3";
    public const string GET_X_GUESTS_TOTAL = "GET_X_GUESTS_TOTAL";
    public const string BAN_X_VANDALS = "BAN_X_VANDALS";
    public const string CLEAN_X_SHOPS = "CLEAN_X_SHOPS";
    public const string X_PARK_RATING = "X_PARK_RATING";
    public const string POP_X_BALLOONS_TIER_1 = "POP_X_BALLOONS_TIER_1";
    public const string POP_X_BALLOONS_TIER_2 = "POP_X_BALLOONS_TIER_2";
    public const string POP_BALLOON_DRINK = "POP_BALLOON_DRINK";
    public const string HAPPINESS_OVERLAY = "HAPPINESS_OVERLAY";

    /// <summary>
    /// Threshold is 60 * 60 * 10 = 36000.
    /// </summary>
    public static readonly GuestInParkForXTimeAchievement guestInParkForXTimeAchievement =
        new GuestInParkForXTimeAchievement("GUEST_IN_PARK_FOR_X_TIME", 60 * 60 * 10);

    /// <summary>
    /// Two thresholds are passed: 0.75 and 500.
    /// </summary>
    public static readonly CoasterWithXIntensityWithXVisitorsAchivement coasterWithXIntensity =
        new CoasterWithXIntensityWithXVisitorsAchivement("COASTER_X_INTENSITY", 0.75f, 500);

    public static readonly ProfitForXMonthsAchievement profitForXMonths =
        new ProfitForXMonthsAchievement("PROFIT_FOR_X_MONTHS", 6);

    /// <summary>
    /// Three tiers share one class and differ only in amount: 10000, 25000 and 50000.
    /// </summary>
    public static readonly EarnXInYearAchievement earnXInYearTier1 =
        new EarnXInYearAchievement("EARN_X_IN_YEAR_TIER_1", 10000f);

    public static readonly EarnXInYearAchievement earnXInYearTier2 =
        new EarnXInYearAchievement("EARN_X_IN_YEAR_TIER_2", 25000f);

    public static readonly EarnXInYearAchievement earnXInYearTier3 =
        new EarnXInYearAchievement("EARN_X_IN_YEAR_TIER_3", 50000f);

    /// <summary>
    /// Count thresholds: 10 loans here, then 10 campaigns and 5 market researches below.
    /// </summary>
    public static readonly PaybackXLoansAchievement paybackXLoansAchievement =
        new PaybackXLoansAchievement("PAYBACK_X_LOANS", 10);

    /// <summary>
    /// Money threshold of 100000, given as a float like the yearly earnings tiers.
    /// </summary>
    public static readonly HaveXMoneyAchievement haveXMoney =
        new HaveXMoneyAchievement("HAVE_X_MONEY", 100000f);

    /// <summary>
    /// Each progressable achievement has a stat constant ending in _PROGRESS that holds the running
    /// count, plus the achievement constant it unlocks.
    /// </summary>
    public const string EARNED_X_MONEY_PROGRESS = "EARNED_X_MONEY_PROGRESS";
    public const string EARNED_X_MONEY = "EARNED_X_MONEY";
    public const string BUILD_X_RIDES_PROGRESS = "BUILD_X_RIDES_PROGRESS";
    public const string BUILD_X_RIDES = "BUILD_X_RIDES";
    public const string SELL_X_FOOD_PROGRESS = "SELL_X_FOOD_PROGRESS";
    public const string SELL_X_FOOD = "SELL_X_FOOD";

    /// <summary>
    /// Threshold is 60 * 60 = 3600.
    /// </summary>
    public static readonly MrBonesAchievement mrBones =
        new MrBonesAchievement("MR_BONES", 60 * 60);

    public static readonly RunXTvCampaignsAchievement runXTvCampaigns =
        new RunXTvCampaignsAchievement("RUN_X_CAMPAIGNS", 10);

    public static readonly RunXMarketResearches runXMarketResearches =
        new RunXMarketResearches("RUN_X_MARKET_RESEARCHES", 5);

    public static readonly ParkitectTeamVisitedAchievement teamVisited =
        new ParkitectTeamVisitedAchievement("TEAM_VISITED");

    public const string RESEARCH_X_RIDES_PROGRESS = "RESEARCH_X_RIDES_PROGRESS";
    public const string RESEARCH_X_RIDES = "RESEARCH_X_RIDES";

    /// <summary>
    /// Three thresholds are passed to the excitement tracker: 0.75, 0.4 and 0.4.
    /// </summary>
    public static readonly CoasterXExcitementAchievement coasterXExcitement =
        new CoasterXExcitementAchievement("COASTER_X_EXCITEMENT", 0.75f, 0.4f, 0.4f);

    public static readonly BuildEveryRideAchievement buildEveryRide =
        new BuildEveryRideAchievement("BUILD_EVERY_RIDE");

    /// <summary>
    /// Guest tiers at 500, 1000 and 1500 reuse one class; the total-guests achievement below is a
    /// separate class with 100000.
    /// </summary>
    public static readonly GetXGuestsAchievement getXGuestsAchievementTier1 =
        new GetXGuestsAchievement("GET_X_GUESTS_TIER_1", 500);

    public static readonly GetXGuestsAchievement getXGuestsAchievementTier2 =
        new GetXGuestsAchievement("GET_X_GUESTS_TIER_2", 1000);

    public static readonly GetXGuestsAchievement getXGuestsAchievementTier3 =
        new GetXGuestsAchievement("GET_X_GUESTS_TIER_3", 1500);

    public static readonly GetXGuestsTotalAchievement getXGuestsTotal =
        new GetXGuestsTotalAchievement("GET_X_GUESTS_TOTAL", 100000);

    public const string HIRE_X_EMPLOYEES_PROGRESS = "HIRE_X_EMPLOYEES_PROGRESS";
    public const string HIRE_X_EMPLOYEES = "HIRE_X_EMPLOYEES";

    /// <summary>
    /// Vandal bans and shop cleanings both need 50.
    /// </summary>
    public static readonly BanXVandalsAchievement banXVandals =
        new BanXVandalsAchievement("BAN_X_VANDALS", 50);

    public static readonly CleanXShopsAchievement cleanXShops =
        new CleanXShopsAchievement("CLEAN_X_SHOPS", 50);

    /// <summary>
    /// Rating threshold given as the float 0.9.
    /// </summary>
    public static readonly XParkRatingAchievement xParkRating =
        new XParkRatingAchievement("X_PARK_RATING", 0.9f);

    /// <summary>
    /// Tier 1 needs a single balloon, tier 2 needs fifty.
    /// </summary>
    public static readonly PopXBalloonsAchievement popXBalloonsTier1 =
        new PopXBalloonsAchievement("POP_X_BALLOONS_TIER_1", 1);

    public static readonly PopXBalloonsAchievement popXBalloonsTier2 =
        new PopXBalloonsAchievement("POP_X_BALLOONS_TIER_2", 50);

    public static readonly PopBalloonDrinkAchievement popBalloonDrink =
        new PopBalloonDrinkAchievement("POP_BALLOON_DRINK");

    public static readonly HappinessOverlayAchievement happinessOverlay =
        new HappinessOverlayAchievement("HAPPINESS_OVERLAY");

    /// <summary>
    /// Campaign stats: completed scenarios and fully completed (token) progress, each with its own
    /// _PROGRESS stat.
    /// </summary>
    public const string CAMPAIGN_MODE_COMPLETED_PROGRESS = "CAMPAIGN_MODE_COMPLETED_PROGRESS";
    public const string CAMPAIGN_MODE_COMPLETED = "CAMPAIGN_MODE_COMPLETED";
    public const string CAMPAIGN_MODE_FULLY_COMPLETED_PROGRESS = "CAMPAIGN_MODE_FULLY_COMPLETED_PROGRESS";
    public const string CAMPAIGN_MODE_FULLY_COMPLETED = "CAMPAIGN_MODE_FULLY_COMPLETED";

    /// <summary>
    /// Progress notices at 1, 25 and 50 million, unlock at 100 million; all of these fit in uint.
    /// </summary>
    public static readonly EarnedXMoneyAchievement earnedXMoney =
        new EarnedXMoneyAchievement(EARNED_X_MONEY_PROGRESS, EARNED_X_MONEY,
            new uint[] {1000000, 25000000, 50000000}, 100000000);

    /// <summary>
    /// Building, research and hiring share ticks {1, 25, 50} with an unlock value of 100.
    /// </summary>
    public static readonly BuildXRides buildXRides =
        new BuildXRides(BUILD_X_RIDES_PROGRESS, BUILD_X_RIDES, new uint[] {1, 25, 50}, 100);

    public static readonly ResearchXRidesAchievement researchXRides =
        new ResearchXRidesAchievement(RESEARCH_X_RIDES_PROGRESS, RESEARCH_X_RIDES, new uint[] {1, 25, 50}, 100);

    /// <summary>
    /// Food uses larger steps: notices at 50, 1000 and 5000, unlock at 10000.
    /// </summary>
    public static readonly SellXFoodsAchievement sellXFoods =
        new SellXFoodsAchievement(SELL_X_FOOD_PROGRESS, SELL_X_FOOD, new uint[] {50, 1000, 5000}, 10000);

    public static readonly HireXEmployeesAchievement hireXEmployees =
        new HireXEmployeesAchievement(HIRE_X_EMPLOYEES_PROGRESS, HIRE_X_EMPLOYEES, new uint[] {1, 25, 50}, 100);

    /// <summary>
    /// Counts completed scenarios: notices at 1, 5, 10, 15 and 20, unlock at 26.
    /// </summary>
    public static readonly CampaignModeCompletedAchievement campaignModeCompleted =
        new CampaignModeCompletedAchievement(CAMPAIGN_MODE_COMPLETED_PROGRESS, CAMPAIGN_MODE_COMPLETED,
            new uint[] {1, 5, 10, 15, 20}, 26);

    /// <summary>
    /// Counts tokens: one notice for every value from 26 to 51, unlock at 52. The tracker hides
    /// these ticks until the campaign is completed.
    /// </summary>
    public static readonly CampaignModeFullyCompletedAchievement campaignModeFullyCompleted =
        new CampaignModeFullyCompletedAchievement(CAMPAIGN_MODE_FULLY_COMPLETED_PROGRESS,
            CAMPAIGN_MODE_FULLY_COMPLETED,
            new uint[]
            {
                26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50,
                51
            }, 52);
}
