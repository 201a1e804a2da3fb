/*
 * Decides whether two bounding volumes collide, each given as an axis-aligned box or as a
 * BoundingMesh of triangles in world space. A mesh without vertices or triangles stands in as its
 * bounds, so MeshMesh falls back to BoundsMesh and BoundsMesh to a plain box test. For two full
 * meshes, the box where their bounds overlap first discards triangles of the first mesh that can't
 * reach the second, and only the rest are tested pair by pair, edge against triangle.
 */
using UnityEngine;

/// <summary>
/// Collision tests between the bounding volumes of buildable objects: axis-aligned boxes and triangle meshes
/// (in world space). Meshes collide where their surfaces meet.
/// </summary>
public static class IntersectionTester
{
    public static bool BoundsBounds(Bounds a, Bounds b)
    {
        return a.Intersects(b);
    }

    public static bool BoundsMesh(Bounds bounds, BoundingMesh boundingMesh)
    {
        Vector3[] vertices = boundingMesh.vertices;
        int[] triangles = boundingMesh.triangles;
        if (vertices == null || triangles == null)
        {
            return bounds.Intersects(boundingMesh.getBounds());
        }
        // The cheap bounds test rules out distant pairs before any triangle is tested.
        if (!bounds.Intersects(boundingMesh.getBounds()))
        {
            return false;
        }

        Vector3 center = bounds.center;
        Vector3 extents = bounds.extents;
        // Steps through the index array three at a time; the i + 2 bound skips a trailing
        // incomplete triangle instead of reading past the end.
        for (int i = 0; i + 2 < triangles.Length; i += 3)
        {
            if (TriangleBoxIntersectionTest.intersects(center, extents, vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]))
            {
                return true;
            }
        }
        return false;
    }

    public static bool MeshMesh(BoundingMesh a, BoundingMesh b)
    {
        // Whichever mesh lacks geometry is reduced to its bounds and tested against the other
        // mesh's triangles.
        if (a.vertices == null || a.triangles == null)
        {
            return BoundsMesh(a.getBounds(), b);
        }
        if (b.vertices == null || b.triangles == null)
        {
            return BoundsMesh(b.getBounds(), a);
        }
        Bounds overlap;
        // If the two bounds don't overlap, no triangle pair can meet, so the loops are skipped.
        if (!getOverlap(a.getBounds(), b.getBounds(), out overlap))
        {
            return false;
        }

        Vector3[] verticesA = a.vertices;
        int[] trianglesA = a.triangles;
        Vector3[] verticesB = b.vertices;
        int[] trianglesB = b.triangles;
        for (int i = 0; i + 2 < trianglesA.Length; i += 3)
        {
            Vector3 a0 = verticesA[trianglesA[i]];
            Vector3 a1 = verticesA[trianglesA[i + 1]];
            Vector3 a2 = verticesA[trianglesA[i + 2]];
            // only triangles that reach into both meshes' bounds can meet
            if (!TriangleBoxIntersectionTest.intersects(overlap.center, overlap.extents, a0, a1, a2))
            {
                continue;
            }
            for (int j = 0; j + 2 < trianglesB.Length; j += 3)
            {
                if (trianglesIntersect(a0, a1, a2, verticesB[trianglesB[j]], verticesB[trianglesB[j + 1]], verticesB[trianglesB[j + 2]]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private static bool getOverlap(Bounds a, Bounds b, out Bounds overlap)
    {
        // Example: boxes spanning x 0..2 and 1..3 give min 1 and max 2 on x; the overlap is that
        // shared slab on each axis.
        Vector3 min = Vector3.Max(a.min, b.min);
        Vector3 max = Vector3.Min(a.max, b.max);
        overlap = new Bounds();
        // The test is strict, so boxes that only touch (min equal to max) still yield a flat
        // overlap box.
        if (min.x > max.x || min.y > max.y || min.z > max.z)
        {
            return false;
        }
        overlap.SetMinMax(min, max);
        return true;
    }

    // two triangles meet where an edge of one passes through the other
    private static bool trianglesIntersect(Vector3 a0, Vector3 a1, Vector3 a2, Vector3 b0, Vector3 b1, Vector3 b2)
    {
        // The first three tests cover edges of the first triangle and the last three edges of the
        // second, so crossings either way are found.
        return segmentIntersectsTriangle(a0, a1, b0, b1, b2)
               || segmentIntersectsTriangle(a1, a2, b0, b1, b2)
               || segmentIntersectsTriangle(a2, a0, b0, b1, b2)
               || segmentIntersectsTriangle(b0, b1, a0, a1, a2)
               || segmentIntersectsTriangle(b1, b2, a0, a1, a2)
               || segmentIntersectsTriangle(b2, b0, a0, a1, a2);
    }

    // an edge passes through a triangle where the ray along it hits the triangle within the edge's length
    private static bool segmentIntersectsTriangle(Vector3 start, Vector3 end, Vector3 v0, Vector3 v1, Vector3 v2)
    {
        float distance;
        // Comparing the hit distance with the edge length limits the ray hit to the edge's length,
        // making the ray test a segment test.
        return TriangleRayIntersectionTest.intersects(v0, v1, v2, new Ray(start, end - start), out distance)
               && distance <= (end - start).magnitude;
    }
}
