/*
 * Builds a right-hand curve as one cubic Bezier from the previous segment's end to a point beside
 * the corner, rising or falling by deltaHeight per unit of size.
 */
using System;
using UnityEngine;

/// <summary>
/// A 90° curve to the right, the mirror of LeftCurve4: the track builder builds it for curves of more than 45° to the right.
/// </summary>
public class RightCurve4 : TrackSegment4
{
    [NonSerialized]
    [Serialized]
    public float curveAngle;

    [NonSerialized]
    [Serialized]
    public float deltaHeight;

    protected override void initiate(TrackSegment4 previousSegment)
    {
        CubicBezier cubicBezier = new CubicBezier();
        // Flat or gently sloped curves are widened by the ride's min90CurveSize; when
        // |deltaHeight| is over 2 the plain size is kept.
        int size = this.size + (track.TrackedRide.min90CurveSize - 1);
        if (Mathf.Abs(deltaHeight) > 2f)
        {
            size = this.size;
        }
        cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
        Vector3 corner = cubicBezier.p0 + previousSegment.getDirection() * previousSegment.getLengthMultiplicator() * (size - 0.5f);
        cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * 0.55191505f;
        // Crossing up with the forward handle points right, so the end lies size − 0.5 to the
        // right of the corner; size 2 gives 1.5.
        cubicBezier.p3 = corner + Vector3.Cross(Vector3.up, cubicBezier.p1 - cubicBezier.p0).normalized * (size - 0.5f);
        cubicBezier.p3.y += deltaHeight * (size - 0.5f);
        cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
        cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * 0.55191505f;
        if (deltaHeight == 0f)
        {
            // Levels the end handle so a flat curve ends level.
            cubicBezier.p2.y = cubicBezier.p3.y;
        }
        addCurve(cubicBezier);
    }

    public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
    {
        base.initiateFromSettings(settings, isPreview);
        curveAngle = settings.curveAngle;
        deltaHeight = settings.deltaHeight;
    }
}
