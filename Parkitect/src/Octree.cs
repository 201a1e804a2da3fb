using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Objects stored by their bounds in a tree of cubes that halve down to a smallest size, to find quickly the objects
/// a ray or a box may touch. An object lies in the smallest node that holds its bounds whole; a node splits into eight
/// when it holds more than maxObjectsPerNode objects. Objects outside the tree's bounds are kept in the root.
/// </summary>
public class Octree<T> where T : class
{
    /// <summary>
    /// An object with the bounds it was added with. Queries test these stored bounds, so an object
    /// that moves must be removed and added again to be found at its new place.
    /// </summary>
    private struct Entry
    {
        public T obj;
        public Bounds bounds;
    }

    /// <summary>
    /// A cube of the tree. children is null for a leaf or holds exactly eight cubes of half the
    /// side. entries holds the objects that fit no single child, and in a leaf every object that
    /// was put there.
    /// </summary>
    private class Node
    {
        public Bounds bounds;
        public readonly List<Entry> entries = new List<Entry>();
        public Node[] children;

        public Node(Bounds bounds)
        {
            this.bounds = bounds;
        }
    }

    private readonly Node root;

    private readonly int maxObjectsPerNode;

    private readonly float minNodeSize;

    /// <summary>
    /// The root is a cube whose side is the largest side of the given bounds, around the same
    /// center. For example, bounds of 100 x 20 x 60 give a root cube of 100 on every side. A
    /// maxObjectsPerNode below 1 is raised to 1.
    /// </summary>
    public Octree(Bounds bounds, int maxObjectsPerNode, float minNodeSize)
    {
        // cubes: the largest side of the bounds
        float size = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z));
        root = new Node(new Bounds(bounds.center, new Vector3(size, size, size)));
        this.maxObjectsPerNode = Mathf.Max(1, maxObjectsPerNode);
        this.minNodeSize = minNodeSize;
    }

    /// <summary>
    /// Descends while some child holds the bounds whole and stops at the first node where none
    /// does. Straddling objects therefore stay high up, and objects outside the root stay in the
    /// root.
    /// </summary>
    public void add(T obj, Bounds bounds)
    {
        Node node = root;
        while (node.children != null)
        {
            Node child = getChildContaining(node, bounds);
            if (child == null)
            {
                break;
            }
            node = child;
        }
        node.entries.Add(new Entry { obj = obj, bounds = bounds });
        // Only a leaf over capacity splits, and only if its children would not be smaller than
        // minNodeSize. Checking x is enough because every node is a cube. With minNodeSize 4, a
        // node of side 8 splits into sides of 4, but a node of side 6 does not split.
        if (node.children == null && node.entries.Count > maxObjectsPerNode && node.bounds.size.x / 2f >= minNodeSize)
        {
            split(node);
        }
    }

    /// <summary>
    /// Removes the object that was added with these bounds; false if it is not in the tree.
    /// </summary>
    public bool remove(T obj, Bounds bounds)
    {
        // where add put it
        Node node = root;
        while (node != null)
        {
            if (removeFrom(node, obj))
            {
                return true;
            }
            // Follows the same descent as add. If the bounds differ from the ones given to add,
            // this path can miss the node, and the full search below takes over.
            node = node.children != null ? getChildContaining(node, bounds) : null;
        }
        // its bounds were not the ones it was added with
        return removeAnywhere(root, obj);
    }

    /// <summary>
    /// Fills result with the objects whose bounds the ray enters within maxDistance.
    /// </summary>
    public void getColliding(Ray ray, float maxDistance, List<T> result)
    {
        result.Clear();
        getColliding(root, ray, maxDistance, result);
    }

    /// <summary>
    /// Fills result with the objects whose bounds intersect the bounds.
    /// </summary>
    public void getColliding(Bounds bounds, List<T> result)
    {
        result.Clear();
        getColliding(root, bounds, result);
    }

    /// <summary>
    /// An object in a node is tested even when the ray misses that node's cube, because root
    /// entries may lie outside it. Children are only entered when their cube is hit.
    /// </summary>
    private void getColliding(Node node, Ray ray, float maxDistance, List<T> result)
    {
        for (int i = 0; i < node.entries.Count; i++)
        {
            if (rayHits(node.entries[i].bounds, ray, maxDistance))
            {
                result.Add(node.entries[i].obj);
            }
        }
        if (node.children == null)
        {
            return;
        }
        for (int i = 0; i < node.children.Length; i++)
        {
            if (rayHits(node.children[i].bounds, ray, maxDistance))
            {
                getColliding(node.children[i], ray, maxDistance, result);
            }
        }
    }

    private void getColliding(Node node, Bounds bounds, List<T> result)
    {
        for (int i = 0; i < node.entries.Count; i++)
        {
            if (node.entries[i].bounds.Intersects(bounds))
            {
                result.Add(node.entries[i].obj);
            }
        }
        if (node.children == null)
        {
            return;
        }
        for (int i = 0; i < node.children.Length; i++)
        {
            if (node.children[i].bounds.Intersects(bounds))
            {
                getColliding(node.children[i], bounds, result);
            }
        }
    }

    /// <summary>
    /// A ray starting inside the bounds counts as a hit whatever maxDistance is.
    /// </summary>
    private static bool rayHits(Bounds bounds, Ray ray, float maxDistance)
    {
        if (bounds.Contains(ray.origin))
        {
            return true;
        }
        float distance;
        return bounds.IntersectRay(ray, out distance) && distance <= maxDistance;
    }

    /// <summary>
    /// Child i takes the negative or positive quarter offset per axis from bit 0 (x), bit 1 (y) and
    /// bit 2 (z). A node at the origin with side 8 gives child 7 the center (2, 2, 2) and side 4.
    /// </summary>
    private void split(Node node)
    {
        Vector3 quarter = node.bounds.size / 4f;
        Vector3 childSize = node.bounds.size / 2f;
        node.children = new Node[8];
        for (int i = 0; i < 8; i++)
        {
            Vector3 offset = new Vector3((i & 1) == 0 ? -quarter.x : quarter.x, (i & 2) == 0 ? -quarter.y : quarter.y, (i & 4) == 0 ? -quarter.z : quarter.z);
            node.children[i] = new Node(new Bounds(node.bounds.center + offset, childSize));
        }

        // move the entries that fit a child down
        List<Entry> entries = new List<Entry>(node.entries);
        // The loop walks a copy because this list is refilled with the entries that fit no child.
        node.entries.Clear();
        foreach (Entry entry in entries)
        {
            Node child = getChildContaining(node, entry.bounds);
            if (child == null)
            {
                node.entries.Add(entry);
            }
            else
            {
                child.entries.Add(entry);
            }
        }
        // A child that received more than maxObjectsPerNode entries splits in turn, down to
        // minNodeSize.
        foreach (Node child in node.children)
        {
            if (child.entries.Count > maxObjectsPerNode && child.bounds.size.x / 2f >= minNodeSize)
            {
                split(child);
            }
        }
    }

    /// <summary>
    /// Returns the first child in index order that holds the bounds whole, or null. Bounds lying on
    /// a face shared by two children go to the lower index.
    /// </summary>
    private static Node getChildContaining(Node node, Bounds bounds)
    {
        for (int i = 0; i < node.children.Length; i++)
        {
            Bounds childBounds = node.children[i].bounds;
            if (contains(childBounds, bounds))
            {
                return node.children[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Inclusive on all six faces, so bounds touching the outer cube's faces still count as inside.
    /// </summary>
    private static bool contains(Bounds outer, Bounds inner)
    {
        Vector3 outerMin = outer.min;
        Vector3 outerMax = outer.max;
        Vector3 innerMin = inner.min;
        Vector3 innerMax = inner.max;
        return innerMin.x >= outerMin.x && innerMin.y >= outerMin.y && innerMin.z >= outerMin.z
               && innerMax.x <= outerMax.x && innerMax.y <= outerMax.y && innerMax.z <= outerMax.z;
    }

    /// <summary>
    /// Compares by reference, since T is constrained to class. Only the first matching entry is
    /// removed.
    /// </summary>
    private static bool removeFrom(Node node, T obj)
    {
        for (int i = 0; i < node.entries.Count; i++)
        {
            if (node.entries[i].obj == obj)
            {
                node.entries.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Depth-first search through the whole tree, used when the descent by bounds found nothing.
    /// </summary>
    private static bool removeAnywhere(Node node, T obj)
    {
        if (removeFrom(node, obj))
        {
            return true;
        }
        if (node.children != null)
        {
            for (int i = 0; i < node.children.Length; i++)
            {
                if (removeAnywhere(node.children[i], obj))
                {
                    return true;
                }
            }
        }
        return false;
    }
}
