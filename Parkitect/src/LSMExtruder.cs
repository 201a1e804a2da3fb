/*
 * Collects fin placements while a track segment is sampled and then builds them into one combined
 * mesh. sampleAt keeps a fin only when the track centre point lies at least finSpacing from the
 * last kept fin, end() makes later samples do nothing, and addToSegment turns the kept fins into a
 * child object named LSM under putMeshOnGO, with the fin model's materials.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fins of a linear synchronous motor launch: a copy of the fin model at the track centre every finSpacing units
/// of the sampled positions, combined into one mesh under the track segment.
/// </summary>
public class LSMExtruder
{
    private const float finSpacing = 0.125f;

    private readonly GameObject lsmFinGO;

    private readonly List<Matrix4x4> fins = new List<Matrix4x4>();

    private Vector3 lastFinPosition;

    private bool ended;

    public LSMExtruder(GameObject lsmFinGO)
    {
        this.lsmFinGO = lsmFinGO;
    }

    public void sampleAt(TrackSegment4 trackSegment, float t)
    {
        if (ended)
        {
            return;
        }

        MeshGenerator meshGenerator = trackSegment.track.TrackedRide.meshGenerator;
        Vector3 normal = trackSegment.getNormal(t);
        // The fin sits on the track pivot, lifted along the normal by the generator's centre point
        // offset.
        Vector3 position = meshGenerator.getTrackPivot(trackSegment.getPoint(t), normal) + normal * meshGenerator.getCenterPointOffsetY();
        // The first sample always adds a fin; with samples 0.05 apart, 0.10 from the last fin is
        // skipped and 0.15 is kept, so every third sample adds one.
        if (fins.Count > 0 && (position - lastFinPosition).magnitude < finSpacing)
        {
            return;
        }

        // The fin faces along the tangent with its up pointing against the track normal.
        fins.Add(Matrix4x4.TRS(position, Quaternion.LookRotation(trackSegment.getTangentPoint(t), -normal), Vector3.one));
        lastFinPosition = position;
    }

    public void end()
    {
        ended = true;
    }

    public void addToSegment(TrackSegment4 trackSegment, GameObject putMeshOnGO)
    {
        if (lsmFinGO == null || fins.Count == 0)
        {
            return;
        }

        MeshFilter finFilter = lsmFinGO.GetComponent<MeshFilter>();
        if (finFilter == null || finFilter.sharedMesh == null)
        {
            return;
        }

        Matrix4x4 worldToLocal = putMeshOnGO.transform.worldToLocalMatrix;
        CombineInstance[] combine = new CombineInstance[fins.Count];
        for (int i = 0; i < fins.Count; i++)
        {
            combine[i].mesh = finFilter.sharedMesh;
            // Fins are kept in world space; worldToLocal puts them in putMeshOnGO's space, which
            // the new child shares since it sits at zero local position and rotation.
            combine[i].transform = worldToLocal * fins[i];
        }

        Mesh mesh = new Mesh();
        mesh.CombineMeshes(combine);
        trackSegment.addGeneratedMesh(mesh);

        GameObject gameObject = new GameObject("LSM");
        gameObject.transform.parent = putMeshOnGO.transform;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer finRenderer = lsmFinGO.GetComponent<MeshRenderer>();
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        if (finRenderer != null)
        {
            meshRenderer.sharedMaterials = finRenderer.sharedMaterials;
        }
    }
}
