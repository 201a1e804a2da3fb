using System.Collections.Generic;

/// <summary>
/// A min-heap: Insert adds an item, ExtractMin takes out the smallest by the comparer, both in O(log n); Update puts back
/// in order an item whose key has decreased.
/// </summary>
public class BinaryHeap<T>
{
    private readonly List<T> items;

    private readonly IComparer<T> comparer;

    public BinaryHeap(int capacity, IComparer<T> comparer)
    {
        items = new List<T>(capacity);
        this.comparer = comparer;
    }

    public int Count
    {
        get { return items.Count; }
    }

    /// <summary>
    /// The items in heap order (the smallest first, the rest only partly ordered).
    /// </summary>
    public List<T> List
    {
        get { return items; }
    }

    public void Insert(T item)
    {
        items.Add(item);
        siftUp(items.Count - 1);
    }

    /// <summary>
    /// Moves an item up to its place after its key has decreased.
    /// </summary>
    public void Update(T item)
    {
        siftUp(items.IndexOf(item));
    }

    private void siftUp(int index)
    {
        while (index > 0)
        {
            int parent = (index - 1) / 2;
            if (comparer.Compare(items[index], items[parent]) >= 0)
            {
                break;
            }
            swap(index, parent);
            index = parent;
        }
    }

    public T ExtractMin()
    {
        T min = items[0];
        int last = items.Count - 1;
        items[0] = items[last];
        items.RemoveAt(last);

        int index = 0;
        int count = items.Count;
        while (true)
        {
            int left = 2 * index + 1;
            if (left >= count)
            {
                break;
            }
            int smallest = left;
            int right = left + 1;
            if (right < count && comparer.Compare(items[right], items[left]) < 0)
            {
                smallest = right;
            }
            if (comparer.Compare(items[smallest], items[index]) >= 0)
            {
                break;
            }
            swap(index, smallest);
            index = smallest;
        }
        return min;
    }

    public void Clear()
    {
        items.Clear();
    }

    private void swap(int a, int b)
    {
        T temp = items[a];
        items[a] = items[b];
        items[b] = temp;
    }
}
