/// <summary>
/// Two-value form of the event: immediate handlers run inside raise, main-thread handlers run later
/// through a pooled action carrying both values, which ExecuteOnMainThread.run fires.
/// </summary>
public class MainThreadEvent<T, U>
{
    public delegate void EventHandler(T value1, U value2);

    public event EventHandler mainThreadEvent;
    public event EventHandler immediateEvent;

    public void raise(T value1, U value2)
    {
        if (this.immediateEvent != null)
        {
            immediateEvent(value1, value2);
        }

        // An action is queued only if main-thread handlers exist at raise time.
        if (mainThreadEvent != null)
        {
            ActionMainThreadEvent action = ExecuteOnMainThread.add<ActionMainThreadEvent>();

            action.mainThreadEvent = this;
            action.set(value1, value2);
        }
    }

    private void trigger(T value1, U value2)
    {
        // Checked again because the handlers may have unsubscribed before the queued action ran.
        if (this.mainThreadEvent != null)
        {
            mainThreadEvent(value1, value2);
        }
    }

    private class ActionMainThreadEvent : ActionGeneric<T, U>
    {
        public MainThreadEvent<T, U> mainThreadEvent;

        public override void trigger()
        {
            mainThreadEvent.trigger(value1, value2);
            // Both values are reset so the pooled instance holds neither.
            value1 = default(T);
            value2 = default(U);
        }
    }
}
