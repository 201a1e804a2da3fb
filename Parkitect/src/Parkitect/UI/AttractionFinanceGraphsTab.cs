/*
 * Draws an attraction's monthly revenue and expenses as two line series covering up to twelve
 * months. Start configures the legend and loads the data once, and while the tab is enabled every
 * month change rebuilds all series from the attraction's transaction histories. Tooltips show node
 * values formatted as money.
 */
using Parkitect.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Parkitect.UI
{
	public class AttractionFinanceGraphsTab : ObjectInfoTab<Attraction>
	{
		[SerializeField] private Color revenueColor;
		[SerializeField] private Color expensesColor;

		[SerializeField] private WMG_Axis_Graph graph;

		/// <summary>
		/// Window size in months; it sets both the number of history entries read and the fixed
		/// x-axis range.
		/// </summary>
		private const int rangeMonths = 12;

		private void Start()
		{
			graph.Init();
			graph.legend.legendEntryHeight = 10f;
			graph.legend.legendEntryFontSize = 10;
			graph.legend.legendEntryLinkSpacing = 5f;
			graph.legend.backgroundPadding = 4f;
			graph.legend.oppositeSideLegend = true;
			graph.legend.offset = 10f;
			graph.legend.hideLegend = false;

			loadGraphData();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			EventManager.Instance.OnMonthChanged += loadGraphData;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventManager.Instance.OnMonthChanged -= loadGraphData;
		}

		private string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
	    {
			return TextUtility.formatMoney(series.getNodeValue(node).y);
	    }

		private void loadGraphData()
		{
			// Deletes from the end so that the remaining indices stay valid while series are
			// removed.
			for (int i = graph.lineSeries.Count - 1; i >= 0; i--)
	        {
				graph.deleteSeriesAt(i);
	        }

			WMG_Series series = graph.addSeries();
			WMG_Series series2 = graph.addSeries();
			series2.seriesName = I18N.GetString("Revenue");
			// The first series is named Expenses and the second Revenue; their data is assigned
			// crosswise further down to match these names.
			series.seriesName = I18N.GetString("Expenses");

			// Fully transparent points, so only the lines are visible.
			series.pointColor = new Color(0, 0, 0, 0);
			series.lineColor = expensesColor;

			series2.pointColor = new Color(0, 0, 0, 0);
			series2.lineColor = revenueColor;

			List<Vector2> pointValues = new List<Vector2>();
			List<Vector2> pointValues2 = new List<Vector2>();

			graph.xAxis.axisLabels.Clear();

			ReadOnlyCollection<AttractionTransactionHistories.HistoryEntry> histories = getObject().transactionHistories.getHistories();
			int monthIndex = 0;
			// Reads at most twelve entries and never the last one. With 20 entries, i runs from 7
			// to 18 (12 points); with 5 entries, from 0 to 3 (4 points).
			for (int i = Mathf.Max(0, histories.Count - 1 - rangeMonths); i < histories.Count - 1; i++)
			{
				AttractionTransactionHistories.HistoryEntry historyEntry = histories[i];

				pointValues.Add(new Vector2(monthIndex, historyEntry.totalRevenue));
				// Expenses are negated before plotting.
				pointValues2.Add(new Vector2(monthIndex, -historyEntry.totalExpenses));

				graph.xAxis.axisLabels.Add(TextUtility.formatDateShort(historyEntry.month, historyEntry.year));

				monthIndex++;
			}

			series.pointValues.SetList(pointValues2);
			series2.pointValues.SetList(pointValues);

			// The axis is always 0 to 11 with 12 ticks, even when fewer points exist.
			graph.xAxis.AxisMinValue = 0;
			graph.xAxis.AxisMaxValue = rangeMonths - 1;
			graph.xAxis.AxisNumTicks = rangeMonths;
			graph.theTooltip.tooltipLabeler = tooltipLabelerMoney;

			graph.updateYAxisMinMaxFinancial();
		}
	}
}
