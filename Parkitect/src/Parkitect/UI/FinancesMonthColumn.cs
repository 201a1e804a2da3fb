/*
 * Builds and refreshes one column of a finance table: a month label plus one MoneyBalanceEntry per
 * transaction group. Each entry is given that month's transactions and the previous month's.
 * setMonthlyTransactions must run first, because it creates the entries that toggleCategory and
 * updateBalances look up.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class FinancesMonthColumn : MonoBehaviour
	{
		public TextMeshProUGUI monthText;

		/// <summary>
		/// Filled by setMonthlyTransactions. Until then, toggleCategory throws for any group.
		/// </summary>
		private Dictionary<MonthlyTransactions.Group, MoneyBalanceEntry> balanceEntries = new Dictionary<MonthlyTransactions.Group, MoneyBalanceEntry>();
		
		public void toggleCategory(MonthlyTransactions.Group group, bool enable)
		{
			balanceEntries[group].toggle(enable);
		}

		public void setMonthlyTransactions(MonthlyTransactions monthlyTransactions, MonthlyTransactions lastMonthlyTransactions,  ITransactionGroupToggle groupToggle)
		{
			monthText.text = TextUtility.formatDateShort(monthlyTransactions.month, monthlyTransactions.year);

			int i = 0;
			foreach (MonthlyTransactions.Group group in Enum.GetValues(typeof(MonthlyTransactions.Group)))
			{
				MoneyBalanceEntry balanceEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyBalanceEntryGO);
				balanceEntry.transform.SetParent(transform, false);
				balanceEntry.transactionGroupToggle = groupToggle;
				// The first build passes true here; later refreshes through updateBalances pass
				// false.
				balanceEntry.setValues(group, monthlyTransactions, lastMonthlyTransactions, true);
				
				balanceEntries[group] = balanceEntry;
				
				i++;
			}	
		}
		
		public void updateBalances(MonthlyTransactions monthlyTransactions, MonthlyTransactions lastMonthlyTransactions, ITransactionGroupToggle groupToggle)
		{
			foreach (KeyValuePair<MonthlyTransactions.Group, MoneyBalanceEntry> kv in balanceEntries)
			{
				// Reuses the entries made in setMonthlyTransactions instead of creating new ones.
				kv.Value.setValues(kv.Key, monthlyTransactions, lastMonthlyTransactions, false);
			}
		}
	}
}
