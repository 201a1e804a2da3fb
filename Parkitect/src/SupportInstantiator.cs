/*
 * Places support locations along one track segment. It picks a support count and spaces the points
 * evenly by distance. Each distance is converted to a t value, and one rebuilt SupportLocation is
 * created per side offset at every point.
 */
using UnityEngine;

public class SupportInstantiator : ScriptableObject
{
    public bool multipleSupportsPerSegment;

    [OnlyVisibleIf("multipleSupportsPerSegment", true)]
    public float distanceBetweenSupports;

    /// <summary>
    /// The default single entry of 0 yields one location per support point.
    /// </summary>
    public float[] sideOffsets = new float[1];

    public virtual void instantiateSupports(
        MeshGenerator meshGenerator,
        TrackSegment4 trackSegment,
        GameObject putMeshOnGO)
    {
        int supportCount = 1;
        if (this.multipleSupportsPerSegment && trackSegment.allowMultipleSupports())
        {
            // Keeps at least one support. For example, a length of 10 and a spacing of 3 round to
            // 3 supports.
            supportCount = Mathf.Max(
                supportCount,
                Mathf.RoundToInt(trackSegment.getLength(0) / this.distanceBetweenSupports));
        }

        float distancePerSupport = trackSegment.getLength(0) / supportCount;
        // The first point sits one interval in, so 3 supports over a length of 10 land at 3.33,
        // 6.67 and 10, with the last at the segment end.
        float dist = distancePerSupport;
        
        for (int i = 0; i < supportCount; i++)
        {
            float supportT = trackSegment.getTForDistance(dist, 0);
            dist += distancePerSupport;

            SupportConfiguration supportConfiguration = trackSegment.track.TrackedRide.supportConfiguration;
            if (supportConfiguration != null)
            {
                for (int s = 0; s < this.sideOffsets.Length; s++)
                {
                    SupportLocation supportLocation =
                        Object.Instantiate(supportConfiguration.supportLocationGO);
                    supportLocation.trackSegment = trackSegment;
                    supportLocation.t = supportT;
                    supportLocation.sideOffset = this.sideOffsets[s];
                    supportLocation.rebuild();
                }
            }
        }
    }
}
