/// <summary>
/// Base for pooled queued actions carrying one value; subclasses supply trigger, callers fill it
/// through set.
/// </summary>
public abstract class ActionGeneric<T> : IQueuedAction
{
    public T value1;

    public abstract void trigger();

    public void set(T value1)
    {
        this.value1 = value1;
    }
}
