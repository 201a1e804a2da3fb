/*
 * Awake gives each quad its own mesh, with fixed UVs and two triangles over a four-entry vertex
 * array that the quad keeps. project(), which only subclasses can call, rewrites that same array
 * from the terrain heights under the corners and loads it back into the mesh. Until project()
 * first succeeds, every vertex is zero.
 */
using UnityEngine;

/// <summary>
/// A flat marker quad lying on the terrain (e.g. below a picked up person): project() bends its four corners onto
/// the terrain surface below them.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class TerrainQuad : MonoBehaviour
{
    public float size = 1f;
    public float heightOffset = 0.02f;

    /// <summary>
    /// The corners run around the square in the same order as the UVs set in Awake, so vertex i
    /// gets UV i.
    /// </summary>
    private static readonly Vector2[] cornerOffsets =
    {
        new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
    };

    private Mesh mesh;
    private readonly Vector3[] vertices = new Vector3[4];

    protected virtual void Awake()
    {
        mesh = new Mesh();
        mesh.name = "TerrainQuad";
        mesh.vertices = vertices;
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
        // Seen from above, both triangles are wound clockwise, so the quad faces up.
        mesh.triangles = new[] { 0, 3, 1, 1, 3, 2 };
        GetComponent<MeshFilter>().sharedMesh = mesh;
    }

    protected void project()
    {
        Park park = GameController.Instance.park;
        if (park == null || !park.hasTerrain())
        {
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            // The offset is added along the world axes and scaled by size, so with size 1 the
            // corners lie 0.5 from the centre. The object's own rotation is ignored here.
            Vector3 corner = transform.position + new Vector3(cornerOffsets[i].x, 0, cornerOffsets[i].y) * size;
            corner.y = park.getHeightAt(corner) + heightOffset;
            vertices[i] = transform.InverseTransformPoint(corner);
        }

        mesh.vertices = vertices;
        mesh.RecalculateNormals();
        // The bounds are rebuilt so the mesh is culled at its new shape and not at the old one.
        mesh.RecalculateBounds();
    }
}
