/*
 * Shows the ride's headchopper count in the stat label with untranslated text. Every sample value
 * and the max bound sent to the shader are 0.
 */
using TMPro;
using UnityEngine;

public class VisualizeHeadChoppers : TrackedRideStatVisualizer
{
    protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
    {
        return 0.0f;
    }

    protected override float getMaxValue(TrackSegment4 segment)
    {
        return 0.0f;
    }

    protected override void updateStatLabel()
    {
        this.statLabel.text.text = "Headchoppers";
        this.statLabel.secondaryText.text = "Count: " + this.trackedRide.stats.headChoppers;
    }
}
