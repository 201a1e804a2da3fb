using UnityEngine;

/// <summary>
/// Ray against triangle (Moeller-Trumbore), hitting both sides of the triangle.
/// </summary>
public static class TriangleRayIntersectionTest
{
    private const float EPSILON = 1e-7f;

    /// <summary>
    /// Whether the ray hits the triangle in front of its origin; distance is measured along the ray's direction.
    /// </summary>
    public static bool intersects(Vector3 vertexA, Vector3 vertexB, Vector3 vertexC, Ray ray, out float distance)
    {
        distance = 0f;
        Vector3 edge1 = vertexB - vertexA;
        Vector3 edge2 = vertexC - vertexA;
        Vector3 direction = ray.direction;

        Vector3 p = Vector3.Cross(direction, edge2);
        float determinant = Vector3.Dot(edge1, p);
        // A determinant near zero means the ray runs parallel to the plane. The band is symmetric,
        // so negative determinants (back faces) still count as hits.
        if (determinant > -EPSILON && determinant < EPSILON)
        {
            // ray parallel to the triangle's plane
            return false;
        }
        float inverseDeterminant = 1f / determinant;

        Vector3 t = ray.origin - vertexA;
        float u = Vector3.Dot(t, p) * inverseDeterminant;
        // u and v are barycentric coordinates of the hit. It lies inside the triangle only when u
        // >= 0, v >= 0 and u + v <= 1.
        if (u < 0f || u > 1f)
        {
            return false;
        }

        Vector3 q = Vector3.Cross(t, edge1);
        float v = Vector3.Dot(direction, q) * inverseDeterminant;
        if (v < 0f || u + v > 1f)
        {
            return false;
        }

        float hitDistance = Vector3.Dot(edge2, q) * inverseDeterminant;
        // A negative value means the plane is crossed behind the ray's origin.
        if (hitDistance < 0f)
        {
            return false;
        }
        distance = hitDistance;
        return true;
    }
}
