/*
 * Keeps poolable items in insertion order in a list, plus a hash set of the same items for fast
 * membership checks. Add and Remove update both collections, and Add refuses an item already held.
 * The Elements property exposes the underlying list itself, so changes made through it bypass the
 * set.
 */
using System.Collections.Generic;
using Caldavo;

namespace Caldavo
{
    public class HashedPoolableList<T> where T : MPoolable
    {

        private List<T> _list;
        private HashSet<T> _set;

        public HashedPoolableList()
        {
            _list = new List<T>();
            _set = new HashSet<T>();
        }

        public HashedPoolableList(int initialCapacity)
        {
            _list = new List<T>(initialCapacity);
            _set = new HashSet<T>();
        }

        public List<T> Elements { get { return _list; } }

        public T this[int i]
        {
            get {
                // An index at or past Count returns null instead of throwing.
                if (i < Count)
                    return _list[i];
                return null;
            }

            set
            {
                // An index past the end is ignored silently, and nothing is replaced.
                if (i < Count)
                {
                    _set.Remove(_list[i]);
                    _list[i] = value;
                    _set.Add(value);
                }
            }
        }

        public int Count { get { return _list.Count; } }

        public bool Contains(T element)
        {
            return _set.Contains(element);
        }

        public bool Add(T element)
        {
            // The set decides duplicates: adding an item already held returns false and leaves the
            // list untouched.
            if (!_set.Add(element))
            {
                return false;
            }
            _list.Add(element);
            return true;
        }

        public bool Remove(T element)
        {
            if (!_set.Remove(element))
            {
                return false;
            }
            return _list.Remove(element);
        }

        public bool RemoveAt(int index)
        {
            // Returns false for an index past the end or a null slot; otherwise removes the item
            // from both collections.
            if (Count > index && _list[index] != null)
            {
                T temp = _list[index];
                _list.RemoveAt(index);
                _set.Remove(temp);
                return true;
            }

            return false;
        }

        public void CopyTo(ref T[] destination)
        {
            // The destination array must hold at least Count items.
            _list.CopyTo(destination);
        }
    }
}
