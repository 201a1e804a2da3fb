/*
 * Queued action that plays a sound event at a transform when triggered; both references are
 * cleared afterwards so a pooled instance keeps neither.
 */
using UnityEngine;

public class ActionPlaySoundFlat : IQueuedAction
{
    public CaldavoEvent caldavoEvent;

    public Transform transform;
    public bool playEvenIfUnderground;

    public void trigger()
    {
        if (caldavoEvent != null)
        {
            caldavoEvent.playFlat(transform, playEvenIfUnderground);
        }

        caldavoEvent = null;
        transform = null;
    }

    /// <summary>
    /// Underground playback defaults to true, and the flag is kept as given, since only the
    /// references are cleared in trigger.
    /// </summary>
    public void set(CaldavoEvent caldavoEvent, Transform transform, bool playEvenIfUnderground = true)
    {
        this.caldavoEvent = caldavoEvent;
        this.transform = transform;
        this.playEvenIfUnderground = playEvenIfUnderground;
    }
}
