using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

/// <summary>
/// Keeps the income and expenses of a single building month by month, for its finance graphs.
/// The last entry is always the current month; the entries are saved as protobuf data, like the park's MonthlyTransactions.
/// </summary>
public abstract class TransactionHistories<T> : SerializedRawObject where T : TransactionHistories<T>.BaseHistoryEntry
{
    /// <summary>
    /// Field number of the entry type inside the base message. It must differ from the base's
    /// members 1 and 2 and stay the same, or saved histories no longer read back.
    /// </summary>
    private const int entrySubTypeField = 100;

    private List<T> histories = new List<T>();
    private ReadOnlyCollection<T> historiesReadOnly;

    /// <summary>
    /// Runs once for each entry type T.
    /// </summary>
    static TransactionHistories()
    {
        // protobuf-net only writes the month and year of the base class when it knows the entry type derives from it
        RuntimeTypeModel.Default.Add(typeof(BaseHistoryEntry), true).AddSubType(entrySubTypeField, typeof(T));
    }

    protected TransactionHistories()
    {
        // The read-only view wraps this very list, so it has to be made again whenever the list is
        // replaced.
        historiesReadOnly = histories.AsReadOnly();
    }

    protected abstract T createNewTransactionHistoryInstance(int month, int year);

    /// <summary>
    /// The entry of the current month. Months that passed without a transaction get empty entries, so that
    /// the list has one entry per month.
    /// </summary>
    protected T getCurrentEntry()
    {
        int month = Calendar.getMonth();
        int year = Calendar.getYear();

        if (histories.Count == 0)
        {
            histories.Add(createNewTransactionHistoryInstance(month, year));
        }

        // If the last entry lies after the current month, nothing is added and that entry is
        // returned.
        T last = histories[histories.Count - 1];
        // Months counted since year 0, e.g. month 12 of year 2 is 36 and month 1 of year 3 is 37.
        // From last 11/2 (35) to current 2/3 (38) the loop adds 12/2, 1/3 and 2/3.
        int currentIndex = year * 12 + month;
        int lastIndex = last.year * 12 + last.month;

        for (int index = lastIndex + 1; index <= currentIndex; index++)
        {
            // months are numbered 1 to 12
            histories.Add(createNewTransactionHistoryInstance((index - 1) % 12 + 1, (index - 1) / 12));
        }

        return histories[histories.Count - 1];
    }

    public ReadOnlyCollection<T> getHistories()
    {
        // Called for its side effect: fills the months up to the current one before the list is
        // handed out.
        getCurrentEntry();
        return historiesReadOnly;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);

        using (MemoryStream stream = new MemoryStream())
        {
            ProtoBuf.Serializer.Serialize(stream, histories);
            // Stored as base64 text under "histories", the key deserialize looks for.
            values.Add("histories", Convert.ToBase64String(stream.ToArray()));
        }
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        object data;
        if (values.TryGetValue("histories", out data) && data is string)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String((string)data)))
            {
                // Without a "histories" string the list stays as it was.
                histories = ProtoBuf.Serializer.Deserialize<List<T>>(stream);
            }

            // The old view still wraps the list that was just replaced.
            historiesReadOnly = histories.AsReadOnly();
        }
    }

    [ProtoContract]
    public class BaseHistoryEntry
    {
        [ProtoMember(1)]
        public int month;

        [ProtoMember(2)]
        public int year;

        public BaseHistoryEntry()
        {
        }

        public BaseHistoryEntry(int month, int year)
        {
            this.month = month;
            this.year = year;
        }
    }
}
