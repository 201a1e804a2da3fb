// Part of the stand-in for the Unity engine (see README.md): Mesh keeps its arrays for real; bounds, normals and CombineMeshes are computed; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Lines = 3
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private Vector3[] meshNormals = new Vector3[0];
        private readonly Vector4[][] meshUVs = new Vector4[8][];
        private readonly List<int[]> subMeshIndices = new List<int[]>();
        private readonly List<MeshTopology> subMeshTopology = new List<MeshTopology>();

        public Bounds bounds;
        public IndexFormat indexFormat = IndexFormat.UInt16;

        public Mesh()
        {
            for (int i = 0; i < meshUVs.Length; i++) meshUVs[i] = new Vector4[0];
            subMeshIndices.Add(new int[0]);
            subMeshTopology.Add(MeshTopology.Triangles);
        }

        public int vertexCount { get { return meshVertices.Length; } }

        // for the physics' queries: the vertices as they are, and the index lists of the triangle sub-meshes
        internal Vector3[] m_Vertices { get { return meshVertices; } }

        internal IEnumerable<int[]> TriangleLists()
        {
            for (int i = 0; i < subMeshIndices.Count; i++)
            {
                if (subMeshTopology[i] == MeshTopology.Triangles) yield return subMeshIndices[i];
            }
        }

        // When the vertex count changes the other attributes follow it, as Unity resizes them.
        private static T[] Fit<T>(T[] array, int count)
        {
            if (array.Length == 0 || array.Length == count) return array;
            T[] resized = new T[count];
            Array.Copy(array, resized, Math.Min(count, array.Length));
            return resized;
        }

        private void SetVertexArray(Vector3[] value)
        {
            meshVertices = value;
            int n = value.Length;
            meshNormals = Fit(meshNormals, n);
            for (int i = 0; i < meshUVs.Length; i++) meshUVs[i] = Fit(meshUVs[i], n);
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])meshVertices.Clone(); }
            set { SetVertexArray(value != null ? (Vector3[])value.Clone() : new Vector3[0]); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])meshNormals.Clone(); }
            // The normals setter stores an array of any length. Unity instead logs an error when
            // the array's length differs from the vertex count.
            set { meshNormals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        private Vector2[] GetUV2(int channel)
        {
            Vector4[] source = meshUVs[channel];
            Vector2[] result = new Vector2[source.Length];
            for (int i = 0; i < source.Length; i++) result[i] = new Vector2(source[i].x, source[i].y);
            return result;
        }

        /// <summary>
        /// Each UV channel also takes an array of any length here, while Unity logs an error for an
        /// array whose length is not the vertex count.
        /// </summary>
        private void SetUV2(int channel, Vector2[] value)
        {
            Vector4[] target = new Vector4[value != null ? value.Length : 0];
            for (int i = 0; i < target.Length; i++) target[i] = new Vector4(value[i].x, value[i].y, 0f, 0f);
            meshUVs[channel] = target;
        }

        public Vector2[] uv { get { return GetUV2(0); } set { SetUV2(0, value); } }
        public Vector2[] uv2 { get { return GetUV2(1); } set { SetUV2(1, value); } }

        public int subMeshCount
        {
            get { return subMeshIndices.Count; }
            set
            {
                while (subMeshIndices.Count > value && subMeshIndices.Count > 0)
                {
                    subMeshIndices.RemoveAt(subMeshIndices.Count - 1);
                    subMeshTopology.RemoveAt(subMeshTopology.Count - 1);
                }
                while (subMeshIndices.Count < value)
                {
                    subMeshIndices.Add(new int[0]);
                    subMeshTopology.Add(MeshTopology.Triangles);
                }
            }
        }

        // All triangle sub-meshes one after the other.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                for (int i = 0; i < subMeshIndices.Count; i++)
                {
                    if (subMeshTopology[i] == MeshTopology.Triangles) all.AddRange(subMeshIndices[i]);
                }
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetIndices(value ?? new int[0], MeshTopology.Triangles, 0);
            }
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            SetVertexArray(inVertices.ToArray());
        }

        public void GetVertices(List<Vector3> result)
        {
            result.Clear();
            result.AddRange(meshVertices);
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            meshNormals = inNormals.ToArray();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            SetUV2(channel, uvs.ToArray());
        }

        public void GetUVs(int channel, List<Vector2> uvs)
        {
            uvs.Clear();
            uvs.AddRange(GetUV2(channel));
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);
        }

        public void GetTriangles(List<int> triangles, int submesh)
        {
            triangles.Clear();
            // A sub-mesh index out of range fails at the list indexer with
            // ArgumentOutOfRangeException, where Unity throws IndexOutOfRangeException.
            if (subMeshTopology[submesh] == MeshTopology.Triangles) triangles.AddRange(subMeshIndices[submesh]);
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh < 0 || submesh >= subMeshIndices.Count)
            {
                throw new IndexOutOfRangeException("Mesh.SetIndices: the sub-mesh index is out of range");
            }
            foreach (int index in indices)
            {
                // An index that refers to a missing vertex throws here; Unity logs an error about
                // out-of-bounds indices instead of throwing.
                if (index < 0 || index >= meshVertices.Length)
                {
                    throw new ArgumentException("Mesh.SetIndices: an index refers to a vertex out of bounds");
                }
            }
            subMeshIndices[submesh] = (int[])indices.Clone();
            subMeshTopology[submesh] = topology;
            RecalculateBounds();
        }

        public void Clear()
        {
            meshVertices = new Vector3[0];
            meshNormals = new Vector3[0];
            for (int i = 0; i < meshUVs.Length; i++) meshUVs[i] = new Vector4[0];
            for (int i = 0; i < subMeshIndices.Count; i++) subMeshIndices[i] = new int[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = meshVertices[0];
            Vector3 max = meshVertices[0];
            for (int i = 1; i < meshVertices.Length; i++)
            {
                min = Vector3.Min(min, meshVertices[i]);
                max = Vector3.Max(max, meshVertices[i]);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the normalised sum of the area-weighted normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[meshVertices.Length];
            for (int s = 0; s < subMeshIndices.Count; s++)
            {
                if (subMeshTopology[s] != MeshTopology.Triangles) continue;
                int[] tris = subMeshIndices[s];
                for (int t = 0; t + 2 < tris.Length; t += 3)
                {
                    Vector3 a = meshVertices[tris[t]];
                    Vector3 b = meshVertices[tris[t + 1]];
                    Vector3 c = meshVertices[tris[t + 2]];
                    Vector3 faceNormal = Vector3.Cross(b - a, c - a);
                    result[tris[t]] += faceNormal;
                    result[tris[t + 1]] += faceNormal;
                    result[tris[t + 2]] += faceNormal;
                }
            }
            for (int i = 0; i < result.Length; i++) result[i] = result[i].normalized;
            meshNormals = result;
        }

        // Hints for Unity's upload to the graphics device; the stand-in has none.
        public void MarkDynamic()
        {
        }

        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }

        // Appends the chosen sub-mesh of every mesh, moved by its matrix; attributes that only some meshes
        // have are filled with zeros for the others, as Unity does.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> outVertices = new List<Vector3>();
            List<Vector3> outNormals = new List<Vector3>();
            List<Vector4>[] outUVs = new List<Vector4>[meshUVs.Length];
            for (int c = 0; c < outUVs.Length; c++) outUVs[c] = new List<Vector4>();
            bool anyNormals = false;
            bool[] anyUVs = new bool[meshUVs.Length];
            foreach (CombineInstance instance in combine)
            {
                if (instance.mesh == null) continue;
                Mesh m = instance.mesh;
                int n = m.meshVertices.Length;
                anyNormals |= m.meshNormals.Length == n && n > 0;
                for (int c = 0; c < meshUVs.Length; c++) anyUVs[c] |= m.meshUVs[c].Length == n && n > 0;
            }
            List<List<int>> outSubMeshes = new List<List<int>>();
            List<MeshTopology> outTopology = new List<MeshTopology>();
            if (mergeSubMeshes)
            {
                outSubMeshes.Add(new List<int>());
                outTopology.Add(MeshTopology.Triangles);
            }
            foreach (CombineInstance instance in combine)
            {
                if (instance.mesh == null) continue;
                Mesh m = instance.mesh;
                int n = m.meshVertices.Length;
                int offset = outVertices.Count;
                Matrix4x4 matrix = useMatrices ? instance.transform : Matrix4x4.identity;
                Matrix4x4 normalMatrix = matrix.inverse.transpose;
                for (int i = 0; i < n; i++)
                {
                    outVertices.Add(matrix.MultiplyPoint3x4(m.meshVertices[i]));
                    if (anyNormals) outNormals.Add(m.meshNormals.Length == n ? normalMatrix.MultiplyVector(m.meshNormals[i]).normalized : Vector3.zero);
                    for (int c = 0; c < meshUVs.Length; c++)
                    {
                        if (anyUVs[c]) outUVs[c].Add(m.meshUVs[c].Length == n ? m.meshUVs[c][i] : Vector4.zero);
                    }
                }
                int sub = Mathf.Clamp(instance.subMeshIndex, 0, m.subMeshIndices.Count - 1);
                List<int> indices = new List<int>();
                foreach (int index in m.subMeshIndices[sub]) indices.Add(index + offset);
                if (mergeSubMeshes)
                {
                    outSubMeshes[0].AddRange(indices);
                }
                else
                {
                    outSubMeshes.Add(indices);
                    outTopology.Add(m.subMeshTopology[sub]);
                }
            }
            meshVertices = outVertices.ToArray();
            meshNormals = outNormals.ToArray();
            for (int c = 0; c < meshUVs.Length; c++) meshUVs[c] = outUVs[c].ToArray();
            subMeshIndices.Clear();
            subMeshTopology.Clear();
            for (int i = 0; i < outSubMeshes.Count; i++)
            {
                subMeshIndices.Add(outSubMeshes[i].ToArray());
                subMeshTopology.Add(outTopology[i]);
            }
            if (subMeshIndices.Count == 0)
            {
                subMeshIndices.Add(new int[0]);
                subMeshTopology.Add(MeshTopology.Triangles);
            }
            if (meshVertices.Length > 65535) indexFormat = IndexFormat.UInt32;
            RecalculateBounds();
        }
    }

    // Static batching only changes how Unity draws; the objects stay as they are.
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
