/*
 * Keeps one revenue and expense entry per month for an attraction. The base class creates entries
 * through createNewTransactionHistoryInstance, and addTransaction books each amount into the
 * current month.
 */
using ProtoBuf;

/// <summary>
/// The monthly revenue (admissions) and expenses (maintenance) of an attraction.
/// </summary>
public class AttractionTransactionHistories : TransactionHistories<AttractionTransactionHistories.HistoryEntry>
{
    protected override HistoryEntry createNewTransactionHistoryInstance(int month, int year)
    {
        return new HistoryEntry(month, year);
    }

    public void addTransaction(float amount)
    {
        getCurrentEntry().addTransaction(amount);
    }

    [ProtoContract]
    public class HistoryEntry : BaseHistoryEntry
    {
        [ProtoMember(3)]
        public float totalRevenue;

        // expenses are negative amounts
        [ProtoMember(4)]
        public float totalExpenses;

        /// <summary>
        /// Parameterless constructor needed by ProtoBuf to deserialize entries.
        /// </summary>
        public HistoryEntry()
        {
        }

        public HistoryEntry(int month, int year) : base(month, year)
        {
        }

        public float totalProfit
        {
            get
            {
                return totalRevenue + totalExpenses;
            }
        }

        public void addTransaction(float amount)
        {
            // Sorts each amount by its sign. Zero goes to expenses without changing them. Revenue
            // 500 and expenses -120 give a profit of 380.
            if (amount > 0f)
            {
                totalRevenue += amount;
            }
            else
            {
                totalExpenses += amount;
            }
        }
    }
}
