/*
 * Colors segments by the lateral G of each stat point, bounded by the ride's min and max lateral
 * G. The last point's value is placed as a G-force tooltip at each segment end.
 */
using UnityEngine;
using TMPro;

public class VisualizeLateralGs : TrackedRideStatVisualizer
{
    protected override void initialize()
    {
        base.initialize();
        this.legend.addEntry(this.minColor, I18N.GetString("Force to the left"));
        this.legend.addEntry(this.maxColor, I18N.GetString("Force to the right"));
    }

    protected override void updateVisualization(
        TrackSegment4 segment,
        TrackSegment4 previousSegment,
        ref TrackedRideStatVisualizer.DataPoint dataPoint)
    {
        base.updateVisualization(segment, previousSegment, ref dataPoint);

        dataPoint.worldPosition =
            segment.track.TrackedRide.meshGenerator.getTrackPivot(
                segment.getPoint(1.0f),
                segment.getNormal(1.0f));

        // Tooltip text is set only when stat points exist. Otherwise the base has also returned
        // early, and the text keeps whatever value it had before.
        if (segment.statsDataPoints.Count > 0)
        {
            dataPoint.text = TextUtility.formatGs(this.getDataPointValue(
                segment,
                segment.statsDataPoints[segment.statsDataPoints.Count - 1]));
        }
    }

    protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
    {
        return dataPoint.latG;
    }

    /// <summary>
    /// Ride-wide bounds give all segments one shared scale. The neutral value stays at the base's
    /// 0.
    /// </summary>
    protected override float getMaxValue(TrackSegment4 segment)
    {
        return segment.track.TrackedRide.stats.maxLatG;
    }

    protected override float getMinValue(TrackSegment4 segment)
    {
        return segment.track.TrackedRide.stats.minLatG;
    }

    protected override void updateStatLabel()
    {
        this.statLabel.text.text = I18N.GetString("Lateral G-Forces");
        this.statLabel.secondaryText.text = I18N.GetString("Min: {0} / Max: {1}",
            TextUtility.formatGs(this.trackedRide.stats.minLatG),
            TextUtility.formatGs(this.trackedRide.stats.maxLatG));
    }
}
