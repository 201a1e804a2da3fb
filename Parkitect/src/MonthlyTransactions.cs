/*
 * Keeps one month's income and expenses as running sums per transaction type, plus end-of-month
 * balance, population and rating snapshots, and is serialized with protobuf. Static tables, built
 * once, assign transaction types to display groups and give groups and types their localized
 * names. Callers add signed amounts with addTransaction. The group queries then pick a set of
 * types, read each sum through getSum, and add up the positive sums for revenue, the negative ones
 * for expenses, or all of them for profit. OVERALL and OPERATING have no table entry and are
 * derived from the types actually recorded this month.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Records Income and expenses for a specific month and year.
/// A purely data-driven class with the purpose of showing these values in the UI.
/// </summary>
[ProtoContract]
public class MonthlyTransactions {
    /// <summary>
    /// Holds fixed membership for SHOPS, RIDES, PARK and OTHER; OPERATING and OVERALL have no entry
    /// here and are worked out in getTransactionsForGroup.
    /// </summary>
    private static readonly Dictionary<Group, List<Transaction>> groupTransactionMappings;
    private static readonly Dictionary<Transaction, string> transactionNameMappings;
    private static readonly Dictionary<Group, string> groupNameMappings;


    static MonthlyTransactions() {
        groupTransactionMappings = new Dictionary<Group, List<Transaction>>(GroupComparer.Instance);
        transactionNameMappings = new Dictionary<Transaction, string>(TransactionComparer.Instance);
        groupNameMappings = new Dictionary<Group, string>(GroupComparer.Instance);

        groupTransactionMappings.Add(Group.SHOPS, new List<Transaction>() {
            Transaction.FOOD,
            Transaction.SOUVENIR,
            Transaction.SHOP_ADMISSION,
            Transaction.SUPPLIES,
        });
        groupTransactionMappings.Add(Group.RIDES, new List<Transaction>() {
            Transaction.RIDE_ADMISSION,
            Transaction.RIDE_MAINTENANCE,
        });
        groupTransactionMappings.Add(Group.PARK, new List<Transaction>() {
            Transaction.PARK_ADMISSION,
            Transaction.WAGES,
            Transaction.LOAN_FEES,
            Transaction.STAFF_TRAINING,
            Transaction.RESEARCH,
            Transaction.BUILDING_MAINTENANCE
        });
        groupTransactionMappings.Add(Group.OTHER, new List<Transaction>() {
            Transaction.CONSTRUCTION,
            Transaction.LOAN,
            Transaction.LAND,
            Transaction.ADVERTISING,
            Transaction.REWARD,
        });

        // Names are fetched through I18N once, when the class is first used, and are stored as
        // they were returned at that moment.
        transactionNameMappings.Add(Transaction.FOOD, I18N.GetString("Food/Drinks"));
        transactionNameMappings.Add(Transaction.SOUVENIR, I18N.GetString("Souvenirs"));
        transactionNameMappings.Add(Transaction.SUPPLIES, I18N.GetString("Supplies"));
        transactionNameMappings.Add(Transaction.PARK_ADMISSION, I18N.GetString("Park Admissions"));
        transactionNameMappings.Add(Transaction.SHOP_ADMISSION, I18N.GetString("Shop Admissions"));
        transactionNameMappings.Add(Transaction.RIDE_ADMISSION, I18N.GetString("Ride Admissions"));
        transactionNameMappings.Add(Transaction.CONSTRUCTION, I18N.GetString("Construction"));
        transactionNameMappings.Add(Transaction.WAGES, I18N.GetString("Wages"));
        transactionNameMappings.Add(Transaction.LAND, I18N.GetString("Land"));
        transactionNameMappings.Add(Transaction.RIDE_MAINTENANCE, I18N.GetString("Ride Maintenance"));
        transactionNameMappings.Add(Transaction.LOAN, I18N.GetString("Loan"));
        transactionNameMappings.Add(Transaction.LOAN_FEES, I18N.GetString("Loan Fees"));
        transactionNameMappings.Add(Transaction.STAFF_TRAINING, I18N.GetString("Staff Training"));
        transactionNameMappings.Add(Transaction.ADVERTISING, I18N.GetString("Advertising"));
        transactionNameMappings.Add(Transaction.RESEARCH, I18N.GetString("Research"));
        transactionNameMappings.Add(Transaction.REWARD, I18N.GetString("Rewards"));
        transactionNameMappings.Add(Transaction.BUILDING_MAINTENANCE, I18N.GetString("Building Maintenance"));

        groupNameMappings.Add(Group.SHOPS, I18N.GetString("Shops"));
        groupNameMappings.Add(Group.RIDES, I18N.GetString("Rides"));
        groupNameMappings.Add(Group.PARK, I18N.GetString("Park"));
        groupNameMappings.Add(Group.OPERATING, I18N.GetString("Operating"));
        groupNameMappings.Add(Group.OTHER, I18N.GetString("Other"));
        groupNameMappings.Add(Group.OVERALL, I18N.GetString("Overall"));
    }

    /// <summary>
    /// Only types that have received a transaction appear as keys; getSum treats a missing key as
    /// 0.
    /// </summary>
    [ProtoMember(4)] private Dictionary<Transaction, float> transactions = new Dictionary<Transaction, float>();

    /// <summary>
    /// The ProtoMember tags identify each field in saved data, so a tag must not be renumbered or
    /// reused for a different field.
    /// </summary>
    [ProtoMember(3)] public float endOfMonthBalance;
    [ProtoMember(5)] public int endOfMonthParkPopulation;
    [ProtoMember(7)] public float endOfMonthRatingPriceSatisfaction;
    [ProtoMember(8)] public float endOfMonthRatingExperiences;
    [ProtoMember(15)] public float endOfMonthRatingDecoration;
    [ProtoMember(9)] public float endOfMonthRatingCleanliness;
    [ProtoMember(10)] public float endOfMonthRatingHappiness;
    [ProtoMember(12)] public float endOfMonthRatingTiredness;
    [ProtoMember(13)] public float endOfMonthRatingHunger;
    [ProtoMember(14)] public float endOfMonthRatingThirst;
    [ProtoMember(11)] public float endOfMonthRatingOverall;

    /// <summary>
    /// month and year have private setters but are still restored on load through their tags.
    /// </summary>
    [ProtoMember(1)] public int month { get; private set; }
    [ProtoMember(2)] public int year { get; private set; }

    public MonthlyTransactions() {}

    public MonthlyTransactions(int month, int year) : this() {
        this.month = month;
        this.year = year;
    }

    /// <summary>
    /// Amounts are signed and accumulate: adding 50 and then -20 to FOOD leaves 30.
    /// </summary>
    public void addTransaction(Transaction type, float value) {
        if (!transactions.ContainsKey(type)) {
            transactions.Add(type, value);
        } else {
            transactions[type] += value;
        }
    }

    public float getSum(Transaction type) {
        if (!transactions.ContainsKey(type)) {
            return 0;
        }
        return transactions[type];
    }

    /// <summary>
    /// Both name lookups return "?" for a value with no entry.
    /// </summary>
    public static string getGroupName(Group group) {
        if (!groupNameMappings.ContainsKey(group)) {
            return "?";
        }
        return groupNameMappings[group];
    }
    
    public static string getTransactionName(Transaction transaction) {
        if (!transactionNameMappings.ContainsKey(transaction)) {
            return "?";
        }
        return transactionNameMappings[transaction];
    }

    /// <summary>
    /// OVERALL yields every type recorded this month. OPERATING yields the same set minus the OTHER
    /// group's types. Any other group yields its fixed list, including types never recorded, which
    /// come out as 0.
    /// </summary>
    public IEnumerable<TransactionValue> getTransactionsForGroup(Group? group) {
        IEnumerable<Transaction> transactionsEnumeration;
        if (group != null && group.Value == Group.OVERALL) {
            transactionsEnumeration = transactions.Keys;
        } else if (group != null && group.Value == Group.OPERATING) {
            // Copies the keys so that removing the OTHER types leaves the stored dictionary
            // untouched.
            List<Transaction> transactions = new List<Transaction>(this.transactions.Keys);
            foreach (var otherTransactions in groupTransactionMappings[Group.OTHER]) {
                transactions.Remove(otherTransactions);
            }
            transactionsEnumeration = transactions;
        } else {
            transactionsEnumeration = groupTransactionMappings[group.Value];
        }

        // Iteration is lazy, so sums are read when the caller enumerates the result, not when the
        // method is called.
        foreach (var transaction in transactionsEnumeration) {
            yield return new TransactionValue() {
                transaction = transaction,
                value = getSum(transaction)
            };
        }
    }

    /// <summary>
    /// Returns the type's entry within the group, or null if the group does not list it; within
    /// OVERALL or OPERATING, null also means the type was not recorded.
    /// </summary>
    public TransactionValue? getTransactionForTransactionType(Group group, Transaction transactionType) {
        foreach (var tran in getTransactionsForGroup(group)) {
            if (tran.transaction == transactionType) {
                return tran;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds only positive entries: FOOD 120, SUPPLIES -40 and SOUVENIR 0 give 120.
    /// </summary>
    public float getRevenue(Group group) {
        float output = 0;
        foreach (var transaction in getTransactionsForGroup(group)) {
            if (transaction.value > 0) {
                output += transaction.value;
            }
        }

        return output;
    }

    /// <summary>
    /// Adds only negative entries, so the result is zero or below; the example above gives -40.
    /// </summary>
    public float getExpenses(Group group) {
        float output = 0;
        foreach (var transaction in getTransactionsForGroup(group)) {
            if (transaction.value < 0) {
                output += transaction.value;
            }
        }

        return output;
    }

    public float getProfit() {
        return getProfit(Group.OVERALL);
    }
    
    /// <summary>
    /// Operating profit leaves out the OTHER types, such as construction, land and loans. With FOOD
    /// 120, WAGES -30 and CONSTRUCTION -200 it is 90, against -110 overall.
    /// </summary>
    public float getOperatingProfit() {
        return getProfit(Group.OPERATING);
    }

    /// <summary>
    /// Plain signed sum of the group's entries, equal to getRevenue plus getExpenses for the same
    /// group.
    /// </summary>
    public float getProfit(Group group) {
        float output = 0;
        foreach (var transaction in getTransactionsForGroup(group)) {
            output += transaction.value;
        }

        return output;
    }
    

    /// <summary>
    /// Compares enum values directly and hashes each one by its integer value.
    /// </summary>
    private class TransactionComparer : IEqualityComparer<Transaction> {
        public static readonly TransactionComparer Instance = new TransactionComparer();

        public bool Equals(Transaction x, Transaction y) {
            return x == y;
        }

        public int GetHashCode(Transaction obj) {
            return (int)obj;
        }
    }
    
    private class GroupComparer : IEqualityComparer<Group> {
        public static readonly GroupComparer Instance = new GroupComparer();

        public bool Equals(Group x, Group y) {
            return x == y;
        }

        public int GetHashCode(Group obj) {
            return (int)obj;
        }
    }
    
    /// <summary>
    /// OPERATING and OVERALL are computed groups; only the other four have fixed type lists.
    /// </summary>
    public enum Group {
        SHOPS,
        RIDES,
        PARK,
        OPERATING,
        OTHER,
        OVERALL
    }
    
    /// <summary>
    /// Saved as dictionary keys by integer value, so inserting or reordering members changes what
    /// existing saved sums mean.
    /// </summary>
    public enum Transaction {
        FOOD,
        SOUVENIR,
        SUPPLIES,
        PARK_ADMISSION,
        SHOP_ADMISSION,
        RIDE_ADMISSION,
        CONSTRUCTION,
        WAGES,
        LAND,
        RIDE_MAINTENANCE,
        LOAN,
        LOAN_FEES,
        ADVERTISING,
        RESEARCH,
        REWARD,
        BUILDING_MAINTENANCE,
        STAFF_TRAINING,
        TOILET_USE
    }
}
