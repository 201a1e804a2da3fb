/*
 * Models one square terrain tile at grid cell (x, z) with four serialized corner heights, and
 * answers geometric queries over it: surface height, normals, slopes and side edges. Derived
 * geometry (corner points, the two triangles, lowest and highest height, centre) is cached and
 * invalidated through HeightDirty, which also adds the patch and its chunk to the park's dirty
 * collections. changeHeight adjusts a corner and the corners it drags along within the patch, and
 * smoothChangeHeight carries such edits across neighbouring patches through a work list. Changes
 * to water or ownership mark fences and decorator visibility for refresh on this patch and its
 * neighbours.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class LandPatch : ISurface
{
  /// <summary>
  /// One half of the patch surface. All containment, height and distance tests work in the XZ plane
  /// and depend on det, denInverse and A, which only recalculateNormal fills in, so it must run
  /// after the vertices are set (the Triangles property does this).
  /// </summary>
  public struct Triangle
  {
    public Vector3 vertex0;

    public Vector3 vertex1;

    public Vector3 vertex2;

    public Vector2 uv0;

    public Vector2 uv1;

    public Vector2 uv2;

    public Vector3 normal;

    /// <summary>
    /// Denominator of getY's barycentric weights; its magnitude is twice the triangle's XZ area.
    /// </summary>
    private float det;

    /// <summary>
    /// Reciprocal of the XZ cross product of the two edges from vertex0, used to turn
    /// distance2DToPointSqr's cross products into barycentric coordinates.
    /// </summary>
    private float denInverse;

    /// <summary>
    /// Signed XZ area; its sign encodes winding, which containsPoint uses to normalise its tests.
    /// </summary>
    private float A;

    /// <summary>
    /// s and t are barycentric coordinates of p scaled by 2A; multiplying by the sign of A makes
    /// them positive inside whatever the winding, so p is inside exactly when s &gt; 0, t &gt; 0
    /// and s + t &lt; 2|A|. The comparisons are strict, so points on an edge or vertex report
    /// false, and p.y is ignored.
    /// </summary>
    public bool containsPoint(Vector3 p)
    {
      int sign = A < 0f ? -1 : 1;
      float s = (vertex0.z * vertex2.x - vertex0.x * vertex2.z + (vertex2.z - vertex0.z) * p.x + (vertex0.x - vertex2.x) * p.z) * sign;
      float t = (vertex0.x * vertex1.z - vertex0.z * vertex1.x + (vertex0.z - vertex1.z) * p.x + (vertex1.x - vertex0.x) * p.z) * sign;
      return s > 0f && t > 0f && s + t < 2f * A * sign;
    }

    /// <summary>
    /// Interpolates vertex heights with barycentric weights from p's x and z; the third weight is
    /// whatever remains of 1. Outside the triangle a weight goes negative and the result extends
    /// the triangle's plane. Example: at vertex0 the weights are 1, 0, 0 and the result is
    /// vertex0.y.
    /// </summary>
    public float getY(Vector3 p)
    {
      float weight0 = ((vertex1.z - vertex2.z) * (p.x - vertex2.x) + (vertex2.x - vertex1.x) * (p.z - vertex2.z)) / det;
      float weight1 = ((vertex2.z - vertex0.z) * (p.x - vertex2.x) + (vertex0.x - vertex2.x) * (p.z - vertex2.z)) / det;
      float weight2 = 1f - weight1 - weight0;
      return weight0 * vertex0.y + weight1 * vertex1.y + weight2 * vertex2.y;
    }

    /// <summary>
    /// With this operand order the cross product points downward for the vertex orders the
    /// Triangles property uses: a flat patch with vertices (0,0,0), (0,0,1), (1,0,0) gives
    /// (0,-1,0), which is why spawnGroundDecorators negates the normal before comparing it with up.
    /// The same call caches det, denInverse and A for the other methods.
    /// </summary>
    public void recalculateNormal()
    {
      normal = Vector3.Cross(vertex0 - vertex1, vertex2 - vertex1).normalized;
      det = (vertex1.z - vertex2.z) * (vertex0.x - vertex2.x) + (vertex2.x - vertex1.x) * (vertex0.z - vertex2.z);
      Vector2 point0 = new Vector2(vertex0.x, vertex0.z);
      Vector2 point1 = new Vector2(vertex1.x, vertex1.z);
      Vector2 point2 = new Vector2(vertex2.x, vertex2.z);
      Vector2 edge0 = point1 - point0;
      Vector2 edge1 = point2 - point0;
      denInverse = 1f / (edge0.x * edge1.y - edge1.x * edge0.y);
      A = 0.5f * (-vertex1.z * vertex2.x + vertex0.z * (-vertex1.x + vertex2.x) + vertex0.x * (vertex1.z - vertex2.z) + vertex1.x * vertex2.z);
    }

    /// <summary>
    /// Computes barycentric coordinates u and v of the point relative to vertex0, clamps u, v and
    /// the remaining w to [0, 1] separately, blends the vertices with those weights and returns the
    /// squared XZ distance to the blend. For a point inside the triangle nothing is clamped, the
    /// blend reproduces the point and the result is 0; getPoint compares these values to pick a
    /// triangle.
    /// </summary>
    public float distance2DToPointSqr(Vector3 point)
    {
      Vector2 point0 = new Vector2(vertex0.x, vertex0.z);
      Vector2 point1 = new Vector2(vertex1.x, vertex1.z);
      Vector2 point2 = new Vector2(vertex2.x, vertex2.z);
      Vector2 target = new Vector2(point.x, point.z);
      Vector2 edge0 = point1 - point0;
      Vector2 edge1 = point2 - point0;
      Vector2 toTarget = target - point0;
      float u = Mathf.Clamp01((toTarget.x * edge1.y - edge1.x * toTarget.y) * denInverse);
      float v = Mathf.Clamp01((edge0.x * toTarget.y - toTarget.x * edge0.y) * denInverse);
      float w = Mathf.Clamp01(1f - u - v);
      Vector2 closest = w * point0 + u * point1 + v * point2;
      return (closest - target).sqrMagnitude;
    }
  }

  /// <summary>
  /// Work item for smoothChangeHeight: a corner of a patch plus the height that corner had when
  /// queued, so an item whose corner has changed since can be recognised and skipped.
  /// </summary>
  private struct HeightChangeData
  {
    public LandPatch landPatch;

    public int cornerIndex;

    public float cornerHeight;

    public HeightChangeData(LandPatch landPatch, int cornerIndex, float cornerHeight)
    {
      this.landPatch = landPatch;
      this.cornerIndex = cornerIndex;
      this.cornerHeight = cornerHeight;
    }
  }

  /// <summary>
  /// Instantiated overhang object together with the side index (0 to 3, as in getAdjacent) it was
  /// placed on.
  /// </summary>
  private class SideDecorator
  {
    public GameObject decoratorObject;

    public int side;

    public SideDecorator(GameObject decoratorObject, int side)
    {
      this.decoratorObject = decoratorObject;
      this.side = side;
    }
  }

  /// <summary>
  /// Only OWNED counts for BelongsToPark and for editing heights; fences are built for OWNED and
  /// FOR_SALE patches, and SUPPORT_RIGHTS is what HasBuildRights reports.
  /// </summary>
  public enum OwnershipState
  {
    NONE,
    OWNED,
    FOR_SALE,
    SUPPORT_RIGHTS
  }

  /// <summary>
  /// Scratch buffers shared by all patches; changeHeight overwrites them on each call, so their
  /// contents only mean anything within one call.
  /// </summary>
  private static List<GameObject> collisionList = new List<GameObject>();

  private static Vector3[] collisionTestPoints = new Vector3[6];

  private static float[] newHeights = new float[4];

  /// <summary>
  /// Water height that flowWater reads from the four neighbouring patches.
  /// </summary>
  private float previousWaterHeight = -1f;

  private List<BuildableObject> fences = new List<BuildableObject>();

  private bool groundDecoratorsVisible = true;

  /// <summary>
  /// Serialized water level; the default -1 lies below every corner height changeHeight allows (0
  /// to 16), so hasWater stays false until a level is set.
  /// </summary>
  [ProtoMember(3)]
  private float __waterHeight = -1f;

  /// <summary>
  /// Recomputed by CornerPoints only while __cornerPointsDirty is set, which HeightDirty sets.
  /// </summary>
  private Vector3[] __cornerPoints = new Vector3[4];

  private bool __cornerPointsDirty = true;

  /// <summary>
  /// Rebuilt by the Triangles property only while __trianglesDirty is set, which HeightDirty sets.
  /// </summary>
  private Triangle[] __triangles = new Triangle[2];

  private bool __trianglesDirty = true;

  /// <summary>
  /// Overhang objects this patch instantiated and destroys itself; the bottom list holds entries
  /// from the chunk's sideDecoratorsManager whose active flag this patch toggles.
  /// </summary>
  private List<SideDecorator> tileSideDecoratorsTop = new List<SideDecorator>();

  private List<LandChunk.SideDecoratorsManager.SideDecoratorEntry> tileSideDecoratorsBottom = new List<LandChunk.SideDecoratorsManager.SideDecoratorEntry>();

  public const int maxTerrainHeight = 16;

  public const float OBJECT_STEP_HEIGHT = 0.5f;

  /// <summary>
  /// Upper bound on the corner difference smoothChangeHeight will propagate across patches.
  /// </summary>
  public static float TERRAIN_STEP_HEIGHT = 0.5f;

  /// <summary>
  /// Corner heights indexed like BaseCornerPoints: 0 at (x, z), 1 at (x + 1, z), 2 at (x + 1, z +
  /// 1), 3 at (x, z + 1). Side s is the edge from corner s to corner s + 1, so side 0 faces z - 1,
  /// side 1 faces x + 1, side 2 faces z + 1 and side 3 faces x - 1. Writing h directly instead of
  /// through changeHeight requires setting HeightDirty so the caches refresh.
  /// </summary>
  [ProtoMember(1)]
  public float[] h;

  [ProtoMember(2)]
  public bool OBSOLETE__owned;

  public int x;

  public int z;

  private float waterVelocity;

  private bool hasGroundDecorators;

  private bool __previousHasWater;

  private Vector3 __baseCenterPosition;

  private Vector3 __centerPosition;

  private bool __heightDirty;

  private bool __fencesDirty;

  private Vector3[] __baseCornerPoints;

  /// <summary>
  /// -1 means not yet computed; HeightDirty resets both extremes to it.
  /// </summary>
  private float __lowestHeight;

  private float __highestHeight;

  private Zone __zone;

  /// <summary>
  /// Filled on the first getAdjacent call and kept afterwards.
  /// </summary>
  private LandPatchNeighbour[] __adjacent;

  [ProtoMember(4)]
  private int OBSOLETE__terrainType;

  [ProtoMember(5)]
  private OwnershipState __ownership;

  private GameController __gameController;

  /// <summary>
  /// Indexed by side, each vector points from that side into the patch (side 0 lies on the low-z
  /// edge and gets forward, +z); attachmentDirections holds the opposite, outward vectors.
  /// </summary>
  public static Vector3[] attachmentForwards = new Vector3[] { Vector3.forward, Vector3.left, Vector3.back, Vector3.right };

  public static Vector3[] attachmentDirections = new Vector3[] { Vector3.back, Vector3.right, Vector3.forward, Vector3.left };

  public LandChunk landChunk { get; private set; }

  public float WaterHeight
  {
    get
    {
      return __waterHeight;
    }
    // Assigning through the property refreshes water rendering, decorators and fences via
    // renderWater; flowWater writes the field directly and skips that.
    set
    {
      __waterHeight = value;
      renderWater();
    }
  }

  public bool HeightDirty
  {
    get
    {
      return __heightDirty;
    }
    // Only a false-to-true change removes ground decorators. Setting true clears every
    // height-derived cache (centre, corners, triangles, extremes) and adds this patch and its
    // chunk to the park's dirty collections; setting false only clears the flag.
    set
    {
      if (!__heightDirty && value)
      {
        removeGroundDecorators();
      }
      __heightDirty = value;
      if (__heightDirty)
      {
        __centerPosition = Vector3.zero;
        __cornerPointsDirty = true;
        __trianglesDirty = true;
        __lowestHeight = -1f;
        __highestHeight = -1f;
        // Fences sit at side-centre heights, so only patches that can carry fences need them
        // rebuilt.
        if (Ownership == OwnershipState.OWNED || Ownership == OwnershipState.FOR_SALE)
        {
          FencesDirty = true;
        }
        gameController.park.dirtyHeightsChunks.Add(landChunk);
        gameController.park.dirtyHeightsPatches.Add(this);
      }
    }
  }

  public bool FencesDirty
  {
    get
    {
      return __fencesDirty;
    }
    // Setting true adds the patch to the park's dirtyFences collection; setting false only clears
    // the flag.
    set
    {
      __fencesDirty = value;
      if (__fencesDirty)
      {
        gameController.park.dirtyFences.Add(this);
      }
    }
  }

  public Vector3[] BaseCornerPoints
  {
    get
    {
      // Built on first use from x and z and never rebuilt afterwards.
      if (__baseCornerPoints == null)
      {
        __baseCornerPoints = new Vector3[4]
        {
                    new Vector3(x, 0f, z),
                    new Vector3(x + 1, 0f, z),
                    new Vector3(x + 1, 0f, z + 1),
                    new Vector3(x, 0f, z + 1)
        };
      }
      return __baseCornerPoints;
    }
  }

  public Vector3[] CornerPoints
  {
    get
    {
      // Lifts each base corner by its height; the same array instance is returned every time, so a
      // caller holding it sees later recomputations.
      if (__cornerPointsDirty)
      {
        __cornerPoints[0] = BaseCornerPoints[0] + Vector3.up * h[0];
        __cornerPoints[1] = BaseCornerPoints[1] + Vector3.up * h[1];
        __cornerPoints[2] = BaseCornerPoints[2] + Vector3.up * h[2];
        __cornerPoints[3] = BaseCornerPoints[3] + Vector3.up * h[3];
        __cornerPointsDirty = false;
      }
      return __cornerPoints;
    }
  }

  public Triangle[] Triangles
  {
    get
    {
      if (__trianglesDirty)
      {
        // Chooses the diagonal. The 1–3 split is used when corners 0 and 2 differ or 1 and 3
        // match, neither 1 nor 3 is above both 0 and 2, and 1 and 3 differ by less than 1;
        // otherwise the patch splits along 0–2. Example: h = {0.5, 0, 0, 0} passes every test, so
        // corner 0 forms its own triangle with 1 and 3 and the other triangle stays flat; with h =
        // {0, 0.5, 0, 0.5} corner 3 is above both 0 and 2, so 0–2 is used.
        if ((h[0] != h[2] || h[3] == h[1]) && (h[3] <= h[0] || h[3] <= h[2]) && (h[1] <= h[0] || h[1] <= h[2]) && Mathf.Abs(h[3] - h[1]) < 1f)
        {
          __triangles[0].vertex0 = CornerPoints[0];
          __triangles[0].vertex1 = CornerPoints[3];
          __triangles[0].vertex2 = CornerPoints[1];
          __triangles[1].vertex0 = CornerPoints[1];
          __triangles[1].vertex1 = CornerPoints[3];
          __triangles[1].vertex2 = CornerPoints[2];
          // UVs map the corners onto the unit square: corner 0 to (0,0), 1 to (1,0), 2 to (1,1), 3
          // to (0,1).
          __triangles[0].uv0 = new Vector2(0f, 0f);
          __triangles[0].uv1 = new Vector2(0f, 1f);
          __triangles[0].uv2 = new Vector2(1f, 0f);
          __triangles[1].uv0 = new Vector2(1f, 0f);
          __triangles[1].uv1 = new Vector2(0f, 1f);
          __triangles[1].uv2 = new Vector2(1f, 1f);
        }
        else
        {
          __triangles[0].vertex0 = CornerPoints[0];
          __triangles[0].vertex1 = CornerPoints[2];
          __triangles[0].vertex2 = CornerPoints[1];
          __triangles[1].vertex0 = CornerPoints[0];
          __triangles[1].vertex1 = CornerPoints[3];
          __triangles[1].vertex2 = CornerPoints[2];
          __triangles[0].uv0 = new Vector2(0f, 0f);
          __triangles[0].uv1 = new Vector2(1f, 1f);
          __triangles[0].uv2 = new Vector2(1f, 0f);
          __triangles[1].uv0 = new Vector2(0f, 0f);
          __triangles[1].uv1 = new Vector2(0f, 1f);
          __triangles[1].uv2 = new Vector2(1f, 1f);
        }
        // Refreshes the normals and the determinants each triangle's queries read.
        __triangles[0].recalculateNormal();
        __triangles[1].recalculateNormal();
        __trianglesDirty = false;
      }
      return __triangles;
    }
  }

  public OwnershipState Ownership
  {
    get
    {
      return __ownership;
    }
    // Fences depend on whether adjacent patches share ownership, so the neighbours are marked
    // dirty as well as this patch.
    set
    {
      __ownership = value;
      FencesDirty = true;
      LandPatchNeighbour[] neighbours = getAdjacent();
      foreach (LandPatchNeighbour neighbour in neighbours)
      {
        neighbour.landPatch.FencesDirty = true;
      }
    }
  }

  public bool BelongsToPark
  {
    get
    {
      return Ownership == OwnershipState.OWNED;
    }
  }

  public bool HasBuildRights
  {
    get
    {
      return Ownership == OwnershipState.SUPPORT_RIGHTS;
    }
  }

  public Vector3 CenterPosition
  {
    get
    {
      // Vector3.zero marks the cache as empty; since x + 0.5 is never zero for an integer x, a
      // computed centre never matches it. The centre's y is the lowest corner height.
      if (__centerPosition == Vector3.zero)
      {
        __centerPosition = new Vector3(x + 0.5f, getLowestHeight(), z + 0.5f);
      }
      return __centerPosition;
    }
  }

  public Vector3 BaseCenterPosition
  {
    get
    {
      if (__baseCenterPosition == Vector3.zero)
      {
        __baseCenterPosition = new Vector3(x + 0.5f, 0f, z + 0.5f);
      }
      return __baseCenterPosition;
    }
  }

  protected GameController gameController
  {
    get
    {
      // Found by tag on first use and cached for later calls.
      if (__gameController == null)
      {
        __gameController = GameObject.FindWithTag("GameController").GetComponent<GameController>();
      }
      return __gameController;
    }
  }

  public Zone Zone
  {
    get
    {
      return __zone;
    }
    // Keeps zone membership two-sided: the patch leaves its old zone before joining the new one,
    // and assigning null only removes it.
    set
    {
      if (__zone != null)
      {
        __zone.removeLandPatch(this);
      }
      __zone = value;
      if (__zone != null)
      {
        __zone.addLandPatch(this);
      }
    }
  }

  public int TerrainType
  {
    get
    {
      return OBSOLETE__terrainType;
    }
    // Marking heights dirty queues the patch and its chunk again after the type changes.
    set
    {
      OBSOLETE__terrainType = value;
      HeightDirty = true;
    }
  }

  /// <summary>
  /// Returns how many of the four corners ended with a different height, or 0 when delta is zero,
  /// when the patch isn't OWNED outside the scenario editor, or when the collision test blocks. New
  /// heights are worked out in the newHeights buffer first, so nothing is written until the
  /// collision check passes.
  /// </summary>
  public int changeHeight(int cornerIndex, float delta, bool checkCollisions = true)
  {
    if (delta == 0f || (!BelongsToPark && !gameController.isInScenarioEditor))
    {
      return 0;
    }
    newHeights[0] = h[0];
    newHeights[1] = h[1];
    newHeights[2] = h[2];
    newHeights[3] = h[3];
    // The edited corner is clamped to 0..16; at a limit it may not move, yet the patch is still
    // marked dirty below.
    newHeights[cornerIndex] = Mathf.Clamp(newHeights[cornerIndex] + delta, 0f, 16f);
    int nextIndex = makeValidIndex(cornerIndex + 1);
    int previousIndex = makeValidIndex(cornerIndex - 1);
    int oppositeIndex = makeValidIndex(cornerIndex + 2);
    // Adjacent corners follow the edited one whenever it would sit more than |delta| from them.
    // Example, h all 0 and delta 0.5 on corner 0: the first call gives {0.5, 0, 0, 0} and returns
    // 1; the second gives {1, 0.5, 0, 0.5} and returns 3; the third gives {1.5, 1, 0.5, 1} and
    // returns 4, since both adjacent corners then sit 1 above the opposite one and raising it by
    // 0.5 brings them within a step.
    float step = Mathf.Abs(delta);
    if (Mathf.Abs(newHeights[cornerIndex] - newHeights[nextIndex]) > step)
    {
      newHeights[nextIndex] = Mathf.Clamp(newHeights[nextIndex] + delta, 0f, 16f);
    }
    if (Mathf.Abs(newHeights[cornerIndex] - newHeights[previousIndex]) > step)
    {
      newHeights[previousIndex] = Mathf.Clamp(newHeights[previousIndex] + delta, 0f, 16f);
    }
    // The opposite corner only moves if one of its neighbours is more than a step away and moving
    // it by delta leaves both within a step.
    if (Mathf.Abs(newHeights[previousIndex] - newHeights[oppositeIndex]) > step || Mathf.Abs(newHeights[nextIndex] - newHeights[oppositeIndex]) > step)
    {
      if (Mathf.Abs(newHeights[previousIndex] - newHeights[oppositeIndex] - delta) <= step && Mathf.Abs(newHeights[nextIndex] - newHeights[oppositeIndex] - delta) <= step)
      {
        newHeights[oppositeIndex] = Mathf.Clamp(newHeights[oppositeIndex] + delta, 0f, 16f);
      }
    }
    // Six sample points: the four proposed corners and two interior points a quarter of the way
    // along both edges from the edited corner and from the opposite corner, with heights
    // interpolated the same way.
    if (checkCollisions)
    {
      bool blocked = false;
      collisionTestPoints[0] = BaseCornerPoints[cornerIndex];
      collisionTestPoints[0].y = newHeights[cornerIndex];
      collisionTestPoints[1] = BaseCornerPoints[nextIndex];
      collisionTestPoints[1].y = newHeights[nextIndex];
      collisionTestPoints[2] = BaseCornerPoints[previousIndex];
      collisionTestPoints[2].y = newHeights[previousIndex];
      collisionTestPoints[3] = BaseCornerPoints[oppositeIndex];
      collisionTestPoints[3].y = newHeights[oppositeIndex];
      collisionTestPoints[4] = BaseCornerPoints[cornerIndex] + (BaseCornerPoints[nextIndex] - BaseCornerPoints[cornerIndex]) / 4f + (BaseCornerPoints[previousIndex] - BaseCornerPoints[cornerIndex]) / 4f;
      collisionTestPoints[4].y = newHeights[cornerIndex] + (newHeights[nextIndex] - newHeights[cornerIndex]) / 4f + (newHeights[previousIndex] - newHeights[cornerIndex]) / 4f;
      collisionTestPoints[5] = BaseCornerPoints[oppositeIndex] + (BaseCornerPoints[nextIndex] - BaseCornerPoints[oppositeIndex]) / 4f + (BaseCornerPoints[previousIndex] - BaseCornerPoints[oppositeIndex]) / 4f;
      collisionTestPoints[5].y = newHeights[oppositeIndex] + (newHeights[nextIndex] - newHeights[oppositeIndex]) / 4f + (newHeights[previousIndex] - newHeights[oppositeIndex]) / 4f;
      // Results land in the shared collisionList; any BuildableObject found with bit value 16 set
      // in collidesWith blocks the whole edit and nothing is written.
      Collisions.Instance.getColliding(collisionList, collisionTestPoints, BoundingVolume.Layers.Buildvolume);
      foreach (GameObject collidingObject in collisionList)
      {
        BuildableObject buildableObject = collidingObject.GetComponent<BuildableObject>();
        if (buildableObject != null)
        {
          if (((int)buildableObject.collidesWith & 16) > 0)
          {
            blocked = true;
            break;
          }
        }
      }
      if (blocked)
      {
        return 0;
      }
    }
    int changedCorners = 0;
    if (h[0] != newHeights[0])
    {
      changedCorners++;
    }
    if (h[1] != newHeights[1])
    {
      changedCorners++;
    }
    if (h[2] != newHeights[2])
    {
      changedCorners++;
    }
    if (h[3] != newHeights[3])
    {
      changedCorners++;
    }
    h[0] = newHeights[0];
    h[1] = newHeights[1];
    h[2] = newHeights[2];
    h[3] = newHeights[3];
    // Neighbours share edges and corners with this patch, so their caches, decorators and chunks
    // are invalidated too.
    HeightDirty = true;
    LandPatchNeighbour[] neighbours = getAdjacent();
    foreach (LandPatchNeighbour neighbour in neighbours)
    {
      neighbour.landPatch.HeightDirty = true;
    }
    return changedCorners;
  }

  /// <summary>
  /// Spreads a corner edit across patches. For each corner that moved, the two edge-adjacent
  /// patches sharing it are checked; if their shared corner now lags by more than half of |delta|
  /// but no more than TERRAIN_STEP_HEIGHT in the edit direction, it is queued. Items are inserted
  /// at the front, so the walk goes depth first. Returns the sum of changeHeight's counts.
  /// </summary>
  public static int smoothChangeHeight(Park landscape, LandPatch landPatch, int cornerIndex, float delta, bool checkCollisions = true)
  {
    float[] oldHeights = new float[4];
    float threshold = Mathf.Abs(delta) / 2f;
    Vector3[] cornerOffsets = new Vector3[4]
    {
            new Vector3(0f, 0f, 0f),
            new Vector3(1f, 0f, 0f),
            new Vector3(1f, 0f, 1f),
            new Vector3(0f, 0f, 1f)
    };
    int totalChanged = 0;
    List<HeightChangeData> queue = new List<HeightChangeData>();
    // The expected height lets stale items be detected: by the time an item is dequeued another
    // path may already have moved that corner, and applying delta again would overshoot.
    queue.Add(new HeightChangeData(landPatch, cornerIndex, landPatch.h[cornerIndex]));
    while (queue.Count > 0)
    {
      HeightChangeData data = queue[0];
      queue.RemoveAt(0);
      if (data.landPatch.h[data.cornerIndex] != data.cornerHeight)
      {
        continue;
      }
      oldHeights[0] = data.landPatch.h[0];
      oldHeights[1] = data.landPatch.h[1];
      oldHeights[2] = data.landPatch.h[2];
      oldHeights[3] = data.landPatch.h[3];
      int changed = data.landPatch.changeHeight(data.cornerIndex, delta, checkCollisions);
      // A patch that was blocked or didn't change ends that branch.
      if (delta != 0f && changed == 0)
      {
        continue;
      }
      totalChanged += changed;
      // Starts at the originally edited corner and visits all four in order; the start only
      // affects queue order.
      int corner = cornerIndex;
      for (int i = 0; i < 4; i++)
      {
        if (data.landPatch.h[corner] != oldHeights[corner])
        {
          Vector3 cornerOffset = cornerOffsets[corner];
          int nextCorner = makeValidIndex(corner + 1);
          Vector3 nextCornerOffset = cornerOffsets[nextCorner];
          // For corner 0 the edge is (-1,0,0) and its cross with up is (0,0,-1), so sideNeighbour
          // is the patch at z - 1, whose corner 3 (corner + 3) is this patch's corner 0;
          // edgeNeighbour is at x - 1, whose corner 1 (corner + 1) is the same point. The diagonal
          // patch is reached through those two.
          Vector3 edge = cornerOffset - nextCornerOffset;
          Vector3 outward = Vector3.Cross(edge, Vector3.up).normalized;
          LandPatch sideNeighbour = landscape.getTerrain(data.landPatch.x + Mathf.RoundToInt(outward.x), data.landPatch.z + Mathf.RoundToInt(outward.z));
          if (sideNeighbour != null)
          {
            int sideCorner = makeValidIndex(corner + 3);
            // Multiplying by the sign of delta makes a positive difference mean this corner has
            // moved past the neighbour's in the edit direction. Example, delta 0.5 and threshold
            // 0.25: a corner raised from 0 to 0.5 beside a neighbour corner at 0 gives 0.5 and is
            // queued; a neighbour corner already at 0.5 gives 0 and is left.
            float sideDifference = (data.landPatch.h[corner] - sideNeighbour.h[sideCorner]) * Mathf.Sign(delta);
            if (sideDifference > threshold && Mathf.Abs(sideDifference) <= TERRAIN_STEP_HEIGHT)
            {
              queue.Insert(0, new HeightChangeData(sideNeighbour, sideCorner, sideNeighbour.h[sideCorner]));
            }
          }
          LandPatch edgeNeighbour = landscape.getTerrain(data.landPatch.x + Mathf.RoundToInt(edge.x), data.landPatch.z + Mathf.RoundToInt(edge.z));
          if (edgeNeighbour != null)
          {
            int edgeCorner = makeValidIndex(corner + 1);
            float edgeDifference = (data.landPatch.h[corner] - edgeNeighbour.h[edgeCorner]) * Mathf.Sign(delta);
            if (edgeDifference > threshold && Mathf.Abs(edgeDifference) <= TERRAIN_STEP_HEIGHT)
            {
              queue.Insert(0, new HeightChangeData(edgeNeighbour, edgeCorner, edgeNeighbour.h[edgeCorner]));
            }
          }
        }
        corner = makeValidIndex(corner + 1);
      }
    }
    return totalChanged;
  }

  /// <summary>
  /// landChunk must be set before HeightDirty, renderWater and the decorator code use it, and
  /// decorators are spawned last so the removal triggered when HeightDirty first turns true runs
  /// before any exist.
  /// </summary>
  public void Initialize()
  {
    landChunk = gameController.park.getLandChunkAt(x, z);
    HeightDirty = true;
    FencesDirty = true;
    renderWater();
    spawnGroundDecorators();
  }

  public void onEnableUndergroundMode()
  {
    onUndergroundModeChanged();
  }

  public void onDisableUndergroundMode()
  {
    onUndergroundModeChanged();
  }

  /// <summary>
  /// Entering and leaving underground mode share this path; updateDecoratorsVisibility reads the
  /// current mode from the park.
  /// </summary>
  private void onUndergroundModeChanged()
  {
    updateDecoratorsVisibility();
  }

  /// <summary>
  /// Recognises only straight ramps, where the corners along each of two opposite edges are equal,
  /// and returns the horizontal downhill direction. Example: h = {0, 0, 1, 1} raises the z + 1 edge
  /// and gives Vector3.back. Flat patches, single raised corners and other shapes give zero.
  /// </summary>
  public Vector3 getSlopeDirection()
  {
    if (h[0] == h[1] && h[2] == h[3] && h[1] < h[2])
    {
      return Vector3.back;
    }
    if (h[1] == h[2] && h[0] == h[3] && h[2] < h[3])
    {
      return Vector3.right;
    }
    if (h[2] == h[3] && h[1] == h[0] && h[3] < h[0])
    {
      return Vector3.forward;
    }
    if (h[3] == h[0] && h[1] == h[2] && h[0] < h[1])
    {
      return Vector3.left;
    }
    return Vector3.zero;
  }

  /// <summary>
  /// Same four ramp cases as getSlopeDirection, returning the rise from the low edge to the high
  /// edge passed through MathUtility.roundToTileY, or 0 when the patch is no straight ramp.
  /// </summary>
  public float getSlopeHeight()
  {
    if (h[0] == h[1] && h[2] == h[3] && h[1] < h[2])
    {
      return MathUtility.roundToTileY(h[2] - h[1]);
    }
    if (h[1] == h[2] && h[0] == h[3] && h[2] < h[3])
    {
      return MathUtility.roundToTileY(h[3] - h[2]);
    }
    if (h[2] == h[3] && h[1] == h[0] && h[3] < h[0])
    {
      return MathUtility.roundToTileY(h[0] - h[3]);
    }
    if (h[3] == h[0] && h[1] == h[2] && h[0] < h[1])
    {
      return MathUtility.roundToTileY(h[1] - h[0]);
    }
    return 0f;
  }

  /// <summary>
  /// Cached until HeightDirty resets the sentinel; a computed minimum of 0 stays cached because
  /// only negative values trigger a rescan.
  /// </summary>
  public float getLowestHeight()
  {
    if (__lowestHeight < 0f)
    {
      float[] heights = h;
      foreach (float height in heights)
      {
        if (__lowestHeight < 0f || height < __lowestHeight)
        {
          __lowestHeight = height;
        }
      }
    }
    return __lowestHeight;
  }

  /// <summary>
  /// Starting from the -1 sentinel, any corner height from 0 up replaces it, so the scan needs no
  /// separate first-element case.
  /// </summary>
  public float getHighestHeight()
  {
    if (__highestHeight < 0f)
    {
      float[] heights = h;
      foreach (float height in heights)
      {
        if (height > __highestHeight)
        {
          __highestHeight = height;
        }
      }
    }
    return __highestHeight;
  }

  /// <summary>
  /// Damped spring step toward the average of the four neighbours' previousWaterHeight, applied
  /// only away from the park border so all four neighbours exist. Example: own previous 1,
  /// neighbours averaging 2, velocity 0 gives velocity 0.99 and height 1.99.
  /// </summary>
  public void flowWater()
  {
    if (x > 0 && x < gameController.park.xSize - 1 && z > 0 && z < gameController.park.zSize - 1)
    {
      waterVelocity += (gameController.park.getTerrain(x - 1, z).previousWaterHeight + gameController.park.getTerrain(x + 1, z).previousWaterHeight + gameController.park.getTerrain(x, z - 1).previousWaterHeight + gameController.park.getTerrain(x, z + 1).previousWaterHeight) / 4f - previousWaterHeight;
      waterVelocity *= 0.99f;
      __waterHeight = previousWaterHeight + waterVelocity;
    }
  }

  /// <summary>
  /// Bottom side decorators show only on dry patches and are hidden on any side whose neighbour has
  /// water. The chunk's sideDecoratorsDirty flag is OR-ed, so a change on any entry sets it and
  /// later unchanged entries don't clear it.
  /// </summary>
  private void updateDecoratorsVisibility()
  {
    bool waterPresent = hasWater();
    for (int i = 0; i < tileSideDecoratorsBottom.Count; i++)
    {
      bool visible = !waterPresent;
      landChunk.sideDecoratorsDirty = (tileSideDecoratorsBottom[i].active != visible || landChunk.sideDecoratorsDirty);
      tileSideDecoratorsBottom[i].active = visible;
    }
    LandPatchNeighbour[] neighbours = getAdjacent();
    foreach (LandPatchNeighbour neighbour in neighbours)
    {
      if (!neighbour.landPatch.hasWater())
      {
        continue;
      }
      for (int j = 0; j < tileSideDecoratorsBottom.Count; j++)
      {
        if (tileSideDecoratorsBottom[j].side != neighbour.side)
        {
          continue;
        }
        bool visible = false;
        landChunk.sideDecoratorsDirty = (tileSideDecoratorsBottom[j].active != visible || landChunk.sideDecoratorsDirty);
        tileSideDecoratorsBottom[j].active = visible;
      }
    }
    // In underground mode the top overhangs get the underground terrain material through a
    // material manager, which is removed again in normal mode; this runs even when nothing about
    // water changed.
    if (gameController.park.isInUndergroundMode())
    {
      for (int k = 0; k < tileSideDecoratorsTop.Count; k++)
      {
        Utility.attachMaterialManager(tileSideDecoratorsTop[k].decoratorObject.transform, "UndergroundTerrainMaterial", ScriptableSingleton<AssetManager>.Instance.undergroundViewTerrainMaterial);
      }
      return;
    }
    for (int l = 0; l < tileSideDecoratorsTop.Count; l++)
    {
      Utility.destroyMaterialManager(tileSideDecoratorsTop[l].decoratorObject.transform, "UndergroundTerrainMaterial");
    }
  }

  /// <summary>
  /// Strictly above the lowest corner; water exactly at that height counts as dry.
  /// </summary>
  public bool hasWater()
  {
    return WaterHeight > getLowestHeight();
  }

  /// <summary>
  /// Only a change between wet and dry does work. Neighbours' bottom decorators depend on this
  /// patch's water, so they are refreshed too; the patch joins or leaves the chunk's water chunk,
  /// wet patches lose ground decorators, and owned patches get fences rebuilt because underwater
  /// sides use buoys.
  /// </summary>
  public void renderWater()
  {
    bool waterPresent = hasWater();
    if (waterPresent == __previousHasWater)
    {
      return;
    }
    __previousHasWater = waterPresent;
    updateDecoratorsVisibility();
    LandPatchNeighbour[] neighbours = getAdjacent();
    foreach (LandPatchNeighbour neighbour in neighbours)
    {
      neighbour.landPatch.updateDecoratorsVisibility();
    }
    if (waterPresent)
    {
      landChunk.waterChunk.addLandPatch(this);
      removeGroundDecorators();
    }
    else
    {
      landChunk.waterChunk.removeLandPatch(this);
    }
    gameController.park.dirtyWaterPatches.Add(this);
    if (Ownership == OwnershipState.OWNED)
    {
      FencesDirty = true;
    }
  }

  /// <summary>
  /// Lists only patches that exist, with side 0 (z - 1), 1 (x + 1), 2 (z + 1) or 3 (x - 1), so
  /// border patches return fewer than four entries. Built once; later calls return the same array.
  /// </summary>
  public virtual LandPatchNeighbour[] getAdjacent()
  {
    if (__adjacent == null)
    {
      List<LandPatchNeighbour> neighbours = new List<LandPatchNeighbour>(4);
      LandPatch terrain = gameController.park.getTerrain(x, z - 1);
      if (terrain != null)
      {
        LandPatchNeighbour neighbour = new LandPatchNeighbour();
        neighbour.landPatch = terrain;
        neighbour.side = 0;
        neighbours.Add(neighbour);
      }
      terrain = gameController.park.getTerrain(x + 1, z);
      if (terrain != null)
      {
        LandPatchNeighbour neighbour = new LandPatchNeighbour();
        neighbour.landPatch = terrain;
        neighbour.side = 1;
        neighbours.Add(neighbour);
      }
      terrain = gameController.park.getTerrain(x, z + 1);
      if (terrain != null)
      {
        LandPatchNeighbour neighbour = new LandPatchNeighbour();
        neighbour.landPatch = terrain;
        neighbour.side = 2;
        neighbours.Add(neighbour);
      }
      terrain = gameController.park.getTerrain(x - 1, z);
      if (terrain != null)
      {
        LandPatchNeighbour neighbour = new LandPatchNeighbour();
        neighbour.landPatch = terrain;
        neighbour.side = 3;
        neighbours.Add(neighbour);
      }
      __adjacent = neighbours.ToArray();
    }
    return __adjacent;
  }

  /// <summary>
  /// Returns the horizontal unit vector along the side pointing downhill, or up if the side is
  /// level. Example: side 0 with h0 = 1 and h1 = 0 gives (1, 0, 0), from corner 0 toward corner 1.
  /// </summary>
  public Vector3 getSideSlopeDirection(int side)
  {
    int corner = side % 4;
    int nextCorner = (corner + 1) % 4;
    Vector3 result = Vector3.up;
    if (h[corner] > h[nextCorner])
    {
      result = (BaseCornerPoints[nextCorner] - BaseCornerPoints[corner]).normalized;
    }
    else if (h[corner] < h[nextCorner])
    {
      result = (BaseCornerPoints[corner] - BaseCornerPoints[nextCorner]).normalized;
    }
    return result;
  }

  public bool isSideSloped(int side)
  {
    int corner = side % 4;
    int nextCorner = (corner + 1) % 4;
    return h[corner] != h[nextCorner];
  }

  public float getSideLowestHeight(int side)
  {
    int corner = side % 4;
    int nextCorner = (corner + 1) % 4;
    return h[corner] <= h[nextCorner] ? h[corner] : h[nextCorner];
  }

  public float getSideHighestHeight(int side)
  {
    int corner = side % 4;
    int nextCorner = (corner + 1) % 4;
    return h[corner] >= h[nextCorner] ? h[corner] : h[nextCorner];
  }

  public bool isFlat()
  {
    return h[0] == h[1] && h[0] == h[2] && h[0] == h[3];
  }

  /// <summary>
  /// Midpoint of the side's edge in world space, including height; rebuildFences places fences
  /// here.
  /// </summary>
  public Vector3 getSideCenterPosition(int side)
  {
    int corner = side % 4;
    int nextCorner = (corner + 1) % 4;
    return CornerPoints[corner] + (CornerPoints[nextCorner] - CornerPoints[corner]) / 2f;
  }

  /// <summary>
  /// Projects worldPosition onto the side's edge using only the coordinate along it: x for sides 0
  /// and 2, z for 1 and 3, negated for sides 2 and 3 because those edges run toward smaller
  /// coordinates, then shifted by 0.5. Example: side 2 at x + 0.75 gives offset 0.25, t 0.25, and
  /// the point a quarter of the way from corner 2 to corner 3. t isn't clamped and side isn't
  /// wrapped here.
  /// </summary>
  public Vector3 getSideSlopePosition(int side, Vector3 worldPosition)
  {
    int corner = side;
    int nextCorner = (corner + 1) % 4;
    Vector3 offset = worldPosition - CenterPosition;
    float t = offset.x;
    if (side == 1 || side == 3)
    {
      t = offset.z;
    }
    if (side == 2 || side == 3)
    {
      t = 0f - t;
    }
    t += 0.5f;
    return CornerPoints[corner] + (CornerPoints[nextCorner] - CornerPoints[corner]) * t;
  }

  /// <summary>
  /// Top overhangs are destroyed here; bottom entries are only dropped from this patch's list,
  /// their meshes being held by the chunk's sideDecoratorsManager.
  /// </summary>
  public void removeTileSideDecorators()
  {
    foreach (SideDecorator item in tileSideDecoratorsTop)
    {
      Object.Destroy(item.decoratorObject);
    }
    tileSideDecoratorsTop.Clear();
    tileSideDecoratorsBottom.Clear();
  }

  /// <summary>
  /// p1 and p2 are the top ends of the side's wall, p1b and p2b the bottom ends. The overhang piece
  /// is picked by p1.y - p2.y: above 0.6 or above 0.1 gives the full or half left slope, below -0.6
  /// or below -0.1 the full or half right slope, anything else a random flat piece. The landChunk
  /// parameter hides the property of the same name.
  /// </summary>
  public void addTileSideDecorator(int side, Vector3 p1, Vector3 p2, Vector3 p1b, Vector3 p2b, LandChunk landChunk, bool cornerOverhang, bool p2CornerOverhang)
  {
    Vector3 edge = p1 - p2;
    TerrainType terrain = ScriptableSingleton<AssetManager>.Instance.terrainTypes[TerrainType];
    GameObject overhang;
    if (edge.y > 0.6f)
    {
      overhang = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.overhangSlopeLeftGO);
    }
    else if (edge.y > 0.1f)
    {
      overhang = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.overhangSlopeLeftHalfGO);
    }
    else if (edge.y < -0.6f)
    {
      overhang = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.overhangSlopeRightGO);
    }
    else if (edge.y < -0.1f)
    {
      overhang = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.overhangSlopeRightHalfGO);
    }
    else
    {
      overhang = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.overhangFlatGOs[Random.Range(0, ScriptableSingleton<AssetManager>.Instance.overhangFlatGOs.Length)]);
    }
    // The terrain type index reaches the shader through a property block, so the shared material
    // isn't altered per object.
    MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
    materialPropertyBlock.SetFloat("_TextureIndex", TerrainType);
    overhang.GetComponent<MeshRenderer>().SetPropertyBlock(materialPropertyBlock);
    overhang.transform.parent = landChunk.transform;
    overhang.transform.position = p2 + edge / 2f;
    edge.y = 0f;
    overhang.transform.forward = edge;
    tileSideDecoratorsTop.Add(new SideDecorator(overhang, side));
    if (terrain.sideDecoratorGOs.Length > 0)
    {
      Vector3 bottomEdge = p1b - p2b;
      // Bottom decorators are spaced five per unit of edge length, each centred in its slot from
      // p2b: a 1-unit edge gets 5 at fractions 0.1, 0.3, 0.5, 0.7 and 0.9. An edge shorter than
      // 0.2 gets none.
      int count = (int)(bottomEdge.magnitude * 5f);
      for (int i = 0; i < count; i++)
      {
        GameObject decoratorPrefab = terrain.sideDecoratorGOs[Random.Range(0, terrain.sideDecoratorGOs.Length)];
        Matrix4x4 offset = Matrix4x4.TRS(p2b + bottomEdge * ((i + 0.5f) / count), Quaternion.LookRotation(bottomEdge, Vector3.up), Vector3.one);
        LandChunk.SideDecoratorsManager.SideDecoratorEntry sideDecoratorEntry = landChunk.sideDecoratorsManager.add(decoratorPrefab.GetComponent<MeshFilter>().sharedMesh, decoratorPrefab.GetComponent<MeshRenderer>().sharedMaterial, offset);
        sideDecoratorEntry.side = side;
        tileSideDecoratorsBottom.Add(sideDecoratorEntry);
      }
    }
    // Optional corner caps at either end; the p1 cap turns its right axis along -edge and the p2
    // cap its forward along edge.
    if (cornerOverhang)
    {
      GameObject corner = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.overhangCornerGO);
      corner.GetComponent<MeshRenderer>().SetPropertyBlock(materialPropertyBlock);
      corner.transform.parent = landChunk.transform;
      corner.transform.position = p1;
      corner.transform.right = -edge;
      tileSideDecoratorsTop.Add(new SideDecorator(corner, side));
    }
    if (p2CornerOverhang)
    {
      GameObject corner = Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.overhangCornerGO);
      corner.GetComponent<MeshRenderer>().SetPropertyBlock(materialPropertyBlock);
      corner.transform.parent = landChunk.transform;
      corner.transform.position = p2;
      corner.transform.forward = edge;
      tileSideDecoratorsTop.Add(new SideDecorator(corner, side));
    }
  }

  /// <summary>
  /// Dry patches get decorators with probability 1 in 6. hasGroundDecorators is set before any
  /// placement, so it stays true even when every sample is rejected. Up to four sprinkled pieces
  /// and exactly one main piece (Random.Range(1, 2) is always 1) are tried at random points in the
  /// tile.
  /// </summary>
  public void spawnGroundDecorators()
  {
    if (hasWater() || Random.Range(0, 6) != 0)
    {
      return;
    }
    hasGroundDecorators = true;
    TerrainType terrain = ScriptableSingleton<AssetManager>.Instance.terrainTypes[TerrainType];
    if (terrain.groundDecoratorSprinkledGOs.Length > 0)
    {
      int sprinkledCount = Random.Range(1, 5);
      for (int j = 0; j < sprinkledCount; j++)
      {
        Vector3 pos = new Vector3(x + Random.value, 0f, z + Random.value);
        // Negating the downward triangle normal and comparing with up keeps only points on a level
        // triangle; samples on sloped parts are dropped, not retried.
        if (-getNormal(pos) != Vector3.up)
        {
          continue;
        }
        GameObject sprinkledPrefab = terrain.groundDecoratorSprinkledGOs[Random.Range(0, terrain.groundDecoratorSprinkledGOs.Length)];
        MeshRenderer meshRenderer = sprinkledPrefab.GetComponent<MeshRenderer>();
        MeshFilter meshFilter = sprinkledPrefab.GetComponent<MeshFilter>();
        landChunk.groundDecoratorsManager.addMesh(this, meshFilter.sharedMesh, meshRenderer.sharedMaterial, Matrix4x4.TRS(getPoint(pos), Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), Vector3.one));
      }
    }
    if (terrain.groundDecoratorGOs.Length > 0)
    {
      int decoratorCount = Random.Range(1, 2);
      for (int i = 0; i < decoratorCount; i++)
      {
        Vector3 position = new Vector3(x + Random.value, 0f, z + Random.value);
        if (-getNormal(position) != Vector3.up)
        {
          continue;
        }
        GameObject decoratorPrefab = terrain.groundDecoratorGOs[Random.Range(0, terrain.groundDecoratorGOs.Length)];
        MeshRenderer meshRenderer = decoratorPrefab.GetComponent<MeshRenderer>();
        MeshFilter meshFilter = decoratorPrefab.GetComponent<MeshFilter>();
        landChunk.groundDecoratorsManager.addMesh(this, meshFilter.sharedMesh, meshRenderer.sharedMaterial, Matrix4x4.TRS(getPoint(position), Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), Vector3.one));
      }
    }
  }

  /// <summary>
  /// Guarded by the flag so repeated calls, from HeightDirty and renderWater among others, reach
  /// the chunk manager only once.
  /// </summary>
  public void removeGroundDecorators()
  {
    if (hasGroundDecorators)
    {
      hasGroundDecorators = false;
      landChunk.groundDecoratorsManager.removeGroundDecorators(this);
    }
  }

  /// <summary>
  /// Re-applies decorator visibility after the chunk has been batched.
  /// </summary>
  public void onBatchLandchunk(LandChunk landchunk)
  {
    updateDecoratorsVisibility();
  }

  /// <summary>
  /// Building away from the patch's lowest corner costs extra: 10% per unit above and 20% per unit
  /// below. Example: lowest height 1 and a build height rounding to 3 gives 1.2; rounding to 0 also
  /// gives 1.2.
  /// </summary>
  public float calculateExtraBuildingCostsMultiplier(Vector3 buildPosition)
  {
    float heightDifference = MathUtility.roundToTileY(buildPosition.y) - getLowestHeight();
    float multiplier = 1f;
    if (heightDifference > 0f)
    {
      multiplier = 1f + heightDifference * 10f / 100f;
    }
    else if (heightDifference < 0f)
    {
      multiplier = 1f + Mathf.Abs(heightDifference) * 20f / 100f;
    }
    return multiplier;
  }

  /// <summary>
  /// Existing fences are removed first, so a patch that is neither OWNED nor FOR_SALE, or that
  /// holds a guest entrance at its highest-height centre, ends with none. A side gets a fence only
  /// where ownership differs; a FOR_SALE patch skips sides touching OWNED land, so that shared edge
  /// gets one fence, from the owned patch.
  /// </summary>
  public void rebuildFences()
  {
    destroyFences();
    Vector3 position = BaseCenterPosition;
    position.y = getHighestHeight();
    if (Ownership != OwnershipState.OWNED && Ownership != OwnershipState.FOR_SALE)
    {
      return;
    }
    Block block = gameController.park.blockData.getBlock(position);
    if (block is GuestEntrance)
    {
      return;
    }
    LandPatchNeighbour[] neighbours = getAdjacent();
    foreach (LandPatchNeighbour neighbour in neighbours)
    {
      if (Ownership == OwnershipState.FOR_SALE && neighbour.landPatch.Ownership == OwnershipState.OWNED)
      {
        continue;
      }
      if (neighbour.landPatch.Ownership == Ownership)
      {
        continue;
      }
      Vector3 sideCenterPosition = getSideCenterPosition(neighbour.side);
      BuildableObject fencePrefab = ScriptableSingleton<AssetManager>.Instance.parkFenceGO;
      if (Ownership == OwnershipState.OWNED)
      {
        // Sides whose centre lies below the water surface get a buoy raised to the water level
        // instead of a fence.
        if (hasWater() && sideCenterPosition.y < WaterHeight)
        {
          fencePrefab = ScriptableSingleton<AssetManager>.Instance.parkFenceBuoyGO;
          sideCenterPosition.y = WaterHeight;
        }
      }
      else if (Ownership == OwnershipState.FOR_SALE)
      {
        if (hasWater() && sideCenterPosition.y < WaterHeight)
        {
          fencePrefab = ScriptableSingleton<AssetManager>.Instance.parkFenceBuoyBuyLandGOs[0];
          // (x + z) % 2 alternates the two for-sale prefabs in a checkerboard along the border.
          if ((x + z) % 2 == 0)
          {
            fencePrefab = ScriptableSingleton<AssetManager>.Instance.parkFenceBuoyBuyLandGOs[1];
          }
          sideCenterPosition.y = WaterHeight;
        }
        else
        {
          fencePrefab = ScriptableSingleton<AssetManager>.Instance.parkFenceBuyLandGOs[0];
          if ((x + z) % 2 == 0)
          {
            fencePrefab = ScriptableSingleton<AssetManager>.Instance.parkFenceBuyLandGOs[1];
          }
        }
      }
      BuildableObject fence = Object.Instantiate(fencePrefab);
      fence.transform.parent = gameController.park.fencesParent.transform;
      fence.transform.position = sideCenterPosition;
      fence.transform.forward = attachmentForwards[neighbour.side];
      // Fences are rebuilt from ownership by this method, so they are kept out of saves, refunds,
      // blueprints, recolouring and player destruction.
      fence.setCanBeDestroyed(canBeDestroyed: false);
      fence.canBeRefunded = false;
      fence.dontSerialize = true;
      fence.canBeBlueprinted = false;
      fence.Initialize();
      fences.Add(fence);
      CustomColors customColors = fence.GetComponent<CustomColors>();
      if (customColors != null)
      {
        customColors.canDrawColor = false;
      }
      RuntimeBatcher.Instance.addToBatchQueue(fence.gameObject);
    }
  }

  public void destroyFences()
  {
    foreach (BuildableObject fence in fences)
    {
      fence.Kill();
    }
    fences.Clear();
  }

  /// <summary>
  /// Wraps a corner or side index into 0..3 for inputs from -4 upward: -1 becomes 3 and 5 becomes
  /// 1.
  /// </summary>
  private static int makeValidIndex(int index)
  {
    if (index < 0)
    {
      index += 4;
    }
    index %= 4;
    return index;
  }

  public int getID()
  {
    return getLandPatchID(x, z);
  }

  /// <summary>
  /// Row-major index: with xSize 100, patch (3, 2) has ID 203.
  /// </summary>
  public static int getLandPatchID(int x, int z)
  {
    return GameController.Instance.park.xSize * z + x;
  }

  /// <summary>
  /// Keeps x and z and replaces y with the surface height. Flat patches use h[0]; otherwise the
  /// triangle whose clamped closest point is nearer in XZ wins, which is the containing one for
  /// interior points, and its plane is interpolated.
  /// </summary>
  public Vector3 getPoint(Vector3 worldPosition)
  {
    Vector3 result = worldPosition;
    if (isFlat())
    {
      result.y = h[0];
    }
    else if (Triangles[0].distance2DToPointSqr(worldPosition) < Triangles[1].distance2DToPointSqr(worldPosition))
    {
      result.y = Triangles[0].getY(worldPosition);
    }
    else
    {
      result.y = Triangles[1].getY(worldPosition);
    }
    return result;
  }

  public Vector3 getCornerPoint(int cornerIndex)
  {
    return CornerPoints[cornerIndex];
  }

  /// <summary>
  /// containsPoint uses strict inequalities, so points on the diagonal or edges, and points outside
  /// triangle 0, all get triangle 1's normal. The returned normal points downward for upward-facing
  /// ground.
  /// </summary>
  public Vector3 getNormal(Vector3 position)
  {
    if (Triangles[0].containsPoint(position))
    {
      return Triangles[0].normal;
    }
    return Triangles[1].normal;
  }
}
