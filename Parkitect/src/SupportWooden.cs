/*
 * Builds a wooden support for one tile. build places the support at the tile's centre at height y
 * and finds the ground under it. It then extrudes posts, crossbeams and braces into one
 * BoxExtruder, whose result becomes both the rendered mesh and the support's bounding mesh. build
 * adds components to the instance object, so createInstanceObject must have made that object
 * first. A rebuild goes through createInstanceObject again, which throws away the old instance and
 * mesh. The mesh is owned here and destroyed on rebuild and in OnDestroy.
 */
using UnityEngine;

/// <summary>
/// The wooden support frame (a bent) under one tile of a wooden coaster's track: two posts from the ground up to the
/// track at height y, standing across the direction the track crosses the tile (from crossedSides: west 1, south 2,
/// east 4, north 8), joined by a beam every half unit and braced diagonally in between.
/// </summary>
public class SupportWooden : Support
{
    public Material material;

    /// <summary>
    /// Width and depth of every beam. It is also the smallest height a support needs before it is
    /// built at all.
    /// </summary>
    public float beamSize = 0.06f;

    [Tooltip("Distance of the posts from the middle of the tile")]
    public float postOffset = 0.35f;

    [Tooltip("Height between two horizontal beams")]
    public float levelHeight = 0.5f;

    [System.NonSerialized]
    public int crossedSides;

    [System.NonSerialized]
    public int x;

    /// <summary>
    /// World height of the track and of the tops of the posts. x and z are the tile's corner, so
    /// the tile's centre is at x + 0.5, z + 0.5.
    /// </summary>
    [System.NonSerialized]
    public float y;

    [System.NonSerialized]
    public int z;

    private GameObject instance;

    private Mesh mesh;

    protected override void createInstanceObject()
    {
        if (instance != null)
        {
            // Destroy takes effect only at the end of the frame, so the old instance is detached
            // at once to keep it out of this support's children until then.
            Object.Destroy(instance);
            instance.transform.parent = null;
        }

        destroyMesh();
        instance = new GameObject("Instance");
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
    }

    protected override bool build()
    {
        if (GameController.Instance == null || GameController.Instance.park == null)
        {
            return false;
        }

        Vector3 top = new Vector3(x + 0.5f, y, z + 0.5f);
        LandPatch terrain = GameController.Instance.park.getTerrain(top);
        if (terrain == null)
        {
            return false;
        }

        // Fills the inherited bottom field with the terrain point under the top; the posts reach
        // down to its height.
        bottom = terrain.getPoint(top);
        float height = top.y - bottom.y;
        // A track less than one beam above the ground gets no support: y 1.03 over ground at 1.0
        // gives a height of 0.03, below 0.06.
        if (height < beamSize)
        {
            return false;
        }

        transform.position = top;

        // For a track along x, across is (0,0,1), so the posts stand at z + 0.85 and z + 0.15.
        Vector3 across = getAcrossDirection();
        Vector3 leftTop = top + across * postOffset;
        Vector3 rightTop = top - across * postOffset;
        Vector3 leftBottom = new Vector3(leftTop.x, bottom.y, leftTop.z);
        Vector3 rightBottom = new Vector3(rightTop.x, bottom.y, rightTop.z);
        // Horizontal and along the track: Cross((0,0,1), up) is (-1,0,0). It serves as the posts'
        // up, so their square section lines up with the track.
        Vector3 along = Vector3.Cross(across, Vector3.up);

        BoxExtruder extruder = new BoxExtruder(beamSize, beamSize);
        extruder.setUV(15, 15);
        extruder.closeEnds = true;

        // posts
        extrudeBeam(extruder, leftTop, leftBottom, along);
        extrudeBeam(extruder, rightTop, rightBottom, along);

        // beams between the posts and braces between the beams, from the top down
        float levelTop = top.y;
        // Levels step down by levelHeight until no more than one beam's height is left above the
        // ground. With the top at 2.0 and the ground at 0.8, crossbeams go at 2.0, 1.5 and 1.0,
        // and at 0.5 the loop stops.
        while (levelTop - bottom.y > beamSize)
        {
            Vector3 left = new Vector3(leftTop.x, levelTop - beamSize / 2f, leftTop.z);
            Vector3 right = new Vector3(rightTop.x, levelTop - beamSize / 2f, rightTop.z);
            // Each end is pulled one beam width toward the middle, so the crossbeam stops short of
            // the post centres.
            extrudeBeam(extruder, left + across * beamSize, right - across * beamSize, Vector3.up);

            // The brace ends one level lower but never below half a beam above the ground: a level
            // at 1.0 over ground at 0.8 gives max(0.83, 0.5) = 0.83.
            float levelBottom = Mathf.Max(bottom.y + beamSize / 2f, levelTop - levelHeight);
            // A brace is added only if the drop exceeds two beam widths. In the example, 1.0 -
            // 0.83 = 0.17 is more than 0.12, so the lowest level still gets one.
            if (levelTop - levelBottom > beamSize * 2f)
            {
                Vector3 leftLow = new Vector3(leftTop.x, levelBottom, leftTop.z);
                Vector3 rightLow = new Vector3(rightTop.x, levelBottom, rightTop.z);
                // Perpendicular to both the across direction and the brace, so the brace's section
                // is turned the same way as the crossbeams'.
                Vector3 braceUp = Vector3.Cross(across, (rightLow - left).normalized);
                extrudeBeam(extruder, left, rightLow, braceUp);
            }

            levelTop -= levelHeight;
        }

        // All positions so far were in world space. This moves them into the instance's space,
        // which relies on transform.position having been set to top earlier.
        extruder.transform(instance.transform.worldToLocalMatrix);

        BoundingMesh boundingMesh = instance.AddComponent<BoundingMesh>();
        boundingMesh.layers = BoundingVolume.Layers.Support;
        boundingMesh.setMesh(extruder.vertices.ToArray(), extruder.indizes.ToArray());
        boundingVolumes.Add(boundingMesh);

        // Identity, because the vertices are already local. The mesh is kept in the field so
        // destroyMesh can free it.
        mesh = extruder.getMesh(Matrix4x4.identity);
        instance.AddComponent<MeshFilter>().sharedMesh = mesh;
        instance.AddComponent<MeshRenderer>().sharedMaterial = material;

        if (supportBaseGO != null)
        {
            // One base goes under each post, at ground height.
            addBase(leftBottom);
            addBase(rightBottom);
        }

        return true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        destroyMesh();
    }

    private void addBase(Vector3 position)
    {
        GameObject baseGO = Object.Instantiate(supportBaseGO);
        baseGO.transform.parent = instance.transform;
        baseGO.transform.position = position;
        // Points straight up in world space whatever the parent's rotation.
        baseGO.transform.up = Vector3.up;
    }

    private static void extrudeBeam(BoxExtruder extruder, Vector3 from, Vector3 to, Vector3 up)
    {
        Vector3 direction = (to - from).normalized;
        // Each beam is one segment, with a cross section at each end. end() finishes it so the
        // next beam starts separately, and closeEnds from build caps both ends.
        extruder.extrude(from, direction, -up);
        extruder.extrude(to, direction, -up);
        extruder.end();
    }

    // the horizontal direction across the track on this tile
    private Vector3 getAcrossDirection()
    {
        bool west = (crossedSides & 1) != 0;
        bool south = (crossedSides & 2) != 0;
        bool east = (crossedSides & 4) != 0;
        bool north = (crossedSides & 8) != 0;

        Vector3 trackDirection;
        // The track crosses the tile along x when only west and/or east are set, and along z when
        // only north and/or south are set.
        if ((west || east) && !(north || south))
        {
            trackDirection = Vector3.right;
        }
        else if ((north || south) && !(west || east))
        {
            trackDirection = Vector3.forward;
        }
        else if ((west && south) || (east && north))
        {
            // from the west (east) neighbour to the south (north) one
            trackDirection = new Vector3(1f, 0f, -1f).normalized;
        }
        else if ((west && north) || (east && south))
        {
            // Diagonal the other way; its across direction is Cross((0.707,0,0.707), up) =
            // (-0.707,0,0.707).
            trackDirection = new Vector3(1f, 0f, 1f).normalized;
        }
        else
        {
            // Reached only when none of the four side bits is set, for example when crossedSides
            // is 0.
            trackDirection = Vector3.right;
        }

        // Horizontal and at right angles to the track: Vector3.right gives (0,0,1).
        return Vector3.Cross(trackDirection, Vector3.up).normalized;
    }

    private void destroyMesh()
    {
        if (mesh != null)
        {
            Object.Destroy(mesh);
            // Clearing the field makes a second call do nothing.
            mesh = null;
        }
    }
}
