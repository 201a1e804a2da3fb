/// <summary>
/// An evented object called each late update, keeping its pooled list node.
/// </summary>
public interface ILateUpdateEvent : IEventedObject
{
	PooledLinkedListNode<ILateUpdateEvent> lateUpdateListNode { get; set; }

	void eventLateUpdate();
}
