using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The water surface of one land chunk: a quad at the water height over each of the chunk's land patches that
/// hold water. The mesh is built again at the end of a frame in which patches were added or removed or a water
/// height changed.
/// </summary>
public class WaterChunk : MonoBehaviour
{
    // the land patches with water and the water height the mesh was built with
    private readonly Dictionary<LandPatch, float> landPatches = new Dictionary<LandPatch, float>();
    /// <summary>
    /// The keys are copied here so that the stored heights can be updated inside the render loop.
    /// </summary>
    private readonly List<LandPatch> drawnLandPatches = new List<LandPatch>();

    private MeshRenderer meshRenderer;
    private Mesh mesh;
    private bool dirty;

    private void Awake()
    {
        gameObject.layer = LayerMasks.ID_WATER;

        mesh = new Mesh();
        mesh.name = "Water";
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;

        meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = ScriptableSingleton<AssetManager>.Instance.waterMaterial;
        // The renderer stays off until a render with at least one patch.
        meshRenderer.enabled = false;
    }

    public void addLandPatch(LandPatch landPatch)
    {
        // NaN never equals a height, so the entry counts as not drawn until render stores its
        // height.
        landPatches[landPatch] = float.NaN;
        dirty = true;
    }

    public void removeLandPatch(LandPatch landPatch)
    {
        if (landPatches.Remove(landPatch))
        {
            dirty = true;
        }
    }

    private void LateUpdate()
    {
        if (!dirty)
        {
            // When nothing else changed, water heights are polled each frame against the drawn
            // ones.
            foreach (KeyValuePair<LandPatch, float> entry in landPatches)
            {
                if (entry.Key.WaterHeight != entry.Value)
                {
                    dirty = true;
                    break;
                }
            }
        }

        if (dirty)
        {
            render();
        }
    }

    private void render()
    {
        dirty = false;
        drawnLandPatches.Clear();
        drawnLandPatches.AddRange(landPatches.Keys);

        Vector3[] vertices = new Vector3[drawnLandPatches.Count * 4];
        Vector2[] uv = new Vector2[vertices.Length];
        int[] triangles = new int[drawnLandPatches.Count * 6];
        for (int i = 0; i < drawnLandPatches.Count; i++)
        {
            LandPatch landPatch = drawnLandPatches[i];
            float height = landPatch.WaterHeight;
            landPatches[landPatch] = height;

            // Each patch takes 4 vertices and 6 indices. Patch 2 uses vertices 8-11 and indices
            // 12-17.
            int v = i * 4;
            vertices[v] = transform.InverseTransformPoint(new Vector3(landPatch.x, height, landPatch.z));
            vertices[v + 1] = transform.InverseTransformPoint(new Vector3(landPatch.x + 1, height, landPatch.z));
            vertices[v + 2] = transform.InverseTransformPoint(new Vector3(landPatch.x + 1, height, landPatch.z + 1));
            vertices[v + 3] = transform.InverseTransformPoint(new Vector3(landPatch.x, height, landPatch.z + 1));
            // UVs are in world tile units, so the texture runs on across patches and chunks.
            uv[v] = new Vector2(landPatch.x, landPatch.z);
            uv[v + 1] = new Vector2(landPatch.x + 1, landPatch.z);
            uv[v + 2] = new Vector2(landPatch.x + 1, landPatch.z + 1);
            uv[v + 3] = new Vector2(landPatch.x, landPatch.z + 1);

            int t = i * 6;
            // The winding is clockwise seen from above, so both triangles face upward.
            triangles[t] = v;
            triangles[t + 1] = v + 3;
            triangles[t + 2] = v + 1;
            triangles[t + 3] = v + 1;
            triangles[t + 4] = v + 3;
            triangles[t + 5] = v + 2;
        }

        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        MeshCollider meshCollider = GetComponent<MeshCollider>();
        // Clearing first makes the collider rebuild from the changed mesh rather than keep its old
        // shape.
        meshCollider.sharedMesh = null;
        meshCollider.sharedMesh = mesh;

        meshRenderer.enabled = drawnLandPatches.Count > 0;
    }
}
