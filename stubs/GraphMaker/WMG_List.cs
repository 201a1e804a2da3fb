// Stand-in for Graph Maker's WMG_List<T>: the list a graph keeps its points and labels in.
using System.Collections.Generic;

public class WMG_List<T>
{
    private readonly List<T> items = new List<T>();

    public List<T> list
    {
        get { return items; }
    }

    public int Count
    {
        get { return items.Count; }
    }

    public T this[int index]
    {
        get { return items[index]; }
        set { items[index] = value; }
    }

    // Replaces the contents by a copy of the given items.
    public void SetList(IEnumerable<T> newList)
    {
        List<T> copy = new List<T>(newList);
        items.Clear();
        items.AddRange(copy);
    }

    public void Add(T item)
    {
        items.Add(item);
    }

    public void RemoveAt(int index)
    {
        items.RemoveAt(index);
    }

    public void Clear()
    {
        items.Clear();
    }
}
