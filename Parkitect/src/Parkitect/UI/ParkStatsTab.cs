/*
 * Builds a statistics tab from park, employee, attraction and shop counters. Awake caches the
 * park, builds the tab once and subscribes to guest departures. Each departure rebuilds the tab,
 * and Update rebuilds once more than 30 seconds have passed since the last rebuild. A rebuild
 * destroys every panel under statsPanel and instantiates one ParkStatsPanel per non-empty
 * category. Category text comes from appendStat, which drops stats not unlocked in the scenario
 * research, so a category with nothing unlocked yields null and gets no panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
	public class ParkStatsTab : MonoBehaviour
	{
		[SerializeField]
		private RectTransform statsPanel;

		[SerializeField]
		private ParkStatsPanel parkStatsPanelGO;

		/// <summary>
		/// Cached in Awake; every later read goes through this reference rather than through
		/// GameController.
		/// </summary>
		private Park park;

		/// <summary>
		/// Time.time of the last rebuild, in seconds. It is reset at the start of updateStatistics,
		/// so event-driven rebuilds also postpone the timed one.
		/// </summary>
		private float lastUpdate;

		private void Awake()
		{
			this.park = GameController.Instance.park;
			this.updateStatistics();
			this.park.OnGuestLeft.mainThreadEvent += this.onGuestLeft;
		}

		private void Update()
		{
			// Example: a rebuild at 100 s means the next timed rebuild happens on the first frame
			// after 130 s.
			if (Time.time - this.lastUpdate > 30f)
			{
				this.updateStatistics();
			}
		}

		private void OnDestroy()
		{
			// Pairs with the subscription in Awake, so the handler stays attached for the
			// component's whole lifetime, including while it is disabled.
			this.park.OnGuestLeft.mainThreadEvent -= this.onGuestLeft;
		}

		private void onGuestLeft(Guest guest)
		{
			this.updateStatistics();
		}

		private void updateStatistics()
		{
			this.lastUpdate = Time.time;
			// GetComponentsInChildren also returns statsPanel's own RectTransform, hence the check
			// below that keeps the container itself.
			RectTransform[] componentsInChildren = this.statsPanel.GetComponentsInChildren<RectTransform>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (!(componentsInChildren[i] == this.statsPanel))
				{
					// Unity carries out Destroy after the current update, so the new panels are
					// created while the old ones still briefly exist.
					Object.Destroy(componentsInChildren[i].gameObject);
				}
			}
			// The non-short-circuit | evaluates all four appendCategory calls. With || every
			// category after the first successful one would be skipped.
			bool anyCategoryAppended = this.appendCategory(I18N.GetString("Guests"), this.getGuestsCategory()) | this.appendCategory(I18N.GetString("Employees"), this.getEmployeesCategory()) | this.appendCategory(I18N.GetString("Attractions"), this.getAttractionsCategory()) | this.appendCategory(I18N.GetString("Shops"), this.getShopsCategory());
			if (!anyCategoryAppended)
			{
				// A null title makes the panel hide its header and line, so only the message
				// shows.
				this.appendCategory(null, I18N.GetString("No statistics are available."));
			}
		}

		private string getGuestsCategory()
		{
			string categoryText = null;
			// Each stat is passed as a delegate, so its value is computed only when appendStat
			// finds the stat unlocked.
			this.appendStat(ref categoryText, "statTotalGuests", I18N.GetString("Total guests"), new Func<string>(this.getTotalGuests));
			this.appendStat(ref categoryText, "statsCustomersLastMonth", I18N.GetString("Customers last month"), new Func<string>(this.getCustomersLastMonth));
			this.appendStat(ref categoryText, "statMissedCustomersLastMonth", I18N.GetString("Missed customers last month"), new Func<string>(this.getMissedCustomersLastMonth));
			this.appendStat(ref categoryText, "statAvgTimeInPark", I18N.GetString("Average time in park"), new Func<string>(this.getTimeInPark));
			this.appendStat(ref categoryText, "statAvgMoneySpent", I18N.GetString("Average money spent"), new Func<string>(this.getMoneySpent));
			this.appendStat(ref categoryText, "statAvgAttractionsVisited", I18N.GetString("Average number of attractions visited"), new Func<string>(this.getAttractionsVisited));
			this.appendStat(ref categoryText, "statAvgQueueTime", I18N.GetString("Average queue time"), new Func<string>(this.getQueueTime));
			this.appendStat(ref categoryText, "statAvgFoodConsumed", I18N.GetString("Average amount of food consumed"), new Func<string>(this.getFoodConsumed));
			return categoryText;
		}

		private string getEmployeesCategory()
		{
			string categoryText = null;
			this.appendStat(ref categoryText, "statTotalFootpathsSwept", I18N.GetString("Total footpaths swept"), new Func<string>(this.getFootpathsSwept));
			this.appendStat(ref categoryText, "statTotalTrashBinsEmptied", I18N.GetString("Total trash bins emptied"), new Func<string>(this.getTrashBinsEmptied));
			this.appendStat(ref categoryText, "statTotalToiletsScrubbed", I18N.GetString("Total toilets scrubbed"), new Func<string>(this.getToiletsScrubbed));
			this.appendStat(ref categoryText, "statTotalCratesDelivered", I18N.GetString("Total crates delivered"), new Func<string>(this.getCratesDelivered));
			this.appendStat(ref categoryText, "statTotalAttractionsRepaired", I18N.GetString("Total attractions repaired"), new Func<string>(this.getAttractionsRepaired));
			this.appendStat(ref categoryText, "statTotalAttractionsMaintained", I18N.GetString("Total attractions maintained"), new Func<string>(this.getAttractionsMaintained));
			this.appendStat(ref categoryText, "statTotalPathAttachmentsRepaired", I18N.GetString("Total vandalized objects repaired"), new Func<string>(this.getPathAttachmentsRepaired));
			this.appendStat(ref categoryText, "statTotalVandalsCaught", I18N.GetString("Total vandals caught"), new Func<string>(this.getVandalsCaught));
			this.appendStat(ref categoryText, "statTotalGuestsEntertained", I18N.GetString("Total guests entertained"), new Func<string>(this.getGuestsEntertained));
			return categoryText;
		}

		private string getAttractionsCategory()
		{
			string categoryText = null;
			this.appendStat(ref categoryText, "statTotalAttractionBreakdowns", I18N.GetString("Total attraction breakdowns"), new Func<string>(this.getAttractionBreakdowns));
			this.appendStat(ref categoryText, "statTotalAttractionRevenue", I18N.GetString("Total attraction revenue"), new Func<string>(this.getAttractionRevenue));
			this.appendStat(ref categoryText, "statTotalAttractionProfit", I18N.GetString("Total attraction profit"), new Func<string>(this.getAttractionProfit));
			this.appendStat(ref categoryText, "statTotalAttractionCustomers", I18N.GetString("Total attraction customers"), new Func<string>(this.getAttractionCustomers));
			this.appendStat(ref categoryText, "statMostProfitableAttraction", I18N.GetString("Most profitable attraction"), new Func<string>(this.getMostProfitableAttraction));
			return categoryText;
		}

		private string getShopsCategory()
		{
			string categoryText = null;
			this.appendStat(ref categoryText, "statTotalShopRevenue", I18N.GetString("Total shop revenue"), new Func<string>(this.getShopRevenue));
			this.appendStat(ref categoryText, "statTotalShopProfit", I18N.GetString("Total shop profit"), new Func<string>(this.getShopProfit));
			this.appendStat(ref categoryText, "statMostProfitableShop", I18N.GetString("Most profitable shop"), new Func<string>(this.getMostProfitableShop));
			return categoryText;
		}

		private string getTotalGuests()
		{
			return TextUtility.formatNumber(this.park.parkInfo.totalGuests);
		}

		private string getMissedCustomersLastMonth()
		{
			return TextUtility.formatNumber(this.park.parkInfo.customersMissedLastMonth);
		}

		private string getCustomersLastMonth()
		{
			return TextUtility.formatNumber(this.park.parkInfo.customersLastMonth);
		}

		private string getTimeInPark()
		{
			// The cast truncates the average toward zero before formatting.
			return TextUtility.formatTime((int)this.park.parkInfo.AverageTimeInPark);
		}

		private string getMoneySpent()
		{
			return TextUtility.formatMoney(this.park.parkInfo.AverageMoneySpent);
		}

		private string getAttractionsVisited()
		{
			return TextUtility.formatNumber(this.park.parkInfo.AverageRidesVisited, 0);
		}

		private string getQueueTime()
		{
			// The average is taken over attractions; with no attractions the division is skipped
			// and the result is 0.
			float averageWaitingTime = 0f;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				averageWaitingTime += attractions[i].getAverageWaitingTime();
			}
			if (attractions.Count != 0)
			{
				averageWaitingTime /= attractions.Count;
			}
			// This rounds to the nearest multiple of 15. Example: 37 / 15 = 2.47, which rounds to
			// 2 and gives 30. Mathf.RoundToInt sends exact halves to the even integer, so 22.5 /
			// 15 = 1.5 gives 2, or 30.
			return TextUtility.formatTime(Mathf.RoundToInt(averageWaitingTime / 15f) * 15);
		}

		private string getFoodConsumed()
		{
			return TextUtility.formatNumber(this.park.parkInfo.AverageFoodConsumed, 0);
		}

		private string getFootpathsSwept()
		{
			// Each employee total below follows this pattern: it sums one counter over employees
			// of a single subtype, found with as, and skips every other employee.
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Janitor janitor = employees[i] as Janitor;
				if (janitor != null)
				{
					total += janitor.footpathsSwept;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getTrashBinsEmptied()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Janitor janitor = employees[i] as Janitor;
				if (janitor != null)
				{
					total += janitor.trashBinsEmptied;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getToiletsScrubbed()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Janitor janitor = employees[i] as Janitor;
				if (janitor != null)
				{
					total += janitor.toiletsScrubbed;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getCratesDelivered()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				// Only Handyman instances count toward crates delivered.
				Handyman handyman = employees[i] as Handyman;
				if (handyman != null)
				{
					total += handyman.cratesDelivered;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getAttractionsRepaired()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				// Mechanics supply three separate totals: repairs, maintenance and path attachment
				// repairs.
				Mechanic mechanic = employees[i] as Mechanic;
				if (mechanic != null)
				{
					total += mechanic.ridesRepaired;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getAttractionsMaintained()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Mechanic mechanic = employees[i] as Mechanic;
				if (mechanic != null)
				{
					total += mechanic.ridesMaintained;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getPathAttachmentsRepaired()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Mechanic mechanic = employees[i] as Mechanic;
				if (mechanic != null)
				{
					total += mechanic.pathAttachmentsRepaired;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getVandalsCaught()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				// Only Security employees count toward vandals caught.
				Security security = employees[i] as Security;
				if (security != null)
				{
					total += security.vandalsCaught;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getGuestsEntertained()
		{
			int total = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				// Only Entertainer employees count toward guests entertained.
				Entertainer entertainer = employees[i] as Entertainer;
				if (entertainer != null)
				{
					total += entertainer.guestsEntertained;
				}
			}
			return TextUtility.formatNumber(total);
		}

		private string getAttractionRevenue()
		{
			float revenue = 0f;
			// Revenue and profit totals add getSum over every entry of the monthly transaction
			// list, so they cover the whole recorded history.
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions month in monthlyTransactions)
			{
				revenue += month.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION);
			}
			return TextUtility.formatMoney(revenue);
		}

		private string getAttractionProfit()
		{
			float profit = 0f;
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions month in monthlyTransactions)
			{
				// The maintenance sum is added, not subtracted, to admissions; whether it lowers
				// the total depends on the sign getSum returns for costs.
				profit += month.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION) + month.getSum(MonthlyTransactions.Transaction.RIDE_MAINTENANCE);
			}
			return TextUtility.formatMoney(profit);
		}

		private string getShopRevenue()
		{
			float revenue = 0f;
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions month in monthlyTransactions)
			{
				// Shop revenue combines shop admission, food and souvenir sums.
				revenue += month.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION) + month.getSum(MonthlyTransactions.Transaction.FOOD) + month.getSum(MonthlyTransactions.Transaction.SOUVENIR);
			}
			return TextUtility.formatMoney(revenue);
		}

		private string getShopProfit()
		{
			float profit = 0f;
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions month in monthlyTransactions)
			{
				// Shop profit is the revenue categories plus the SUPPLIES sum, added like
				// maintenance for attractions.
				profit += month.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION) + month.getSum(MonthlyTransactions.Transaction.FOOD) + month.getSum(MonthlyTransactions.Transaction.SOUVENIR) + month.getSum(MonthlyTransactions.Transaction.SUPPLIES);
			}
			return TextUtility.formatMoney(profit);
		}

		private string getAttractionCustomers()
		{
			int total = 0;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				// Adds customersCount and breakdowns as stored on each attraction.
				total += attractions[i].customersCount;
			}
			return TextUtility.formatNumber(total);
		}

		private string getAttractionBreakdowns()
		{
			int total = 0;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				total += attractions[i].breakdowns;
			}
			return TextUtility.formatNumber(total);
		}

		/// <summary>
		/// Picks the attraction whose second-to-last history entry has the highest totalProfit. For
		/// example, with 3 entries it reads index 1. Attractions with fewer than 2 entries are
		/// skipped.
		/// </summary>
		private string getMostProfitableAttraction()
		{
			Attraction attraction = null;
			float highestProfit = 0f;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = attractions[i].transactionHistories.getHistories();
				if (histories.Count >= 2)
				{
					float totalProfit = histories[histories.Count - 2].totalProfit;
					// The null test lets the first candidate win even when its profit is below the
					// starting 0. Example: profits -5 then -3 select the second. On a tie the
					// earlier attraction stays.
					if (attraction == null || totalProfit > highestProfit)
					{
						highestProfit = totalProfit;
						attraction = attractions[i];
					}
				}
			}
			if (attraction == null)
			{
				// This is returned when no attraction has at least two history entries.
				return "-";
			}
			return string.Format("{0} ({1})", attraction.getCustomizedName(), TextUtility.formatMoney(highestProfit));
		}

		private string getMostProfitableShop()
		{
			Shop shop = null;
			float highestProfit = 0f;
			ReadOnlyCollection<Shop> shops = this.park.getShops();
			for (int i = 0; i < shops.Count; i++)
			{
				// Only ProductShop instances are read for histories; any other Shop is skipped.
				ProductShop productShop = shops[i] as ProductShop;
				if (!(productShop == null))
				{
					ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> histories = productShop.transactionHistories.getHistories();
					if (histories.Count >= 2)
					{
						// Uses the same second-to-last entry and the same
						// first-wins-then-strictly-greater rule as the attraction search.
						float totalProfit = histories[histories.Count - 2].totalProfit;
						if (shop == null || totalProfit > highestProfit)
						{
							highestProfit = totalProfit;
							shop = productShop;
						}
					}
				}
			}
			if (shop == null)
			{
				return "-";
			}
			return string.Format("{0} ({1})", shop.getCustomizedName(), TextUtility.formatMoney(highestProfit));
		}

		/// <summary>
		/// The result starts as null, meaning nothing has been appended yet. The first unlocked
		/// stat becomes the whole string, and each later one follows a newline. If no stat is
		/// unlocked, the result stays null and the category is dropped.
		/// </summary>
		private void appendStat(ref string result, string referenceName, string name, Func<string> value)
		{
			// Without a scenario the research check is skipped and every stat is shown.
			if (this.park.scenario != null && !this.park.scenario.research.isUnlocked(referenceName))
			{
				return;
			}
			// <b> is TextMeshPro rich text, which bolds the label before the value.
			string statLine = string.Format("<b>{0}:</b> {1}", name, value());
			if (result == null)
			{
				result = statLine;
				return;
			}
			result = result + "\n" + statLine;
		}

		/// <summary>
		/// Returns whether a panel was created; a null content string creates nothing and returns
		/// false.
		/// </summary>
		private bool appendCategory(string categoryName, string content)
		{
			if (content == null)
			{
				return false;
			}
			ParkStatsPanel parkStatsPanel = Object.Instantiate<ParkStatsPanel>(this.parkStatsPanelGO);
			parkStatsPanel.title = categoryName;
			parkStatsPanel.text = content;
			// Passing false to SetParent keeps the panel's local layout values instead of
			// preserving its world position under the new parent.
			parkStatsPanel.GetComponent<RectTransform>().SetParent(this.statsPanel, false);
			return true;
		}
	}
}
