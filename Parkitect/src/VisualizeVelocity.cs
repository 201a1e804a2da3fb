/// <summary>
/// Colors segments by the velocity at each stat point, up to the ride's top speed. The legend runs
/// from white to the max color. The last point's speed is shown as a tooltip at each segment end.
/// </summary>
public class VisualizeVelocity : TrackedRideStatVisualizer
{
    protected override void initialize()
    {
        base.initialize();
        this.legend.addEntry(UnityEngine.Color.white, I18N.GetString("Low Velocity"));
        this.legend.addEntry(this.maxColor, I18N.GetString("High Velocity"));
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

        if (segment.statsDataPoints.Count > 0)
        {
            // Formatted with 2 decimals from the segment's final stat point.
            dataPoint.text = TextUtility.formatVelocity(
                this.getDataPointValue(
                    segment,
                    segment.statsDataPoints[segment.statsDataPoints.Count - 1]),
                2);
        }
    }

    protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
    {
        return dataPoint.velocity;
    }

    /// <summary>
    /// getMinValue is not overridden, so the shader receives the ride's max velocity as both min
    /// and max.
    /// </summary>
    protected override float getMaxValue(TrackSegment4 segment)
    {
        return segment.track.TrackedRide.stats.maxVelocity;
    }

    protected override void updateStatLabel()
    {
        this.statLabel.text.text = I18N.GetString("Velocity");
        this.statLabel.secondaryText.text = I18N.GetString("Max: {0}", TextUtility.formatVelocity(this.trackedRide.stats.maxVelocity, 2));
    }
}
