using UnityEngine;

public class Straight4 : TrackSegment4
{
    protected override void initiate(TrackSegment4 previousSegment)
    {
        CubicBezier trackCurve = new CubicBezier();

        //round the position to AVOID floating point errors
        trackCurve.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();

        // Length equals the previous segment's direction times its length multiplier times this
        // segment's size.
        Vector3 aimVector = previousSegment.getDirection();
        int size = this.getRealSize();
        aimVector *= previousSegment.getLengthMultiplicator() * size;
        
        //round the position to AVOID floating point errors
        trackCurve.p3 = (trackCurve.p0 + aimVector).RoundToValidTracksegmentEndpointPosition();
      
        // Control points at one and two thirds keep the Bezier a straight line traversed at even
        // speed.
        trackCurve.p1 = trackCurve.p0 + (trackCurve.p3 - trackCurve.p0) / 3f;
        trackCurve.p2 = trackCurve.p3 - (trackCurve.p3 - trackCurve.p0) / 3f;
        addCurve(trackCurve);
    }
}
