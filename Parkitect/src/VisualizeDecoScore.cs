/*
 * Colors segments by decoration score on a red-to-green scale, with bounds of -1 and 1 around a
 * neutral 0. Each segment end shows the score as a percentage, and the label shows the ride's
 * scenery tier.
 */
using TMPro;
using UnityEngine;

public class VisualizeDecoScore : TrackedRideStatVisualizer
{
    protected override void initialize()
    {
        // Set before base.initialize so that the base copies these colors into the property block.
        this.minColor = new Color(.8f, 0.0f, 0.0f);
        this.maxColor = new Color(0.0f, .8f, 0.0f);
        this.legend.addEntry(this.minColor, I18N.GetString("Bad decoration rating"));
        this.legend.addEntry(this.maxColor, I18N.GetString("Good decoration rating"));

        base.initialize();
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

        // getDataPointValue ignores its data point, so an empty one is passed.
        dataPoint.text = TextUtility.formatPercentage(this.getDataPointValue(segment, new TrackedRide.DataPoint()), 0);
    }

    /// <summary>
    /// Every sample of a segment gets the same score except slot 0. That slot carries the previous
    /// segment's score and blends into this one.
    /// </summary>
    protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
    {
        return segment.decoResultScore;
    }

    protected override float getMaxValue(TrackSegment4 segment)
    {
        return 1.0f;
    }

    protected override float getMinValue(TrackSegment4 segment)
    {
        return -1.0f;
    }

    protected override float getNeutralValue(TrackSegment4 segment)
    {
        return 0.0f;
    }

    protected override void updateStatLabel()
    {
        float decoScore = this.trackedRide.getDecoResultScore();
        this.statLabel.text.text = I18N.GetString("Scenery Rating");
        this.statLabel.secondaryText.text = TextUtility.getSceneryRatingTier(decoScore);
    }
}
