/*
 * Builds a twin-tube track segment. prepare sets one material and creates two tube extruders plus
 * a flat collision box. sampleAt places the tubes half a track width to either side of the pivot
 * for each sample, and getMesh merges the two tubes into one mesh local to the target object. The
 * build-volume box takes its width from getTunnelWidth, so changing the tunnel width also changes
 * the build volume.
 */
using UnityEngine;

public class SpinningCoasterMeshGenerator : MeshGenerator
{
    private TubeExtruder leftTubeExtruder;

    private TubeExtruder rightTubeExtruder;

    private BoxExtruder collisionMeshExtruder;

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
        putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
        leftTubeExtruder = new TubeExtruder(0.022835f, 8);
        leftTubeExtruder.setUV(15, 14);
        rightTubeExtruder = new TubeExtruder(0.022835f, 8);
        rightTubeExtruder.setUV(15, 14);
        collisionMeshExtruder = new BoxExtruder(trackWidth, 0.022835f);
        // Makes a box 0.9 wide (from getTunnelWidth) and 0.8 high, with closed ends.
        buildVolumeMeshExtruder = new BoxExtruder(getTunnelWidth(), 0.8f);
        buildVolumeMeshExtruder.closeEnds = true;
        setModelExtruders(new Extruder[]
        {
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
        // Sideways unit axis. The two tubes are pushed 0.188 (half of 0.376) along it, in opposite
        // directions.
        Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
        Vector3 position = trackPivot + normalized * trackWidth / 2f;
        Vector3 position2 = trackPivot - normalized * trackWidth / 2f;
        Vector3 position3 = trackPivot + normal * getCenterPointOffsetY();
        leftTubeExtruder.extrude(position, tangentPoint, normal);
        rightTubeExtruder.extrude(position2, tangentPoint, normal);
        // The collision box is centred on the pivot, not on either tube. With width trackWidth it
        // reaches from one tube centre to the other.
        collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
        foreach (Extruder extruder in liftExtruders)
        {
            // Lift parts sit at the center point, which is raised from the pivot by
            // getCenterPointOffsetY.
            extruder.extrude(position3, tangentPoint, normal);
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
        return 0.15f;
    }

    public override float getSupportOffsetY()
    {
        return 0.05f;
    }

    public override float getTunnelOffsetY()
    {
        return 0.03f;
    }

    public override float getTunnelWidth()
    {
        return 0.9f;
    }

    public override float getTunnelHeight()
    {
        return 0.8f;
    }

    protected override float railHalfHeight()
    {
        // Matches the tube radius and the height of the collision box.
        return 0.022835f;
    }
}
