using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a mesh by sweeping a cross-section along a path. Every extrude() adds a ring of the cross-section at a
/// position, facing along the tangent, and joins it to the ring before; end() finishes the strip, the next extrude()
/// starts a new one. The cross-section's x axis points along Cross(normal, tangent) and its y axis against the normal
/// (track normals point down, so y is "up" on an upright track).
/// </summary>
public class Extruder
{
    /// <summary>
    /// Mesh vertex positions in build space; getMesh() moves them by its matrix.
    /// </summary>
    public List<Vector3> vertices = new List<Vector3>();

    public List<int> indizes = new List<int>();

    public List<Vector2> uv = new List<Vector2>();

    public List<Vector2> uv2 = new List<Vector2>();

    public bool closeEnds;

    // cross-section points (x, y) and an offset along the tangent (z)
    protected Vector3[] shape = new Vector3[0];

    // close the outline from the last point back to the first
    protected bool connectShape = true;

    // neighbouring faces share their vertices (smooth shading) instead of having their own (hard edges)
    protected bool smoothShape;

    protected bool inverted;

    /// <summary>
    /// Defaults to the centre of atlas cell (0, 0), half a cell in from the corner.
    /// </summary>
    private Vector2 uvPosition = new Vector2(0.5f / 16f, 0.5f / 16f);

    // distance travelled along the current strip
    protected float stripLength;

    /// <summary>
    /// -1 means no strip is open, so the next extrude() starts one.
    /// </summary>
    private int previousRingStart = -1;

    private Vector3 previousPosition;

    private Vector3 previousTangent;

    private Vector3 previousNormal;

    /// <summary>
    /// Uses the cell (x, y) of the 16x16 colour atlas for every vertex.
    /// </summary>
    public void setUV(int x, int y)
    {
        // The +0.5 samples the cell's centre rather than its edge, e.g. x = 3 gives 3.5 / 16 =
        // 0.21875.
        uvPosition = new Vector2((x + 0.5f) / 16f, (y + 0.5f) / 16f);
    }

    public virtual void extrude(Vector3 position, Vector3 tangent, Vector3 normal)
    {
        // With fewer than two points there is no edge, so nothing is added and the strip does not
        // advance.
        if (shape.Length < 2)
        {
            return;
        }

        tangent = tangent.normalized;
        Vector3 xAxis = Vector3.Cross(normal, tangent).normalized;
        // Rebuilt from xAxis so the three axes stay perpendicular even when normal is not
        // perpendicular to tangent.
        Vector3 yAxis = Vector3.Cross(xAxis, tangent).normalized;

        bool startsStrip = previousRingStart < 0;
        if (startsStrip)
        {
            stripLength = 0f;
        }
        else
        {
            stripLength += (position - previousPosition).magnitude;
        }

        // Taken before a start cap is added, so the next ring joins this ring and not the cap's
        // vertices.
        int ringStart = vertices.Count;
        int edgeCount = getEdgeCount();
        // A closed 4-point shape gives 4 vertices per ring when smooth and 8 (two per edge) when
        // hard.
        if (smoothShape)
        {
            for (int i = 0; i < shape.Length; i++)
            {
                addVertex(position, xAxis, yAxis, tangent, i);
            }
        }
        else
        {
            for (int e = 0; e < edgeCount; e++)
            {
                addVertex(position, xAxis, yAxis, tangent, e);
                addVertex(position, xAxis, yAxis, tangent, (e + 1) % shape.Length);
            }
        }

        // The first ring of a strip has no earlier ring to join to.
        if (startsStrip)
        {
            if (closeEnds)
            {
                addCap(position, xAxis, yAxis, tangent, false);
            }
        }
        else
        {
            // Offsets are relative to each ring's start, so the shape and its flags must not
            // change between extrude() calls of one strip.
            for (int e = 0; e < edgeCount; e++)
            {
                int aStart = previousRingStart + edgeStart(e);
                int aEnd = previousRingStart + edgeEnd(e);
                int bStart = ringStart + edgeStart(e);
                int bEnd = ringStart + edgeEnd(e);
                addTriangle(aStart, bEnd, bStart);
                addTriangle(aStart, aEnd, bEnd);
            }
        }

        previousRingStart = ringStart;
        previousPosition = position;
        previousTangent = tangent;
        previousNormal = normal;
    }

    /// <summary>
    /// Finishes the current strip (closing its end if closeEnds is set); the next extrude() starts a new strip.
    /// </summary>
    public virtual void end()
    {
        // No open strip means no end cap, so a second end() or an end() before any extrude() does
        // nothing.
        if (previousRingStart < 0)
        {
            return;
        }

        if (closeEnds)
        {
            // Axes rebuilt from the last ring's frame so the end cap lines up with it.
            Vector3 xAxis = Vector3.Cross(previousNormal, previousTangent).normalized;
            Vector3 yAxis = Vector3.Cross(xAxis, previousTangent).normalized;
            addCap(previousPosition, xAxis, yAxis, previousTangent, true);
        }

        previousRingStart = -1;
    }

    /// <summary>
    /// Moves all vertices by the matrix (e.g. into an object's local space).
    /// </summary>
    public void transform(Matrix4x4 matrix)
    {
        for (int i = 0; i < vertices.Count; i++)
        {
            vertices[i] = matrix.MultiplyPoint3x4(vertices[i]);
        }
    }

    public void clear()
    {
        vertices.Clear();
        indizes.Clear();
        uv.Clear();
        uv2.Clear();
        previousRingStart = -1;
        stripLength = 0f;
    }

    public Mesh getMesh(Matrix4x4 matrix)
    {
        return getMesh(new Mesh(), matrix);
    }

    /// <summary>
    /// Writes the extruded geometry, moved by the matrix, into the given mesh.
    /// </summary>
    public virtual Mesh getMesh(Mesh mesh, Matrix4x4 matrix)
    {
        // Closes any open strip first; end() resets the strip, so a second getMesh() adds no
        // further cap.
        end();
        mesh.Clear();
        // Above 65535 vertices the mesh switches to 32-bit indices.
        if (vertices.Count > 65535)
        {
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        }

        Vector3[] meshVertices = new Vector3[vertices.Count];
        for (int i = 0; i < meshVertices.Length; i++)
        {
            meshVertices[i] = matrix.MultiplyPoint3x4(vertices[i]);
        }

        mesh.vertices = meshVertices;
        // Each UV array is padded to the vertex count; entries with no UV become (0, 0).
        mesh.uv = getPaddedUVs(uv, meshVertices.Length);
        mesh.uv2 = getPaddedUVs(uv2, meshVertices.Length);
        mesh.triangles = indizes.ToArray();
        // Shared vertices (smoothShape) average their faces' normals; separate vertices keep hard
        // edges.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    public static Vector2[] getPaddedUVs(List<Vector2> uvs, int count)
    {
        Vector2[] result = new Vector2[count];
        // Entries beyond count are dropped and missing ones stay (0, 0).
        for (int i = 0; i < count && i < uvs.Count; i++)
        {
            result[i] = uvs[i];
        }

        return result;
    }

    protected virtual Vector2 getUV(int shapeIndex)
    {
        return uvPosition;
    }

    private void addTriangle(int a, int b, int c)
    {
        // Swapping b and c reverses the winding, which flips the side the face shows on.
        if (inverted)
        {
            indizes.Add(a);
            indizes.Add(c);
            indizes.Add(b);
        }
        else
        {
            indizes.Add(a);
            indizes.Add(b);
            indizes.Add(c);
        }
    }

    private int getEdgeCount()
    {
        return connectShape ? shape.Length : shape.Length - 1;
    }

    private int edgeStart(int edge)
    {
        return smoothShape ? edge : edge * 2;
    }

    private int edgeEnd(int edge)
    {
        // On a closed smooth outline the last edge wraps to point 0, e.g. with 4 points edge 3
        // ends at point 0.
        return smoothShape ? (edge + 1) % shape.Length : edge * 2 + 1;
    }

    private Vector3 getShapePoint(Vector3 position, Vector3 xAxis, Vector3 yAxis, Vector3 tangent, int shapeIndex)
    {
        Vector3 p = shape[shapeIndex];
        return position + xAxis * p.x + yAxis * p.y + tangent * p.z;
    }

    private void addVertex(Vector3 position, Vector3 xAxis, Vector3 yAxis, Vector3 tangent, int shapeIndex)
    {
        vertices.Add(getShapePoint(position, xAxis, yAxis, tangent, shapeIndex));
        uv.Add(getUV(shapeIndex));
    }

    // a fan around the centre of the cross-section, facing backwards at the start and forwards at the end of a strip
    private void addCap(Vector3 position, Vector3 xAxis, Vector3 yAxis, Vector3 tangent, bool atEnd)
    {
        Vector3 center = Vector3.zero;
        for (int i = 0; i < shape.Length; i++)
        {
            center += getShapePoint(position, xAxis, yAxis, tangent, i);
        }

        int centerIndex = vertices.Count;
        // The centre is the average of the placed shape points, so it includes their z offsets and
        // may differ from position.
        vertices.Add(center / shape.Length);
        uv.Add(uvPosition);
        // The cap gets its own copies of the outline vertices, so its normals do not blend with
        // the side faces.
        for (int i = 0; i < shape.Length; i++)
        {
            addVertex(position, xAxis, yAxis, tangent, i);
        }

        for (int i = 0; i < shape.Length; i++)
        {
            int a = centerIndex + 1 + i;
            int b = centerIndex + 1 + (i + 1) % shape.Length;
            if (atEnd)
            {
                addTriangle(centerIndex, a, b);
            }
            else
            {
                addTriangle(centerIndex, b, a);
            }
        }
    }
}
