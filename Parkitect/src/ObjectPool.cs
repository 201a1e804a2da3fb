/*
 * Reuses instances of T: spawn pops a stored item or creates a new one, and recycle stores an item
 * until the stack holds MaxPoolSize items. A negative MaxPoolSize keeps every item; zero keeps
 * none.
 */
using System;
using System.Collections.Generic;

public class ObjectPool<T> where T : new()
{
	private const int MAX_POOL_SIZE = 200;

	private readonly Stack<T> items;

	public int MaxPoolSize { get; set; }

	public ObjectPool()
		: this(200)
	{
	}

	public ObjectPool(int maxPoolSize)
	{
		MaxPoolSize = maxPoolSize;
		items = ((maxPoolSize <= 0) ? new Stack<T>() : new Stack<T>(maxPoolSize));
	}

	public T spawn()
	{
		return (items.Count > 0) ? items.Pop() : new T();
	}

	public void recycle(T item)
	{
		if (MaxPoolSize < 0 || items.Count < MaxPoolSize)
		{
			items.Push(item);
		}
	}
}
