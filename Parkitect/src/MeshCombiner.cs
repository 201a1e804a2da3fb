using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combines the geometry of several extruders into one mesh: MeshCombiner.start().add(a, b).add(c).end(matrix)
/// gives a mesh whose first sub-mesh holds a and b and whose second holds c (one sub-mesh per material).
/// </summary>
public static class MeshCombiner
{
    public static Combination start()
    {
        return new Combination();
    }

    public class Combination
    {
        private readonly List<Extruder[]> subMeshes = new List<Extruder[]>();

        /// <summary>
        /// Adds a sub-mesh made of the given extruders.
        /// </summary>
        public Combination add(params Extruder[] extruders)
        {
            subMeshes.Add(extruders);
            return this;
        }

        /// <summary>
        /// Builds the mesh, its vertices moved by the matrix.
        /// </summary>
        public Mesh end(Matrix4x4 matrix)
        {
            return end(new Mesh(), matrix);
        }

        /// <summary>
        /// Builds the combined geometry, moved by the matrix, into the given mesh.
        /// </summary>
        public Mesh end(Mesh mesh, Matrix4x4 matrix)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<Vector2> uv2 = new List<Vector2>();
            List<List<int>> triangles = new List<List<int>>();

            foreach (Extruder[] extruders in subMeshes)
            {
                List<int> subMeshTriangles = new List<int>();
                foreach (Extruder extruder in extruders)
                {
                    // Null entries are skipped, so callers can pass optional parts directly.
                    if (extruder == null)
                    {
                        continue;
                    }

                    // Called before the vertex, UV and index lists are read.
                    extruder.end();
                    // Extruder indices are local. Shifting them by the vertices already added
                    // keeps them valid: if 4 vertices come first, index 0 becomes 4.
                    int offset = vertices.Count;
                    int count = extruder.vertices.Count;
                    for (int i = 0; i < count; i++)
                    {
                        vertices.Add(matrix.MultiplyPoint3x4(extruder.vertices[i]));
                    }

                    // Padded to exactly count entries, so both UV lists stay the same length as
                    // the vertex list.
                    uv.AddRange(Extruder.getPaddedUVs(extruder.uv, count));
                    uv2.AddRange(Extruder.getPaddedUVs(extruder.uv2, count));
                    for (int i = 0; i < extruder.indizes.Count; i++)
                    {
                        subMeshTriangles.Add(extruder.indizes[i] + offset);
                    }
                }

                triangles.Add(subMeshTriangles);
            }

            // Cleared first, so a reused mesh keeps no old triangles that could index past the new
            // vertices.
            mesh.Clear();
            // 16-bit indices reach only 65535 vertices, so a larger combination needs 32-bit
            // indices.
            if (vertices.Count > 65535)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }

            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uv);
            mesh.SetUVs(1, uv2);
            // At least one sub-mesh, even when nothing was added.
            mesh.subMeshCount = Mathf.Max(1, triangles.Count);
            for (int i = 0; i < triangles.Count; i++)
            {
                mesh.SetTriangles(triangles[i], i);
            }

            // Normals are computed from the already transformed vertices.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
