using UnityEngine;

/// <summary>
/// The brake fins of brakes and stations: a thin upright plate along the sampled positions (continuous for brakes,
/// separate pads, each ended with end(), for block brakes and stations).
/// </summary>
public class BrakeExtruder : BoxExtruder
{
    private const float finWidth = 0.012f;

    private const float finHeight = 0.05f;

    // the fins start with the first sampleAt (block brakes and stations place them apart from the segment's start)
    public BrakeExtruder(Vector3 point, Vector3 tangent, Vector3 normal) : base(finWidth, finHeight)
    {
        setUV(15, 15);
        // Caps the ends of each pad.
        closeEnds = true;
    }

    public void sampleAt(Vector3 point, Vector3 tangent, Vector3 normal)
    {
        extrude(point, tangent, normal);
    }

    /// <summary>
    /// Puts the fins under the track segment's object, drawn with the track's material.
    /// </summary>
    public void addToSegment(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        // Closes the last pad first. With nothing sampled, no object is created.
        end();
        if (indizes.Count == 0)
        {
            return;
        }

        GameObject gameObject = new GameObject("Brakes");
        gameObject.transform.parent = putMeshOnGO.transform;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
        // Vertices are in putMeshOnGO's local space, matching the child placed there at zero
        // offset and rotation.
        Mesh mesh = getMesh(putMeshOnGO.transform.worldToLocalMatrix);
        trackSegment.addGeneratedMesh(mesh);
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        // Without a tracked ride, the renderer gets no material.
        if (trackSegment.track != null && trackSegment.track.TrackedRide != null)
        {
            meshRenderer.sharedMaterial = trackSegment.track.TrackedRide.meshGenerator.material;
        }
    }
}
