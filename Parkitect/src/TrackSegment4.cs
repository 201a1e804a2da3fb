/*
 * Models one piece of a tracked ride's path as a chain of cubic Bézier curves kept in the object's
 * local space. From it, the class derives world points, tangents, banked normals, arc lengths,
 * extruded meshes, covered tiles, prices and train behaviour. A segment is set up by
 * initiateFromSettings, setTrack, addCurve and initiateFromPreviousSegment, which carries the
 * previous segment's end frame and total bank forward. calculateLength then fills the shared
 * arcLengths table and normals array, which getNormal, getTForDistance and getLength read, so it
 * must run before Initialize builds meshes and registers tiles. Special behaviours are stored as
 * bits in one integer, with companion values that trains consume.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine.Serialization;

[SerializedPosition]
[SerializedRotation]
public abstract class TrackSegment4 : BuildableObject, IExtractDebugInfo, ITerraformListener, IWaterChangedListener
{
    /// <summary>
    /// Set to true at the very end of initiateFromPreviousSegment, after the start frame, heading
    /// and total rotation have all been derived.
    /// </summary>
    [NonSerialized]
    public bool isInitiated = false;

    /// <summary>
    /// Accumulated bank angle in degrees at the end of this segment: the previous segment's
    /// totalRotation plus this deltaRotation plus getAdditionalTotalRotation. A value of 0 is left
    /// out of the saved data.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float totalRotation = 0;

    /// <summary>
    /// Bank change in degrees across this segment; getNormal turns the stored normals about the
    /// tangent by an amount growing from 0 at the start to this value at the end.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float deltaRotation = 0f;

    /// <summary>
    /// Heading in degrees, measured about the down axis from forward, with the transform's yaw
    /// added; getWorldDirectionAngle subtracts that yaw again.
    /// </summary>
    [NonSerialized]
    [Serialized]
    protected float directionAngle;

    /// <summary>
    /// Powers of two, so any combination fits in the specials integer and each bool property below
    /// tests exactly one bit.
    /// </summary>
    [Flags]
    public enum SpecialFlags
    {
        LIFTHILL = 1,
        CHANGE_CAR_ROTATION = 2,
        CHANGE_TRAIN_TARGET_VELOCITY = 4,
        TOGGLE_SPINNING = 8,
        TOGGLE_AIMING = 16,
        SPLASHDOWN = 32,
        LAUNCH = 64,
        HOLDING_BRAKE = 128
    }

    /// <summary>
    /// Local-space binormal at t = 0 that seeds the frame propagation in calculateLength; it is
    /// written by initiateFromPreviousSegment and upgradeSavegameRecalculateBinormal.
    /// </summary>
    [Serialized]
    Vector3 startBinormal;

    /// <summary>
    /// Bitmask of SpecialFlags; initiateFromSettings overwrites it wholesale, and the bool
    /// properties change single bits.
    /// </summary>
    [Serialized, DontSerializeIfValue(0)]
    private int specials = 0;

    /// <summary>
    /// Copied from ChangeCarRotationSettingsUI in applySettingsFromUI and handed back to the UI by
    /// loadSettingsToUI.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0)]
    public int specialValueCarRotationAngle = 0;

    /// <summary>
    /// Countdown for a holding brake: reset to the full duration when the lead car enters, reduced
    /// in onTrainTick while the train stands still, and getMaxSpeed holds the train at 0 while it
    /// is still at or above 0.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(0f)]
    public float specialValueRemainingHoldingBrakeDuration = 0f;

    /// <summary>
    /// -1 means not set; loadSettingsToUI then substitutes the ride's targetVelocity before
    /// clamping to the per-segment limits.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(-1)]
    public float specialValueTrainTargetVelocity = -1f;

    /// <summary>
    /// -1 means not set; loadSettingsToUI shows 80/3.6 ≈ 22.22 instead, and getAcceleration only
    /// launches while the train is below this speed.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(-1f)]
    public float specialValueLaunchSpeed = -1f;

    /// <summary>
    /// -1 means not set; loadSettingsToUI shows 10 instead, clamped to 1..15.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(-1f)]
    public float specialValueLaunchAcceleration = -1f;

    /// <summary>
    /// -1 means not set; loadSettingsToUI shows 5 instead.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIfValue(-1)]
    public int specialValueHoldingBrakeDuration = -1;

    /// <summary>
    /// Length of this segment that lies underground; getRainProtection divides it by getLength.
    /// </summary>
    [NonSerialized]
    public float undergroundLength = 0f;

    [NonSerialized]
    public int index;

    public Track4 track { get; private set; }

    public bool dontRenderTunnels { get; set; }

    /// <summary>
    /// Taken from the ride in setTrack; getPoint reads its heartlineOffset, so setTrack must run
    /// before any point, length or normal is computed.
    /// </summary>
    private MeshGenerator meshGenerator;

    /// <summary>
    /// Built at the end of generateMesh and kept only until eventStart hands it to MouseCollisions
    /// and destroys it.
    /// </summary>
    private Mesh colliderMesh;

    /// <summary>
    /// Meshes owned by this segment, from generateMesh and addGeneratedMesh; OnDestroy destroys
    /// each of them.
    /// </summary>
    private List<Mesh> generatedMeshes = new List<Mesh>();

    public CustomColors customColors { get; private set; }

    /// <summary>
    /// Combined visibility score of all cells in decoScoreTrackers, recomputed in
    /// onDecoScoreChanged; it is not written into blueprints.
    /// </summary>
    [NonSerialized, Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    public float decoResultScore = 0;

    /// <summary>
    /// Visibility cells that report score changes to this segment; additions are locked, and
    /// getRainProtection also reads the list.
    /// </summary>
    [NonSerialized]
    public readonly List<VisibilityGridCell> decoScoreTrackers = new List<VisibilityGridCell>();

    [NonSerialized]
    public List<TrackedRide.DataPoint> statsDataPoints = new List<TrackedRide.DataPoint>(20);

    /// <summary>
    /// Result of findHeadChoppers: true once any probe below the track hits a build volume.
    /// </summary>
    [NonSerialized]
    public bool isHeadChopper = false;

    [NonSerialized]
    public float airtime = 0f;

    /// <summary>
    /// Each of these properties reads or writes exactly one bit of specials through hasSpecial and
    /// setSpecial, leaving the other bits untouched.
    /// </summary>
    public bool isLifthill
    {
        get { return hasSpecial(SpecialFlags.LIFTHILL); }
        set { setSpecial(SpecialFlags.LIFTHILL, value); }
    }

    public bool isChangeCarRotation
    {
        get { return hasSpecial(SpecialFlags.CHANGE_CAR_ROTATION); }
        set { setSpecial(SpecialFlags.CHANGE_CAR_ROTATION, value); }
    }

    public bool isToggleSpinning
    {
        get { return hasSpecial(SpecialFlags.TOGGLE_SPINNING); }
        set { setSpecial(SpecialFlags.TOGGLE_SPINNING, value); }
    }

    public bool isToggleAiming
    {
        get { return hasSpecial(SpecialFlags.TOGGLE_AIMING); }
        set { setSpecial(SpecialFlags.TOGGLE_AIMING, value); }
    }

    public bool isChangeTrainTargetVelocity
    {
        get { return hasSpecial(SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY); }
        set { setSpecial(SpecialFlags.CHANGE_TRAIN_TARGET_VELOCITY, value); }
    }

    public bool isSplashdown
    {
        get { return hasSpecial(SpecialFlags.SPLASHDOWN); }
        set { setSpecial(SpecialFlags.SPLASHDOWN, value); }
    }

    public bool isLaunch
    {
        get { return hasSpecial(SpecialFlags.LAUNCH); }
        set { setSpecial(SpecialFlags.LAUNCH, value); }
    }

    public bool isHoldingBrake
    {
        get { return hasSpecial(SpecialFlags.HOLDING_BRAKE); }
        set { setSpecial(SpecialFlags.HOLDING_BRAKE, value); }
    }

    public CachedTransform cachedTransform { get; private set; }

    /// <summary>
    /// Number of sampling intervals per segment. The arc-length rows and the normals array hold
    /// lengthCount + 1 entries at t = i / lengthCount, and normals is sized from this value when
    /// the object is created, so it must not change once segments exist.
    /// </summary>
    public static int lengthCount = 100;
    /// <summary>
    /// Cumulative distance table [lane, i] at t = i / lengthCount. Row 0 is the centre line and
    /// rows 1..laneCount follow the ride's lane offsets. Null means stale, and calculateLength
    /// rebuilds it only in that case.
    /// </summary>
    private float[,] arcLengths;

    private Vector3 previousTangent;

    /// <summary>
    /// Local-space unbanked normals per sample, filled by calculateLength; getNormalPoint
    /// interpolates between neighbouring entries.
    /// </summary>
    private Vector3[] normals = new Vector3[lengthCount + 1];

    protected TrackSegment4()
    {
    }

    /// <summary>
    /// Called from initiateFromPreviousSegment after the start binormal and heading are set, and
    /// before totalRotation is computed, so a subclass can still influence
    /// getAdditionalTotalRotation.
    /// </summary>
    protected abstract void initiate(TrackSegment4 previousSegment);

    protected override void Awake()
    {
        // The cached transform and the CustomColors component must exist before Initialize and
        // deserialize use them; an existing CustomColors is reused rather than duplicated.
        base.Awake();

        this.cachedTransform = new CachedTransform(this.transform);

        this.customColors = base.gameObject.GetComponent<CustomColors>();
        if (this.customColors == null)
        {
            this.customColors = base.gameObject.AddComponent<CustomColors>();
        }
    }

    public override SerializedMonoBehaviour getRootObject()
    {
        // A segment not yet attached to a track has no root object.
        if (this.track == null)
        {
            return null;
        }
        return this.track.getRootObject();
    }

    /// <summary>
    /// Adds and initializes (FROM here) a certain CubicBezier curve to the path.
    /// </summary>
    /// <param name="curve"></param>
    public void addCurve(CubicBezier curve)
    {
        // The first curve moves the segment's transform to that curve's start, so the start point
        // becomes the local origin; every curve, including the first, is then converted into local
        // space relative to that transform.
        if (this.curves.Count <= 0)
        {
            this.transform.position = curve.p0;
        }
        curve.inverseTransform(this.transform);
        this.curves.Add(curve);
    }

    /// <summary>
    /// Requested size; getRealSize clamps it to 1..getMaximumSize and shifts it by getMinimumSize.
    /// </summary>
    [NonSerialized, Serialized]
    public int size = 1;

    /// <summary>
    /// Control points are in this segment's local space; getStartpoint and getEndpoint convert p0
    /// of the first curve and p3 of the last into world space.
    /// </summary>
    [NonSerialized, Serialized]
    public List<CubicBezier> curves = new List<CubicBezier>();

    /// <summary>
    /// terminatesBlockSegment treats a segment without a next connection as the end of a block.
    /// </summary>
    public bool isConnectedToNextSegment { get { return __isConnectedToNextSegment; } set { __isConnectedToNextSegment = value; } }

    private bool __isConnectedToNextSegment = false;

    public bool isConnectedToPreviousSegment { get { return __isConnectedToPreviousSegment; } set { __isConnectedToPreviousSegment = value; } }

    private bool __isConnectedToPreviousSegment = false;

    /// <summary>
    /// Splits a segment-wide t in 0..1 into a curve index, returning the curve-local t through ref.
    /// With 3 curves and t = 0.5: width 1/3, 0.5 / (1/3) = 1.5, so curve 1 with local t 0.5. At t =
    /// 1 the quotient 3 is capped to index 2 and the local t becomes 3 − 2 = 1, so the end stays on
    /// the last curve.
    /// </summary>
    protected int curveIndex(ref float t)
    {
        float ft = t;
        float perCurveWidth = 1f / this.curves.Count;

        int curves = (int)Mathf.Min(ft / perCurveWidth, this.curves.Count - 1);
        t = (ft / perCurveWidth) - curves;

        return curves;
    }

    public Vector3 getPoint(float t, int lane = 0)
    {
        if (lane == 0)
        {
            // Copy first, because curveIndex rewrites its argument to the curve-local t while
            // getNormal below still needs the segment-wide t.
            float curveT = t;
            var p = this.curves[curveIndex(ref curveT)].getPoint(curveT);
            // The heartline offset moves the point along the banked normal before converting to
            // world space, so the rider line and the rail line differ by that offset.
            if(meshGenerator.heartlineOffset > 0f)
            {
                p += getNormal(t) * meshGenerator.heartlineOffset;
            }
            return this.transform.TransformPoint(p);
        }
        else
        {
            // Lane n uses laneOffsets[n − 1] as a sideways offset from the centre line.
            return getPointWithSideOffset(t, track.TrackedRide.laneOffsets[lane - 1]);
        }
    }

    public Vector3 getPointWithSideOffset(float t, float sideOffset)
    {
        // The normal and tangent are taken before curveIndex overwrites t below; the cross product
        // normal × tangent gives the sideways direction the offset is applied along.
        var normal = getNormal(t);
        var tangent = getTangentPoint(t);
        var outer = Vector3.Cross(normal, tangent).normalized;

        var localPos = this.curves[curveIndex(ref t)].getPoint(t);
        if(meshGenerator.heartlineOffset > 0)
        {
            localPos += normal * meshGenerator.heartlineOffset;
        }

        return this.transform.TransformPoint(localPos) + outer * sideOffset;
    }

    public Vector3 getTangentPoint(float t)
    {
        // curveIndex changes only the local copy of t here; the curve's tangent is converted from
        // local to world direction.
        return this.transform.TransformDirection(this.curves[curveIndex(ref t)].getTangentPoint(t));
    }

    public virtual Vector3 getNormalPoint(float t)
    {
        // Converts t to a sample index plus fraction: t = 0.253 gives index 25 and fraction 0.3,
        // blending normals[25] and normals[26]. The result is neither banked nor normalized.
        int points = (int)(t * lengthCount);
        float fromStart = t * lengthCount - points;

        // t = 1 lands exactly on the last sample, which has no successor to interpolate towards.
        if (points == lengthCount)
            return this.transform.TransformDirection(normals[lengthCount]);

        if (points + 1 >= normals.Length || points < 0)
        {
            Debug.LogError("Index out of range! Trying to get normal at point t=" + t + ", index=" + points + ", normals array length=" + normals.Length);
        }

        return this.transform.TransformDirection(normals[points] + (normals[points + 1] - normals[points]) * fromStart);
    }

    public Vector3 getNormal(float t)
    {
        Vector3 normalPoint = getNormalPoint(t);

        // Banking uses the arc-length fraction rather than t, so the twist follows travelled
        // distance: halfway along the track, factor is 0.5 whatever the curve parameterization.
        // This reads arcLengths, so calculateLength must already have run.
        if (this.deltaRotation != 0f)
        {
            Vector3 tangentPoint = getTangentPoint(t);
            float factor = this.getDistanceForT(t) / this.getLength();

            // Rotates the interpolated normal about the world tangent by an angle running from 0
            // at the start to deltaRotation at the end.
            normalPoint = Quaternion.AngleAxis(Mathfx.Hermite(0f, this.deltaRotation, factor), tangentPoint) * normalPoint;
        }

        return normalPoint.normalized;
    }

    public Vector3 getDirection()
    {
        CubicBezier lastCurve = this.curves[this.curves.Count - 1];
        // The end direction comes from the last control leg p2→p3, which is the tangent direction
        // at the end of a cubic Bézier.
        Vector3 directionToEndSegment = this.transform.TransformDirection(lastCurve.p3 - lastCurve.p2).normalized;

        return directionToEndSegment;
    }

    public Vector3 getHorizontalDirection()
    {
        Vector3 dir = getDirection();

        // An end within about 11.5° of vertical (|dot| > 0.98) has no usable horizontal part, so
        // the stored heading angle is turned about the down axis instead.
        if(Mathf.Abs(Vector3.Dot(Vector3.down, dir)) > 0.98f)
        {
            dir = Quaternion.AngleAxis(getWorldDirectionAngle(), Vector3.down) * Vector3.forward;
        }

        dir.y = 0f;
        dir.Normalize();

        return dir;
    }

    public Vector3 getAxisDirection()
    {
        Vector3 dir = getHorizontalDirection();

        // Snaps to the dominant grid axis: (0.8, 0, 0.6) becomes (1, 0, 0); on a tie x is zeroed,
        // giving the z axis.
        if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z))
        {
            dir.z = 0f;
        }
        else
        {
            dir.x = 0f;
        }

        dir.Normalize();

        return dir;
    }

    public override void Initialize()
    {
        // A segment without a track and ride cannot build meshes or register tiles, so it is
        // killed and a NonFatalException is thrown instead of continuing.
        if (this.track == null || this.track.TrackedRide == null)
        {
            this.Kill();
            throw new NonFatalException("TrackSegment (" + getDebugData() + ") doesn't belong to any track! Killed.");
        }

        // The cached transform is refreshed before mesh generation and tile computation read the
        // object's placement.
        this.cachedTransform.syncRead(false);

        this.generateMesh(this.meshGenerator);

        if (!this.isDeserialized)
        {
            // Only freshly built segments take the ride's colours; loaded ones keep their saved
            // colours. The array is cloned so the segment does not share the ride's array.
            this.applyCustomColors(track.TrackedRide.trackColors.Clone() as Color[]);
        }

        if (!isPreview && track.TrackedRide.removeGroundDecorators)
        {
            foreach (CrossedTileInfo ci in this.getCrossedTiles().crossedTilesInfo)
            {
                LandPatch t = gameController.park.getTerrain(ci.getWorldX(), ci.getWorldZ());

                if (t == null)
                    continue;

                // Ground decorators are removed on a tile when the track's top or bottom height
                // there is within 0.3 of the terrain's highest or lowest height, that is, where
                // the track touches the ground.
                if (Mathf.Abs(ci.getMaxY() - t.getHighestHeight()) < 0.3f ||
                    Mathf.Abs(ci.getMaxY() - t.getLowestHeight()) < 0.3f ||
                    Mathf.Abs(ci.getMinY() - t.getHighestHeight()) < 0.3f ||
                    Mathf.Abs(ci.getMinY() - t.getLowestHeight()) < 0.3f)
                {
                    t.removeGroundDecorators();
                }
            }
        }

        // Register
        if (!isPreview)
        {
            foreach (CrossedTileInfo ci in this.getCrossedTiles().crossedTilesInfo)
            {
                gameController.park.trackSegmentRegistry.addObject(this, ci.getWorldX(), ci.getWorldZ());

                // Rides that may only sit on water register with the terraforming registry per
                // tile, so terrain edits on those tiles reach the ride.
                if (this.track.TrackedRide.canOnlyPlaceOnWater)
                {
                    gameController.park.tileTerraformingChangeRegistry.addObject(this.track.TrackedRide, ci.getWorldX(), ci.getWorldZ());
                }

                foreach (ITileListenerObjectChanged o in gameController.park.tileObjectPlacedRegistry.getObjects(ci.getWorldX(), ci.getWorldZ()))
                {
                    if (o == null)
                        continue;

                    // Objects listening on the covered tiles are notified through DelayedExecution
                    // with a delay argument of 10 rather than immediately.
                    DelayedExecution.add(o.gameObject, o.onTileObjectChanged, 10f);
                }
            }
        }

        // The base initialization runs last, after meshes exist and every tile registration is
        // done.
        base.Initialize();
    }

    public void addDecoScoreTracker(VisibilityGridCell cell)
    {
        // The list is locked while adding; the listener is then registered so score changes on
        // this cell call onDecoScoreChanged.
        lock (decoScoreTrackers)
        {
            decoScoreTrackers.Add(cell);
        }

        gameController.park.visibilityGrid.addScoreChangedListener(cell, onDecoScoreChanged);
    }

    private void onDecoScoreChanged(VisibilityGridCell cell)
    {
        // The score is recomputed over every tracked cell, not only the one that changed, before
        // the ride is told.
        this.decoResultScore = GameController.Instance.park.visibilityGrid.getScore(this.decoScoreTrackers);

        this.track.TrackedRide.onDecoScoreChanged(cell);
    }

    public virtual void generateMesh(MeshGenerator meshGenerator)
    {
        // A zero-length segment only logs a warning; extrusion still proceeds.
        if (getLength() <= 0)
        {
            Debug.LogWarning("Can't extrude this segment! Has a length of 0.");
        }

        // The generator's order of calls is fixed: prepare once, then sampleAt and afterSamplingAt
        // for each adaptive sample point, then afterExtrusion, getMesh and afterMeshGeneration.
        meshGenerator.prepare(this, this.gameObject);

        foreach (float t in this.getMeshExtrusionSamplePoint())
        {
            meshGenerator.sampleAt(this, t);
            meshGenerator.afterSamplingAt(this, t);
        }

        meshGenerator.afterExtrusion(this, this.gameObject);
        MeshFilter filter = this.gameObject.GetComponent<MeshFilter>();
        Mesh m = meshGenerator.getMesh(this.gameObject);
        // The mesh is recorded so OnDestroy can release it, then assigned as the shared mesh of
        // the object's MeshFilter.
        generatedMeshes.Add(m);
        filter.sharedMesh = m;

        meshGenerator.afterMeshGeneration(this, this.gameObject);

        // Build volume mesh
        {
            // The build-volume extruder is finished and moved into local space, then attached as a
            // BoundingMesh on the Buildvolume layer, the layer findHeadChoppers probes against.
            Extruder e = meshGenerator.getBuildVolumeMeshExtruder();
            e.end();

            // Transform the mesh vertices into their local space as the BoundingMesh expects
            // its coordinates in local space.
            e.transform(this.gameObject.transform.worldToLocalMatrix);

            BoundingMesh bm = this.gameObject.AddComponent<BoundingMesh>();
            bm.layers = BoundingVolume.Layers.Buildvolume;
            bm.setMesh(e.vertices.ToArray(), e.indizes.ToArray());
        }

        // Collider mesh
        this.colliderMesh = meshGenerator.getCollisionMesh(this.gameObject);
    }

    public override void eventStart()
    {
        base.eventStart();

        // Preview segments get no mouse collider; for real segments the collision mesh is handed
        // over and then destroyed, so colliderMesh is spent after this.
        if (!this.isPreview)
        {
            MouseCollisions.Instance.addCollider(this, this.gameObject, this.colliderMesh);
            UnityEngine.Object.Destroy(this.colliderMesh);
        }
    }

    private void regenerateTunnels()
    {
        // Existing tunnel children are destroyed first, so tunnels are rebuilt from scratch and
        // never doubled.
        foreach (TrackTunnel tunnel in this.GetComponentsInChildren<TrackTunnel>())
        {
            DestroyPart(tunnel.gameObject);
        }

        meshGenerator.tunnelMeshGenerator.prepare(this);
        // Tunnels use the same adaptive sample points as the track mesh, so both follow the same
        // resolution.
        foreach (float t in this.getMeshExtrusionSamplePoint())
        {
            meshGenerator.tunnelMeshGenerator.sampleAt(this, t);
        }
        meshGenerator.tunnelMeshGenerator.afterMeshGeneration(this);
    }

    public void addGeneratedMesh(Mesh generatedMesh)
    {
        this.generatedMeshes.Add(generatedMesh);
    }

    public void onTerraformed()
    {
        this.regenerateTunnels();
    }

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();
    }

    public void onWaterChanged()
    {
        // Water changes rebuild tunnels only when the ride's generator creates underwater tunnels;
        // terraforming always rebuilds them.
        if (this.track.TrackedRide.meshGenerator.createUnderwaterTunnels)
        {
            this.regenerateTunnels();
        }
    }

    /// <summary>
    /// Yields increasing t values for extrusion, finer where the track bends, banks or climbs. A
    /// flat straight segment yields just 0 and 1: the first full-length step passes every test,
    /// reaches t = 1, and the endpoint is not repeated.
    /// </summary>
    private IEnumerable<float> getMeshExtrusionSamplePoint()
    {
        // Always sample starting point
        yield return 0f;

        float travelledDistance = 0;
        float currentWorkingPosition = 0;
        int workingPosition = 0;

        int count = 0;

        // Adaptive sample approximation
        Vector3 currentPos = getStartpoint();

        // Sample steps before reaching end of segment
        while (currentWorkingPosition < 1f && workingPosition < 300)
        {
            // Each step first tries to cover the whole rest of the segment.
            float currentStepWidth = 1f - currentWorkingPosition;

            // The step is halved once if the chord turns more than 5° from the end direction, if
            // the bank is a full turn or more, or if the height changes by more than 0.0625 over
            // it; a ramp rising 0.5 therefore starts with a half-length step.
            if (Vector3.Angle(getDirection(), getPoint(currentWorkingPosition + currentStepWidth, lane: 0) - getPoint(currentWorkingPosition, lane: 0)) > 5f || Mathf.Abs(deltaRotation) >= 360 || Mathf.Abs(getPoint(currentWorkingPosition + currentStepWidth).y - getPoint(currentWorkingPosition, lane: 0).y) > 0.0625f)
            {
                currentStepWidth = currentStepWidth / 2f;
            }

            float angle = 0;
            int i = 0;
            Vector3 newPos = getPoint(currentWorkingPosition + currentStepWidth, lane: 0);
            angle = Vector3.Angle(getTangentPoint(currentWorkingPosition), getTangentPoint(currentWorkingPosition + currentStepWidth));
            angle = Mathf.Max(angle, Vector3.Angle(getNormal(currentWorkingPosition), getNormal(currentWorkingPosition + currentStepWidth)));

            // The step keeps halving while it stays above 0.01 and the tangents or normals differ
            // by more than 10°, or by more than 2° over a chord longer than 0.225. The inner
            // counter caps this at 51 halvings and the outer loop caps it at 300 steps.
            while (currentStepWidth > 0.01f && (angle > 10f || (angle > 2f && (newPos - currentPos).magnitude > 0.225f)))
            {
                count++;
                currentStepWidth = currentStepWidth / 2f;
                newPos = getPoint(currentWorkingPosition + currentStepWidth, lane: 0);
                angle = Vector3.Angle(
                           getTangentPoint(currentWorkingPosition), getTangentPoint(currentWorkingPosition + currentStepWidth));
                angle = Mathf.Max(angle, Vector3.Angle(
                    getNormal(currentWorkingPosition), getNormal(currentWorkingPosition + currentStepWidth)));

                i++;
                if(i > 50)
                {
                    break;
                }
            }

            travelledDistance += (newPos - currentPos).magnitude;
            currentWorkingPosition += currentStepWidth;
            currentPos = newPos;

            // Accumulated floating-point steps may overshoot 1; such a position is dropped and the
            // loop ends, leaving 1 to be yielded below.
            if (currentWorkingPosition <= 1f)
            {
                yield return currentWorkingPosition;
            }
            else
            {
                break;
            }

            workingPosition++;
        }

        // Always sample endpoint
        if (!Mathf.Approximately(currentWorkingPosition, 1f))
        {
            yield return 1f;
        }
    }

    protected override void onKill()
    {
        base.onKill();

        // Only non-preview segments that were initialized registered anything, so only they
        // unregister tiles, terraforming entries and visibility listeners, mirroring Initialize
        // and addDecoScoreTracker.
        if (!this.isPreview && this.hasBeenInitialized)
        {
            foreach (CrossedTileInfo ci in this.getCrossedTiles().crossedTilesInfo)
            {
                gameController.park.trackSegmentRegistry.removeObject(this, ci.getWorldX(), ci.getWorldZ());

                if (this.track.TrackedRide.canOnlyPlaceOnWater)
                {
                    gameController.park.tileTerraformingChangeRegistry.removeObject(this.track.TrackedRide, ci.getWorldX(), ci.getWorldZ());
                }
            }

            foreach(VisibilityGridCell cell in this.decoScoreTrackers)
            {
                gameController.park.visibilityGrid.removeScoreChangedListener(cell, this.onDecoScoreChanged);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Every mesh this segment generated or was given is destroyed with it.
        foreach (Mesh m in generatedMeshes)
        {
            Destroy(m);
        }
    }

    public void initiateFromPreviousSegment(TrackSegment4 previousSegment)
    {
        // With a predecessor, the start frame, heading, total bank and splashdown flag all
        // continue from the predecessor's end; without one, they are derived from this segment's
        // own tangents.
        if (previousSegment != null)
        {
            // We need to store the current binormal, because it will be overwritten by the call to getTangentPoint(t) etc.
            this.startBinormal = this.transform.InverseTransformDirection(Vector3.Cross(previousSegment.getNormal(1f), previousSegment.getTangentPoint(1f)));

            // If the predecessor ends within about 11.5° of vertical, its stored world heading is
            // inherited, because flattening a nearly vertical tangent gives no reliable direction.
            if (Mathf.Abs(Vector3.Dot(Vector3.down, previousSegment.getTangentPoint(1f))) > 0.98f)
            {
                this.directionAngle += previousSegment.getWorldDirectionAngle();
            } else
            {
                Vector3 dir = previousSegment.getTangentPoint(1f);
                dir.y = 0;
                dir.Normalize();

                // Signed angle from forward to the flattened end tangent, measured about the down
                // axis, added to any value already held.
                this.directionAngle += Vector3.forward.AngleSigned(dir, Vector3.down);
            }
            
            // RoundToInt of four times the angle is divided as an int by 4, so the result is a
            // whole number of degrees: 37.6 becomes 150, then 37.
            this.directionAngle = Mathf.RoundToInt(this.directionAngle * 4f) / 4;

            this.initiate(previousSegment);
            // Example: predecessor total 90, deltaRotation 45, additional 0 gives 135;
            // getSegmentStartRotation undoes this back to 90.
            this.totalRotation = previousSegment.totalRotation + this.deltaRotation + this.getAdditionalTotalRotation();

            // The splashdown flag starts at a Splashdown piece and flows through the following
            // segments until one comes right after a ChangeHeight4 that is itself not a
            // Splashdown.
            if (this is Splashdown)
            {
                isSplashdown = true;
            }
            else
            {
                isSplashdown = previousSegment.isSplashdown;
            }

            if (previousSegment.isSplashdown && previousSegment is ChangeHeight4 && !(previousSegment is Splashdown))
            {
                isSplashdown = false;
            }
        }
        else
        {
            // A first segment starts with the binormal tangent × up, which lies horizontal and
            // keeps the track unbanked.
            this.startBinormal = this.transform.InverseTransformDirection(Vector3.Cross(getTangentPoint(0), Vector3.up));

            Vector3 dir = getTangentPoint(1);
            dir.y = 0;
            dir.Normalize();

            this.directionAngle =  dir.AngleSigned(Vector3.forward, Vector3.down);
        }
        
        // The transform's yaw is added in both branches; getWorldDirectionAngle removes it again.
        this.directionAngle += this.transform.eulerAngles.y;

        this.isInitiated = true;
    }

    float getWorldDirectionAngle()
    {
        return directionAngle - this.transform.eulerAngles.y;
    }

    /// <summary>
    /// Gets additional rotation for UI which is not taken into account by totalRotation
    /// </summary>
    /// <returns></returns>
    public virtual float getAdditionalStartRotationForUI()
    {
        return 0f;
    }

    /// <summary>
    /// Gets additional rotation which regular twists can't calculate for themselves
    /// </summary>
    /// <returns></returns>
    public virtual float getAdditionalTotalRotation()
    {
        return 0f;
    }

    /// <summary>
    /// Gets the start rotation of the current segment (based on totalRotation of previous segment and detlaRotation).
    /// Useful for displaying during preview
    /// </summary>
    /// <returns></returns>
    public float getSegmentStartRotation()
    {
        // Inverse of the total rotation sum in initiateFromPreviousSegment: 135 − 45 − 0 = 90 for
        // the example there.
        return totalRotation - this.deltaRotation - this.getAdditionalTotalRotation();
    }

    public virtual bool canBeBanked()
    {
        return true;
    }

    public virtual bool canControlBanking()
    {
        // By default a segment controls its banking exactly when it can be banked.
        return this.canBeBanked();
    }

    public virtual void initiateFromSettings(TrackSegmentSettings settings, bool isPreview = false)
    {
        // The whole specials mask is replaced from the settings; per-special values are then
        // applied through applySettingsFromUI for each settings UI.
        this.specials = (int)settings.special;
        this.deltaRotation = settings.deltaRotation;
        this.size = settings.size;
        this.isPreview = isPreview;

        if (settings.specialSegmentSettingsUIs != null)
        {
            foreach(var settingsUI in settings.specialSegmentSettingsUIs)
            {
                this.applySettingsFromUI(settingsUI);
            }
        }
    }

    /// <summary>
    /// "Intelligent" method for trying to fit the next segments.
    /// Should be run for every pair of segments 
    /// </summary>
    /// <param name="nextSegment"></param>
    public void autoSnap(TrackSegment4 nextSegment)
    {
        // Splashdown segments are never snapped, and a missing next segment leaves nothing to snap
        // to.
        if(this.isSplashdown || nextSegment == null)
        {
            return;
        }

        // isConnectedTo and the tangent checks below need the arc-length table, because getNormal
        // reads it.
        calculateLength();

        if (!isConnectedTo(nextSegment))
        {
            // If this point is within reach,
            Vector3 diff = nextSegment.getStartpoint() - getEndpoint();

            // Snapping needs a vertical gap under 0.3, tangents with a dot product above 0.875
            // and, below, a horizontal gap under 0.1; anything farther is left untouched.
            if (Mathf.Abs(diff.y) < 0.3f && Vector3.Dot(nextSegment.getTangentPoint(0), getTangentPoint(1)) > 0.875f)
            {
                float oldDiffY = diff.y;
                diff.y = 0;
                if (diff.magnitude < 0.1f)
                {
                    Vector3 diffSelf = curves[curves.Count - 1].p3 - curves[curves.Count - 1].p2;
                    float length = diffSelf.magnitude;

                    // The end point is moved exactly onto the next segment's start, converted into
                    // this segment's local space.
                    curves[curves.Count - 1].p3 = transform.InverseTransformPoint(nextSegment.getStartpoint());

                    if (this is Straight4 || this is ChangeHeight4)
                    {
                        // Adjust the previous position on the path so that the curve is still smooth (only if we snapped on a straight or a change height curve)
                        length = (curves[curves.Count - 1].p3 - curves[curves.Count - 1].p0).magnitude / 3;
                        // For Straight4 and ChangeHeight4, p1 becomes the unit direction of p1 −
                        // p0 scaled to a third of the p0–p3 chord: a chord of 3 gives length 1.
                        curves[curves.Count - 1].p1 = (curves[curves.Count - 1].p1 - curves[curves.Count - 1].p0).normalized * length;
                    }

                    // p2 is placed behind p3 against the next segment's start tangent, by the
                    // original end leg length or by the third chord from above, so both segments
                    // share one end direction.
                    curves[curves.Count - 1].p2 = curves[curves.Count - 1].p3 - transform.InverseTransformDirection(nextSegment.getTangentPoint(0)) * length;

                    // The geometry changed, so the cached lengths and normals are dropped and
                    // rebuilt on the next calculateLength.
                    clearLength();
                }
            }
        }
    }

    public virtual TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
    {
        return new TrackOptionAvailability();
    }

    private void clearLength()
    {
        // Only nulls the table; the next calculateLength rebuilds both arcLengths and normals.
        this.arcLengths = null;
    }

    private void calculateLength()
    {
        // Results are cached: once the table exists nothing is recomputed until clearLength runs.
        if (this.arcLengths != null)
            return;

        int laneCount = 0;

        if (this.track != null && this.track.TrackedRide != null)
        {
            laneCount = this.track.TrackedRide.laneOffsets.Length;
        }

        // One row for the centre plus one per lane offset; without a track or ride only the centre
        // row exists.
        this.arcLengths = new float[laneCount + 1, TrackSegment4.lengthCount + 1];
        this.arcLengths[0, 0] = 0;

        Vector3 lastPosition = this.getPoint(0, 0);
        Vector3 tangent = this.transform.InverseTransformDirection(getTangentPoint(0));
        Vector3 binormal = this.startBinormal;

        // The start normal comes from the stored start binormal, so the frame continues exactly
        // from the previous segment's end.
        normals[0] = normalFromBinormal(binormal, tangent);

        // PE-676
        if (Vector3.Angle(normals[0], Vector3.down) < 4) normals[0] = Vector3.down;
        else if (Vector3.Angle(normals[0], Vector3.up) < 4) normals[0] = Vector3.up;
        float distance = 0f;

        for (int i = 1; i <= TrackSegment4.lengthCount; i++)
        {
            float t = (float)i / TrackSegment4.lengthCount;
            Vector3 p = this.getPoint(t, 0);

            distance += (p - lastPosition).magnitude;
            this.arcLengths[0, i] = distance;
            lastPosition = p;

            Vector3 currentTangent = this.transform.InverseTransformDirection(getTangentPoint(t));
            Vector3 newBinormal;
            // An unchanged tangent keeps the binormal. Otherwise the binormal is turned by the
            // angle between the flattened old and new tangents about their cross axis, then
            // re-orthogonalized to the new tangent. A change in pitch alone leaves the flattened
            // tangents parallel, so only the re-orthogonalization acts.
            if (currentTangent == tangent)
            {
                newBinormal = binormal;
            }
            else
            {
                Vector3 tangentFlat = tangent;
                tangentFlat.y = 0;

                Vector3 currentTangentFlat = currentTangent;
                currentTangentFlat.y = 0;

                float angle = Vector3.Angle(tangentFlat, currentTangentFlat);
                Vector3 axis = Vector3.Cross(tangentFlat, currentTangentFlat).normalized;

                newBinormal = Quaternion.AngleAxis(angle, axis) * binormal;
                Vector3.OrthoNormalize(ref currentTangent, ref newBinormal);

            }

            // The normal is rebuilt from the propagated binormal at each of the lengthCount
            // samples; the binormal and tangent then carry over to the next step.
            normals[i] = normalFromBinormal(newBinormal, currentTangent);

            binormal = newBinormal;
            tangent = currentTangent;
        }

        // Lane distances are measured after row 0 and the normals are complete, because lane
        // points go through getPointWithSideOffset, which needs getNormal and therefore both.
        for (int b = 1; b <= laneCount; b++)
        {
            lastPosition = this.getPoint(0, b);
            distance = 0f;

            for (int i = 1; i <= TrackSegment4.lengthCount; i++)
            {
                float t = (float)i / TrackSegment4.lengthCount;
                Vector3 p = this.getPoint(t, b);

                distance += (p - lastPosition).magnitude;
                this.arcLengths[b, i] = distance;
                lastPosition = p;
            }
        }

        // When the total bank is an exact multiple of 180°, an end normal within 4° of vertical
        // after applying deltaRotation is replaced. The stored normal is the exact vertical
        // rotated back by deltaRotation, so getNormal(1) lands exactly vertical and the next
        // segment can start from a clean frame.
        if (Mathf.Abs(totalRotation) % 180 <= 0f)
        {
            Vector3 endTangent = this.transform.InverseTransformDirection(getTangentPoint(1));
            Vector3 currentEndNormal = (Quaternion.AngleAxis(this.deltaRotation, endTangent) * this.normals[this.normals.Length - 1]).normalized;

            // PE-676
            if (Vector3.Angle(currentEndNormal, Vector3.down) < 4)
            {
                this.normals[this.normals.Length - 1] = (Quaternion.AngleAxis(-this.deltaRotation, endTangent) * Vector3.down).normalized;
            }
            else if (Vector3.Angle(currentEndNormal, Vector3.up) < 4)
            {
                this.normals[this.normals.Length - 1] = (Quaternion.AngleAxis(-this.deltaRotation, endTangent) * Vector3.up).normalized;
            }
        }
    }

    private Vector3 normalFromBinormal(Vector3 binormal, Vector3 tangent)
    {
        // Returns tangent × binormal, normalized; calculateLength uses this for every stored
        // normal.
        return Vector3.Cross(tangent, binormal).normalized;
    }


    /// <summary>
    /// Inverts the arc-length table: a binary search finds the first sample at or beyond the
    /// distance, the search steps back one if it overshoots, and the result is interpolated
    /// linearly. With samples 0.1 apart and distance 0.25, it finds index 3 (0.3), steps to 2, and
    /// returns (2 + 0.05/0.1)/100 = 0.025. Distance 0 returns t = 0.
    /// </summary>
    public float getTForDistance(float distance, int lane = 0)
    {
        int mini = 0;
        int maxi = TrackSegment4.lengthCount;
        int index = 0;

        // Binary search to locate the index
        while (mini < maxi)
        {
            index = mini + ((maxi - mini) / 2);
            if (this.arcLengths[lane, index] < distance)
            {
                mini = index + 1;
            }
            else
            {
                maxi = index;
            }
        }

        if (this.arcLengths[lane, index] > distance)
            index--;

        if (index < 0 || index >= TrackSegment4.lengthCount + 1)
        {
            Debug.Log("index " + index + " / dist " + distance);
        }

        var before = this.arcLengths[lane, index];

        // An exact hit returns the sample's t directly, which also avoids dividing by the gap to
        // the next sample.
        if (before == distance)
            return (float)index / TrackSegment4.lengthCount;

        return (index + (distance - before) / (this.arcLengths[lane, index + 1] - before)) / TrackSegment4.lengthCount;
    }

    /// <summary>
    /// Linear interpolation inside the table: t = 0.253 gives 0.7 of arcLengths[25] plus 0.3 of
    /// arcLengths[26]; t = 1 reads the last entry directly.
    /// </summary>
    public float getDistanceForT(float t, int lane = 0)
    {
        int points = (int)(t * TrackSegment4.lengthCount);
        float lerp = t * TrackSegment4.lengthCount - points;

        if (points == TrackSegment4.lengthCount)
            return this.arcLengths[lane, TrackSegment4.lengthCount];

        return this.arcLengths[lane, points] + (this.arcLengths[lane, points + 1] - this.arcLengths[lane, points]) * lerp;
    }

    /// <summary>
    /// Total length of the given lane, read from the last table entry; calculateLength must have
    /// filled the table.
    /// </summary>
    public float getLength(int lane = 0)
    {
        return this.arcLengths[lane, TrackSegment4.lengthCount];
    }


    public void findHeadChoppers()
    {
        isHeadChopper = false;

        int iterations = 0;
        // Probes every 0.2 units along the centre line, casting from 0.25 below the track along
        // the negative normal for up to 1.4 units against build volumes. The first hit marks the
        // segment; the 500-iteration cap covers at most 100 units.
        for (float d = 0f; d < this.getLength(); d += 0.2f)
        {
            float t = this.getTForDistance(d);

            var normal = getNormal(t);

            Ray ray = new Ray(this.getPoint(t) - normal * 0.25f, -normal);

            if (Collisions.Instance.check(ray, BoundingVolume.Layers.Buildvolume, this.transform, distanceLimit: 1.4f) != null)
            {
                isHeadChopper = true;
                break;
            }

            iterations++;
            if (iterations > 500)
            {
                Debug.LogError("Too many iterations!");
                break;
            }
        }
    }

    public virtual float getAcceleration(Train train)
    {
        // A lift hill returns the ride's liftSpeed value while the train is below that speed. A
        // launch returns its acceleration only for a train moving forwards or standing still and
        // below the launch speed. The lift check comes first.
        if (this.isLifthill && train.isVelocityBelow(this.track.TrackedRide.liftSpeed))
        {
            return track.TrackedRide.liftSpeed;
        }
        else if (this.isLaunch && train.velocity >= 0f && train.isVelocityBelow(this.specialValueLaunchSpeed))
        {
            return this.specialValueLaunchAcceleration;
        }
        else
        {
            return 0f;
        }
    }

    public void setTrack(Track4 track)
    {
        this.track = track;
        // The mesh generator is taken from the ride here, so this must precede any call that
        // reaches getPoint.
        this.meshGenerator = track.TrackedRide.meshGenerator;
    }

    public virtual void onAddedToTrack()
    {
    }

    public virtual void onRemovedFromTrack()
    {
    }

    public void calculateLengthAndNormals(TrackSegment4 previousSegment)
    {
        // previousSegment is not used; because calculateLength returns early on a cached table,
        // callers must clear the table first to force a rebuild, as
        // upgradeSavegameRecalculateBinormal does.
        this.calculateLength();
    }

    public bool usesChainLift()
    {
        // Only Straight4 and ChangeHeight4 can use a chain lift; every other type reports false.
        if (!(this is Straight4 || this is ChangeHeight4))
            return false;

        CubicBezier c = this.curves[0];

        // Checks if c.p1 deviates more from the curve tangent than is healthy for a chain lift
        return Vector3.Angle(getDirection(), this.getHorizontalDirection()) > 25 || Vector3.Angle(this.transform.TransformDirection(c.p1 - c.p0), this.getHorizontalDirection()) > 25;
    }

    public bool isConnectedTo(TrackSegment4 nextSegment)
    {
        // && binds tighter than ||. The pair counts as unconnected when a non-Splashdown, non-flat
        // segment with the splashdown flag meets another flagged segment, or when a flat segment's
        // flag differs from its successor's.
        if (!(this is Splashdown) && !(isFlat()) && isSplashdown && nextSegment.isSplashdown || (isSplashdown != nextSegment.isSplashdown && isFlat()))
        {
            return false;
        }

        // Otherwise the ends must lie within 0.1 of each other and the banked normals at the joint
        // may differ by at most 0.5°.
        if ((nextSegment.getStartpoint() - getEndpoint()).magnitude <= 0.1f && Vector3.Angle(
                getNormal(1), nextSegment.getNormal(0)) <= 0.5f)
        {
            return true;
        }

        return false;
    }

    public Vector3 getEndpoint()
    {
        return this.transform.TransformPoint(this.curves[this.curves.Count - 1].p3);
    }

    public Vector3 getStartpoint()
    {
        return this.transform.TransformPoint(this.curves[0].p0);
    }

    public float getLengthMultiplicator()
    {
        // Returns 1 / sin of the end direction's elevation along its grid axis; Mathf.Sin(π/2) is
        // 1. A track climbing 30° along the axis has angle 30 and angleToGround 60, so the factor
        // is 1/sin 60° ≈ 1.155. Elevations above 89° return 1.
        var angle = Vector3.Angle(getDirection(), getAxisDirection());
        var angleToGround = 90 - angle;

        if (angleToGround < 1f)
        {
            return 1f;
        }

        return (1f / Mathf.Sin(angleToGround * Mathf.Deg2Rad)) * Mathf.Sin(Mathf.PI / 2);
    }

    public float getLengthMultiplicatorHorizontal()
    {
        // Same formula on the flattened direction, so it measures how far the heading leaves the
        // grid axis: a 45° diagonal gives 1/sin 45° ≈ 1.414, and an axis-aligned heading gives 1.
        var angle = Vector3.Angle(getHorizontalDirection(), getAxisDirection());
        var angleToGround = 90 - angle;

        if (angleToGround < 1f)
        {
            return 1f;
        }

        return (1f / Mathf.Sin(angleToGround * Mathf.Deg2Rad)) * Mathf.Sin(Mathf.PI / 2);
    }

    protected float getSlopeAngle(float length, float deltaHeight)
    {
        // Height changes beyond 8 are treated as vertical (±90°); otherwise the angle is
        // asin(height / hypotenuse): length 4 and height 3 give hypotenuse 5 and about 36.87°.
        if (Mathf.Abs(deltaHeight) > 8f)
        {
            return 90 * Mathf.Sign(deltaHeight);
        }

        var hyp = Mathf.Sqrt(length * length + deltaHeight * deltaHeight);

        return Mathf.Asin(deltaHeight / hyp) * Mathf.Rad2Deg;
    }

    public float getDeltaHeight()
    {
        Vector3 dir = this.getDirection();

        var angle = Vector3.Angle(dir, this.getHorizontalDirection());
        var angleToGround = 90 - angle;

        // A nearly vertical end gives ±10 instead of a tangent that would blow up.
        if (angleToGround < 1f)
        {
            return 10f * Mathf.Sign(dir.y);
        }

        var length = this.getLengthMultiplicatorHorizontal();

        // length / sin(90° − angle) × sin(angle) equals length × tan(angle), rounded to steps of
        // 0.125: length 1 at 45° gives 1, and at about 26.57° gives 0.5. The sign follows the
        // direction's y component.
        var value = (length / Mathf.Sin(angleToGround * Mathf.Deg2Rad)) * Mathf.Sin(angle * Mathf.Deg2Rad) * Mathf.Sign(dir.y);
        return MathUtility.roundToNearest(value, 0.125f);
    }

    public bool isStraight()
    {
        // Compares the start tangent with the unit chord from start to end; the dot product must
        // exceed 0.95.
        return Vector3.Dot(this.getTangentPoint(0), (this.getEndpoint() - this.getStartpoint()).normalized) > 0.95f;
    }

    public bool isFlat()
    {
        // Uses the curves' local-space tangents, so only the start of the first curve and the end
        // of the last must have a y component below 0.1.
        return Mathf.Abs(this.curves[0].getTangentPoint(0).y) < 0.1f && Mathf.Abs(this.curves[this.curves.Count - 1].getTangentPoint(1).y) < 0.1f;
    }

    public void applyCustomColors(Color[] colors)
    {
        // The array is passed to CustomColors.setColors as given, with false as the second
        // argument.
        this.customColors.setColors(colors, false);
    }


    public virtual bool canHaveSupports()
    {
        return true;
    }

    public override void onOpenInfoWindow()
    {
        if (this.track.TrackedRide != null)
        {
            this.track.TrackedRide.onOpenInfoWindow();
        }
    }

    public override CrossedTiles getCrossedTiles()
    {
        // Re-create the crossed tiles if our orientation is outdated
        if (this._crossedTiles != null)
        {
            // The cached tiles are valid for one yaw only; a yaw change of 1° or more forces a
            // rebuild, while pure moves reuse them through the offsets set below.
            if (Mathf.Abs(this.transform.eulerAngles.y - this._crossedTiles.rotationY) >= 1f)
            {
                this._crossedTiles = null;
            }
        }

        if (this._crossedTiles == null)
        {
            this._crossedTiles = new CrossedTiles();
            this._crossedTiles.rotationY = this.transform.eulerAngles.y;

            var previousPosition = this.transform.position;
            var previousRotation = this.transform.rotation;

            // Tiles are computed in a local tile frame: the transform is moved so its x and z keep
            // only their fraction in 0..1 and its y becomes 0. The placement is restored after
            // sampling.
            this.transform.position -= new Vector3(Mathf.FloorToInt(this.transform.position.x), this.transform.position.y, Mathf.FloorToInt(this.transform.position.z));

            var crossedTileSamplers = new[]
            {
                	new CrossedTileSampler(crossedTileSampleRailEdge, 1),
					new CrossedTileSampler(crossedTileSampleRailEdge, -1),
					new CrossedTileSampler(crossedTileSampleTrack, 1),
					new CrossedTileSampler(crossedTileSampleTrack, 0),
					new CrossedTileSampler(crossedTileSampleTrack, -1),
            };
            // Five traces are sampled together: both rail edges, plus the track's centre pivot and
            // its two side edges at half the track width.
            this.crossedTilesSampleLocal(this._crossedTiles, crossedTileSamplers);

            // Extra tiles 0.1 beyond the start and end, along the end tangents, are recorded and
            // marked hidden.
            var currentStartpoint = this.getStartpoint() - this.getTangentPoint(0) * 0.1f;
            var crossedTileStart = new CrossedTileInfo(Mathf.FloorToInt(currentStartpoint.x), Mathf.FloorToInt(currentStartpoint.z));
            crossedTileStart.hidden = true;
            this._crossedTiles.addCrossedTile(crossedTileStart);

            var currentEndpoint = this.getEndpoint() + this.getTangentPoint(1) * 0.1f;
            var crossedTileEnd = new CrossedTileInfo(Mathf.FloorToInt(currentEndpoint.x), Mathf.FloorToInt(currentEndpoint.z));
            crossedTileEnd.hidden = true;
            this._crossedTiles.addCrossedTile(crossedTileEnd);

            this.transform.position = previousPosition;
            this.transform.rotation = previousRotation;
        }

        // The offsets are refreshed on every call from the current position, so cached local tiles
        // map to the segment's present world tiles.
        this._crossedTiles.offsetX = Mathf.FloorToInt(this.transform.position.x);
        this._crossedTiles.offsetY = this.transform.position.y;
        this._crossedTiles.offsetZ = Mathf.FloorToInt(this.transform.position.z);

        return this._crossedTiles;
    }

    /// <summary>
    /// Keeps the last two samples of one traced edge, so each advance yields a line piece from
    /// previousPoint to currentPoint for tile tracing.
    /// </summary>
    class CrossedTileSampler
    {
        private readonly Func<float, int, Vector3> sampleMethod;

        private readonly int dir;

        public Vector3 previousPoint;
        public Vector3 currentPoint;

        public CrossedTileSampler(Func<float, int, Vector3> sampleMethod, int dir)
        {
            this.sampleMethod = sampleMethod;
            this.dir = dir;
        }

        public void advance(float t)
        {
            this.previousPoint = this.currentPoint;
            this.currentPoint = this.sampleMethod(t, this.dir);
        }
    }

    private void crossedTilesSampleLocal(CrossedTiles crossedTiles, CrossedTileSampler[] crossedTileSamplers)
	{
        // Sampling starts 0.05 units in and then advances 0.25 units per step, so each traced
        // piece spans about a quarter unit.
        float currentStep = 0.05f;
        float currentT = this.getTForDistance(currentStep);

        foreach (var crossedTileSampler in crossedTileSamplers)
        {
            crossedTileSampler.advance(currentT);
        }

        Vector3 lastPoint = getPoint(currentT, 0);

        int iterations = 0;
        while (currentStep < this.getLength())
        {
            currentStep += 0.25f;
            currentT = this.getTForDistance(currentStep);

            // When a step reaches t = 1, it is pulled back to the t 0.05 units short of the end,
            // mirroring the 0.05 margin at the start.
            if (currentT >= 1f) currentT = this.getTForDistance(getLength() - 0.05f);

            Vector3 newPoint = this.getPoint(currentT, 0);

            foreach (var crossedTileSampler in crossedTileSamplers)
            {
                crossedTileSampler.advance(currentT);

                this.crossedTileTraceLine(crossedTileSampler.previousPoint, crossedTileSampler.currentPoint, lastPoint, newPoint, crossedTiles);
            }

            lastPoint = newPoint;
			
			iterations++;
            // 500 iterations of 0.25 units cap the sampled length at about 125 units.
            if (iterations > 500)
            {
                Debug.LogError("Too many iterations!");
                break;
            }
        }
    }

    private Vector3 crossedTileSampleTrack(float t, int dir)
    {
        Vector3 normal = getNormal(t);
        // The generator's track pivot for this point and normal is the centre sample; dir ±1 moves
        // it half the track width along normal × tangent.
        Vector3 trackPivot = this.meshGenerator.getTrackPivot(getPoint(t), normal);

        if (dir == 0)
            return trackPivot;

        Vector3 tangentPoint = this.getTangentPoint(t);
        Vector3 outer = Vector3.Cross(normal, tangentPoint).normalized;
        return trackPivot + outer * (dir * this.meshGenerator.trackWidth / 2f);
    }

    private Vector3 crossedTileSampleRailEdge(float t, int dir)
    {
        return this.meshGenerator.getRailEdge(this, t, dir);
    }

    private void crossedTileTraceLine(Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles)
    {
        // Using Bresenham line-traversal
        int x0 = Mathf.FloorToInt(fromOnRailsPoint.x);
        int y0 = Mathf.FloorToInt(fromOnRailsPoint.z);

        int x1 = Mathf.FloorToInt(toOnRailsPoint.x);
        int y1 = Mathf.FloorToInt(toOnRailsPoint.z);

        int dx = Mathf.Abs(x1 - x0);
        int dy = Mathf.Abs(y1 - y0);
        int sx = x0 < x1 ? 1 : -1;
        int sy = y0 < y1 ? 1 : -1;
        int err = dx - dy;

        while (true)
        {
            this.addCrossedTile(x0, y0, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);

            if ((x0 == x1) && (y0 == y1))
                break;

            // Each step moves along only one axis, so consecutive tiles share an edge. From (0,0)
            // to (3,1) it visits (0,0), (1,0), (2,0), (3,0) and then (3,1).
            int e2 = err << 1;
            if (e2 > -dy)
            {
                err -= dy;
                x0 += sx;
            }
            else if (e2 < dx)
            {
                err += dx;
                y0 += sy;
            }
        }
    }

    private void crossedTileTraceSupercoverLine(Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles)
    {
        // Supercover line traversal based on Bresenham's algorithm
        var voxelX0 = Mathf.FloorToInt(fromOnRailsPoint.x);
        var voxelY0 = Mathf.FloorToInt(fromOnRailsPoint.z);

        var voxelX1 = Mathf.FloorToInt(toOnRailsPoint.x);
        var voxelY1 = Mathf.FloorToInt(toOnRailsPoint.z);

        this.addCrossedTile(voxelX0, voxelY0, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);

        int stepX, stepY, tMax, tDelta;
        var currentY = voxelY0;
        var currentX = voxelX0;

        int dx = voxelX1 - voxelX0;
        int dy = voxelY1 - voxelY0;

        if (dy < 0)
        {
            stepY = -1;
            dy = -dy;
        }
        else
        {
            stepY = 1;
        }

        if (dx < 0)
        {
            stepX = -1;
            dx = -dx;
        }
        else
        {
            stepX = 1;
        }

        tMax = 2 * dy;
        tDelta = 2 * dx;

        int errorBack, error;
        // The longer axis drives the loop; the error, kept in doubled integer units, decides when
        // the shorter axis steps as well.
        if (tDelta >= tMax)
        {
            error = errorBack = dx;

            for (int i = 0; i < dx; ++i)
            {
                currentX += stepX;
                error += tMax;

                if (error > tDelta)
                {
                    currentY += stepY;
                    error -= tDelta;

                    if (error + errorBack < tDelta)
                    {
                        this.addCrossedTile(currentX, currentY - stepY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                    else if (error + errorBack > tDelta)
                    {
                        this.addCrossedTile(currentX - stepX, currentY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                    else
                    {
                        this.addCrossedTile(currentX, currentY - stepY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                        this.addCrossedTile(currentX - stepX, currentY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                }

                this.addCrossedTile(currentX, currentY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);

                errorBack = error;
            }
        }
        else
        {
            error = errorBack = dy;

            for (int i = 0; i < dy; ++i)
            {
                currentY += stepY;
                error += tDelta;

                if (error > tMax)
                {
                    currentX += stepX;
                    error -= tMax;

                    if (error + errorBack < tMax)
                    {
                        this.addCrossedTile(currentX - stepX, currentY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                    else if (error + errorBack > tMax)
                    {
                        this.addCrossedTile(currentX, currentY - stepY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                    else
                    {
                        this.addCrossedTile(currentX - stepX, currentY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                        this.addCrossedTile(currentX, currentY - stepY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);
                    }
                }

                this.addCrossedTile(currentX, currentY, fromOnRailsPoint, toOnRailsPoint, fromPoint, toPoint, crossedTiles);

                errorBack = error;
            }
        }
    }

    private void addCrossedTile(int cellX, int cellZ, Vector3 fromOnRailsPoint, Vector3 toOnRailsPoint, Vector3 fromPoint, Vector3 toPoint, CrossedTiles crossedTiles)
    {
        CrossedTileInfo cell;

        // A tile already present, hidden or not, is reused, so repeated traces over one tile only
        // widen its height samples.
        if (!crossedTiles.isCrossedLocalIncludingHidden(cellX, cellZ))
        {
            cell = new CrossedTileInfo(cellX, cellZ);
            crossedTiles.addCrossedTile(cell);
        }
        else
        {
            cell = crossedTiles.getCrossedTile(cellX, cellZ);
        }

        // Both end heights of the rail piece and of the centre-line piece are fed to the tile.
        cell.sampleYOnRails(fromOnRailsPoint.y);
        cell.sampleYOnRails(toOnRailsPoint.y);

        cell.sampleY(fromPoint.y);
        cell.sampleY(toPoint.y);
    }

    public virtual void applySettingsFromUI(SegmentSettingsUI settingsUI)
    {
        // Any settings change on a placed track marks the ride's statistics as outdated, even for
        // UI types this method does not recognise.
        if(!this.isPreview && this.track != null && this.track.TrackedRide != null)
        {
            this.track.TrackedRide.statsAreOutdated = true;
        }

        // The first matching UI type wins; the LSM variant is the only one that sets both launch
        // speed and acceleration.
        if (settingsUI is ChangeCarRotationSettingsUI)
        {
            var changeRotationSettings = (ChangeCarRotationSettingsUI)settingsUI;
            this.specialValueCarRotationAngle = changeRotationSettings.rotationAngle;
        }
        else if (settingsUI is ChangeTrainTargetVelocitySettingsUI)
        {
            var changeTrainTargetVelocitySettings = (ChangeTrainTargetVelocitySettingsUI)settingsUI;
            this.specialValueTrainTargetVelocity = changeTrainTargetVelocitySettings.targetVelocity;
        }
        else if (settingsUI is LaunchSpeedSettingsUI)
        {
            var launchSettings = (LaunchSpeedSettingsUI)settingsUI;
            this.specialValueLaunchSpeed = launchSettings.targetSpeed;
        }
        else if (settingsUI is LSMLaunchSpeedSettingsUI)
        {
            var lsmLaunchSettings = (LSMLaunchSpeedSettingsUI)settingsUI;
            this.specialValueLaunchSpeed = lsmLaunchSettings.targetSpeed;
            this.specialValueLaunchAcceleration = lsmLaunchSettings.targetAcceleration;
        }
        else if (settingsUI is HoldingBrakeSettingsUI)
        {
            var holdingBrakeSettings = (HoldingBrakeSettingsUI)settingsUI;
            this.specialValueHoldingBrakeDuration = holdingBrakeSettings.holdingDuration;
        }
    }

    public virtual IEnumerable<SegmentSettingsUI> loadSettingsToUI()
    {
        // One freshly instantiated settings UI is yielded per active special, filled with the
        // stored value or a default when that value is negative.
        if (this.isChangeCarRotation)
        {
            var settingsUIInstance = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.changeCarRotationSettingsUIGO);

            settingsUIInstance.rotationAngle = this.specialValueCarRotationAngle;

            yield return settingsUIInstance;
        }

        if (this.isChangeTrainTargetVelocity)
        {
            var settingsUIInstance = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.changeTrainTargetVelocitySettingsUIGO);
            float velocityValue = this.specialValueTrainTargetVelocity;

            if (velocityValue < 0)
            {
                velocityValue = this.track.TrackedRide.targetVelocity;
            }

            // Unset velocities fall back to the ride's targetVelocity, and the value is always
            // clamped to the ride's per-segment range.
            settingsUIInstance.targetVelocity = Mathf.Clamp(velocityValue, this.track.TrackedRide.minPerSegmentVelocity, this.track.TrackedRide.maxPerSegmentVelocity);

            yield return settingsUIInstance;
        }

        if (this.isLaunch)
        {
            var settingsUIInstance = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.lsmLaunchSpeedSettingsUIGO);
            settingsUIInstance.setMinSpeed(0f);
            settingsUIInstance.setMaxSpeed(250f);
            float launchSpeedValue = this.specialValueLaunchSpeed;
            
            // Unset launch speed defaults to 80/3.6 ≈ 22.22 and is clamped to 0..250; unset
            // acceleration defaults to 10 within 1..15.
            if (launchSpeedValue < 0)
            {
                launchSpeedValue = 80f / 3.6f;
            }
            
            settingsUIInstance.targetSpeed = Mathf.Clamp(launchSpeedValue, 0, 250f);
            settingsUIInstance.setMinAcceleration(1f);
            settingsUIInstance.setMaxAcceleration(15f);
            float launchAccelerationValue = this.specialValueLaunchAcceleration;
            
            if (launchAccelerationValue < 0)
            {
                launchAccelerationValue = 10f;
            }
            
            settingsUIInstance.targetAcceleration = Mathf.Clamp(launchAccelerationValue, 1f, 15f);
            
            yield return settingsUIInstance;
        }
        else if (this.isHoldingBrake)
        {
            var settingsUIInstance = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.holdingBrakeSettingsUIGO);
            int holdingDurationValue = this.specialValueHoldingBrakeDuration;
            
            if (holdingDurationValue < 0)
            {
                holdingDurationValue = 5;
            }
            
            settingsUIInstance.holdingDuration = holdingDurationValue;
            
            yield return settingsUIInstance;
        }
    }

    public delegate void OnCarEntersHandler(Train train, int carNumber);
    public event OnCarEntersHandler OnCarEnters;

    public delegate void OnCarLeavesHandler(Train train, int carNumber);
    public event OnCarLeavesHandler OnCarLeaves;

    /// <summary>
    /// Subscribers are notified for every car; brake handling then runs only for the lead car
    /// (carNumber 0).
    /// </summary>
    public virtual void onCarEnters(Train train, int carNumber)
    {
        if (this.OnCarEnters != null)
        {
            this.OnCarEnters(train, carNumber);
        }

        if (carNumber == 0 && this.isBrake())
        {
            this.track.TrackedRide.onEnterBrake(this);

            if (this.isHoldingBrake)
            {
                // Restarts the hold timer at the full duration. An unset duration of -1 makes the
                // remaining time -1, so getMaxSpeed does not hold the train.
                this.specialValueRemainingHoldingBrakeDuration = this.specialValueHoldingBrakeDuration;
            }
        }
    }

    public virtual void onCarLeaves(Train train, int carNumber)
    {
        if (this.OnCarLeaves != null)
        {
            this.OnCarLeaves(train, carNumber);
        }

        // The release sound plays once per train, for the lead car, and never for preview trains.
        if (this.isBrake() && carNumber == 0 && !train.isPreview)
        {
            this.track.TrackedRide.brakeReleaseSound.playFlat(this.transform, false);
        }
    }

    private bool hasSpecial(SpecialFlags specialFlag)
    {
        // Example: specials 5 (LIFTHILL | CHANGE_TRAIN_TARGET_VELOCITY) reports LIFTHILL because 5
        // & 1 = 1.
        return (this.specials & (int)specialFlag) > 0;
    }

    private void setSpecial(SpecialFlags specialFlag, bool value)
    {
        if (value)
        {
            this.specials |= (int)specialFlag;
        }
        else
        {
            // Clears only the given bit: clearing LIFTHILL from 5 gives 5 & ~1 = 4.
            this.specials &= ~(int)specialFlag;
        }
    }

    public virtual bool isBrake()
    {
        return this.isHoldingBrake;
    }

    public virtual float getMaxSpeed(Train train, int trackSegmentIndex)
    {
        // A blocked block segment returns its block speed limit unless it is the ride's broken
        // brake. Because a holding brake is always a block segment, the blocked case is checked
        // before the hold timer.
        if (this.isBlockSegment() && this.track.TrackedRide.isBlocked(train, trackSegmentIndex) && this.track.TrackedRide.brokenBrake != this)
        {
            return this.getBlockSpeedLimit();
        }
        else if (this.isHoldingBrake && this.specialValueRemainingHoldingBrakeDuration >= 0f)
        {
            return 0f;
        }

        return Mathf.Infinity;
    }

    public virtual float getBrakeSpeed(float brakeEnterSpeed, float brakeExitSpeed, float brakeProgress)
    {
        if (this.isHoldingBrake)
        {
            // Holding brakes cube the progress: entering at 10 and exiting at 0, halfway gives 10
            // − 10 × 0.125 = 8.75, where the linear case gives 5.
            return Mathf.Lerp(brakeEnterSpeed, brakeExitSpeed, brakeProgress * brakeProgress * brakeProgress);
        }
        else
        {
            return Mathf.Lerp(brakeEnterSpeed, brakeExitSpeed, brakeProgress);
        }
    }

    public void onTrainTick(Train train, float deltaTime)
    {
        // The hold timer counts down only while the train is fully stopped, so holding time starts
        // when the train stands still.
        if (this.isHoldingBrake && train.velocity == 0)
        {
            this.specialValueRemainingHoldingBrakeDuration -= deltaTime;
        }
    }

    protected virtual float getBlockSpeedLimit()
    {
        // A limit of 0 makes a blocked block segment stop the train entirely.
        return 0;
    }

    public virtual bool overrideSpeed(Train train, int trackSegmentIndex)
    {
        return false;
    }

    public virtual float getOverrideSpeed(Train train, int trackSegmentIndex)
    {
        return 0f;
    }

    public virtual float getBrakedPositionT(Train train)
    {
        // Braked trains stop 0.01 units before the segment's end.
        return this.getTForDistance(this.getLength() - 0.01f);
    }

    protected override Vector3 getMoneyLabelPosition()
    {
        return this.getEndpoint();
    }

    public override void onContextClick(bool isInBuildingTool)
    {
        // An opened ride must be confirmed closed before editing; a closed one opens the builder
        // directly.
        if (this.track.TrackedRide.isOpened())
        {
            ConfirmationWindow.launch(I18N.GetString("Do you want to close this ride and start editing it?"),
                this.track.TrackedRide.getCustomizedName(), startEditingRide);
        }
        else
        {
            this.startEditingRide();
        }
    }

    public override bool canBeSelected()
    {
        return this.track.TrackedRide.canBeSelected();
    }

    public void startEditingRide()
    {
        // The builder starts editing at this segment's position in the track list.
        int beginIndex = this.track.trackSegments.IndexOf(this);

        UIWindow w = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO);
        var builder = w.GetComponent<TrackBuilder>();
        builder.onStartEditingAt(this.track.TrackedRide, beginIndex);
    }

    public override BuildableObject.CanBuild canBuild()
    {
        bool isAboveMaxSupportHeight = false;
        bool isAboveGlobalBuildHeight = false;

        // Checks run in order: global build height, then support height, then placement on water
        // for water-only rides; the first failure is returned and the base check runs only after
        // all pass.
        this.checkHeightLimits(out isAboveMaxSupportHeight, out isAboveGlobalBuildHeight);

        if (isAboveGlobalBuildHeight)
        {
            return new BuildableObject.CanBuild()
            {
                result = false,
                message = I18N.GetString("It is not allowed to build this high.")
            };
        }

        if (isAboveMaxSupportHeight)
        {
            return new BuildableObject.CanBuild()
            {
                result = false,
                message = I18N.GetString("Too high for supports.")
            };
        }

        if (this.track.TrackedRide.canOnlyPlaceOnWater && !this.isPlacedOnWater())
        {
            return new BuildableObject.CanBuild()
            {
                result = false,
                message = I18N.GetString(GlobalStrings.OBJECT_MUST_PLACE_ON_WATER)
            };
        }

        return base.canBuild();
    }

    private void checkHeightLimits(out bool isAboveMaxSupportHeight, out bool isAboveGlobalBuildHeight)
    {
        isAboveMaxSupportHeight = false;
        isAboveGlobalBuildHeight = false;

        // Walks the covered tiles and stops at the first one over a limit, setting only that flag.
        // A tile without terrain ends the walk with both flags unchanged.
        foreach(CrossedTileInfo crossedTileInfo in this.getCrossedTiles().crossedTilesInfo)
        {
            LandPatch land = GameController.Instance.park.getTerrain(crossedTileInfo.getWorldX(), crossedTileInfo.getWorldZ());
            if (land == null) return;

            // Height above ground is the track's top on that tile minus the terrain's highest
            // point, rounded to steps of 0.125.
            float heightAboveLand = MathUtility.roundToNearest(crossedTileInfo.getMaxY() - land.getHighestHeight(), 0.125f);

            if (heightAboveLand > gameController.park.settings.globalHeightRestriction)
            {
                isAboveGlobalBuildHeight = true;
                return;
            }

            if (heightAboveLand > this.track.TrackedRide.maxSupportHeight)
            {
                isAboveMaxSupportHeight = true;
                return;
            }
        }
    }

    public float getRainProtection()
    {
        float undergroundProtection = 0;
        float variableProtection = 0;

        var len = getLength();
        // A segment more than 95% underground counts as fully protected. Otherwise the underground
        // fraction competes with the share of visibility cells reporting solid cover. With length
        // 10, 4 underground and 3 of 4 cells covered, it returns max(0.4, 0.75) = 0.75.
        if (len > 0)
        {
            undergroundProtection = undergroundLength / len;
            if (undergroundProtection > 0.95f)
            {
                return 1;
            }
        }

        int c = 0, d = 0;

        foreach (var vgcell in decoScoreTrackers)
        {
            if (gameController.park.hasSolidCover(vgcell.origin, 15, 0.25f))
            {
                c++;
            }

            d++;
        }

        if (d > 0)
        {
            variableProtection = c / (float)d;
        }

        return Mathf.Max(variableProtection, undergroundProtection);

    }

    public virtual bool isBlockSegment()
    {
        // A holding brake always forms a block; a lift hill forms one in block-sectioned mode or
        // whenever the ride cannot currently operate.
        if (this.isHoldingBrake) return true;

        return this.isLifthill && (this.track.TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE ||
            this.track.TrackedRide.canCurrentlyNotOperate());
    }

    public virtual bool terminatesBlockSegment()
    {
        // A block ends at a segment without a following connection, or at any splashdown segment.
        return this.isConnectedToNextSegment == false || isSplashdown;
    }

    public virtual bool enforcesBlockSectionedMode()
    {
        if (this.isHoldingBrake) return true;
        return false;
    }

    public virtual bool isSpawnSegment()
    {
        // A holding brake always counts as a spawn segment; a lift hill counts only in
        // block-sectioned mode.
        if (this.isHoldingBrake) return true;
        return this.isLifthill && this.track.TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE;
    }

    public override float getRealPrice()
    {
        float priceMultiplier = getPriceMultiplier();

        // Terrain at the end point can raise the price: length × ride price per unit × special
        // multiplier × terrain multiplier, rounded. Length 8 at 10 per unit on a lift hill gives
        // 160 before the terrain factor.
        Vector3 pos = getEndpoint();
        LandPatch landPatch = GameController.Instance.park.getTerrain(pos);
        if (landPatch != null)
        {
            priceMultiplier *= landPatch.calculateExtraBuildingCostsMultiplier(pos);
        }

        return Mathf.RoundToInt(this.getLength() * this.track.TrackedRide.trackPricePerUnit * priceMultiplier);
    }

    public virtual float getPriceMultiplier()
    {
        // Only one multiplier applies, in order of precedence: splashdown 1.5, launch 3, lift hill
        // 2.
        if (this.isSplashdown)
        {
            return 1.5f;
        }
        else if (this.isLaunch)
        {
            return 3f;
        }
        else if (this.isLifthill)
        {
            return 2f;
        }

        return 1f;
    }

    public virtual float calculateMaintenanceCost()
    {
        // Unlike the price, maintenance multipliers stack: a lift hill that is also a brake costs
        // 1.5 × 2 = 3 times the base.
        float result = this.getLength() * this.track.TrackedRide.maintenanceCostPerUnit;

        if (this.isLifthill)
        {
            result *= 1.5f;
        }

        if (this.isLaunch)
        {
            result *= 4;
        }

        if (this.isSplashdown)
        {
            result *= 2;
        }

        if (this.isBrake())
        {
            result *= 2;
        }

        return result;
    }

    /// <summary>
    /// Calculate fixed size.
    /// e.g. there is no way to use a +0.5 loop.
    /// </summary>
    /// <returns></returns>
    public virtual int getRealSize()
    {
        // The size is clamped to 1..getMaximumSize and shifted by the minimum: minimum 2 and size
        // 0 give 2; size 150 with maximum 100 and minimum 1 gives 100.
        return this.getMinimumSize() - 1 + Mathf.Clamp(this.size, 1, getMaximumSize());
    }

    protected virtual int getMinimumSize()
    {
        return 1;
    }

    public virtual int getMaximumSize()
    {
        return 100;
    }

    /// <summary>
    /// Whether this is a valid optiomal segment a player could place.
    /// e.g. traverse loops can't have multiple supports
    /// </summary>
    /// <returns></returns>
    public virtual bool allowMultipleSupports()
    {
        return true;
    }

    public override bool isPlacedOnWater()
    {
        // Samples every unit from 0 up to the full length; each sample needs terrain and must lie
        // within 0.1 of its water height. A zero-length segment is sampled once, at d = 0.
        for (float d = 0; d <= getLength(); d += 1)
        {
            var t = this.getTForDistance(d);
            var curvePos = this.getPoint(t);
            var land = this.gameController.park.getTerrain(curvePos);
            if (land == null || Mathf.Abs(land.WaterHeight - curvePos.y) > 0.1f)
            {
                return false;
            }

        }
        return true;
    }

    protected override bool canBuildAboveTerrainHeightLimit()
    {
        // Segments should never be restricted by their height
        return true;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // Saves at version 0 store the bank as p2Rotation − p0Rotation and the lift hill as a
        // plain bool, and no heading is kept, so the heading is recomputed from the end tangent.
        if (context.header.savegameVersion == 0)
        {
            if (values.ContainsKey("p2Rotation") && values.ContainsKey("p0Rotation"))
            {
                this.deltaRotation = (float)((double)values["p2Rotation"] - (double)values["p0Rotation"]);
            }

            if (values.ContainsKey("isLifthill"))
            {
                this.isLifthill = (bool)values["isLifthill"];
            }

            Vector3 dir = getTangentPoint(1);
            dir.y = 0;
            dir.Normalize();

            this.directionAngle = dir.AngleSigned(Vector3.forward, Vector3.down);
        }

        if (context.header.savegameVersion <= 8)
        {
            // Saves up to version 8 take the ride's track colours. The handler reads
            // this.track.TrackedRide, so it runs after the whole deserialization pass rather than
            // here.
            Deserializer.Instance.addAfterDeserializationHandler(() =>
            {
                this.customColors.setColors(this.track.TrackedRide.trackColors, false);
            });
        }

        // The cached transform is refreshed from the deserialized placement.
        this.cachedTransform.syncRead(false);
    }

    /// <summary>
    /// Updates the start binormal vector.
    /// This is useful for upgradeing old (version < 17) saves.
    /// </summary>
    /// <param name="previousSegment"></param>
    public void upgradeSavegameRecalculateBinormal(TrackSegment4 previousSegment)
    {
        // The first-segment binormal down × tangent equals tangent × up, the same start frame
        // initiateFromPreviousSegment uses. The cache is cleared first, because
        // calculateLengthAndNormals would otherwise keep stale normals.
        if (previousSegment != null)
        {
            this.startBinormal = transform.InverseTransformDirection(
                Vector3.Cross(previousSegment.getNormal(1), previousSegment.getTangentPoint(1)));
        }
        else
        {
            this.startBinormal =
                transform.InverseTransformDirection(Vector3.Cross(Vector3.down, getTangentPoint(0)));
        }

        this.clearLength();
        this.calculateLengthAndNormals(previousSegment);
    }

    public virtual string getDebugInfo()
    {
        // Lists start and end frames, printing both the raw interpolated normal and the banked
        // normal, with components in the round-trip "R" format.
        string info = "Index: " + this.track.trackSegments.IndexOf(this);
        info += "\nStart point: " + this.getStartpoint().ToString("R");
        info += "\nTangent: " + this.getTangentPoint(0).ToString("R");
        info += "\nNormal: " + this.getNormalPoint(0).ToString("R");
        info += "\nNormal (rotated): " + this.getNormal(0).ToString("R");

        info += "\n\nEnd point: " + this.getEndpoint().ToString("R");
        info += "\nTangent: " + this.getTangentPoint(1).ToString("R");
        info += "\nNormal: " + this.getNormalPoint(1).ToString("R");
        info += "\nNormal (rotated): " + this.getNormal(1).ToString("R");

        info += "\n\nDelta rotation: " + this.deltaRotation.ToString("R");
        info += "\nTotal rotation: " + this.totalRotation.ToString("R");

        info += "\n\nCurves:";

        foreach (CubicBezier curve in this.curves)
        {
            info += "\n" + curve.ToString();
        }

        return info;
    }
}
