/*
 * Builds a stand-up coaster track segment from a thick center spine tube and two thinner side
 * tubes, all with closed ends. prepare creates the extruders, so it must run before sampleAt.
 * sampleAt places the spine 0.156383 above the pivot (getCenterPointOffsetY) and the side tubes
 * half a track width to each side. getMesh merges the three tubes into one mesh. Cross beams whose
 * number is a multiple of four use crossBeamVariationGO.
 */
using UnityEngine;

public class StandupCoasterMeshGenerator : MeshGenerator
{
    public GameObject crossBeamVariationGO;

    private TubeExtruder centerTubeExtruder;

    private TubeExtruder leftTubeExtruder;

    private TubeExtruder rightTubeExtruder;

    private BoxExtruder collisionMeshExtruder;

    private const float sideTubesRadius = 0.02399f;

    private const int sideTubesVertCount = 6;

    private const float centerTubeRadius = 0.058687f;

    private const int centerTubeVertCount = 8;

    private const float buildVolumeWidth = 0.55f;

    private const float buildVolumeHeight = 0.95f;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.401454f;
        crossBeamSpacing = 0.25f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
        // The spine has 8 sides and radius 0.058687; the side tubes below have 6 sides and radius
        // 0.02399, the same values as the named constants.
        centerTubeExtruder = new TubeExtruder(0.058687f, 8);
        centerTubeExtruder.setUV(15, 14);
        centerTubeExtruder.closeEnds = true;
        leftTubeExtruder = new TubeExtruder(0.02399f, 6);
        leftTubeExtruder.setUV(15, 14);
        leftTubeExtruder.closeEnds = true;
        rightTubeExtruder = new TubeExtruder(0.02399f, 6);
        rightTubeExtruder.setUV(15, 14);
        rightTubeExtruder.closeEnds = true;
        // The collision box is trackWidth wide and one side-tube radius high, the value
        // railHalfHeight also returns.
        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.02399f);
        buildVolumeMeshExtruder = new BoxExtruder(0.55f, 0.95f);
        buildVolumeMeshExtruder.closeEnds = true;
        setModelExtruders(new Extruder[]
        {
            centerTubeExtruder,
            leftTubeExtruder,
            rightTubeExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t, 0), normal);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
        // With trackWidth 0.401454, each side tube sits 0.200727 from the pivot.
        Vector3 position = trackPivot + normalized * trackWidth / 2f;
        Vector3 position2 = trackPivot - normalized * trackWidth / 2f;
        Vector3 position3 = trackPivot + normal * getCenterPointOffsetY();
        centerTubeExtruder.extrude(position3, tangentPoint, normal);
        leftTubeExtruder.extrude(position, tangentPoint, normal);
        rightTubeExtruder.extrude(position2, tangentPoint, normal);
        collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
        foreach (Extruder extruder in liftExtruders)
        {
            // The lift centre is moved below the spine by the spine radius plus half of
            // chainLiftHeight. For example, with chainLiftHeight 0.1 the shift is 0.058687 + 0.05
            // = 0.108687.
            extruder.extrude(position3 - normal * (0.058687f + chainLiftHeight / 2f), tangentPoint, normal);
        }
    }

    protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
    {
        // Beam numbers 0, 4, 8 and so on, including negative multiples of four, get the variation;
        // any other number falls back to the base choice. With crossBeamSpacing 0.25, that is one
        // variation for every four spacings.
        if (beamNumber % 4 == 0)
        {
            return crossBeamVariationGO;
        }
        return base.getCrossbeamVariation(trackSegment, beamNumber);
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return MeshCombiner.start().add(new Extruder[]
        {
            centerTubeExtruder,
            leftTubeExtruder,
            rightTubeExtruder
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

    public override float getCenterPointOffsetY()
    {
        return 0.156383f;
    }

    public override float trackOffsetY()
    {
        // The result follows heartlineOffset one to one; for example, an offset of 0.1 gives 0.35.
        return 0.25f + (heartlineOffset);
    }

    protected override float getBuildVolumeOffsetY()
    {
        return -0.2f;
    }

    public override float getSupportOffsetY()
    {
        return 0.1f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.2f;
    }

    public override float getTunnelWidth()
    {
        return 0.65f;
    }

    public override float getTunnelHeight()
    {
        return 1f;
    }

    protected override float railHalfHeight()
    {
        return 0.02399f;
    }
}
