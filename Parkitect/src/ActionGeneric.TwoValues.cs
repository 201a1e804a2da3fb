/// <summary>
/// Base for pooled queued actions carrying two values; subclasses supply trigger and callers fill
/// the values through set.
/// </summary>
public abstract class ActionGeneric<T, U> : IQueuedAction
{
    public T value1;
    public U value2;

    public abstract void trigger();

    public void set(T value1, U value2)
    {
        this.value1 = value1;
        this.value2 = value2;
    }
}
