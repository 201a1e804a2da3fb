/*
 * Doubly linked list whose nodes come from and return to a shared ObjectPool, so adds and removes
 * reuse node objects. add returns the node, which is the handle later passed to remove.
 * Enumeration yields the values of nodes not flagged disabled, in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class PooledLinkedList<T> : IEnumerable<T>, IEnumerable
{
	private class Enumerator : IEnumerator<T>, IEnumerator, IDisposable
	{
		private readonly PooledLinkedListNode<T> startNode;

		private PooledLinkedListNode<T> node;

		private PooledLinkedListNode<T> nextNode;

		private T curr;

		public T Current => curr;

		object IEnumerator.Current => Current;

		public Enumerator(PooledLinkedListNode<T> startNode)
		{
			// Leading disabled nodes are skipped, so Reset returns to the first enabled node.
			while (startNode != null && startNode.disabled)
			{
				startNode = startNode.next;
			}
			this.startNode = startNode;
			nextNode = startNode;
		}

		public bool MoveNext()
		{
			if (nextNode == null)
			{
				return false;
			}
			node = nextNode;
			// The following node is found before the current value is returned, so removing the
			// current node during enumeration does not end it early.
			nextNode = node.next;
			while (nextNode != null && nextNode.disabled)
			{
				nextNode = nextNode.next;
			}
			curr = ((node != null) ? node.value : default(T));
			return true;
		}

		public void Reset()
		{
			nextNode = startNode;
			node = null;
		}

		void IDisposable.Dispose()
		{
		}
	}

	private readonly ObjectPool<PooledLinkedListNode<T>> pool;

	public PooledLinkedListNode<T> head;

	public PooledLinkedListNode<T> tail;

	public PooledLinkedList(ObjectPool<PooledLinkedListNode<T>> pool)
	{
		this.pool = pool;
	}

	public PooledLinkedListNode<T> add(T value)
	{
		PooledLinkedListNode<T> pooledLinkedListNode = pool.spawn();
		pooledLinkedListNode.value = value;
		// A pooled node may keep old links and its old disabled flag, so every field is set again
		// here.
		pooledLinkedListNode.previous = tail;
		pooledLinkedListNode.next = null;
		pooledLinkedListNode.disabled = false;
		if (tail != null)
		{
			tail.next = pooledLinkedListNode;
		}
		if (head == null)
		{
			head = pooledLinkedListNode;
		}
		return tail = pooledLinkedListNode;
	}

	/// <summary>
	/// node must be in this list. It is unlinked, cleared and handed back to the pool, so the
	/// caller must not use it afterwards; its disabled flag is left as is and add resets it.
	/// </summary>
	public void remove(PooledLinkedListNode<T> node)
	{
		if (node.previous != null)
		{
			node.previous.next = node.next;
		}
		if (node.next != null)
		{
			node.next.previous = node.previous;
		}
		// Removing the only node sets both head and tail to null.
		if (node == head)
		{
			head = node.next;
		}
		if (node == tail)
		{
			tail = node.previous;
		}
		node.previous = null;
		node.next = null;
		node.value = default(T);
		pool.recycle(node);
	}

	public IEnumerator<T> GetEnumerator()
	{
		return new Enumerator(head);
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
