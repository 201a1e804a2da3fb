/// <summary>
/// Node of PooledLinkedList; disabled hides it from enumeration without unlinking it.
/// </summary>
public class PooledLinkedListNode<T>
{
	public PooledLinkedListNode<T> previous;

	public PooledLinkedListNode<T> next;

	public bool disabled;

	public T value;
}
