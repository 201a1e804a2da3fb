/// <summary>
/// Queued action that stops a playing sound handle, then clears the handle.
/// </summary>
public class ActionStopSound : IQueuedAction
{
    public MHandle handle;
    public float fadeTime;

    public void trigger()
    {
        if (handle != null)
        {
            handle.Stop(fadeTime);
        }

        handle = null;
    }

    /// <summary>
    /// The default -1 is passed to Stop unchanged.
    /// </summary>
    public void set(MHandle handle, float fadeTime = -1f)
    {
        this.handle = handle;
        this.fadeTime = fadeTime;
    }
}
