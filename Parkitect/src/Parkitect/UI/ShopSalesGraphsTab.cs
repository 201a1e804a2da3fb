/*
 * A shop's sales graphs tab shows up to twelve months of transaction history as line series on one
 * axis graph. After setObject stores the shop, Start initialises the graph and adds one toggle for
 * total profit plus one per selected product. Each toggle owns a GraphToggle, which adds its
 * series when switched on and removes it when switched off. While the tab is enabled, every month
 * change rebuilds the series that are switched on, so their data and x-axis labels stay current.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopSalesGraphsTab : ObjectInfoTab<Shop>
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

        /// <summary>
        /// Line colours for the product series, taken by product position. The Total series and any
        /// product beyond the end of this array are drawn white.
        /// </summary>
        [SerializeField]
        private Color[] lineColors;

        private ProductShop shop;

        /// <summary>
        /// Number of months shown and the fixed x-axis span, 0 to 11.
        /// </summary>
        private const int rangeMonths = 12;

        private List<GraphToggle> activeGraphToggles = new List<GraphToggle>();

        /// <summary>
        /// The graph must be initialised before any series is added. Toggles are built only when a
        /// ProductShop was set, so they reflect the selected products at that moment.
        /// </summary>
        private void Start()
        {
            graph.Init();
            if (shop != null)
            {
                loadFinanceOptions();
            }
        }

        public override void setObject(Shop shop)
        {
            base.setObject(shop);
            this.shop = shop as ProductShop;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventManager.Instance.OnMonthChanged += refreshGraph;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventManager.Instance.OnMonthChanged -= refreshGraph;
        }

        /// <summary>
        /// Reloading (unload then load) replaces each visible series and rewrites the shared x-axis
        /// labels from the latest history.
        /// </summary>
        private void refreshGraph()
        {
            foreach (var toggle in activeGraphToggles)
            {
                if (toggle.toggle.isOn)
                {
                    toggle.unload();
                    toggle.load();
                }
            }  
        }

        private void loadFinanceOptions()
        {
            // The Total toggle is switched on straight away, and its value-changed listener loads
            // the total-profit series, so the tab opens with that line drawn.
            addGraphToggle(0, I18N.GetString("Total"),
                delegate(ShopTransactionHistories.HistoryEntry transactionHistory)
                {
                    return transactionHistory.totalProfit;
                }).isOn = true;

            var graphSpacer = Instantiate(graphSpacerGO);
            graphSpacer.transform.SetParent(graphTypesParent, false);
            var graphLabel = Instantiate(graphLabelGO);
            graphLabel.text = I18N.GetString("Products");
            graphLabel.transform.SetParent(graphTypesParent, false);
            var i = 0;
            foreach (var product in shop.selectedProducts)
            {
                // The reference name is copied into a local so each delegate reads the sales of
                // its own product.
                var referenceName = product.getReferenceName();
                addGraphToggle(i + 1, product.getName(),
                    delegate(ShopTransactionHistories.HistoryEntry transactionHistory)
                    {
                        return transactionHistory.getSales(referenceName);
                    }, i);
                i++;
            }

            graph.theTooltip.tooltipLabeler = tooltipLabelerMoney;
        }

        /// <summary>
        /// Builds one labelled toggle, colours its text to match its line and wires it to a new
        /// GraphToggle. The toggle starts off, so a series is loaded only when it is switched on.
        /// </summary>
        private Toggle addGraphToggle(int optionIndex, string label, GetGraphData getGraphData, int colorIndex = -1)
        {
            var newPriceToggle = Instantiate(graphTypeToggleGO);
            newPriceToggle.isOn = false;
            var newText = newPriceToggle.GetComponentInChildren<TextMeshProUGUI>();
            newText.text = label;

            var color = Color.white;
            if (colorIndex >= 0 && colorIndex < lineColors.Length)
            {
                color = lineColors[colorIndex];
            }

            newText.color = color;

            var graphToggle = new GraphToggle(graph, newPriceToggle, shop, getGraphData, color);

            newPriceToggle.onValueChanged.AddListener(delegate(bool selected)
            {
                if (!selected)
                {
                    graphToggle.unload();
                }
                else
                {
                    graphToggle.load();
                }
            });
            newPriceToggle.transform.SetParent(graphTypesParent, false);

            activeGraphToggles.Add(graphToggle);

            return newPriceToggle;
        }

        /// <summary>
        /// Tooltips show a point's y value formatted as money.
        /// </summary>
        private string tooltipLabelerMoney(WMG_Series series, WMG_Node node)
        {
            return TextUtility.formatMoney(series.getNodeValue(node).y);
        }

        private delegate float GetGraphData(ShopTransactionHistories.HistoryEntry historyEntry);

        /// <summary>
        /// Holds one data series on the shared graph. series is non-null only while that line is
        /// displayed.
        /// </summary>
        private class GraphToggle
        {
            private Shop shop;

            private WMG_Axis_Graph graph;

            private GetGraphData getGraphData;

            private Color color;

            private WMG_Series series;

            public GraphToggle(WMG_Axis_Graph graph, Toggle toggle, Shop shop, GetGraphData getGraphData, Color color)
            {
                this.graph = graph;
                this.toggle = toggle;
                this.shop = shop;
                this.getGraphData = getGraphData;
                this.color = color;
            }

            public Toggle toggle { get; private set; }

            /// <summary>
            /// Removing the series from the graph's line list by its position, then rescaling the y
            /// axis, lets the remaining lines fill the range. Calling this when nothing is loaded
            /// does nothing.
            /// </summary>
            public void unload()
            {
                if (series != null)
                {
                    var index = graph.lineSeries.IndexOf(series.gameObject);

                    graph.deleteSeriesAt(index);

                    graph.updateYAxisMinMaxFinancial();

                    series = null;
                }
            }

            public void load()
            {
                // Points are made fully transparent so only the line shows.
                series = graph.addSeries();
                series.pointColor = new Color(0, 0, 0, 0);
                series.lineColor = color;
                List<Vector2> points = new List<Vector2>();

                // The x-axis labels are shared by all series, so each load clears them and writes
                // them again from its own pass over the same history.
                graph.xAxis.axisLabels.Clear();

                var historyEntries = shop.transactionHistories.getHistories();
                var x = 0;
                // The last history entry is never plotted, and at most twelve entries before it
                // are. With 20 entries i runs from 7 to 18, giving 12 points. With 5 entries i
                // runs from 0 to 3, giving 4 points. With none the loop does not run.
                for (int i = Mathf.Max(0, historyEntries.Count - 1 - rangeMonths); i < historyEntries.Count - 1; i++)
                {
                    var historyEntry = historyEntries[i];
                    var yValue = getGraphData(historyEntry);

                    points.Add(new Vector2(x, yValue));
                    graph.xAxis.axisLabels.Add(TextUtility.formatDateShort(historyEntry.month, historyEntry.year));

                    x += 1;
                }

                series.pointValues.SetList(points);

                // The x range stays fixed at twelve slots even when fewer points exist, so short
                // histories take up only the left part of the graph.
                graph.xAxis.AxisMinValue = 0f;
                graph.xAxis.AxisMaxValue = rangeMonths - 1;
                graph.xAxis.AxisNumTicks = rangeMonths;

                graph.updateYAxisMinMaxFinancial();
            }
        }
    }
}
