/*
 * Keeps monthly shop income and spending through the generic TransactionHistories base. The base
 * supplies the current entry through getCurrentEntry and makes new ones through
 * createNewTransactionHistoryInstance. Each protobuf-tagged entry holds signed revenue and expense
 * totals plus a running sum per key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ProtoBuf;

public class ShopTransactionHistories : TransactionHistories<ShopTransactionHistories.HistoryEntry>
{

	public ShopTransactionHistories()
	{
	}

	protected override ShopTransactionHistories.HistoryEntry createNewTransactionHistoryInstance(int month, int year)
	{
		return new ShopTransactionHistories.HistoryEntry(month, year);
	}

	public void addTransaction(string key, float amount)
	{
		this.getCurrentEntry().addTransaction(key, amount);
	}

	[ProtoContract]
	public class HistoryEntry : TransactionHistories<ShopTransactionHistories.HistoryEntry>.BaseHistoryEntry
	{

		[ProtoMember(5)]
		public float totalRevenue;

		[ProtoMember(6)]
		public float totalExpenses;

		[ProtoMember(3)]
		public Dictionary<string, float> sales = new Dictionary<string, float>();

		public HistoryEntry(int month, int year) : base(month, year)
		{
		}

		public HistoryEntry()
		{
		}

		/// <summary>
		/// Expenses are stored as negative amounts, so the sum is the net: revenue 30 and expenses
		/// -12 give 18.
		/// </summary>
		public float totalProfit
		{
			get
			{
				return this.totalRevenue + this.totalExpenses;
			}
		}

		public void addTransaction(string key, float amount)
		{
			// A zero amount takes the expense branch but changes nothing.
			if (amount > 0f)
			{
				this.totalRevenue += amount;
			}
			else
			{
				this.totalExpenses += amount;
			}
			// A null key updates only the totals.
			if (key != null)
			{
				this.sales[key] = this.getSales(key) + amount;
			}
		}

		/// <summary>
		/// A missing key leaves result at its default, so an unseen key reads as 0.
		/// </summary>
		public float getSales(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			float result;
			this.sales.TryGetValue(key, out result);
			return result;
		}
	}
}
