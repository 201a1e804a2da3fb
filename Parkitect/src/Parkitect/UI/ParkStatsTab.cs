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

		private Park park;

		private float lastUpdate;

		private void Awake()
		{
			this.park = GameController.Instance.park;
			this.updateStatistics();
			this.park.OnGuestLeft.mainThreadEvent += this.onGuestLeft;
		}

		private void Update()
		{
			if (Time.time - this.lastUpdate > 30f)
			{
				this.updateStatistics();
			}
		}

		private void OnDestroy()
		{
			this.park.OnGuestLeft.mainThreadEvent -= this.onGuestLeft;
		}

		private void onGuestLeft(Guest guest)
		{
			this.updateStatistics();
		}

		private void updateStatistics()
		{
			this.lastUpdate = Time.time;
			RectTransform[] componentsInChildren = this.statsPanel.GetComponentsInChildren<RectTransform>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (!(componentsInChildren[i] == this.statsPanel))
				{
					Object.Destroy(componentsInChildren[i].gameObject);
				}
			}
			bool flag = this.appendCategory(I18N.GetString("Guests"), this.getGuestsCategory()) | this.appendCategory(I18N.GetString("Employees"), this.getEmployeesCategory()) | this.appendCategory(I18N.GetString("Attractions"), this.getAttractionsCategory()) | this.appendCategory(I18N.GetString("Shops"), this.getShopsCategory());
			if (!flag)
			{
				this.appendCategory(null, I18N.GetString("No statistics are available."));
			}
		}

		private string getGuestsCategory()
		{
			string text = null;
			this.appendStat(ref text, "statTotalGuests", I18N.GetString("Total guests"), new Func<string>(this.getTotalGuests));
			this.appendStat(ref text, "statsCustomersLastMonth", I18N.GetString("Customers last month"), new Func<string>(this.getCustomersLastMonth));
			this.appendStat(ref text, "statMissedCustomersLastMonth", I18N.GetString("Missed customers last month"), new Func<string>(this.getMissedCustomersLastMonth));
			this.appendStat(ref text, "statAvgTimeInPark", I18N.GetString("Average time in park"), new Func<string>(this.getTimeInPark));
			this.appendStat(ref text, "statAvgMoneySpent", I18N.GetString("Average money spent"), new Func<string>(this.getMoneySpent));
			this.appendStat(ref text, "statAvgAttractionsVisited", I18N.GetString("Average number of attractions visited"), new Func<string>(this.getAttractionsVisited));
			this.appendStat(ref text, "statAvgQueueTime", I18N.GetString("Average queue time"), new Func<string>(this.getQueueTime));
			this.appendStat(ref text, "statAvgFoodConsumed", I18N.GetString("Average amount of food consumed"), new Func<string>(this.getFoodConsumed));
			return text;
		}

		private string getEmployeesCategory()
		{
			string text = null;
			this.appendStat(ref text, "statTotalFootpathsSwept", I18N.GetString("Total footpaths swept"), new Func<string>(this.getFootpathsSwept));
			this.appendStat(ref text, "statTotalTrashBinsEmptied", I18N.GetString("Total trash bins emptied"), new Func<string>(this.getTrashBinsEmptied));
			this.appendStat(ref text, "statTotalToiletsScrubbed", I18N.GetString("Total toilets scrubbed"), new Func<string>(this.getToiletsScrubbed));
			this.appendStat(ref text, "statTotalCratesDelivered", I18N.GetString("Total crates delivered"), new Func<string>(this.getCratesDelivered));
			this.appendStat(ref text, "statTotalAttractionsRepaired", I18N.GetString("Total attractions repaired"), new Func<string>(this.getAttractionsRepaired));
			this.appendStat(ref text, "statTotalAttractionsMaintained", I18N.GetString("Total attractions maintained"), new Func<string>(this.getAttractionsMaintained));
			this.appendStat(ref text, "statTotalPathAttachmentsRepaired", I18N.GetString("Total vandalized objects repaired"), new Func<string>(this.getPathAttachmentsRepaired));
			this.appendStat(ref text, "statTotalVandalsCaught", I18N.GetString("Total vandals caught"), new Func<string>(this.getVandalsCaught));
			this.appendStat(ref text, "statTotalGuestsEntertained", I18N.GetString("Total guests entertained"), new Func<string>(this.getGuestsEntertained));
			return text;
		}

		private string getAttractionsCategory()
		{
			string text = null;
			this.appendStat(ref text, "statTotalAttractionBreakdowns", I18N.GetString("Total attraction breakdowns"), new Func<string>(this.getAttractionBreakdowns));
			this.appendStat(ref text, "statTotalAttractionRevenue", I18N.GetString("Total attraction revenue"), new Func<string>(this.getAttractionRevenue));
			this.appendStat(ref text, "statTotalAttractionProfit", I18N.GetString("Total attraction profit"), new Func<string>(this.getAttractionProfit));
			this.appendStat(ref text, "statTotalAttractionCustomers", I18N.GetString("Total attraction customers"), new Func<string>(this.getAttractionCustomers));
			this.appendStat(ref text, "statMostProfitableAttraction", I18N.GetString("Most profitable attraction"), new Func<string>(this.getMostProfitableAttraction));
			return text;
		}

		private string getShopsCategory()
		{
			string text = null;
			this.appendStat(ref text, "statTotalShopRevenue", I18N.GetString("Total shop revenue"), new Func<string>(this.getShopRevenue));
			this.appendStat(ref text, "statTotalShopProfit", I18N.GetString("Total shop profit"), new Func<string>(this.getShopProfit));
			this.appendStat(ref text, "statMostProfitableShop", I18N.GetString("Most profitable shop"), new Func<string>(this.getMostProfitableShop));
			return text;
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
			float num = 0f;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				num += attractions[i].getAverageWaitingTime();
			}
			if (attractions.Count != 0)
			{
				num /= (float)attractions.Count;
			}
			return TextUtility.formatTime(Mathf.RoundToInt(num / 15f) * 15);
		}

		private string getFoodConsumed()
		{
			return TextUtility.formatNumber(this.park.parkInfo.AverageFoodConsumed, 0);
		}

		private string getFootpathsSwept()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Janitor janitor = employees[i] as Janitor;
				if (janitor != null)
				{
					num += janitor.footpathsSwept;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getTrashBinsEmptied()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Janitor janitor = employees[i] as Janitor;
				if (janitor != null)
				{
					num += janitor.trashBinsEmptied;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getToiletsScrubbed()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Janitor janitor = employees[i] as Janitor;
				if (janitor != null)
				{
					num += janitor.toiletsScrubbed;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getCratesDelivered()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Handyman handyman = employees[i] as Handyman;
				if (handyman != null)
				{
					num += handyman.cratesDelivered;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getAttractionsRepaired()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Mechanic mechanic = employees[i] as Mechanic;
				if (mechanic != null)
				{
					num += mechanic.ridesRepaired;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getAttractionsMaintained()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Mechanic mechanic = employees[i] as Mechanic;
				if (mechanic != null)
				{
					num += mechanic.ridesMaintained;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getPathAttachmentsRepaired()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Mechanic mechanic = employees[i] as Mechanic;
				if (mechanic != null)
				{
					num += mechanic.pathAttachmentsRepaired;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getVandalsCaught()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Security security = employees[i] as Security;
				if (security != null)
				{
					num += security.vandalsCaught;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getGuestsEntertained()
		{
			int num = 0;
			ReadOnlyCollection<Employee> employees = this.park.getEmployees();
			for (int i = 0; i < employees.Count; i++)
			{
				Entertainer entertainer = employees[i] as Entertainer;
				if (entertainer != null)
				{
					num += entertainer.guestsEntertained;
				}
			}
			return TextUtility.formatNumber(num);
		}

		private string getAttractionRevenue()
		{
			float num = 0f;
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions monthlyTransactions2 in monthlyTransactions)
			{
				num += monthlyTransactions2.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION);
			}
			return TextUtility.formatMoney(num);
		}

		private string getAttractionProfit()
		{
			float num = 0f;
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions monthlyTransactions2 in monthlyTransactions)
			{
				num += monthlyTransactions2.getSum(MonthlyTransactions.Transaction.RIDE_ADMISSION) + monthlyTransactions2.getSum(MonthlyTransactions.Transaction.RIDE_MAINTENANCE);
			}
			return TextUtility.formatMoney(num);
		}

		private string getShopRevenue()
		{
			float num = 0f;
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions monthlyTransactions2 in monthlyTransactions)
			{
				num += monthlyTransactions2.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION) + monthlyTransactions2.getSum(MonthlyTransactions.Transaction.FOOD) + monthlyTransactions2.getSum(MonthlyTransactions.Transaction.SOUVENIR);
			}
			return TextUtility.formatMoney(num);
		}

		private string getShopProfit()
		{
			float num = 0f;
			List<MonthlyTransactions> monthlyTransactions = this.park.parkInfo.getMonthlyTransactions();
			foreach (MonthlyTransactions monthlyTransactions2 in monthlyTransactions)
			{
				num += monthlyTransactions2.getSum(MonthlyTransactions.Transaction.SHOP_ADMISSION) + monthlyTransactions2.getSum(MonthlyTransactions.Transaction.FOOD) + monthlyTransactions2.getSum(MonthlyTransactions.Transaction.SOUVENIR) + monthlyTransactions2.getSum(MonthlyTransactions.Transaction.SUPPLIES);
			}
			return TextUtility.formatMoney(num);
		}

		private string getAttractionCustomers()
		{
			int num = 0;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				num += attractions[i].customersCount;
			}
			return TextUtility.formatNumber(num);
		}

		private string getAttractionBreakdowns()
		{
			int num = 0;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				num += attractions[i].breakdowns;
			}
			return TextUtility.formatNumber(num);
		}

		private string getMostProfitableAttraction()
		{
			Attraction attraction = null;
			float num = 0f;
			ReadOnlyCollection<Attraction> attractions = this.park.getAttractions();
			for (int i = 0; i < attractions.Count; i++)
			{
				ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = attractions[i].transactionHistories.getHistories();
				if (histories.Count >= 2)
				{
					float totalProfit = histories[histories.Count - 2].totalProfit;
					if (attraction == null || totalProfit > num)
					{
						num = totalProfit;
						attraction = attractions[i];
					}
				}
			}
			if (attraction == null)
			{
				return "-";
			}
			return string.Format("{0} ({1})", attraction.getCustomizedName(), TextUtility.formatMoney(num));
		}

		private string getMostProfitableShop()
		{
			Shop shop = null;
			float num = 0f;
			ReadOnlyCollection<Shop> shops = this.park.getShops();
			for (int i = 0; i < shops.Count; i++)
			{
				ProductShop productShop = shops[i] as ProductShop;
				if (!(productShop == null))
				{
					ReadOnlyCollection<ShopTransactionHistories.HistoryEntry> histories = productShop.transactionHistories.getHistories();
					if (histories.Count >= 2)
					{
						float totalProfit = histories[histories.Count - 2].totalProfit;
						if (shop == null || totalProfit > num)
						{
							num = totalProfit;
							shop = productShop;
						}
					}
				}
			}
			if (shop == null)
			{
				return "-";
			}
			return string.Format("{0} ({1})", shop.getCustomizedName(), TextUtility.formatMoney(num));
		}

		private void appendStat(ref string result, string referenceName, string name, Func<string> value)
		{
			if (this.park.scenario != null && !this.park.scenario.research.isUnlocked(referenceName))
			{
				return;
			}
			string text = string.Format("<b>{0}:</b> {1}", name, value());
			if (result == null)
			{
				result = text;
				return;
			}
			result = result + "\n" + text;
		}

		private bool appendCategory(string categoryName, string content)
		{
			if (content == null)
			{
				return false;
			}
			ParkStatsPanel parkStatsPanel = Object.Instantiate<ParkStatsPanel>(this.parkStatsPanelGO);
			parkStatsPanel.title = categoryName;
			parkStatsPanel.text = content;
			parkStatsPanel.GetComponent<RectTransform>().SetParent(this.statsPanel, false);
			return true;
		}
	}
}
