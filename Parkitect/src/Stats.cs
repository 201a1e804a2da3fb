/*
 * Describes a fixed catalogue of game statistics. Each one has a string key, a localized label, a
 * value kind and a moving-average flag. Each concrete Stat subclass holds no fields and hard-codes
 * its four answers. Stats builds one instance of each subclass into a static dictionary keyed by
 * the string constants. Callers pass one of those constants to Stats.getStat, which returns the
 * shared instance registered for it. They then read the instance's name, label, type and averaging
 * flag. Keys are plain strings, so a constant's value, not its field name, is what the dictionary
 * and getName must agree on.
 */
using System;
using System.Collections.Generic;

[Serializable]
public abstract class Stat
{
	/// <summary>
	/// Value kind reported by getStatType. Of the shown subclasses, only AverageGuestStat reports
	/// FLOAT. Currency totals report MONEY and plain counts report INT.
	/// </summary>
	public enum StatType
	{
		INT,
		FLOAT,
		MONEY
	}

	protected Stat()
	{
	}

	/// <summary>
	/// Must return the exact string this instance is registered under in Stats.stats. For example,
	/// TotalRevenueStat returns the value of Stats.REVENUE, which is "TOTAL_INCOME". Code that
	/// takes a name back from an instance and looks it up again relies on the two matching.
	/// </summary>
	public abstract string getName();

	/// <summary>
	/// Builds the label through I18N on every call rather than caching it, so the text comes from
	/// I18N each time it is read.
	/// </summary>
	public abstract string getDisplayName();

	public abstract StatType getStatType();

	/// <summary>
	/// Defaults to false. Among the shown classes, only AverageGuestStat and AverageProfitStat
	/// override it to return true.
	/// </summary>
	public virtual bool isMovingAverage()
	{
		return false;
	}
}

public class Stats
{
	public enum StatMode
	{
		SET,
		ADD
	}

	/// <summary>
	/// These two test keys have no entry in the stats dictionary. Passing either to getStat throws
	/// KeyNotFoundException.
	/// </summary>
	public const string TEST_STAT = "TEST_STAT";
	public const string TEST_STAT_AVG = "TEST_STAT_AVG";
	/// <summary>
	/// The stored value "TOTAL_INCOME" is not the field name REVENUE. Lookups and getName use this
	/// value, so renaming the field is harmless, but changing the string alters the key.
	/// </summary>
	public const string REVENUE = "TOTAL_INCOME";
	public const string EXPENSES = "TOTAL_EXPENSES";
	public const string LOAN_TAKEN = "LOAN_TAKEN";
	public const string LOAN_PAID = "LOAN_PAID";
	public const string WAGES_PAID = "WAGES_PAID";
	public const string TOTAL_MAINTENANCE = "TOTAL_MAINTENANCE";
	public const string RIDE_REVENUE = "RIDE_REVENUE";
	public const string SHOP_REVENUE = "SHOP_REVENUE";
	/// <summary>
	/// Holds "AVERAGE_INCOME", not "AVERAGE_PROFIT"; AverageProfitStat.getName returns this same
	/// value through the constant.
	/// </summary>
	public const string AVERAGE_PROFIT = "AVERAGE_INCOME";
	public const string BUILT_FLATRIDES = "BUILT_FLATRIDES";
	public const string BUILT_COASTERS = "BUILT_COASTERS";
	public const string UNLOCKED_RIDES = "UNLOCKED_RIDES";
	public const string SOLD_BALLOONS = "SOLD_BALLOONS";
	public const string SOLD_FOOD = "SOLD_FOOD";
	public const string SOLD_DRINKS = "SOLD_DRINKS";
	public const string TOILET_VISITS = "TOILET_VISITS";
	public const string CASH_WITHDRAWN = "CASH_WITHDRAWN";
	public const string BUILT_SHOPS = "BUILT_SHOPS";
	public const string PUKES_CLEANED = "PUKES_CLEANED";
	public const string RIDES_REPAIRED = "RIDES_REPAIRED";
	public const string VANDALS_BANNED = "VANDALS_BANNED";
	public const string CRATES_DELIVERED = "CRATES_DELIVERED";
	public const string TOILETS_CLEANED = "TOILETS_CLEANED";
	public const string GUESTS_ENTERTAINED = "GUESTS_ENTERTAINED";
	public const string BINS_EMPTIED = "BINS_EMPTIED";
	public const string TOTAL_JANITORS = "TOTAL_JANITORS";
	public const string TOTAL_HAULERS = "TOTAL_HAULERS";
	public const string TOTAL_MECHANICS = "TOTAL_MECHANICS";
	public const string TOTAL_SECURITY = "TOTAL_SECURITY";
	public const string TOTAL_ENTERTAINERS = "TOTAL_ENTERTAINERS";
	public const string TOTAL_SHOPKEEPERS = "TOTAL_SHOPKEEPERS";
	public const string HIGHEST_GUESTS = "HIGHEST_GUESTS";
	public const string HIGHEST_MONEY = "HIGHEST_MONEY";
	public const string TOTAL_GUESTS = "TOTAL_GUESTS";
	public const string AVERAGE_GUESTS = "AVERAGE_GUESTS";
	public const string BUILT_DECO = "BUILT_DECO";
	public const string GUESTS_DROWNED = "GUESTS_DROWNED";
	public const string GUESTS_CRASHED = "GUESTS_CRASHED";
	public const string PARKITECT_STAFF_VISITS = "PARKITECT_STAFF_VISITS";
	public const string ADVERTISEMENTS_RAN = "ADVERTISEMENTS_RAN";

	/// <summary>
	/// Filled once, when the Stats type is first used, through collection-initializer Add calls. A
	/// duplicate key would make Add throw during type initialization, so every Stats member would
	/// then fail with TypeInitializationException. Each value is a single shared instance. Entry
	/// order here has no effect on lookup.
	/// </summary>
	private static Dictionary<string, Stat> stats = new Dictionary<string, Stat>
		{
			{REVENUE, new TotalRevenueStat()},
			{EXPENSES, new TotalExpensesStat()},
			{LOAN_TAKEN, new LoanTakenStat()},
			{LOAN_PAID, new LoanPaidStat()},
			{WAGES_PAID, new WagesPaidStat()},
			{TOTAL_MAINTENANCE, new TotalMaintenanceStat()},
			{RIDE_REVENUE, new RideRevenueStat()},
			{SHOP_REVENUE, new ShopRevenueStat()},
			{AVERAGE_PROFIT, new AverageProfitStat()},
			{BUILT_FLATRIDES, new BuiltFlatridesStat()},
			{BUILT_COASTERS, new BuiltCoastersStat()},
			{UNLOCKED_RIDES, new UnlockedRidesStat()},
			{SOLD_BALLOONS, new BalloonsSoldStat()},
			{SOLD_FOOD, new FoodSold()},
			{SOLD_DRINKS, new DrinksSoldStat()},
			{TOILET_VISITS, new ToiletsVisitsStat()},
			{CASH_WITHDRAWN, new CashWithdrawnStat()},
			{BUILT_SHOPS, new ShopsBuiltStat()},
			{PUKES_CLEANED, new PukesCleanedStat()},
			{RIDES_REPAIRED, new RidesRepairedStat()},
			{VANDALS_BANNED, new VandalsBannedStat()},
			{CRATES_DELIVERED, new CratesDeliveredStat()},
			{TOILETS_CLEANED, new ToiletsCleanedStat()},
			{GUESTS_ENTERTAINED, new GuestsEntertainedStat()},
			{BINS_EMPTIED, new BinsEmptiedStat()},
			{TOTAL_JANITORS, new TotalJanitorsStat()},
			{TOTAL_HAULERS, new TotalHaulersStat()},
			{TOTAL_MECHANICS, new TotalMechanicsStat()},
			{TOTAL_SECURITY, new TotalSecurityStat()},
			{TOTAL_ENTERTAINERS, new TotalEntertainersStat()},
			{TOTAL_SHOPKEEPERS, new TotalShopkeeperStat()},
			{HIGHEST_GUESTS, new HighestGuestStat()},
			{HIGHEST_MONEY, new HighestMoneyStat()},
			{AVERAGE_GUESTS, new AverageGuestStat()},
			{TOTAL_GUESTS, new TotalGuestStat()},
			{BUILT_DECO, new BuiltDecoStat()},
			{GUESTS_DROWNED, new GuestsDrownedStat()},
			{GUESTS_CRASHED, new GuestsCrashedStat()},
			{PARKITECT_STAFF_VISITS, new ParkitectStaffVisitStat()},
			{ADVERTISEMENTS_RAN, new AdvertisementsRanStat()}
		};

	public Stats()
	{
	}

	/// <summary>
	/// Direct indexer lookup with no fallback. An unregistered key throws KeyNotFoundException, and
	/// a null key throws ArgumentNullException. Repeated calls with the same key return the same
	/// object, not a new descriptor.
	/// </summary>
	public static Stat getStat(string name)
	{
		return stats[name];
	}
}

/// <summary>
/// Registered under Stats.REVENUE ("TOTAL_INCOME") and reported as MONEY, like the other income and
/// expense totals that follow.
/// </summary>
internal class TotalRevenueStat : Stat
{
	public override string getName()
	{
		return Stats.REVENUE;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Revenue", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

internal class TotalExpensesStat : Stat
{
	public override string getName()
	{
		return Stats.EXPENSES;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total expenses", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

internal class TotalMaintenanceStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_MAINTENANCE;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total maintenance", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

internal class RideRevenueStat : Stat
{
	public override string getName()
	{
		return Stats.RIDE_REVENUE;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Ride revenue", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

internal class ShopRevenueStat : Stat
{
	public override string getName()
	{
		return Stats.SHOP_REVENUE;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Shop revenue", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

/// <summary>
/// Loan amounts are MONEY. Whether taken and paid are meant to offset each other is left to
/// whatever consumes the values.
/// </summary>
internal class LoanTakenStat : Stat
{
	public override string getName()
	{
		return Stats.LOAN_TAKEN;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Loan taken", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

internal class LoanPaidStat : Stat
{
	public override string getName()
	{
		return Stats.LOAN_PAID;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Loan paid", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

internal class WagesPaidStat : Stat
{
	public override string getName()
	{
		return Stats.WAGES_PAID;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Wages paid", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

/// <summary>
/// First of the count stats. From here, subclasses mostly report INT, apart from the MONEY ones for
/// cash withdrawn and highest cash and the two averages further down.
/// </summary>
internal class BuiltFlatridesStat : Stat
{
	public override string getName()
	{
		return Stats.BUILT_FLATRIDES;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Flatrides built", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class BuiltCoastersStat : Stat
{
	public override string getName()
	{
		return Stats.BUILT_COASTERS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Coasters built", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// Registered under UNLOCKED_RIDES, while the label shown to players reads "Rides researched". Key
/// and label differ on purpose here, so search by the key when tracing updates.
/// </summary>
internal class UnlockedRidesStat : Stat
{
	public override string getName()
	{
		return Stats.UNLOCKED_RIDES;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Rides researched", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class BalloonsSoldStat : Stat
{
	public override string getName()
	{
		return Stats.SOLD_BALLOONS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Balloons sold", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// Registered under Stats.SOLD_FOOD in the dictionary. Its class name is the one used in the
/// initializer, so renaming it means updating that entry too.
/// </summary>
internal class FoodSold : Stat
{
	public override string getName()
	{
		return Stats.SOLD_FOOD;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Food sold", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class DrinksSoldStat : Stat
{
	public override string getName()
	{
		return Stats.SOLD_DRINKS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Drinks sold", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class ToiletsVisitsStat : Stat
{
	public override string getName()
	{
		return Stats.TOILET_VISITS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Toilet visits", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// Reports MONEY although it sits among INT counters, so consumers format this value as currency.
/// </summary>
internal class CashWithdrawnStat : Stat
{
	public override string getName()
	{
		return Stats.CASH_WITHDRAWN;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Cash withdrawn", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

internal class ShopsBuiltStat : Stat
{
	public override string getName()
	{
		return Stats.BUILT_SHOPS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Shops built", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class PukesCleanedStat : Stat
{
	public override string getName()
	{
		return Stats.PUKES_CLEANED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Pukes cleaned", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class RidesRepairedStat : Stat
{
	public override string getName()
	{
		return Stats.RIDES_REPAIRED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Rides repaired", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class VandalsBannedStat : Stat
{
	public override string getName()
	{
		return Stats.VANDALS_BANNED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Vandals banned", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class CratesDeliveredStat : Stat
{
	public override string getName()
	{
		return Stats.CRATES_DELIVERED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Crates delivered", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class ToiletsCleanedStat : Stat
{
	public override string getName()
	{
		return Stats.TOILETS_CLEANED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Toilets cleaned", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class GuestsEntertainedStat : Stat
{
	public override string getName()
	{
		return Stats.GUESTS_ENTERTAINED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Guests entertained", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class BinsEmptiedStat : Stat
{
	public override string getName()
	{
		return Stats.BINS_EMPTIED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Bins emptied", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// The staff totals from here down to TotalShopkeeperStat are INT counts keyed by the TOTAL_*
/// constants. Each label says "hired", except the shopkeeper one.
/// </summary>
internal class TotalJanitorsStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_JANITORS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total janitors hired", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class TotalHaulersStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_HAULERS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total haulers hired", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class TotalMechanicsStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_MECHANICS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total mechanics hired", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// Key TOTAL_SECURITY, while the label reads "Total guards hired".
/// </summary>
internal class TotalSecurityStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_SECURITY;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total guards hired", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class TotalEntertainersStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_ENTERTAINERS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total entertainers hired", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class TotalShopkeeperStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_SHOPKEEPERS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total shopkeepers", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// A peak value rather than a running sum. The class only describes it, so how the maximum is kept
/// is up to the caller.
/// </summary>
internal class HighestGuestStat : Stat
{
	public override string getName()
	{
		return Stats.HIGHEST_GUESTS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Highest guest count", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// Peak cash, reported as MONEY, unlike HighestGuestStat, which is INT.
/// </summary>
internal class HighestMoneyStat : Stat
{
	public override string getName()
	{
		return Stats.HIGHEST_MONEY;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Highest cash", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}
}

/// <summary>
/// Registered after AVERAGE_GUESTS in the initializer. Order does not matter, but both keys must
/// stay distinct.
/// </summary>
internal class TotalGuestStat : Stat
{
	public override string getName()
	{
		return Stats.TOTAL_GUESTS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total guests", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// The only stat reporting FLOAT, and one of the two with isMovingAverage returning true. A
/// guest-count average can fall between whole numbers, hence the non-integer type.
/// </summary>
internal class AverageGuestStat : Stat
{
	public override string getName()
	{
		return Stats.AVERAGE_GUESTS;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Average guest count", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.FLOAT;
	}

	public override bool isMovingAverage()
	{
		return true;
	}
}

/// <summary>
/// Moving average reported as MONEY, keyed by Stats.AVERAGE_PROFIT, whose value is
/// "AVERAGE_INCOME".
/// </summary>
internal class AverageProfitStat : Stat
{
	public override string getName()
	{
		return Stats.AVERAGE_PROFIT;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Average profit", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.MONEY;
	}

	public override bool isMovingAverage()
	{
		return true;
	}
}

/// <summary>
/// Count of deco objects built, reported as INT.
/// </summary>
internal class BuiltDecoStat : Stat
{
	public override string getName()
	{
		return Stats.BUILT_DECO;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Deco objects built", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// GuestsDrownedStat and GuestsCrashedStat are separate INT counters with their own keys and
/// labels.
/// </summary>
internal class GuestsDrownedStat : Stat
{
	public override string getName()
	{
		return Stats.GUESTS_DROWNED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total guests drowned", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

internal class GuestsCrashedStat : Stat
{
	public override string getName()
	{
		return Stats.GUESTS_CRASHED;
	}

	public override string getDisplayName()
	{
		return I18N.GetString("Total guests crashed", new object[0]);
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// Returns a string literal instead of Stats.PARKITECT_STAFF_VISITS. The two currently hold the
/// same text, and they must stay equal for getName to match the dictionary key.
/// </summary>
internal class ParkitectStaffVisitStat : Stat
{
	public override string getName()
	{
		return "PARKITECT_STAFF_VISITS";
	}
    
	public override string getDisplayName()
	{
		// Calls I18N.GetString with the label alone, without the empty object array the other
		// subclasses pass.
		return I18N.GetString("Parkitect staff visits");
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}

/// <summary>
/// Like ParkitectStaffVisitStat, getName returns a literal that must stay equal to
/// Stats.ADVERTISEMENTS_RAN, the key this instance is registered under.
/// </summary>
internal class AdvertisementsRanStat : Stat
{
	public override string getName()
	{
		return "ADVERTISEMENTS_RAN";
	}
    
	public override string getDisplayName()
	{
		// Label passed to I18N without the empty argument array used by most other subclasses.
		return I18N.GetString("Advertisements ran");
	}

	public override StatType getStatType()
	{
		return StatType.INT;
	}
}
