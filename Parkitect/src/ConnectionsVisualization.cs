/*
 * Draws a set of straight segments as one dynamic mesh on this GameObject, with a pooled marker
 * object at both ends of each segment. Callers queue segments with addConnection or drop them all
 * with clear; both only raise needsUpdate, and the next Update rebuilds the mesh and markers once
 * through updateVisualization. Every frame, Update also scrolls the texture of a private material
 * copy, so the lines appear to flow.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionsVisualization : MonoBehaviour
{
    /// <summary>
    /// Holds the two end points of one segment; updateVisualization treats them as world positions.
    /// </summary>
    private class Connection
    {
        public Vector3 point1 { get; private set; }

        public Vector3 point2 { get; private set; }

        public Connection(Vector3 point1, Vector3 point2)
        {
            this.point1 = point1;
            this.point2 = point2;
        }
    }

    public Material connectionLineMaterial;

    public GameObject positionMarkerGO;

    public float lineWidth = 0.1f;

    private MeshFilter meshFilter;

    private MeshRenderer meshRenderer;

    private bool needsUpdate;

    private Vector2 textureOffset;

    private Material connectionLineMaterialInstance;

    private Mesh mesh;

    private PlaneExtruder lineExtruder;

    private IList<GameObject> objectsNeedingCleanup = new List<GameObject>();

    private IList<Connection> connections = new List<Connection>();

    /// <summary>
    /// Adds the renderer, filter and a mutable mesh to its own GameObject. lineWidth is read only
    /// here, so changing it later leaves the extruder width as it was. The material is copied so
    /// the texture scrolling in Update touches only this instance; OnDestroy destroys both the copy
    /// and the mesh.
    /// </summary>
    private void Awake()
    {
        this.meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
        this.meshFilter = this.gameObject.AddComponent<MeshFilter>();
        this.mesh = new Mesh();
        this.mesh.MarkDynamic();
        this.lineExtruder = new PlaneExtruder(this.lineWidth, true);
        this.lineExtruder.setUVRange(0f, 1f, 1f, 1f);
        this.positionMarkerGO.CreatePool();
        this.connectionLineMaterialInstance = UnityEngine.Object.Instantiate(this.connectionLineMaterial);
        this.meshRenderer.sharedMaterial = this.connectionLineMaterialInstance;
    }

    /// <summary>
    /// Returns every marker spawned by the last rebuild to its pool. It runs before each rebuild
    /// and on destroy, so markers never pile up.
    /// </summary>
    private void cleanup()
    {
        foreach (GameObject cleanupObject in this.objectsNeedingCleanup)
        {
            cleanupObject.Recycle();
        }
        this.objectsNeedingCleanup.Clear();
    }

    private void OnDestroy()
    {
        this.cleanup();
        UnityEngine.Object.Destroy(this.mesh);
        UnityEngine.Object.Destroy(this.connectionLineMaterialInstance);
    }

    /// <summary>
    /// Only queues the segment; nothing is drawn until the next Update, so many adds in one frame
    /// cost a single rebuild.
    /// </summary>
    public void addConnection(Vector3 point1, Vector3 point2)
    {
        this.connections.Add(new Connection(point1, point2));
        this.needsUpdate = true;
    }

    public void clear()
    {
        this.connections.Clear();
        this.needsUpdate = true;
    }

    private void Update()
    {
        if (this.needsUpdate)
        {
            this.needsUpdate = false;
            this.updateVisualization();
        }
        // Scrolls the texture by a quarter unit per second of unscaled time, so the flow keeps
        // moving while the time scale is zero.
        this.textureOffset.y = this.textureOffset.y - Time.unscaledDeltaTime / 4f;
        this.connectionLineMaterialInstance.mainTextureOffset = this.textureOffset;
    }

    public void updateVisualization()
    {
        this.cleanup();
        this.lineExtruder.clear();
        foreach (Connection c in this.connections)
        {
            Vector3 startPoint = c.point1;
            Vector3 endPoint = c.point2;
            // Points from point2 toward point1; equal points give a zero vector.
            Vector3 direction = (startPoint - endPoint).normalized;
            // The two extrude calls followed by end form one separate strip from start to end,
            // with Vector3.up as its up direction.
            this.lineExtruder.extrude(startPoint, direction, Vector3.up);
            this.lineExtruder.extrude(endPoint, direction, Vector3.up);
            this.lineExtruder.end();
            GameObject positionMarker = this.positionMarkerGO.Spawn(base.transform, startPoint);
            positionMarker.transform.up = Vector3.up;
            this.objectsNeedingCleanup.Add(positionMarker);
            positionMarker = this.positionMarkerGO.Spawn(base.transform, endPoint);
            positionMarker.transform.up = Vector3.up;
            this.objectsNeedingCleanup.Add(positionMarker);
        }

        // The world-space points are handed over together with this transform's world-to-local
        // matrix, and the existing mesh object is passed back in to be filled.
        this.meshFilter.sharedMesh = this.lineExtruder.getMesh(this.mesh, base.transform.worldToLocalMatrix);
    }
}
