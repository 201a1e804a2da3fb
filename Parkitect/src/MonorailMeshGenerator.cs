/*
 * Builds the mesh for a monorail track segment: a beam with an I-shaped cross-section and one thin
 * power-rail tube beside it. prepare creates new extruders for the segment, so it must run before
 * sampleAt. At each sample t, sampleAt works out a frame (pivot, tangent, normal and a sideways
 * axis) and pushes one cross-section into each extruder. getMesh merges the beam and tube into one
 * mesh in the target object's local space, while the collision and build-volume extruders are
 * returned separately.
 */
using UnityEngine;

public class MonorailMeshGenerator : MeshGenerator
{
    private ShapeExtruder beamExtruder;

    private TubeExtruder powerRailTubeExtruder;

    private BoxExtruder collisionMeshExtruder;

    private const float powerRailTubeRadius = 0.02666f;

    private const int powerRailTubeVertCount = 4;

    private const float powerRailTubeOffsetNormal = 0.11156f;

    private const float powerRailTubeOffsetLeft = 0.10158f;

    private const float buildVolumeWidth = 0.95f;

    private const float buildVolumeHeight = 0.8f;

    protected override void Initialize()
    {
        base.Initialize();
        // This is twice the beam profile's half-width of 0.12534, so the collision box built from
        // trackWidth in prepare is as wide as the visible beam.
        trackWidth = 0.25068f;
    }

    public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.prepare(trackSegment, putMeshOnGO);
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
        beamExtruder = new ShapeExtruder();
        // Closed I-beam outline: flanges 0.25068 wide at the top (y 0 to -0.018) and bottom (y
        // -0.236 to -0.254), joined by a web 0.13848 wide. Its depth of 0.25405 is the value
        // getSupportOffsetY returns.
        beamExtruder.setShape(new Vector3[]
        {
            new Vector3(-0.12534f, 0f, 0f),
            new Vector3(0.12534f, 0f, 0f),
            new Vector3(0.12534f, -0.01815f, 0f),
            new Vector3(0.06924f, -0.02006f, 0f),
            new Vector3(0.06924f, -0.23399f, 0f),
            new Vector3(0.12534f, -0.2359f, 0f),
            new Vector3(0.12534f, -0.25405f, 0f),
            new Vector3(-0.12534f, -0.25405f, 0f),
            new Vector3(-0.12534f, -0.2359f, 0f),
            new Vector3(-0.06924f, -0.23399f, 0f),
            new Vector3(-0.06924f, -0.02006f, 0f),
            new Vector3(-0.12534f, -0.01815f, 0f)
        }, true);
        beamExtruder.setUV(15, 14);
        // Uses the same radius and side count as powerRailTubeRadius and powerRailTubeVertCount.
        powerRailTubeExtruder = new TubeExtruder(0.02666f, 4);
        powerRailTubeExtruder.setUV(14, 14);
        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.1f);
        buildVolumeMeshExtruder = new BoxExtruder(0.95f, 0.8f);
        buildVolumeMeshExtruder.closeEnds = true;
        setModelExtruders(new Extruder[]
        {
            beamExtruder,
            powerRailTubeExtruder
        });
    }

    public override void sampleAt(TrackSegment4 trackSegment, float t)
    {
        base.sampleAt(trackSegment, t);
        Vector3 normal = trackSegment.getNormal(t);
        Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t, 0), normal);
        Vector3 tangentPoint = trackSegment.getTangentPoint(t);
        // Sideways unit axis, perpendicular to both the normal and the tangent, so the lateral
        // offsets below are in track units.
        Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
        // The power rail sits 0.10158 along the sideways axis (powerRailTubeOffsetLeft), and is
        // then raised 0.11156 along the normal when it is extruded.
        Vector3 position = trackPivot + normalized * 0.10158f;
        // Reference point for the beam, raised by the base center-point offset; the beam profile
        // hangs below it, from y 0 down.
        Vector3 position2 = trackPivot + normal * getCenterPointOffsetY();
        beamExtruder.extrude(position2, tangentPoint, normal);
        powerRailTubeExtruder.extrude(position + normal * 0.11156f, tangentPoint, normal);
        collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
        foreach (Extruder extruder in liftExtruders)
        {
            // Lift parts are centred half of chainLiftHeight below the beam's reference point,
            // measured along the normal.
            extruder.extrude(position2 - normal * (chainLiftHeight / 2f), tangentPoint, normal);
        }
    }

    public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        base.afterExtrusion(trackSegment, putMeshOnGO);
    }

    public override Mesh getMesh(GameObject putMeshOnGO)
    {
        return MeshCombiner.start().add(new Extruder[]
        {
            beamExtruder,
            powerRailTubeExtruder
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

    public override float getCrossBeamOffsetY()
    {
        // About half the 0.25405 beam depth.
        return 0.12703f;
    }

    public override float getSupportOffsetY()
    {
        return 0.25405f;
    }

    public override float trackOffsetY()
    {
        return 0.26f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.2f;
    }

    public override float getTunnelWidth()
    {
        return 0.95f;
    }

    public override float getTunnelHeight()
    {
        return 1.05f;
    }

    protected override float railHalfHeight()
    {
        return 0f;
    }
}
