/*
 * Builds the axis-aligned box enclosing a voxelizer triangle by taking each axis's minimum and
 * maximum over its three vertices.
 */
using UnityEngine;

public static class TriangleExtensions {
    public static Bounds getBounds(this Voxelizer.Triangle triangle) {
        float minX = Mathf.Min(triangle.V0.x, Mathf.Min(triangle.V1.x, triangle.V2.x));
        float minY = Mathf.Min(triangle.V0.y, Mathf.Min(triangle.V1.y, triangle.V2.y));
        float minZ = Mathf.Min(triangle.V0.z, Mathf.Min(triangle.V1.z, triangle.V2.z));

        float maxX = Mathf.Max(triangle.V0.x, Mathf.Max(triangle.V1.x, triangle.V2.x));
        float maxY = Mathf.Max(triangle.V0.y, Mathf.Max(triangle.V1.y, triangle.V2.y));
        float maxZ = Mathf.Max(triangle.V0.z, Mathf.Max(triangle.V1.z, triangle.V2.z));

        Vector3 min = new Vector3(minX, minY, minZ);
        Vector3 max = new Vector3(maxX, maxY, maxZ);

        // Bounds wants a center and full size; min (0,1,2) and max (4,1,6) give center (2,1,4) and
        // size (4,0,4), so a flat triangle gets zero extent.
        Vector3 center = (min + max) / 2f;
        Vector3 size = max - min;

        return new Bounds(center, size);
    }
}
