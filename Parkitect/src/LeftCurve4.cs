/*
 * Builds a left-turning curve, which may also climb or fall by deltaHeight, as a single cubic
 * Bézier that starts at the end of the previous segment.
 */
using System;
using UnityEngine;

public class LeftCurve4 : TrackSegment4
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
		// The radius is size plus the ride's minimum 90-degree curve size minus one (size 2 with
		// minimum 3 gives 4), unless the height change exceeds 2.
		int curveSize = size + (track.TrackedRide.min90CurveSize - 1);
		if (Mathf.Abs(deltaHeight) > 2f)
		{
			curveSize = size;
		}
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		Vector3 direction = previousSegment.getDirection();
		direction *= previousSegment.getLengthMultiplicator() * (curveSize - 0.5f);
		Vector3 corner = cubicBezier.p0 + direction;
		// 0.55191505 is the usual factor for approximating a quarter circle with a cubic Bézier.
		cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = corner - Vector3.Cross(Vector3.up, cubicBezier.p1 - cubicBezier.p0).normalized * (curveSize - 0.5f);
		cubicBezier.p3.y += deltaHeight * (curveSize - 0.5f);
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * 0.55191505f;
		// On a flat curve p2 takes p3's rounded height, so the end tangent stays level.
		if (deltaHeight == 0f)
		{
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
