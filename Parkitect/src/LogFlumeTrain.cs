/*
 * A log flume train that plays an idle sound instead of the usual run loop around the station.
 * Entering a station starts the idle sound looping and stops the run loop. Leaving stops the idle
 * sound. Other states use the base sounds, and previews are silent.
 */
using UnityEngine;
public class LogFlumeTrain : Train
{
    public CaldavoEvent bumpSmallSound;
    public CaldavoEvent bumpLargeSound;
    public CaldavoEvent idleSound;

    protected override void setRunningSound()
    {
        if (isPreview)
        {
            return;
        }

        switch (state)
        {
            case State.ENTERING_STATION:
                idleSound.playFlat(transform, true);
                stopRunloopSounds();
                break;
            case State.LEAVING_STATION:
                idleSound.stop();
                break;
            default:
                base.setRunningSound();
                break;
        }
    }

    protected override bool shouldBePlayingRunloopSounds()
    {
        // This keeps the base logic from restarting the run loop while the log is entering the
        // station.
        return base.shouldBePlayingRunloopSounds() && state != State.ENTERING_STATION; 
    }

}
