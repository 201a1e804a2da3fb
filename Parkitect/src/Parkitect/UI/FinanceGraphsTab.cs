/*
 * Draws up to twelve months of park history as line series on a shared axis graph, one series per
 * toggle, with the category dropdown choosing which set of toggles is built. Each toggle is
 * wrapped in a GraphToggle that holds a selector for the per-month value. Turning a toggle on
 * loads a series from the park's monthly transactions, and turning it off deletes that series.
 * Switching category empties the toggle list, deletes every series and destroys the toggle
 * objects, then creates the new set. While the tab is enabled, each month change reloads the
 * series of the toggles that are on, and each category sets its own tooltip formatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class FinanceGraphsTab : MonoBehaviour
    {
	    [SerializeField]
	    private WMG_Axis_Graph graph;
	    
	    [SerializeField]
	    private Transform graphTypesParent;

	    [SerializeField]
	    private Toggle graphTypeToggleGO;
	    
	    [SerializeField]
	    private RectTransform graphSpacerGO;
	    
	    [SerializeField]
	    private TextMeshProUGUI graphLabelGO;

	    [SerializeField]
	    private TMP_Dropdown graphCategoryDropdown;

	    [SerializeField]
	    private Color[] lineColors;

	    /// <summary>
	    /// Number of past months plotted. load takes at most this many entries, ending just before
	    /// the newest one.
	    /// </summary>
	    private const int rangeMonths = 12;
        
        /// <summary>
        /// Every GraphToggle of the current category, in creation order. refreshGraph walks this
        /// list and onGraphCategoryChanged empties it.
        /// </summary>
        private List<GraphToggle> activeGraphToggles = new List<GraphToggle>();
        
        void Start()
        {
            graph.Init();

            // The order of these options fixes the indices that onGraphCategoryChanged expects: 0
            // is finances, 1 is park rating and 2 is population.
            graphCategoryDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Finances")));
            graphCategoryDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Park Rating")));
            graphCategoryDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("Population")));
            graphCategoryDropdown.RefreshShownValue();
            
            // Finances is built first, which matches the first dropdown option.
            loadFinanceOptions();
        }
        
        protected void OnEnable()
        {
            // The handler is subscribed only while the tab is enabled, so a hidden tab does not
            // reload series each month.
            EventManager.Instance.OnMonthChanged += refreshGraph;
        }
        
        protected void OnDisable()
        {
            EventManager.Instance.OnMonthChanged -= refreshGraph;
        }

        private void refreshGraph()
        {
            foreach (GraphToggle graphToggle in activeGraphToggles)
            {
                // Toggles that are off have no series, so only the ones that are on are rebuilt.
                // unload runs first so that load does not leave a second copy of the same series.
                if (graphToggle.toggle.isOn)
                {
                    graphToggle.unload();
                    graphToggle.load();
                }
            }
        }

        private void loadFinanceOptions()
        {
            // Setting isOn to true fires the toggle's onValueChanged listener, which loads the
            // balance series right away. No colour index is passed, so the label and line stay
            // white.
            addGraphToggle(0, I18N.GetString("Balance"), monthlyTransaction => monthlyTransaction.endOfMonthBalance).isOn = true;

            Instantiate(graphSpacerGO).SetParent(graphTypesParent, false);

            TextMeshProUGUI sectionLabel = Instantiate(graphLabelGO);
            sectionLabel.text = I18N.GetString("Profit");
            sectionLabel.transform.SetParent(graphTypesParent, false);

            int i = 0;
            // Adds one profit toggle per transaction group, placed after a spacer and a "Profit"
            // heading.
            foreach (MonthlyTransactions.Group group in Enum.GetValues(typeof(MonthlyTransactions.Group)))
            {
                MonthlyTransactions.Group usedGroup = group;
                // Arguments are evaluated left to right, so the option index reads i before i++
                // increments it. The first group gets option 1 and colour 0, the second gets
                // option 2 and colour 1. The lambda captures usedGroup, the copy made for this
                // pass.
                addGraphToggle(i + 1, MonthlyTransactions.getGroupName(group), monthlyTransaction => monthlyTransaction.getProfit(usedGroup), i++);
            }

            graph.theTooltip.tooltipLabeler = tooltipLabelerMoney;
        }
        
        private void loadParkRatingOptions()
        {
            // Ratings are multiplied by 100 so the percent tooltip set below shows them as
            // percentages; for example, 0.85 becomes 85.
            addGraphToggle(0, I18N.GetString("Overall"), monthlyTransaction => monthlyTransaction.endOfMonthRatingOverall * 100f, 0).isOn = true;
            addGraphToggle(1, I18N.GetString("Happiness"), monthlyTransaction => monthlyTransaction.endOfMonthRatingHappiness * 100f, 1);
            addGraphToggle(2, I18N.GetString("Tiredness"), monthlyTransaction => monthlyTransaction.endOfMonthRatingTiredness * 100f, 2);
            addGraphToggle(3, I18N.GetString("Hunger"), monthlyTransaction => monthlyTransaction.endOfMonthRatingHunger * 100f, 3);
            addGraphToggle(4, I18N.GetString("Thirst"), monthlyTransaction => monthlyTransaction.endOfMonthRatingThirst * 100f, 4);
            addGraphToggle(5, I18N.GetString("Experiences"), monthlyTransaction => monthlyTransaction.endOfMonthRatingExperiences * 100f, 5);
            addGraphToggle(6, I18N.GetString("Decoration"), monthlyTransaction => monthlyTransaction.endOfMonthRatingDecoration * 100f, 6);
            addGraphToggle(7, I18N.GetString("Prices"), monthlyTransaction => monthlyTransaction.endOfMonthRatingPriceSatisfaction * 100f, 7);
            addGraphToggle(8, I18N.GetString("Cleanliness"), monthlyTransaction => monthlyTransaction.endOfMonthRatingCleanliness * 100f, 8);
            
            graph.theTooltip.tooltipLabeler = tooltipLabelerPercent;
        }

        private void loadPopulationOptions()
        {
            addGraphToggle(0, I18N.GetString("Population"), monthlyTransaction => monthlyTransaction.endOfMonthParkPopulation, 0).isOn = true;
            
            // Population is a count, so this tooltip rounds it to a whole number.
            graph.theTooltip.tooltipLabeler = tooltipLabelerInteger;
        }

	    /// <summary>
	    /// Builds a toggle under graphTypesParent with a label coloured from lineColors, wraps it
	    /// in a GraphToggle and records it in activeGraphToggles. The caller decides whether to
	    /// turn it on. optionIndex is not read here.
	    /// </summary>
	    private Toggle addGraphToggle(int optionIndex, string label, GetGraphData getGraphData, int colorIndex = -1)
	    {
		    Toggle toggle = Instantiate(graphTypeToggleGO);
			// The toggle is set off before the listener is attached, so no series loads when it is
			// created.
			toggle.isOn = false;
			TextMeshProUGUI text = toggle.GetComponentInChildren<TextMeshProUGUI>();
			text.text = label;
			Color color = Color.white;
			// A negative or too-large colour index falls back to white, and that colour is also
			// used for the series line.
			if(colorIndex >= 0 && colorIndex < lineColors.Length)
				color = lineColors[colorIndex];
			text.color = color;
	        
			GraphToggle graphToggle = new GraphToggle(graph, toggle, getGraphData, color);
	        
			// When the toggle turns on, its series loads; when it turns off, the series is
			// deleted.
			toggle.onValueChanged.AddListener(selected =>
			{
				if (!selected)
				{
					graphToggle.unload();
					return;
				}
	            
				graphToggle.load();
			});
	        
			toggle.transform.SetParent(graphTypesParent, false);

			activeGraphToggles.Add(graphToggle);
			
			return toggle;
	    }

	    public void onGraphCategoryChanged(int categoryIndex)
	    {
		    // The old GraphToggles are dropped from the list. Their series are removed by the
		    // deletion loop below, not through unload.
		    activeGraphToggles.Clear();

		    // The count is read once, so deleteSeries runs exactly that many times.
		    int y = graph.lineSeries.Count;
		    
		    for(int i=0; i < y; i++)
			    graph.deleteSeries();
		    
		    foreach (Transform child in graphTypesParent)
		    {
			    // Removes the old toggles, spacer and heading. A new set is then added by the
			    // matching load method below.
			    Destroy(child.gameObject);
		    }

		    // An index other than 0, 1 or 2 leaves the graph empty with no toggles.
		    if (categoryIndex == 0)
			    loadFinanceOptions();
		    else if (categoryIndex == 1)
			    loadParkRatingOptions();
		    else if (categoryIndex == 2)
			    loadPopulationOptions();
	    }

	    /// <summary>
	    /// Maps one month's transactions to the y value plotted for that month.
	    /// </summary>
	    private delegate float GetGraphData(MonthlyTransactions monthlyTransaction);
        /// <summary>
        /// Links one toggle to at most one graph series. series is null while the toggle is off.
        /// </summary>
        private class GraphToggle
        {
	        private GetGraphData getGraphData;
	        private Color color;

	        private WMG_Axis_Graph graph;
	        private WMG_Series series;

	        public GraphToggle(WMG_Axis_Graph graph, Toggle toggle, GetGraphData getGraphData, Color color)
	        {
		        this.graph = graph;
		        this.toggle = toggle;
		        this.getGraphData = getGraphData;
		        this.color = color;
	        }
            
            public Toggle toggle { get; private set; }
	        
	        public void unload()
	        {
		        if (series != null)
		        {
			        // The graph keeps its series by game object, so the index is found through
			        // series.gameObject before deleting.
			        int index = graph.lineSeries.IndexOf(series.gameObject);

			        graph.deleteSeriesAt(index);
			        // The y range is refit to the series that remain.
			        graph.updateYAxisMinMaxFinancial();

			        series = null;
		        }
	        }

	        public void load()
	        {
		        series = graph.addSeries();
		        // Fully transparent points leave only the line visible.
		        series.pointColor = new Color(0f, 0f, 0f, 0f);
		        series.lineColor = color;
		        
		        List<Vector2> points = new List<Vector2>();
		        
		        // The x-axis labels are shared by all series and are rewritten on every load. All
		        // series cover the same months, so the labels come out the same each time.
		        graph.xAxis.axisLabels.Clear();

		        List<MonthlyTransactions> transactions = GameController.Instance.park.parkInfo.getMonthlyTransactions();

		        int j = 0;
		        // The newest entry is left out and at most twelve earlier ones are taken. With 20
		        // entries, i runs 7 to 18 and gives points at x 0 to 11. With 5 entries, i runs 0
		        // to 3. With one entry there are no points.
		        for (int i = Mathf.Max(0, transactions.Count - 1 - rangeMonths); i < transactions.Count - 1; i++)
		        {
			        MonthlyTransactions monthlyTransaction = transactions[i];
			        
			        points.Add(new Vector2(j, getGraphData(monthlyTransaction)));
			        graph.xAxis.axisLabels.Add(TextUtility.formatDateShort(monthlyTransaction.month, monthlyTransaction.year));
			        
			        j++;
		        }
		        
		        series.pointValues.SetList(points);
		        
		        // The axis always spans twelve slots, so a shorter history fills only its left
		        // part.
		        graph.xAxis.AxisMinValue = 0;
		        graph.xAxis.AxisMaxValue = 11;
		        graph.xAxis.AxisNumTicks = 12;
				
		        graph.updateYAxisMinMaxFinancial();
	        }
        }

        private string tooltipLabelerMoney (WMG_Series series, WMG_Node node)
        {
	        // Tooltip text for finance series: formats the hovered node's y value as money.
	        return TextUtility.formatMoney(series.getNodeValue(node).y);
        }

        private string tooltipLabelerPercent (WMG_Series series, WMG_Node node)
        {
	        // Used for park ratings, whose values were already scaled to the range 0 to 100.
	        return TextUtility.formatNumber(series.getNodeValue(node).y, 2) + "%" ;
        }
        
        private string tooltipLabelerDefault (WMG_Series series, WMG_Node node)
        {
	        return TextUtility.formatNumber(series.getNodeValue(node).y, 2) ;
        }
        
        private string tooltipLabelerInteger (WMG_Series series, WMG_Node node)
        {
	        // Rounds to the nearest whole number before formatting, for population counts.
	        return TextUtility.formatNumber(Mathf.RoundToInt(series.getNodeValue(node).y)) ;
        }
    }
}
