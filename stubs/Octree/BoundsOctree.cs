// Stand-in for the community script BoundsOctree<T> (global namespace): a loose octree of objects by their
// bounding boxes, written from the game's calls. Each node's box is its base length times the looseness
// (1 = tight, up to 2); an object sits in the smallest node whose loose box holds its bounds. A node holding
// more than NumObjectsAllowed objects splits into eight children while they are no smaller than the minimum
// node size, and children merge back when few objects are left. The root grows towards objects added outside it.
// The same object may be added several times (with different bounds); each Remove takes away one of its entries.
using System.Collections.Generic;
using UnityEngine;

public class BoundsOctree<T>
{
    private const int NumObjectsAllowed = 8;
    private const int MaxGrowAttempts = 20;

    private Node rootNode;
    private readonly float looseness;
    private readonly float minSize;

    public BoundsOctree(float initialWorldSize, Vector3 initialWorldPos, float minNodeSize, float loosenessVal)
    {
        if (minNodeSize > initialWorldSize)
        {
            Debug.LogWarning("Minimum node size must be at least as big as the initial world size. Was: " + minNodeSize + " Adjusted to: " + initialWorldSize);
            minNodeSize = initialWorldSize;
        }
        looseness = Mathf.Clamp(loosenessVal, 1f, 2f);
        minSize = minNodeSize;
        rootNode = new Node(initialWorldSize, minSize, looseness, initialWorldPos);
    }

    // Adds obj with the given bounds, growing the tree when the bounds lie outside it.
    public void Add(T obj, Bounds objBounds)
    {
        int attempts = 0;
        while (!rootNode.add(obj, objBounds))
        {
            grow(objBounds.center - rootNode.center);
            if (++attempts > MaxGrowAttempts)
            {
                Debug.LogError("Aborted Add operation as it seemed to be going on forever (" + (attempts - 1) + " attempts at growing the octree).");
                return;
            }
        }
    }

    // Removes one entry of obj; false when the tree holds none.
    public bool Remove(T obj)
    {
        return rootNode.remove(obj);
    }

    // Adds to result every entry whose bounds come within distance of position (one result per entry).
    public void GetColliding(List<T> result, Vector3 position, float distance)
    {
        rootNode.getColliding(position, distance * distance, result);
    }

    // A root twice as large, reaching towards direction, with the old root as one of its children.
    private void grow(Vector3 direction)
    {
        int xDirection = direction.x >= 0 ? 1 : -1;
        int yDirection = direction.y >= 0 ? 1 : -1;
        int zDirection = direction.z >= 0 ? 1 : -1;
        Node oldRoot = rootNode;
        float half = oldRoot.baseLength / 2f;
        Vector3 newCenter = oldRoot.center + new Vector3(xDirection * half, yDirection * half, zDirection * half);
        rootNode = new Node(oldRoot.baseLength * 2f, minSize, looseness, newCenter);
        if (oldRoot.hasAnyObjects())
        {
            rootNode.adoptChild(Node.childIndex(-xDirection, -yDirection, -zDirection), oldRoot);
        }
    }

    private struct Entry
    {
        public T obj;
        public Bounds bounds;
    }

    private sealed class Node
    {
        public readonly Vector3 center;
        public readonly float baseLength;
        private readonly float minSize;
        private readonly float looseness;
        private readonly Bounds bounds;
        private readonly List<Entry> objects = new List<Entry>();
        private Node[] children;

        public Node(float baseLength, float minSize, float looseness, Vector3 center)
        {
            this.baseLength = baseLength;
            this.minSize = minSize;
            this.looseness = looseness;
            this.center = center;
            float adjLength = looseness * baseLength;
            bounds = new Bounds(center, new Vector3(adjLength, adjLength, adjLength));
        }

        // Child i lies towards +x when bit 1 is set, +y with bit 2, +z with bit 4.
        public static int childIndex(int xDirection, int yDirection, int zDirection)
        {
            return (xDirection > 0 ? 1 : 0) | (yDirection > 0 ? 2 : 0) | (zDirection > 0 ? 4 : 0);
        }

        private int bestFitChild(Vector3 objCenter)
        {
            return childIndex(objCenter.x > center.x ? 1 : -1, objCenter.y > center.y ? 1 : -1, objCenter.z > center.z ? 1 : -1);
        }

        private Node createChild(int index)
        {
            float quarter = baseLength / 4f;
            Vector3 offset = new Vector3((index & 1) != 0 ? quarter : -quarter, (index & 2) != 0 ? quarter : -quarter, (index & 4) != 0 ? quarter : -quarter);
            return new Node(baseLength / 2f, minSize, looseness, center + offset);
        }

        private static bool encapsulates(Bounds outer, Bounds inner)
        {
            Vector3 outerMin = outer.min, outerMax = outer.max, innerMin = inner.min, innerMax = inner.max;
            return innerMin.x >= outerMin.x && innerMin.y >= outerMin.y && innerMin.z >= outerMin.z
                && innerMax.x <= outerMax.x && innerMax.y <= outerMax.y && innerMax.z <= outerMax.z;
        }

        public bool add(T obj, Bounds objBounds)
        {
            if (!encapsulates(bounds, objBounds))
            {
                return false;
            }
            subAdd(new Entry { obj = obj, bounds = objBounds });
            return true;
        }

        private void subAdd(Entry entry)
        {
            if (children == null)
            {
                if (objects.Count < NumObjectsAllowed || baseLength / 2f < minSize)
                {
                    objects.Add(entry);
                    return;
                }
                split();
            }
            Node best = children[bestFitChild(entry.bounds.center)];
            if (encapsulates(best.bounds, entry.bounds))
            {
                best.subAdd(entry);
            }
            else
            {
                objects.Add(entry);
            }
        }

        // Makes the eight children and moves down every object that fits into one of them.
        private void split()
        {
            children = new Node[8];
            for (int i = 0; i < 8; i++)
            {
                children[i] = createChild(i);
            }
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                Entry entry = objects[i];
                Node best = children[bestFitChild(entry.bounds.center)];
                if (encapsulates(best.bounds, entry.bounds))
                {
                    best.subAdd(entry);
                    objects.RemoveAt(i);
                }
            }
        }

        // Used when the tree grows: this (new, empty) root takes the old root as its child at index.
        public void adoptChild(int index, Node child)
        {
            children = new Node[8];
            for (int i = 0; i < 8; i++)
            {
                children[i] = i == index ? child : createChild(i);
            }
        }

        public bool remove(T obj)
        {
            bool removed = false;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < objects.Count; i++)
            {
                if (comparer.Equals(objects[i].obj, obj))
                {
                    objects.RemoveAt(i);
                    removed = true;
                    break;
                }
            }
            if (!removed && children != null)
            {
                for (int i = 0; i < 8 && !removed; i++)
                {
                    removed = children[i].remove(obj);
                }
            }
            if (removed && children != null && shouldMerge())
            {
                merge();
            }
            return removed;
        }

        // Children merge back when none of them has children and all objects together fit into one node.
        private bool shouldMerge()
        {
            int total = objects.Count;
            foreach (Node child in children)
            {
                if (child.children != null)
                {
                    return false;
                }
                total += child.objects.Count;
            }
            return total <= NumObjectsAllowed;
        }

        private void merge()
        {
            foreach (Node child in children)
            {
                objects.AddRange(child.objects);
            }
            children = null;
        }

        public bool hasAnyObjects()
        {
            if (objects.Count > 0)
            {
                return true;
            }
            if (children != null)
            {
                foreach (Node child in children)
                {
                    if (child.hasAnyObjects())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void getColliding(Vector3 position, float sqrDistance, List<T> result)
        {
            if (bounds.SqrDistance(position) > sqrDistance)
            {
                return;
            }
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].bounds.SqrDistance(position) <= sqrDistance)
                {
                    result.Add(objects[i].obj);
                }
            }
            if (children != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    children[i].getColliding(position, sqrDistance, result);
                }
            }
        }
    }
}
