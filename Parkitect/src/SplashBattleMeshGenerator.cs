/*
 * Builds a water-channel track segment. Four open profiles (two top rims and an outer and an inner
 * trough wall) make up the visible mesh. A water plane and a terrain-cutting plane are swept
 * alongside them and become their own child objects after sampling. prepare must run first, since
 * it creates every extruder for the segment. sampleAt pushes one cross-section per sample into
 * each extruder at the same pivot, except the terrain cut, which is shifted by
 * getTunnelSampleOffsetY, and the lift, which is a conveyor belt. afterExtrusion creates the Water
 * and CutTerrain children and, on toggle-aiming segments, places an indicator at the start of the
 * segment.
 */
using UnityEngine;

public class SplashBattleMeshGenerator : MeshGenerator
{
    [SerializeField]
    private GameObject toggleAimingIndicatorGO;

    [SerializeField]
    private Material waterMaterial;

    [SerializeField]
    private Material cutTerrainMaterial;

    private ShapeExtruder leftTopExtruder;

    private ShapeExtruder rightTopExtruder;

    private ShapeExtruder bottomTubeOuterExtruder;

    private ShapeExtruder bottomTubeInnerExtruder;

    private PlaneExtruder waterExtruder;

    private PlaneExtruder cutTerrainExtruder;

    private BoxExtruder collisionMeshExtruder;

    private const float buildVolumeHeight = 1.55f;

    private const float buildVolumeWidth = 0.95f;

    protected override void Initialize()
    {
        base.Initialize();
        liftFrictionWheelSpacing = 0.08f;
        crossBeamSpacing = 1f;
        trackWidth = 0.9575f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
        leftTopExtruder = new ShapeExtruder();
        // Rim profile on the positive x side, between 0.47875 and 0.499 from the center and rising
        // to 0.04452. connectLastVertexToFirst is turned off below, so the outline stays open.
        leftTopExtruder.setShape(new Vector3[]
        {
            new Vector3(0.47875f, -0.02226f, 0f),
            new Vector3(0.47875f, 0.04452f, 0f),
            new Vector3(0.4895f, 0.04452f, 0f),
            new Vector3(0.499f, 0.03709f, 0f),
            new Vector3(0.499f, 0.02226f, 0f),
            new Vector3(0.4895f, 0.02226f, 0f),
            new Vector3(0.4895f, 0f, 0f),
            new Vector3(0.499f, 0f, 0f),
            new Vector3(0.499f, -0.02226f, 0f)
        }, false);
        leftTopExtruder.connectLastVertexToFirst = false;
        leftTopExtruder.setUV(14, 14);
        rightTopExtruder = new ShapeExtruder();
        // Exact mirror of the other rim: x is negated and the points are listed in reverse order,
        // which keeps the winding direction the same after mirroring.
        rightTopExtruder.setShape(new Vector3[]
        {
            new Vector3(-0.499f, -0.02226f, 0f),
            new Vector3(-0.499f, 0f, 0f),
            new Vector3(-0.4895f, 0f, 0f),
            new Vector3(-0.4895f, 0.02226f, 0f),
            new Vector3(-0.499f, 0.02226f, 0f),
            new Vector3(-0.499f, 0.03709f, 0f),
            new Vector3(-0.4895f, 0.04452f, 0f),
            new Vector3(-0.47875f, 0.04452f, 0f),
            new Vector3(-0.47875f, -0.02226f, 0f)
        }, false);
        rightTopExtruder.connectLastVertexToFirst = false;
        rightTopExtruder.setUV(14, 14);
        bottomTubeOuterExtruder = new ShapeExtruder();
        // Outer trough wall: it runs down from one rim to -0.13624, across the bottom with
        // chamfered corners, and back up to the other rim, open at the top.
        bottomTubeOuterExtruder.setShape(new Vector3[]
        {
            new Vector3(0.499f, -0.02226f, 0f),
            new Vector3(0.499f, -0.10009f, 0f),
            new Vector3(0.46385f, -0.13624f, 0f),
            new Vector3(-0.46385f, -0.13624f, 0f),
            new Vector3(-0.499f, -0.10009f, 0f),
            new Vector3(-0.499f, -0.02226f, 0f)
        }, false);
        bottomTubeOuterExtruder.connectLastVertexToFirst = false;
        bottomTubeOuterExtruder.setUV(15, 14);
        bottomTubeInnerExtruder = new ShapeExtruder();
        // The inner wall is traced in the opposite direction to the outer one. Its width, 2 x
        // 0.47875 = 0.9575, equals trackWidth, which is the width of the water plane.
        bottomTubeInnerExtruder.setShape(new Vector3[]
        {
            new Vector3(-0.47875f, -0.02226f, 0f),
            new Vector3(-0.47875f, -0.09181f, 0f),
            new Vector3(-0.45557f, -0.11624f, 0f),
            new Vector3(0.45557f, -0.11624f, 0f),
            new Vector3(0.47875f, -0.09181f, 0f),
            new Vector3(0.47875f, -0.02226f, 0f)
        }, true);
        bottomTubeInnerExtruder.connectLastVertexToFirst = false;
        bottomTubeInnerExtruder.setUV(14, 14);
        waterExtruder = new PlaneExtruder(trackWidth, true);
        // The segment length goes into the UV range, so the texture mapping depends on how long
        // the segment is.
        waterExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);
        cutTerrainExtruder = new PlaneExtruder(trackWidth, true);
        cutTerrainExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);
        // Collision is a flat box 0.9575 wide and 0.1 high at the pivot, separate from the trough
        // shape.
        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.1f);
        buildVolumeMeshExtruder = new BoxExtruder(0.95f, 1.55f);
        buildVolumeMeshExtruder.closeEnds = true;
        setModelExtruders(new Extruder[]
        {
            leftTopExtruder,
            rightTopExtruder,
            bottomTubeOuterExtruder,
            bottomTubeInnerExtruder
        });
    }

    protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
    {
        // The conveyor belt is 60% of the track width: 0.9575 x 0.6 = 0.5745.
        return new ConveyorBeltExtruder(trackWidth * 0.6f);
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t, 0), normal);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        // Every profile shares one pivot because its outline already holds its own lateral and
        // vertical offsets.
        Vector3 pivot = trackPivot;
        leftTopExtruder.extrude(pivot, tangentPoint, normal);
        rightTopExtruder.extrude(pivot, tangentPoint, normal);
        bottomTubeOuterExtruder.extrude(pivot, tangentPoint, normal);
        bottomTubeInnerExtruder.extrude(pivot, tangentPoint, normal);
        collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
        foreach (Extruder extruder in liftExtruders)
        {
            // The belt sits 0.04 below the pivot along the normal.
            extruder.extrude(pivot - normal * 0.04f, tangentPoint, normal);
        }
        waterExtruder.extrude(pivot, tangentPoint, normal);
        // The terrain cut plane is shifted by getTunnelSampleOffsetY, which here is 0.05 below the
        // pivot along the normal.
        cutTerrainExtruder.extrude(pivot + normal * getTunnelSampleOffsetY(trackSegment), tangentPoint, normal);
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
        // No Water child is made when the extruder holds no vertices.
        if (waterExtruder.vertices.Count > 0)
        {
            // The vertices are converted into putMeshOnGO's local space, so the child is put at
            // the parent's origin with no rotation to keep them where they were sampled.
            Mesh mesh = waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(mesh);
            GameObject gameObject = new GameObject("Water");
            gameObject.transform.parent = putMeshOnGO.transform;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = waterMaterial;
            // The property block sets _FlowSpeed on this renderer only, so the shared water
            // material is left unchanged. Reading the block first keeps any values it already
            // holds.
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(materialPropertyBlock);
            // Flow speed is the ride's targetVelocity times 0.2777778, then divided by three. For
            // example, 36 gives 36 x 0.2777778 / 3 ≈ 3.33.
            materialPropertyBlock.SetFloat("_FlowSpeed", trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333334f);
            renderer.SetPropertyBlock(materialPropertyBlock);
            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
        }
        if (cutTerrainExtruder.vertices.Count > 0)
        {
            Mesh mesh2 = cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
            trackSegment.addGeneratedMesh(mesh2);
            GameObject gameObject2 = new GameObject("CutTerrain");
            gameObject2.transform.parent = putMeshOnGO.transform;
            gameObject2.transform.localPosition = Vector3.zero;
            gameObject2.transform.localRotation = Quaternion.identity;
            // This child goes on the terrain-clip layer, and unlike the water it gets no property
            // block.
            gameObject2.layer = LayerMasks.ID_TERRAINCLIPS;
            MeshRenderer renderer2 = gameObject2.AddComponent<MeshRenderer>();
            renderer2.sharedMaterial = cutTerrainMaterial;
            MeshFilter meshFilter2 = gameObject2.AddComponent<MeshFilter>();
            meshFilter2.mesh = mesh2;
        }
        // The indicator is only created on toggle-aiming segments, and only when a prefab is
        // assigned.
        if (trackSegment.isToggleAiming && toggleAimingIndicatorGO != null)
        {
            Vector3 normal = trackSegment.getNormal(0f);
            Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(0f, 0), normal);
            Vector3 tangentPoint = trackSegment.getTangentPoint(0f);
            GameObject gameObject3 = Object.Instantiate<GameObject>(toggleAimingIndicatorGO);
            gameObject3.transform.parent = putMeshOnGO.transform;
            // It is placed at the start of the segment (t = 0), raised by
            // getRotationIndicatorOffsetY along the normal, and faces along the tangent with its
            // up axis set to the negated normal.
            gameObject3.transform.position = trackPivot + normal * getRotationIndicatorOffsetY();
            gameObject3.transform.rotation = Quaternion.LookRotation(tangentPoint, -normal);
        }
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // The water and terrain-cut planes are not included here; they render through their own
        // child objects.
        return MeshCombiner.start().add(new Extruder[]
        {
            leftTopExtruder,
            rightTopExtruder,
            bottomTubeOuterExtruder,
            bottomTubeInnerExtruder
        }).end(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Mesh getCollisionMesh(GameObject putMeshOnGO)
    {
        return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
    }

    public override Extruder getBuildVolumeMeshExtruder()
    {
        return buildVolumeMeshExtruder;
    }

    protected override bool useFrictionWheels()
    {
        return true;
    }

    public override float getCrossBeamOffsetY()
    {
        return 0f;
    }

    public override float trackOffsetY()
    {
        return 0.02f;
    }

    protected override float getBuildVolumeOffsetY()
    {
        return -0.14f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.145f;
    }

    public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
    {
        return -0.05f;
    }

    public override float getTunnelWidth()
    {
        return 1f;
    }

    public override float getTunnelHeight()
    {
        return 1.55f;
    }

    public override float getSupportOffsetY()
    {
        return 0.15f;
    }

    protected override float railHalfHeight()
    {
        return 0f;
    }
}
