/*
 * Plays a sound on the main thread and keeps the returned handle so the caller can stop it later.
 * As a result action it stays in ExecuteOnMainThread's list until trigger sets hasResult, which
 * happens on its first run, and it is not pooled automatically.
 */
using UnityEngine;

public class ResultActionPlaySoundFlat : QueuedActionWithResult
{
    public CaldavoEvent caldavoEvent;

    public Transform transform;
    public bool playEvenIfUnderground;

    public MHandle handle;

    public override void trigger()
    {
        // The handle is null when no event was set.
        handle = caldavoEvent == null ? null : caldavoEvent.playFlat(transform, playEvenIfUnderground);
        hasResult = true;
        caldavoEvent = null;
        transform = null;
    }

    /// <summary>
    /// Stopping is itself queued with the stop action's default fade time, and this instance then
    /// goes back to the pool, so the caller should drop its reference.
    /// </summary>
    public void stop()
    {
        if (handle != null)
        {
            ActionStopSound action = ExecuteOnMainThread.add<ActionStopSound>();
            action.set(handle);
            handle = null;
        }
        ExecuteOnMainThread.returnActionInstance(this);
    }

    public void set(CaldavoEvent caldavoEvent, Transform transform, bool playEvenIfUnderground = true)
    {
        this.caldavoEvent = caldavoEvent;
        this.transform = transform;
        this.playEvenIfUnderground = playEvenIfUnderground;
    }
}
