/*
 * Marks stat points flagged as nauseating with 1 and all others with 0, on a scale from -1 to 1.
 * The ride's total count appears in an untranslated label. Tooltips get a position but no text.
 */
using TMPro;
using UnityEngine;

public class VisualizeNauseatingDirectionChanges : TrackedRideStatVisualizer
{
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
    }

    /// <summary>
    /// With the minimum at -1, flagged points sit at the top of the scale and unflagged points sit
    /// at the default neutral value of 0.
    /// </summary>
    protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
    {
        if (dataPoint.isNauseating)
        {
            return 1.0f;
        }
        return 0;
    }

    protected override float getMaxValue(TrackSegment4 segment)
    {
        return 1.0f;
    }

    protected override float getMinValue(TrackSegment4 segment)
    {
        return -1.0f;
    }

    protected override void updateStatLabel()
    {
        this.statLabel.text.text = "Nauseating Direction Changes";
        this.statLabel.secondaryText.text = "Total: " + TextUtility.formatNumber(this.trackedRide.stats.nauseatingDirectionChanges);
    }
}
