/*
 * Draws a GraphResult as one bar series with a title, axis titles, ten x-axis labels and a y
 * range. setSource flags a rebuild that runs at once when the component is active, or waits for
 * OnEnable while it is hidden.
 */
using UnityEngine;

namespace Parkitect.UI
{
	class GraphController : MonoBehaviour
	{
		private GraphResult result;

		[SerializeField] private WMG_Axis_Graph graph;
		private WMG_Series series;

		private bool refresh;
		public void setSource(GraphResult result)
		{
			this.result = result;
			refresh = true;
			refreshGraph();
		}

		private void OnEnable()
		{
			refreshGraph();
		}

		private void refreshGraph()
		{
			if (!isActiveAndEnabled) return;
			if (refresh && result != null)
			{
				if (series != null)
				{
					// Removes the previous series so that repeated sources don't stack bars on one
					// graph.
					graph.deleteSeries();
					series = null;
				}
				graph.graphTitleString = result.getGraphTitle();
				graph.xAxis.AxisTitleString = result.getXAxisTitle();
				graph.yAxis.AxisTitleString = result.getYAxisTitle();

				series = graph.addSeries();
				series.comboType = WMG_Series.comboTypes.bar;
				series.pointValues.SetList(result.getResults());

				graph.xAxis.axisLabels.Clear();
				graph.xAxis.AxisTick = 10;
				// Labels sit every 10 units: i = 0..9 asks formatXAxisLabel for 0, 10, … 90.
				for (int i = 0; i < 10; i++)
				{
					graph.xAxis.axisLabels.Add(result.formatXAxisLabel(i*10));
				}

				graph.updateYAxisMinMaxFinancial();
				refresh = false;
			}
		}
	}
}
