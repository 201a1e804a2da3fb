/// <summary>
/// Argument-free form of the event: immediate handlers run inside raise, main-thread handlers run
/// when a pooled action queued by raise fires during ExecuteOnMainThread.run.
/// </summary>
public class MainThreadEvent
{
    public delegate void EventHandler();
    public event EventHandler mainThreadEvent;
    public event EventHandler immediateEvent;

    public void raise()
    {
        if (this.immediateEvent != null)
        {
            immediateEvent();
        }

        // Nothing is queued when no main-thread handler is subscribed.
        if (mainThreadEvent != null)
        {
            ActionMainThreadEvent action = ExecuteOnMainThread.add<ActionMainThreadEvent>();
            action.mainThreadEvent = this;
        }
    }

    private void trigger()
    {
        if (this.mainThreadEvent != null)
        {
            mainThreadEvent();
        }
    }

    /// <summary>
    /// Nested so it can call the private trigger; it carries no value, so nothing is cleared after
    /// firing.
    /// </summary>
    private class ActionMainThreadEvent : IQueuedAction
    {
        public MainThreadEvent mainThreadEvent;

        public void trigger()
        {
            mainThreadEvent.trigger();
        }
    }
}
