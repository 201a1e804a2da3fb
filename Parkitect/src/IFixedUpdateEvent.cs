/// <summary>
/// An evented object called each fixed update, keeping its pooled list node.
/// </summary>
public interface IFixedUpdateEvent : IEventedObject
{
	PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	void eventFixedUpdate();
}
