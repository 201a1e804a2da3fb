/*
 * Coaster train that checks each tick whether it sits in splashdown water, adding powered
 * acceleration and switching to a water runloop sound while it does.
 */
using UnityEngine;

public class WaterCoasterTrain : Train
{
    public CaldavoEvent waterRunloopSound;

    public bool isInWater { get; private set; }

    public override void tick(float deltaTime)
    {
        bool prevIsWater = isInWater;
        // Refreshed before base.tick runs; the sound restarts only when the state flips, and never
        // for previews.
        isInWater = checkIsInWater();

        if (!isPreview && isInWater != prevIsWater)
        {
            restartRunloopSounds();
        }

        base.tick(deltaTime);
    }

    protected override bool shouldAddPoweredAcceleration()
    {
        return isInWater;
    }

    private bool checkIsInWater()
    {
        // Truncating the track position gives the segment index, and positions outside the segment
        // list count as dry.
        int trackSegmentIndex = (int)currentTrackPosition;
        if (trackSegmentIndex < 0 || trackSegmentIndex >= track.trackSegments.Count)
            return false;

        var segment = track.trackSegments[trackSegmentIndex];
        if (!segment.isSplashdown)
            return false;

        float segmentStartY = track.getPoint(currentTrackPosition, 0).y;
        // In water when the current point is less than 0.22 above the lower segment endpoint.
        // Example: with endpoints at y 2.0 and 1.0, a point at 1.1 is below 1.22, so the train is
        // in water.
        return segmentStartY < Mathf.Min(segment.getStartpoint().y, segment.getEndpoint().y) + 0.22f;
    }

    protected override void startRunloopSounds()
    {
        if (isInWater)
        {
            // Volume is set only when playFlat returned a sound.
            runloopSound = waterRunloopSound.playFlat(transform, true);
            if (runloopSound != null)
                runloopSound.SetVolume(volume);
        }
        else
        {
            base.startRunloopSounds();
        }
    }
}
