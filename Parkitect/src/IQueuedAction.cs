/// <summary>
/// Work that people and other ticked objects hand to the main thread (animator, transform, sound and GameObject
/// changes): ExecuteOnMainThread queues and pools the actions and calls trigger() on the main thread.
/// </summary>
public interface IQueuedAction
{
    /// <summary>
    /// Runs on the main thread, where Unity objects may be changed.
    /// </summary>
    void trigger();
}
