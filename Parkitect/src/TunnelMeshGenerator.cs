/*
 * Work on one track segment runs as prepare, then sampleAt at each sampled t, then
 * afterMeshGeneration. Between those calls the asset keeps samples and meshGenerator as state, so
 * only one segment may be in progress at a time. If sampleAt finds no mesh generator, it calls
 * prepare itself. Each sample tests the ground or water height at the track bottom and on both
 * sides, and adds to the segment's undergroundLength. afterMeshGeneration caps that length and
 * builds one tunnel mesh from every run of underground samples. It then clears the state for the
 * next segment.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds where a track segment runs below the terrain (or under water, if the ride's mesh generator creates underwater
/// tunnels), records that length as the segment's undergroundLength and puts a tunnel tube (a TrackTunnel object)
/// around every underground stretch of the segment.
/// </summary>
[CreateAssetMenu]
public class TunnelMeshGenerator : ScriptableObject
{
    public Material tunnelMaterial;

    private struct Sample
    {
        public Vector3 bottom;

        public Vector3 tangent;

        public Vector3 normal;

        public bool underground;
    }

    private readonly List<Sample> samples = new List<Sample>();

    private MeshGenerator meshGenerator;

    public void prepare(TrackSegment4 trackSegment)
    {
        samples.Clear();
        // A null meshGenerator means no segment is in progress; afterMeshGeneration sets it back
        // to null.
        meshGenerator = trackSegment.track.TrackedRide.meshGenerator;
        trackSegment.undergroundLength = 0f;
    }

    public void sampleAt(TrackSegment4 trackSegment, float t)
    {
        if (meshGenerator == null)
        {
            prepare(trackSegment);
        }

        Vector3 normal = trackSegment.getNormal(t);
        Vector3 tangent = trackSegment.getTangentPoint(t);
        Vector3 bottom = meshGenerator.getTunnelSampleBottom(trackSegment, trackSegment.getPoint(t), normal);
        // The side offset is perpendicular to the track and half the sample width long, so the
        // side probes lie at the sample's edges.
        Vector3 side = Vector3.Cross(normal, tangent).normalized * (meshGenerator.getTunnelSampleWidth() / 2f);

        // The highest of the three probes decides. A probe off the terrain returns negative
        // infinity and so never counts as an obstacle.
        float obstacleY = Mathf.Max(getObstacleHeight(bottom), Mathf.Max(getObstacleHeight(bottom + side), getObstacleHeight(bottom - side)));

        Sample sample = new Sample();
        sample.bottom = bottom;
        sample.tangent = tangent;
        sample.normal = normal;
        sample.underground = meshGenerator.shouldCreateTunnel(trackSegment, bottom, obstacleY);

        if (samples.Count > 0)
        {
            Sample previous = samples[samples.Count - 1];
            float distance = (bottom - previous.bottom).magnitude;
            // Between two underground samples the whole distance counts, and at a transition half
            // of it: two samples 2 apart with only one underground add 1.
            if (previous.underground && sample.underground)
            {
                trackSegment.undergroundLength += distance;
            }
            else if (previous.underground || sample.underground)
            {
                trackSegment.undergroundLength += distance / 2f;
            }
        }

        samples.Add(sample);
    }

    public void afterMeshGeneration(TrackSegment4 trackSegment)
    {
        // The summed straight distances between samples are capped so they never exceed the
        // segment's length.
        trackSegment.undergroundLength = Mathf.Min(trackSegment.undergroundLength, trackSegment.getLength());
        if (!trackSegment.dontRenderTunnels)
        {
            ShapeExtruder extruder = null;
            for (int i = 0; i < samples.Count; i++)
            {
                Sample sample = samples[i];
                if (sample.underground)
                {
                    if (extruder == null)
                    {
                        extruder = createTunnelExtruder();
                    }

                    // All underground runs share one extruder, so every tunnel piece of the
                    // segment ends up in a single mesh.
                    extruder.extrude(sample.bottom, sample.tangent, sample.normal);
                }
                else if (extruder != null)
                {
                    // end() closes the current run, so the next underground run starts fresh
                    // rather than bridging the open stretch.
                    extruder.end();
                }
            }

            // An extruder that produced no indices creates no tunnel object.
            if (extruder != null && extruder.indizes.Count > 0)
            {
                GameObject tunnel = new GameObject("Tunnel");
                tunnel.transform.parent = trackSegment.transform;
                tunnel.transform.localPosition = Vector3.zero;
                tunnel.transform.localRotation = Quaternion.identity;
                // The mesh is converted into the segment's local space, which matches the child
                // placed at zero offset with no rotation.
                tunnel.AddComponent<MeshFilter>().sharedMesh = extruder.getMesh(trackSegment.transform.worldToLocalMatrix);
                tunnel.AddComponent<MeshRenderer>().sharedMaterial = tunnelMaterial;
                tunnel.AddComponent<TrackTunnel>();
            }
        }

        samples.Clear();
        meshGenerator = null;
    }

    // an arch over the track, open at the bottom, its faces pointing inwards
    private ShapeExtruder createTunnelExtruder()
    {
        float halfWidth = meshGenerator.getTunnelWidth() / 2f;
        float height = meshGenerator.getTunnelHeight();
        ShapeExtruder extruder = new ShapeExtruder();
        extruder.setShape(new Vector3[]
        {
            new Vector3(halfWidth, 0f, 0f),
            new Vector3(halfWidth, height, 0f),
            new Vector3(-halfWidth, height, 0f),
            new Vector3(-halfWidth, 0f, 0f)
        }, false);
        // The four points are not joined back to the first, which leaves the arch open below the
        // track.
        extruder.connectLastVertexToFirst = false;
        return extruder;
    }

    private float getObstacleHeight(Vector3 position)
    {
        if (GameController.Instance == null || GameController.Instance.park == null)
        {
            // Without a park there is no obstacle, so the sample does not count as underground
            // from terrain.
            return float.NegativeInfinity;
        }

        LandPatch landPatch = GameController.Instance.park.getTerrain(position);
        if (landPatch == null)
        {
            return float.NegativeInfinity;
        }

        float height = landPatch.getPoint(position).y;
        // When underwater tunnels are enabled, the water surface counts as the obstacle height
        // whenever it lies above the ground.
        if (meshGenerator.createUnderwaterTunnels && landPatch.hasWater())
        {
            height = Mathf.Max(height, landPatch.WaterHeight);
        }

        return height;
    }
}
