/*
 * Builds a vertical loop from four quarter-circle Béziers. The first half climbs from the previous
 * segment's end up and over. The second half is built from the exit point, which sits ahead and to
 * the side, and is then reversed so that all four curves run from entry to exit. Each half is
 * pulled in 5% horizontally, lowered by 30% of size and shifted sideways, so the halves meet at
 * the top and the exit is displaced laterally. getNormalPoint points the normals into the loop.
 */
using System;
using UnityEngine;

public class Loop4 : TrackSegment4
{
	[NonSerialized]
	[Serialized]
	public int direction;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		float scaledSize = getRealSize();
		float horizontalStretch = 1.05f;
		float verticalStretch = 1.3f;
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		scaledSize *= lengthMultiplicatorHorizontal;
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		Vector3 sideOffset = Vector3.Cross(Vector3.up, horizontalDirection).normalized * direction * track.TrackedRide.loopHorizontalSize;
		// The outer quarters use scaledSize plus one length unit and the top quarters use half of
		// scaledSize; with scaledSize 4 and a multiplicator of 1, that is 5 and 2, and the exit
		// lies 6 ahead.
		float size = scaledSize + 1f * lengthMultiplicatorHorizontal;
		CubicBezier quarterCircle = getQuarterCircle(size, previousSegment.getEndpoint(), horizontalDirection, Vector3.up);
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		quarterCircle.p3 -= horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle.p2 -= horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle.p3 -= Vector3.up * size * (verticalStretch - 1f);
		quarterCircle.p2 -= Vector3.up * size * (verticalStretch - 1f) / 2f;
		// The sideways shift builds up in quarters of sideOffset·multiplicator: 0 at entry, ¼
		// after the first curve, ½ at the top, then ¾ and 1 at the exit.
		quarterCircle.p3 += sideOffset * lengthMultiplicatorHorizontal / 2f / 2f;
		quarterCircle.p2 += sideOffset * lengthMultiplicatorHorizontal / 2f / 4f;
		CubicBezier quarterCircle2 = getQuarterCircle(scaledSize / 2f, quarterCircle.p3, Vector3.up, -horizontalDirection);
		quarterCircle2.p3 += horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle2.p2 += horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle2.p3 += sideOffset * lengthMultiplicatorHorizontal / 2f / 2f;
		quarterCircle2.p2 += sideOffset * lengthMultiplicatorHorizontal / 2f / 4f;
		// Aims p1 along the first curve's end tangent while keeping its length, so the join has no
		// kink; the other half does the same below.
		quarterCircle2.p1 = quarterCircle2.p0 + (quarterCircle.p3 - quarterCircle.p2).normalized * (quarterCircle2.p1 - quarterCircle2.p0).magnitude;
		CubicBezier quarterCircle3 = getQuarterCircle(size, quarterCircle.p0 + horizontalDirection * (scaledSize + 2f * lengthMultiplicatorHorizontal) + sideOffset * lengthMultiplicatorHorizontal, -horizontalDirection, Vector3.up);
		quarterCircle3.p0 = quarterCircle3.p0.RoundToValidTracksegmentEndpointPosition();
		quarterCircle3.p3 += horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle3.p2 += horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle3.p3 -= Vector3.up * size * (verticalStretch - 1f);
		quarterCircle3.p2 -= Vector3.up * size * (verticalStretch - 1f) / 2f;
		quarterCircle3.p3 -= sideOffset * lengthMultiplicatorHorizontal / 2f / 2f;
		quarterCircle3.p2 -= sideOffset * lengthMultiplicatorHorizontal / 2f / 4f;
		CubicBezier quarterCircle4 = getQuarterCircle(scaledSize / 2f, quarterCircle3.p3, Vector3.up, horizontalDirection);
		quarterCircle4.p3 -= horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle4.p2 -= horizontalDirection * size * (horizontalStretch - 1f);
		quarterCircle4.p3 -= sideOffset * lengthMultiplicatorHorizontal / 2f / 2f;
		quarterCircle4.p2 -= sideOffset * lengthMultiplicatorHorizontal / 2f / 4f;
		quarterCircle4.p1 = quarterCircle4.p0 + (quarterCircle3.p3 - quarterCircle3.p2).normalized * (quarterCircle4.p1 - quarterCircle4.p0).magnitude;
		// Swapping p0↔p3 and p1↔p2 reverses the second half so it runs from the top down to the
		// exit.
		Vector3 oldP3 = quarterCircle3.p3;
		Vector3 oldP2 = quarterCircle3.p2;
		quarterCircle3.p3 = quarterCircle3.p0;
		quarterCircle3.p2 = quarterCircle3.p1;
		quarterCircle3.p0 = oldP3;
		quarterCircle3.p1 = oldP2;
		oldP3 = quarterCircle4.p3;
		oldP2 = quarterCircle4.p2;
		quarterCircle4.p3 = quarterCircle4.p0;
		quarterCircle4.p2 = quarterCircle4.p1;
		quarterCircle4.p0 = oldP3;
		quarterCircle4.p1 = oldP2;
		// The curves are added in travel order: climb, over the top, then the reversed fourth and
		// third curves.
		addCurve(quarterCircle);
		addCurve(quarterCircle2);
		addCurve(quarterCircle4);
		addCurve(quarterCircle3);
	}

	private CubicBezier getQuarterCircle(float size, Vector3 start, Vector3 direction, Vector3 up)
	{
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		// Goes size along direction to a corner, then size along up, giving a quarter turn from
		// direction to up.
		Vector3 corner = cubicBezier.p0 + direction * size;
		cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = corner + up * size;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * 0.55191505f;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t)
	{
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 backwardTangent = -getTangentPoint(t - 0.01f);
		// Crossing the tangent with a slightly earlier reversed tangent gives the bend axis;
		// crossing again gives a normal in the loop's plane.
		Vector3 binormal = Vector3.Cross(tangentPoint, backwardTangent).normalized;
		Vector3 loopNormal = Vector3.Cross(tangentPoint, binormal).normalized;
		if (t < 0.1f || t > 0.9f)
		{
			// Within 0.1 of either end this blends from the base normal; for example, t=0.05 gives
			// a half blend.
			float edgeDistance = Mathf.Min(t, Mathf.Abs(t - 1f));
			return Vector3.Lerp(base.getNormalPoint(t), loopNormal, edgeDistance / 0.1f);
		}
		return loopNormal;
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		// Mathf.Sign returns 1 for zero, so direction is always -1 or 1 and picks the side the
		// loop shifts to.
		direction = (int)Mathf.Sign(settings.specialSegmentSettings.curveAngle);
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability availability = new TrackOptionAvailability();
		// A loop needs an almost level run-in, and the previous segment's end normal must lie
		// within 0.5 degrees of straight down.
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			availability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		if (Vector3.Angle(previousSegment.getNormal(1f), Vector3.down) > 0.5f)
		{
			availability.isAvailable = false;
		}
		return base.checkValidBuildOption(previousSegment).merge(availability);
	}

	protected override int getMinimumSize()
	{
		return 3;
	}

	public override int getMaximumSize()
	{
		return 7;
	}

	public override bool allowMultipleSupports()
	{
		return false;
	}
}
