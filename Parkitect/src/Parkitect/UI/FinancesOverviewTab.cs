/*
 * Shows the park's recent monthly finances as a horizontally scrolling row of month columns and
 * keeps it current. When monthly transactions finish, new months are appended and the oldest
 * column is removed once there are more than twelve. Money changes only refresh the newest column.
 * Closed groups are stored in Settings, so that state lives outside the tab, and each change is
 * reported through OnGroupToggled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class FinancesOverviewTab : MonoBehaviour, ITransactionGroupToggle
	{
		public CategoryColumn categoryColumn;
		public Transform monthlyEntries;

		public ScrollRect scrollRect;
		
		private const int showLastXMonths = 12;
		/// <summary>
		/// Number of monthly entries already turned into columns. The next rebuild starts here, so
		/// only new months are added.
		/// </summary>
		private int lastMonthlyTransactionsCount;
		
		public GroupToggledHandler OnGroupToggled { get ; set ; }

		public bool showToggles => true;

		void Awake()
		{
			EventManager.Instance.OnMoneyChanged += onMoneyChanged;
			EventManager.Instance.OnMonthlyTransactionsFinished += onMonthlyTransactionsFinished;

			rebuildMonthlyEntries();
		}

		private void Start()
		{
			// Scrolls to the right end, where the newest month sits.
			scrollRect.horizontalNormalizedPosition = 1f;
		}

		void OnDestroy()
		{
			// Skips unsubscribing while the game is quitting.
			if(GameController.Instance.isQuittingGame)
				return;
			
			EventManager.Instance.OnMoneyChanged -= onMoneyChanged;
			EventManager.Instance.OnMonthlyTransactionsFinished -= onMonthlyTransactionsFinished;
		}
		
		private void onMoneyChanged(float newMoney)
		{
			updateCurrentMonth();
		}

		private void onMonthlyTransactionsFinished()
		{
			rebuildMonthlyEntries();
		}

		private void rebuildMonthlyEntries()
		{
			List<MonthlyTransactions> monthlyTransactionsList = GameController.Instance.park.parkInfo.getMonthlyTransactions();
			
			// On the first call the loop starts at Count-13. With 20 entries, i runs 7 to 19 and
			// builds 13 columns; the last pass destroys the oldest, leaving 12 once the frame
			// ends. Later calls usually add one month.
			for (int i = Mathf.Max(lastMonthlyTransactionsCount, monthlyTransactionsList.Count-showLastXMonths-1); i < monthlyTransactionsList.Count; i++)
			{
				// Unity destroys objects at the end of the frame, so the child count does not drop
				// within this loop.
				if (monthlyEntries.childCount >= showLastXMonths)
					Destroy(monthlyEntries.GetChild(0).gameObject);

				MonthlyTransactions monthlyTransactions = monthlyTransactionsList[i];
				MonthlyTransactions lastMonthlyTransactions = null;
				// The first month has no predecessor, so it gets null.
				if (i >= 1)
					lastMonthlyTransactions = monthlyTransactionsList[i - 1];
				
				FinancesMonthColumn month =
					Instantiate(ScriptableSingleton<UIAssetManager>.Instance.financesMonthColumnGO, monthlyEntries,false);
				month.setMonthlyTransactions(monthlyTransactions, lastMonthlyTransactions, this);
			}
			
			lastMonthlyTransactionsCount= monthlyTransactionsList.Count;
		}

		private void updateCurrentMonth()
		{
			List<MonthlyTransactions> monthlyTransactionsList = GameController.Instance.park.parkInfo.getMonthlyTransactions();
			
			MonthlyTransactions lastMonthlyTransactions = null;
			if(monthlyTransactionsList.Count > 1)
				lastMonthlyTransactions = monthlyTransactionsList[monthlyTransactionsList.Count-2];
			
			// The last child is the newest column, which matches the last list entry.
			Transform currentLabel = monthlyEntries.GetChild(monthlyEntries.childCount - 1);
			FinancesMonthColumn financesMonthColumn = currentLabel.GetComponent<FinancesMonthColumn>();
			financesMonthColumn.updateBalances(monthlyTransactionsList[monthlyTransactionsList.Count - 1], lastMonthlyTransactions, this);
		}

		public void toggleGroup(MonthlyTransactions.Group group, bool enabled)
		{
			if (!enabled)
			{
				// The check comes first so that the closed list holds each group only once.
				if (!Settings.Instance.closedFinanceGroups.Contains(group))
					Settings.Instance.closedFinanceGroups.Add(group);
			}
			else
				Settings.Instance.closedFinanceGroups.Remove(group);


			if(OnGroupToggled != null)
				OnGroupToggled(group, enabled);
		}

		public bool isOpen(MonthlyTransactions.Group group)
		{
			return !Settings.Instance.closedFinanceGroups.Contains(group);
		}
	}
}
