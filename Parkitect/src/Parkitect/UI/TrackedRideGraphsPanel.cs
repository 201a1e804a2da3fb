/*
 * Plots a tracked ride's per-point test statistics over time, drawing the current run as a live
 * line over a gray line for the previous run. setObject builds the list of graph kinds and fills
 * the dropdown in the same order, and OnEnable creates the two series once and activates a graph.
 * Each frame, Update appends new data points, trims the previous run to the current time and
 * rescales the axes through updateGraph. Each RideGraph subclass supplies the value read from a
 * data point, its tooltip text, its y-axis policy and the in-world visualizer shown while it is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
	public class TrackedRideGraphsPanel : ObjectInfoTab<Attraction> 
	{
		/// <summary>
		/// Base for each graph kind; it keeps the owning panel so it can reconfigure that panel's
		/// axis and swap its stat visualizer.
		/// </summary>
		private abstract class RideGraph {
			protected TrackedRideGraphsPanel graphPanel;

			public abstract float getGraphData(TrackedRide.DataPoint dataPoint);
			public abstract string getGraphName();

			public RideGraph(TrackedRideGraphsPanel graphPanel) {
				this.graphPanel = graphPanel;
			}

			public virtual string getTooltipLabel(WMG_Series series, WMG_Node node) {
				Vector2 vector = series.getNodeValue(node);
				return vector.y.ToString();
			}

			/// <summary>
			/// The default axis starts at 0 to 1 and lets both ends grow and shrink to fit the
			/// data.
			/// </summary>
			public virtual void onEnable() {
				this.graphPanel.graph.yAxis.AxisMinValue = 0f;
				this.graphPanel.graph.yAxis.AxisMaxValue = 1f;
				this.graphPanel.graph.yAxis.MaxAutoGrow = true;
				this.graphPanel.graph.yAxis.MinAutoGrow = true;
				this.graphPanel.graph.yAxis.MaxAutoShrink = true;
				this.graphPanel.graph.yAxis.MinAutoShrink = true;
			}

			public virtual void onGraphUpdate() {
			}

			/// <summary>
			/// The previously active visualizer is destroyed first so only one exists at a time.
			/// The new one is stored on the panel, where OnDisable can destroy it.
			/// </summary>
			protected void enableStatVisualizer<T>() where T : TrackedRideStatVisualizer {
				if(this.graphPanel.activeStatVisualizer != null) {
					GameObject.Destroy(this.graphPanel.activeStatVisualizer.gameObject);
				}

				this.graphPanel.activeStatVisualizer = this.graphPanel.trackedRide.enableStatVisualizer<T>();
			}
		}

		/// <summary>
		/// Uses a fixed y-axis centred on zero instead of auto-sizing, so positive and negative
		/// forces read against the same scale.
		/// </summary>
		private abstract class GForceRideGraph : RideGraph {
			public GForceRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) {
			}

			public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
				return TextUtility.formatGs( series.getNodeValue(node).y);
			}

			public override void onEnable() {
				base.onEnable();
				this.graphPanel.graph.yAxis.MaxAutoGrow = false;
				this.graphPanel.graph.yAxis.MinAutoGrow = false;
				this.graphPanel.graph.yAxis.MaxAutoShrink = false;
				this.graphPanel.graph.yAxis.MinAutoShrink = false;
			}

			public override void onGraphUpdate() {
				base.onGraphUpdate();
				
				// Takes the larger magnitude of the two extremes, so minY -2.5 and maxY 4 give an
				// axis from -4 to 4. Because updateGraph starts maxY at 1, the axis spans at least
				// -1 to 1.
				float maxAbsValue = Mathf.Max( Mathf.Abs(this.graphPanel.minY), Mathf.Abs(this.graphPanel.maxY) );
				this.graphPanel.graph.yAxis.AxisMinValue = -maxAbsValue;
				this.graphPanel.graph.yAxis.AxisMaxValue = maxAbsValue;
			}
		}

		private class VerticalGRideGraph : GForceRideGraph {
			public VerticalGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) {}

			public override void onEnable() {
				base.onEnable();
				this.enableStatVisualizer<VisualizeVerticalGs>();
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint) {
				return dataPoint.vertG;
			}
			
			public override string getGraphName() {
				return I18N.GetString("Vertical G-Forces");
			}
		}

		private class LateralGRideGraph : GForceRideGraph {
			public LateralGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) {}

			public override void onEnable() {
				base.onEnable();
				this.enableStatVisualizer<VisualizeLateralGs>();
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint) {
				return dataPoint.latG;
			}
			
			public override string getGraphName() {
				return I18N.GetString("Lateral G-Forces");
			}
		}

		private class LongitudinalGRideGraph : GForceRideGraph {
			public LongitudinalGRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) {}

			public override void onEnable() {
				base.onEnable();
				this.enableStatVisualizer<VisualizeLongitudinalGs>();
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint) {
				return dataPoint.longG;
			}
			
			public override string getGraphName() {
				return I18N.GetString("Longitudinal G-Forces");
			}
		}

		private class VelocityRideGraph : RideGraph {
			public VelocityRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) {}

			public override void onEnable() {
				base.onEnable();
				this.enableStatVisualizer<VisualizeVelocity>();
			}

			public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
				// Plotted values are in display units, so the tooltip converts them back before
				// handing them to formatVelocity, which the stats panel calls with the ride's raw
				// velocity.
				return TextUtility.formatVelocity(TextUtility.convertFromDisplayVelocity(series.getNodeValue(node).y),2);
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint) {
				return TextUtility.convertToDisplayVelocity(dataPoint.velocity);
			}

			public override string getGraphName() {
				return I18N.GetString("Velocity");
			}
		}

		private class AirtimeRideGraph : RideGraph {
			public AirtimeRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) {}

			public override void onEnable() {
				base.onEnable();
				this.enableStatVisualizer<VisualizeAirtime>();
			}

			public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
				// Rounds the accumulated air time to whole seconds, so 75.4 shows as 01:15.
				return TrackedRideGraphsPanel.formatTime(Mathf.RoundToInt(series.getNodeValue(node).y));
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint) {
				return dataPoint.sumAirtime;
			}

			public override string getGraphName() {
				return I18N.GetString("Air time");
			}
		}

		/// <summary>
		/// Inherits the zero-centred fixed axis of the G-force graphs.
		/// </summary>
		private class DecoScoreRideGraph : GForceRideGraph {
			public DecoScoreRideGraph(TrackedRideGraphsPanel graphPanel) : base(graphPanel) {}

			public override void onEnable() {
				base.onEnable();
				this.enableStatVisualizer<VisualizeDecoScore>();
			}

			public override string getTooltipLabel(WMG_Series series, WMG_Node node) {
				return TextUtility.formatPercentage(series.getNodeValue(node).y / 100f, 0);
			}

			public override float getGraphData(TrackedRide.DataPoint dataPoint) {
				// Stored multiplied by 100; the tooltip divides by 100 again before formatting the
				// value as a percentage with no decimals.
				return dataPoint.trackSegment.decoResultScore*100f;
			}

			public override string getGraphName() {
				return I18N.GetString("Scenery Rating");
			}
		}

		[SerializeField]
		WMG_Axis_Graph graph;
		[SerializeField]
		TMP_Dropdown graphDropdown;

		/// <summary>
		/// The order matches the dropdown options, so a dropdown index in onSelectGraph selects the
		/// matching entry.
		/// </summary>
		List<RideGraph> rideGraphs = new List<RideGraph>();

		TrackedRide trackedRide;
		WMG_Series currentRunSeries;
		WMG_Series previousRunSeries;

		RideGraph activeRideGraph;
		TrackedRideStatVisualizer activeStatVisualizer;

		/// <summary>
		/// Extents of all active series, recomputed in updateGraph and read by GForceRideGraph to
		/// centre its axis.
		/// </summary>
		float maxX;
		float minX;
		float maxY;
		float minY;

		public override void setObject (Attraction attraction)
		{
			base.setObject (attraction);

			this.trackedRide = attraction as TrackedRide;

			if (this.trackedRide == null) {
				this.gameObject.SetActive(false);
				return;
			}
				
			this.rideGraphs.Add( new VerticalGRideGraph(this) );

			// The lateral graph is added only when the ride tracks lateral G, which shifts the
			// dropdown index of every later entry.
			if(this.trackedRide.statsTrackLatG) {
				this.rideGraphs.Add( new LateralGRideGraph(this));
			}

			this.rideGraphs.Add( new LongitudinalGRideGraph(this));
			this.rideGraphs.Add( new AirtimeRideGraph (this) );
			this.rideGraphs.Add( new VelocityRideGraph (this) );
			this.rideGraphs.Add (new DecoScoreRideGraph (this));

			foreach(RideGraph graph in this.rideGraphs) {
				this.graphDropdown.options.Add(new TMP_Dropdown.OptionData(graph.getGraphName()));
			}
			this.graphDropdown.RefreshShownValue();
		}

		protected override void OnEnable ()
		{
			base.OnEnable ();

			// The series are created only on the first enable and reused after that. Any series
			// already on the graph are deleted so the previous run is index 0 and the current run
			// is index 1.
			if(this.previousRunSeries == null)
			{
				this.graph.Init();
				//remove all existing series before adding previous and current runs
				for(int i=this.graph.lineSeries.Count-1;i >=0;i--)
				{
					this.graph.deleteSeriesAt(i);
				}

				this.previousRunSeries = this.graph.addSeries();
				// Transparent points leave only the gray line for the previous run.
				this.previousRunSeries.pointColor = new Color(0,0,0,0);
				this.previousRunSeries.lineColor = new Color(0.6f, 0.6f, 0.6f, 1);

				this.currentRunSeries = this.graph.addSeries();
				this.currentRunSeries.pointColor = new Color(0,0,0,0);
			}	

			// setObject must already have filled rideGraphs, whose first entry is vertical G. A
			// later enable restores the graph that was last selected.
			if(activeRideGraph == null) {
				enableGraph(this.rideGraphs[0]);
			} else {
				enableGraph(this.activeRideGraph);
			}

			// Paired with the unsubscribe in OnDisable.
			this.trackedRide.OnNewStatsTrackingRunStarted += onNewTrackingRunStarted;
		}

		protected override void OnDisable ()
		{
			base.OnDisable ();

			if(this.activeStatVisualizer != null)
			{
				GameObject.Destroy(this.activeStatVisualizer.gameObject);
			}

			this.trackedRide.OnNewStatsTrackingRunStarted -= onNewTrackingRunStarted;
		}
			
		void Update()
		{
			// Starts at the count already plotted, so only new data points are appended. This
			// relies on currentRunSeries holding one point per stats data point from index 0,
			// which enableGraph and onNewTrackingRunStarted restore by clearing it.
			for(int i = this.currentRunSeries.pointValues.Count;i < this.trackedRide.statsDataPoints.Count; i++)
			{
				var dataPoint = this.trackedRide.statsDataPoints[i];
				this.currentRunSeries.pointValues.Add(new Vector2(dataPoint.time, this.activeRideGraph.getGraphData(dataPoint)));

				//remove past values in previous run if we have enough
				for(int j=this.previousRunSeries.pointValues.Count-2;j>=0;j--)
				{
					if(this.previousRunSeries.pointValues[1].x < dataPoint.time)
					{
						this.previousRunSeries.pointValues.RemoveAt(0);
					} else
					{
						break;
					}
				}
			}
				
			updateGraph();
		}

		void loadPreviousRunData()
		{
			this.previousRunSeries.pointValues.Clear();

			float previousDataPointTime = 0;
			for(int i=0; i < this.trackedRide.previousStatsDataPoints.Count;i++)
			{
				var dataPoint = this.trackedRide.previousStatsDataPoints[i];

				// Thins the previous run to points more than 0.25 apart in time, always keeping
				// the first. Times 0, 0.1, 0.3 and 0.6 keep 0, 0.3 and 0.6.
				if( (dataPoint.time - previousDataPointTime) > 0.25f || i == 0)
				{
					this.previousRunSeries.pointValues.Add(new Vector2(dataPoint.time, this.activeRideGraph.getGraphData(dataPoint)));
					previousDataPointTime = dataPoint.time;
				}
					
			}

			updateGraph();
		}

		void onNewTrackingRunStarted()
		{
			// The finished run becomes the gray comparison line, and the emptied current series
			// makes Update append again from index 0.
			this.previousRunSeries.pointValues.SetList(this.currentRunSeries.pointValues.list);
			this.currentRunSeries.pointValues.Clear();
		}
			
		private static string formatTime (int seconds)
		{
			// Minutes and seconds, two digits each, so 75 becomes "01:15".
			return string.Format("{0:D2}:{1:D2}", seconds/60, seconds % 60);
		}

		private void updateGraph()
		{
			// Starting extents of 0 to 1 keep the ranges at least one unit wide even with no data.
			this.maxX = 1f;
			this.maxY = 1f;
			this.minX = 0;
			this.minY = 0;

			//find max x/y values of all active series
			for(int i=0;i< this.graph.lineSeries.Count;i++)
			{
				// Hidden series are skipped so they don't stretch the ranges.
				if(!this.graph.lineSeries[i].activeInHierarchy) {
					continue;
				}

				WMG_Series series = this.graph.lineSeries[i].GetComponent<WMG_Series>();

				for(int j=0;j < series.pointValues.Count;j++)
				{
					if(series.pointValues[j].x > this.maxX)
					{
						this.maxX = series.pointValues[j].x;
					}
					if(series.pointValues[j].y > this.maxY)
					{
						this.maxY = series.pointValues[j].y;
					}
					if(series.pointValues[j].x < this.minX)
					{
						this.minX = series.pointValues[j].x;
					}
					if(series.pointValues[j].y < this.minY)
					{
						this.minY = series.pointValues[j].y;
					}
				}
			}

			int oldGraphMaxX = Mathf.RoundToInt(this.graph.xAxis.AxisMaxValue);
			//add minimum end buffer to avoid shaking graph
			int newGraphMaxX = Mathf.RoundToInt(this.maxX / 10.0f ) * 10 + 10;
			this.graph.xAxis.AxisMaxValue = newGraphMaxX;
			// The graph widens at ten units per second of axis, so a 50 second axis is 500 wide.
			graph.GetComponent<LayoutElement>().preferredWidth = this.graph.xAxis.AxisMaxValue * 10;

			// An empty label for the zero tick, added only once.
			if(this.graph.xAxis.axisLabels.Count < 1)
			{
				this.graph.xAxis.axisLabels.Add("");
			} 

			// Appends labels only for the ten-second marks beyond the old maximum, so growing from
			// 50 to 60 adds "01:00".
			for(int i=oldGraphMaxX/10+1;i <= newGraphMaxX/10;i++)
			{
				int seconds = i * 10;
				this.graph.xAxis.axisLabels.Add(formatTime(seconds));
			}

			// One tick per ten seconds plus the zero tick: a 60 second axis gets 7, and there are
			// never fewer than 2.
			this.graph.xAxis.AxisNumTicks = Mathf.Max(2,Mathf.FloorToInt(graph.xAxis.AxisMaxValue / 10f)+1); //a bit clearer


			// Runs after the extents are known, so G-force graphs can recentre the y-axis.
			this.activeRideGraph.onGraphUpdate();

			// The layout is rebuilt only when the axis, and with it the preferred width, has
			// changed.
			if(newGraphMaxX != oldGraphMaxX) 
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(this.GetComponent<RectTransform>());
			}
		}

		/// <summary>
		/// Requires the series created in OnEnable. Clearing the current series makes Update
		/// re-read every data point with the new graph's values, and the previous run is reloaded
		/// with them too.
		/// </summary>
		void enableGraph(RideGraph rideGraph)
		{
			activeRideGraph = rideGraph;
			rideGraph.onEnable();

			this.graph.theTooltip.tooltipLabeler = rideGraph.getTooltipLabel;

			this.currentRunSeries.pointValues.Clear();
			loadPreviousRunData();
		}

		public void onSelectGraph(int index)
		{
			this.enableGraph(this.rideGraphs[index]);
		}
	}
}
