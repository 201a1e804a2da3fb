/// <summary>
/// Base for queued actions run through trigger, with a hasResult flag that starts false.
/// </summary>
public abstract class QueuedActionWithResult : IQueuedAction
{
	public bool hasResult = false;
	public abstract void trigger();
}
