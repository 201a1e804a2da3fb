/// <summary>
/// Evented object with an update callback that holds its own node in a pooled linked list.
/// </summary>
public interface IUpdateEvent : IEventedObject
{
	PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

	void eventUpdate();
}
