/// <summary>
/// Event with two handler lists: immediate handlers run inside raise, while main-thread handlers
/// run later, when ExecuteOnMainThread.run fires a pooled action carrying the raised value. raise
/// fills that action after queueing it, which works because it cannot fire before the next run.
/// </summary>
public class MainThreadEvent<T>
{
    public delegate void EventHandler(T value1);
    public event EventHandler mainThreadEvent;
    public event EventHandler immediateEvent;

    public void raise(T value1)
    {
        if (this.immediateEvent != null)
        {
            immediateEvent(value1);
        }

        // An action is queued only if main-thread handlers exist at raise time.
        if (mainThreadEvent != null)
        {
            ActionMainThreadEvent action = ExecuteOnMainThread.add<ActionMainThreadEvent>();

            action.mainThreadEvent = this;
            action.set(value1);
        }
    }

    private void trigger(T value1)
    {
        // Checked again because the handlers may have unsubscribed before the queued action ran.
        if (this.mainThreadEvent != null)
        {
            mainThreadEvent(value1);
        }
    }

    private class ActionMainThreadEvent : ActionGeneric<T>
    {
        public MainThreadEvent<T> mainThreadEvent;

        public override void trigger()
        {
            mainThreadEvent.trigger(value1);
            // Clearing keeps the pooled instance from holding on to the value.
            value1 = default(T);
        }
    }
}
