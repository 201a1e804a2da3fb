using UnityEngine;

/// <summary>
/// Axis-aligned box against triangle, by the separating axis theorem (Akenine-Moeller): the box's three axes, the
/// triangle's normal and the nine cross products of box axes and triangle edges.
/// </summary>
public static class TriangleBoxIntersectionTest
{
    public static bool intersects(Vector3 boxCenter, Vector3 boxHalfSize, Vector3 vertex0, Vector3 vertex1, Vector3 vertex2)
    {
        // move the box to the origin
        Vector3 v0 = vertex0 - boxCenter;
        Vector3 v1 = vertex1 - boxCenter;
        Vector3 v2 = vertex2 - boxCenter;

        // The edges run around the triangle: v0→v1, v1→v2, v2→v0.
        Vector3 e0 = v1 - v0;
        Vector3 e1 = v2 - v1;
        Vector3 e2 = v0 - v2;

        // the nine axes of box axis x triangle edge
        if (!overlapsOnAxis(new Vector3(0f, -e0.z, e0.y), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(0f, -e1.z, e1.y), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(0f, -e2.z, e2.y), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(e0.z, 0f, -e0.x), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(e1.z, 0f, -e1.x), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(e2.z, 0f, -e2.x), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(-e0.y, e0.x, 0f), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(-e1.y, e1.x, 0f), v0, v1, v2, boxHalfSize)
            || !overlapsOnAxis(new Vector3(-e2.y, e2.x, 0f), v0, v1, v2, boxHalfSize))
        {
            return false;
        }

        // the box's axes: the triangle's bounds against the box
        if (Mathf.Min(v0.x, Mathf.Min(v1.x, v2.x)) > boxHalfSize.x || Mathf.Max(v0.x, Mathf.Max(v1.x, v2.x)) < -boxHalfSize.x
            || Mathf.Min(v0.y, Mathf.Min(v1.y, v2.y)) > boxHalfSize.y || Mathf.Max(v0.y, Mathf.Max(v1.y, v2.y)) < -boxHalfSize.y
            || Mathf.Min(v0.z, Mathf.Min(v1.z, v2.z)) > boxHalfSize.z || Mathf.Max(v0.z, Mathf.Max(v1.z, v2.z)) < -boxHalfSize.z)
        {
            return false;
        }

        // the triangle's plane against the box
        Vector3 normal = Vector3.Cross(e0, e1);
        float planeDistance = Vector3.Dot(normal, v0);
        // Half the extent of the box along the normal, e.g. half size (1,2,3) and normal (0,-1,1)
        // give 2 + 3 = 5.
        float boxRadius = boxHalfSize.x * Mathf.Abs(normal.x) + boxHalfSize.y * Mathf.Abs(normal.y) + boxHalfSize.z * Mathf.Abs(normal.z);
        // Touching counts as intersecting. A degenerate triangle has a zero normal and passes this
        // test.
        return Mathf.Abs(planeDistance) <= boxRadius;
    }

    // whether the projections of the triangle and of the box onto the axis overlap
    private static bool overlapsOnAxis(Vector3 axis, Vector3 v0, Vector3 v1, Vector3 v2, Vector3 boxHalfSize)
    {
        float p0 = Vector3.Dot(v0, axis);
        float p1 = Vector3.Dot(v1, axis);
        float p2 = Vector3.Dot(v2, axis);
        float boxRadius = boxHalfSize.x * Mathf.Abs(axis.x) + boxHalfSize.y * Mathf.Abs(axis.y) + boxHalfSize.z * Mathf.Abs(axis.z);
        // Only separated when the triangle's whole interval lies outside [-boxRadius, boxRadius].
        // Touching counts as overlap.
        return Mathf.Max(p0, Mathf.Max(p1, p2)) >= -boxRadius && Mathf.Min(p0, Mathf.Min(p1, p2)) <= boxRadius;
    }
}
