using UnityEngine;

/// <summary>
/// Projects a finer grid around the mouse for tools that work on parts of tiles (decos on a grid, painting
/// terrain types): in squares or in triangles, subdivided into gridSubdivision cells per tile.
/// </summary>
public class TerrainGridBuilderProjector : MonoBehaviour
{
    public Texture2D gridTextureSquares;
    public Texture2D gridTextureTriangles;
    public Material material;
    public float size = 6f;

    private Projector projector;
    private Material materialInstance;
    private bool currentlyEnabled;

    private void Awake()
    {
        // Uses a Projector already on the object, or adds one.
        projector = GetComponent<Projector>();
        if (projector == null)
        {
            projector = gameObject.AddComponent<Projector>();
        }

        // Read only here, so a later change to size does not resize the projection.
        projector.orthographicSize = size;
        // Texture and subdivision are set on a private instance, so the shared material stays
        // untouched. The instance is destroyed in OnDestroy.
        materialInstance = material != null ? new Material(material) : new Material(Shader.Find("Projector/Light"));
        projector.material = materialInstance;
        setGridTexture(gridTextureSquares);
        // Starts hidden until a tool enables it.
        setCurrentlyEnabled(false);
    }

    public void setCurrentlyEnabled(bool enabled)
    {
        currentlyEnabled = enabled;
        projector.enabled = enabled;
    }

    public void setGridTexture(Texture texture)
    {
        materialInstance.mainTexture = texture;
    }

    /// <summary>
    /// Cells per tile side, e.g. 2 for half tiles.
    /// </summary>
    public void setGridSubdivision(float subdivision)
    {
        materialInstance.SetFloat("_GridSubdivision", subdivision);
    }

    private void LateUpdate()
    {
        if (!currentlyEnabled || Camera.main == null)
        {
            return;
        }

        // over the terrain point below the mouse, snapped to whole tiles so the grid lines stay on the tile edges
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Only hits on the terrain layer move it. On a miss the grid stays where it was.
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, LayerMasks.TERRAIN))
        {
            // Rounding snaps x and z to whole numbers, and the projector sits size above the hit.
            // For example, a hit at (3.4, 2, 7.6) with size 6 gives (3, 8, 8).
            transform.position = new Vector3(Mathf.Round(hit.point.x), hit.point.y + size, Mathf.Round(hit.point.z));
            // Looks straight down, with world forward as up, so the texture lines up with the
            // world axes.
            transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
        }
    }

    private void OnDestroy()
    {
        if (materialInstance != null)
        {
            Destroy(materialInstance);
        }
    }
}
