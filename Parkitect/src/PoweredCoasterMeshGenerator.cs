/*
 * Builds a powered-coaster track segment from two side tubes, four thin power lines and a flat
 * strip for the wheels, all swept along the segment's curve. prepare gives the renderer a
 * two-material array and creates new extruders, so it must run before sampleAt. sampleAt places
 * each cross-section relative to a pivot for that sample, using a sideways axis taken from the
 * normal and tangent. getMesh combines the strips and the tubes as two separate groups. Collision
 * uses one flat box as wide as the track, and the build volume is a closed box as wide as the
 * tunnel.
 */
using UnityEngine;

public class PoweredCoasterMeshGenerator : MeshGenerator
{
    public Material wheelSurfaceMaterial;

    private TubeExtruder leftTubeExtruder;

    private TubeExtruder rightTubeExtruder;

    private BoxExtruder powerLine1Extruder;

    private BoxExtruder powerLine2Extruder;

    private BoxExtruder powerLine3Extruder;

    private BoxExtruder powerLine4Extruder;

    private BoxExtruder wheelSurfaceExtruder;

    private BoxExtruder collisionMeshExtruder;

    private const float powerLineOffsetY = 0.011023f;

    private const float powerLine1OffsetSide = -0.08552f;

    private const float powerLine2OffsetSide = -0.062407f;

    private const float powerLine3OffsetSide = -0.039294f;

    private const float powerLine4OffsetSide = -0.016181f;

    private const float wheelSurfaceOffsetSide = 0.043052f;

    private const float sideTubesRadius = 0.022835f;

    private const int sideTubesVertCount = 8;

    private const float buildVolumeHeight = 0.8f;

    protected override void Initialize()
    {
        base.Initialize();
        trackWidth = 0.376f;
        crossBeamSpacing = 0.33333334f;
        bendCrossBeamsToTrackShape = true;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        // The object must already have a Renderer, or GetComponent returns null and this line
        // throws. wheelSurfaceMaterial takes the first slot and material the second; getMesh
        // likewise adds the strip group, which holds the wheel strip, before the tube group.
        putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[]
        {
            wheelSurfaceMaterial,
            material
        };
        leftTubeExtruder = new TubeExtruder(0.022835f, 8);
        leftTubeExtruder.setUV(15, 14);
        rightTubeExtruder = new TubeExtruder(0.022835f, 8);
        rightTubeExtruder.setUV(15, 14);
        // Each power line is a 0.01251 square box. Each one needs its own extruder because an
        // extruder sweeps only one cross-section per sample.
        powerLine1Extruder = new BoxExtruder(0.01251f, 0.01251f);
        powerLine1Extruder.setUV(0, 4);
        powerLine2Extruder = new BoxExtruder(0.01251f, 0.01251f);
        powerLine2Extruder.setUV(0, 4);
        powerLine3Extruder = new BoxExtruder(0.01251f, 0.01251f);
        powerLine3Extruder.setUV(0, 4);
        powerLine4Extruder = new BoxExtruder(0.01251f, 0.01251f);
        powerLine4Extruder.setUV(0, 4);
        // The wheel strip is 0.05816 wide but no thicker than a power line.
        wheelSurfaceExtruder = new BoxExtruder(0.05816f, 0.01251f);
        wheelSurfaceExtruder.setUV(0, 8);
        // The collision box spans the full 0.376 track width and is one tube radius (0.022835)
        // high, the same value railHalfHeight returns.
        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.022835f);
        buildVolumeMeshExtruder = new BoxExtruder(getTunnelWidth(), 0.8f);
        buildVolumeMeshExtruder.closeEnds = true;
        setModelExtruders(new Extruder[]
        {
            leftTubeExtruder,
            rightTubeExtruder,
            powerLine1Extruder,
            powerLine2Extruder,
            powerLine3Extruder,
            powerLine4Extruder,
            wheelSurfaceExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t, 0), normal);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
        // With trackWidth 0.376, each tube sits 0.188 to one side of the pivot, so the two tube
        // centres are exactly trackWidth apart.
        Vector3 position = trackPivot + normalized * trackWidth / 2f;
        Vector3 position2 = trackPivot - normalized * trackWidth / 2f;
        Vector3 position3 = trackPivot + normal * getCenterPointOffsetY();
        leftTubeExtruder.extrude(position, tangentPoint, normal);
        rightTubeExtruder.extrude(position2, tangentPoint, normal);
        collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
        // The power lines sit on the negative side of the sideways axis, evenly spaced 0.023113
        // apart from -0.08552 to -0.016181. Each is sunk 0.011023 below the pivot along the
        // normal.
        powerLine1Extruder.extrude(trackPivot + normalized * -0.08552f - normal * 0.011023f, tangentPoint, normal);
        powerLine2Extruder.extrude(trackPivot + normalized * -0.062407f - normal * 0.011023f, tangentPoint, normal);
        powerLine3Extruder.extrude(trackPivot + normalized * -0.039294f - normal * 0.011023f, tangentPoint, normal);
        powerLine4Extruder.extrude(trackPivot + normalized * -0.016181f - normal * 0.011023f, tangentPoint, normal);
        // The wheel strip sits on the positive side at 0.043052, at the same depth as the power
        // lines.
        wheelSurfaceExtruder.extrude(trackPivot + normalized * 0.043052f - normal * 0.011023f, tangentPoint, normal);
        foreach (Extruder extruder in liftExtruders)
        {
            // Lift extruders go exactly at the center point, with no extra shift along the normal.
            extruder.extrude(position3, tangentPoint, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        // The strips and the tubes are added as two separate groups, in the same order as the two
        // materials set in prepare.
        return MeshCombiner.start().add(new Extruder[]
        {
            powerLine1Extruder,
            powerLine2Extruder,
            powerLine3Extruder,
            powerLine4Extruder,
            wheelSurfaceExtruder
        }).add(new Extruder[]
        {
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

    public override float trackOffsetY()
    {
        return 0.16f;
    }

    public override float getSupportOffsetY()
    {
        return 0.05f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.08f;
    }

    public override float getTunnelWidth()
    {
        return 0.7f;
    }

    public override float getTunnelHeight()
    {
        return 0.8f;
    }

    protected override float railHalfHeight()
    {
        return 0.022835f;
    }
}
