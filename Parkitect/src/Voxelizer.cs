/*
 * Turns the meshes under a SerializedMonoBehaviour into a set of 0.5-unit voxel centers. prepare
 * gathers each child mesh's vertices, triangle indices and transform relative to the root, and
 * caches the result per reference name. voxelize places that data with a world matrix and collects
 * every grid cell whose box a transformed triangle touches. Static lists are reused between calls.
 */
using System.Collections.Generic;
using UnityEngine;


public static class Voxelizer
{
    public struct Triangle
    {
        public Vector3 V0;
        public Vector3 V1;
        public Vector3 V2;

        public Triangle(Vector3 v0, Vector3 v1, Vector3 v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }
    }

    private const float gridSize = 0.5f;
    private static readonly Vector3 gridSizeVector = new Vector3(gridSize, gridSize, gridSize);
    private static readonly Vector3 halfGridSizeVector = new Vector3(gridSize / 2, gridSize / 2, gridSize / 2);

    private static readonly List<MeshFilter> meshFilters = new List<MeshFilter>();

    private static readonly List<int> indices = new List<int>(20000);

    /// <summary>
    /// Keyed by reference name, so every object with the same name reuses the data of the first one
    /// prepared, including its smallObject test.
    /// </summary>
    private static readonly Dictionary<string, TransformMeta> transformCache = new Dictionary<string, TransformMeta>();

    public static TransformMeta prepare(SerializedMonoBehaviour smb)
    {
        string refName = smb.getReferenceName();
        TransformMeta transformMeta;
        if (transformCache.TryGetValue(refName, out transformMeta))
        {
            return transformMeta;
        }

        transformMeta = new TransformMeta { meshMetas = new List<MeshMeta>() };

        meshFilters.Clear();
        smb.GetComponentsInChildren(meshFilters);
        for (int i = 0; i < meshFilters.Count; i++)
        {
            MeshFilter meshFilter = meshFilters[i];

            // The matrix maps mesh-local points into the root's local space, so a later world
            // matrix of the root places every child mesh.
            MeshMeta meshMeta = new MeshMeta
            {
                indices = new List<int>(),
                localPositionMatrix = smb.transform.worldToLocalMatrix * meshFilter.transform.localToWorldMatrix,
            };

            Mesh mesh = meshFilter.sharedMesh;
            // Bounds are recalculated on the shared mesh itself, so every user of that mesh sees
            // the change.
            mesh.RecalculateBounds();
            meshMeta.vertices = mesh.vertices;
            // A mesh counts as small when its bounds, scaled by the root's lossy scale, are under
            // 0.95 units in both x and z; y is not checked.
            meshMeta.smallObject = mesh.bounds.size.x * smb.transform.lossyScale.x < 0.95f
                                   && mesh.bounds.size.z * smb.transform.lossyScale.z < 0.95f;
            for (int j = 0; j < mesh.subMeshCount; j++)
            {
                // GetTriangles refills the shared indices buffer for each submesh. AddRange copies
                // it, so all submeshes end up in one flat list of index triples.
                mesh.GetTriangles(indices, j);
                meshMeta.indices.AddRange(indices);
            }

            transformMeta.meshMetas.Add(meshMeta);
        }

        transformCache[refName] = transformMeta;

        return transformMeta;
    }

    public static void voxelize(TransformMeta transformMeta, Matrix4x4 localToWorldMatrix, HashSet<Vector3> voxels)
    {
        voxels.Clear();
        for (int i = 0; i < transformMeta.meshMetas.Count; i++)
        {
            MeshMeta meshMeta = transformMeta.meshMetas[i];
            // The extra scale shrinks each mesh to 85% about its own origin before it is placed.
            Matrix4x4 m = localToWorldMatrix * meshMeta.localPositionMatrix
                                             * Matrix4x4.Scale(Vector3.one * 0.85f);
            for (int j = 0, count = meshMeta.indices.Count; j < count; j += 3)
            {
                Triangle triangle = new Triangle(m.MultiplyPoint(meshMeta.vertices[meshMeta.indices[j]]),
                                                 m.MultiplyPoint(meshMeta.vertices[meshMeta.indices[j + 1]]),
                                                 m.MultiplyPoint(meshMeta.vertices[meshMeta.indices[j + 2]]));

                Bounds bounds = triangle.getBounds();

                Vector3 min = floorToGrid(bounds.min, gridSize);
                Vector3 max = ceilToGrid(bounds.max, gridSize);

                // rounding errors can lead to pillars being generated into the air for thin walls, prevent this
                // by using the vehicle's position directly
                if ( meshMeta.smallObject )
                {
                    // Column 3 of the matrix holds the root's world position. For small meshes,
                    // the x and z range comes from that point alone, not from the triangle's
                    // bounds.
                    Vector3 position = localToWorldMatrix.GetColumn( 3 );
                    min.x            = MathUtility.floorToNearest( position.x, gridSize );
                    min.z            = MathUtility.floorToNearest( position.z, gridSize );

                    max.x = MathUtility.ceilToNearest( position.x,  gridSize );
                    max.z = MathUtility.ceilToNearest( position.z,  gridSize );
                }

                // With min.x 1.0 and max.x 2.0, the loop visits 1.0 and 1.5. Steps of 0.5 are
                // exact in binary floating point, so grid-aligned starts give equal keys in the
                // set.
                for ( float x = min.x; x < max.x; x += gridSize )
                { 
                    for (float y = min.y; y < max.y; y += gridSize)
                    {
                        for (float z = min.z; z < max.z; z += gridSize)
                        {
                            // Cells are stored by their centers, a quarter unit in from the lower
                            // corner; the HashSet drops cells already found by other triangles.
                            Vector3 voxelPosition = new Vector3(x, y, z) + halfGridSizeVector;
                            if (!TriangleBoxIntersectionTest.intersects(voxelPosition, halfGridSizeVector, triangle.V0, triangle.V1, triangle.V2))
                            {
                                continue;
                            }
                            voxels.Add(voxelPosition);
                        }
                    }
                }
            }
        }
    }

    private static Vector3 floorToGrid(Vector3 vector, float unit)
    {
        vector.x = MathUtility.floorToNearest(vector.x, unit);
        vector.y = MathUtility.floorToNearest(vector.y, unit);
        vector.z = MathUtility.floorToNearest(vector.z, unit);
        return vector;
    }

    private static Vector3 ceilToGrid(Vector3 vector, float unit)
    {
        vector.x = MathUtility.ceilToNearest(vector.x, unit);
        vector.y = MathUtility.ceilToNearest(vector.y, unit);
        vector.z = MathUtility.ceilToNearest(vector.z, unit);
        return vector;
    }

    public struct MeshMeta
    {
        public Vector3[]    vertices;
        public List<int>    indices;
        public bool         smallObject;
        public Matrix4x4    localPositionMatrix;
    }

    public struct TransformMeta
    {
        public List<MeshMeta> meshMetas;
    }
}
