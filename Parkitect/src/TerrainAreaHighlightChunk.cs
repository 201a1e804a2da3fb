/*
 * Holds the land patches highlighted in one chunk and draws them as a single mesh. Add and remove
 * calls record net changes in addedPatches and removedPatches, so render can skip the rebuild when
 * nothing changed. A real rebuild regenerates the whole mesh from every current patch: two
 * unshared triangles per patch, lifted 0.01 above the terrain and expressed in the chunk's local
 * space.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainAreaHighlightChunk : MonoBehaviour {
  private List<Vector3> vertices;
  private List<int> triangles;
  private List<Vector3> normals;
  private List<Vector2> uvs;

  private const float offsetY = 0.01f;

  private HashSet<LandPatch> landPatches = new HashSet<LandPatch>();
  private HashSet<LandPatch> addedPatches = new HashSet<LandPatch>();
  private HashSet<LandPatch> removedPatches = new HashSet<LandPatch>();

  public Mesh mesh {
    get;
    private set;
  }

  public MeshFilter meshFilter {
    get;
    private set;
  }

  public MeshRenderer meshRenderer {
    get;
    private set;
  }

  protected virtual void Awake() {
    meshFilter = GetComponent<MeshFilter>();
    meshRenderer = GetComponent<MeshRenderer>();
    mesh = new Mesh();
    mesh.MarkDynamic();
    meshFilter.sharedMesh = mesh;
  }

  /// <summary>
  /// Must be called before render, since the lists start null. Capacity is six vertices per tile.
  /// </summary>
  public void allocate(int chunkSize) {
    vertices = new List<Vector3>(chunkSize*chunkSize*6);
    triangles = new List<int>(chunkSize*chunkSize*6);
    normals = new List<Vector3>(chunkSize*chunkSize*6);
    uvs = new List<Vector2>(chunkSize*chunkSize*6);
  }

  /// <summary>
  /// Swaps sets instead of emptying them. All current patches become removed, any earlier removals
  /// are merged in, and the emptied old set is reused as the new landPatches. Re-adding the same
  /// patches afterwards cancels them out, so render skips the rebuild.
  /// </summary>
  public void clear() {
    HashSet<LandPatch> old = removedPatches;
    removedPatches = landPatches;
    if (old.Count > 0) {
      removedPatches.UnionWith(old);
      old.Clear();
    }
    landPatches = old;
  }

  public void addLandPatch(LandPatch landPatch) {
    landPatches.Add(landPatch);
    // A patch removed earlier in this cycle and added back is a net no-change.
    if (!(removedPatches.Remove(landPatch))) {
      addedPatches.Add(landPatch);
    }
  }

  public void removeLandPatch(LandPatch landPatch) {
    if (landPatches.Remove(landPatch)) {
      // Likewise, removing a patch added in this cycle cancels the addition instead of recording a
      // removal.
      if (!(addedPatches.Remove(landPatch))) {
        removedPatches.Add(landPatch);
      }
    }
  }

  public bool containsLandPatch(LandPatch landPatch) {
    return landPatches.Contains(landPatch);
  }

  /// <summary>
  /// Returns early when there is no net change. Otherwise every current patch is rebuilt, not only
  /// the changed ones.
  /// </summary>
  public void render() {
    if (addedPatches.Count == 0 && removedPatches.Count == 0) {
      return;
    }
    vertices.Clear();
    triangles.Clear();
    normals.Clear();
    uvs.Clear();

    foreach (LandPatch landPatch in landPatches) {
      // Vertices are converted into local space because the chunk object sits at its chunk origin.
      vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[0].vertex0 + Vector3.up*offsetY));
      vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[0].vertex1 + Vector3.up*offsetY));
      vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[0].vertex2 + Vector3.up*offsetY));
      vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[1].vertex0 + Vector3.up*offsetY));
      vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[1].vertex1 + Vector3.up*offsetY));
      vertices.Add(transform.InverseTransformPoint(landPatch.Triangles[1].vertex2 + Vector3.up*offsetY));

      // Taken after this patch's six vertices are added, triangles.Count equals the index of its
      // first vertex, since every vertex is indexed once in order.
      int i = triangles.Count;
      triangles.Add(i+0);
      triangles.Add(i+1);
      triangles.Add(i+2);
      triangles.Add(i+3);
      triangles.Add(i+4);
      triangles.Add(i+5);

      normals.Add(-landPatch.Triangles[0].normal);
      normals.Add(-landPatch.Triangles[0].normal);
      normals.Add(-landPatch.Triangles[0].normal);
      normals.Add(-landPatch.Triangles[1].normal);
      normals.Add(-landPatch.Triangles[1].normal);
      normals.Add(-landPatch.Triangles[1].normal);

      uvs.Add(landPatch.Triangles[0].uv0);
      uvs.Add(landPatch.Triangles[0].uv1);
      uvs.Add(landPatch.Triangles[0].uv2);
      uvs.Add(landPatch.Triangles[1].uv0);
      uvs.Add(landPatch.Triangles[1].uv1);
      uvs.Add(landPatch.Triangles[1].uv2);
    }

    // Clear comes before setting new data so old indices never refer past the new vertex count.
    mesh.Clear();
    mesh.SetVertices(vertices);
    mesh.SetTriangles(triangles, 0);
    mesh.SetNormals(normals);
    mesh.SetUVs(0, uvs);
    mesh.RecalculateBounds();

    addedPatches.Clear();
    removedPatches.Clear();
  }

  protected virtual void OnDestroy() {
    // The mesh is created in Awake and owned by this component, so it is destroyed with it.
    Destroy(mesh);
  }
}
