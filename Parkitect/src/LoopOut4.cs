/*
 * Builds the matching exit piece as one Bézier that drops 3 units, moving half a unit back and 0.5
 * along world z, with normals taken from its bending as in the entry piece.
 */
using UnityEngine;

public class LoopOut4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = previousSegment.getEndpoint();
		cubicBezier.p3 = cubicBezier.p0 - previousSegment.getHorizontalDirection() * 0.5f;
		cubicBezier.p3.z += 0.5f;
		cubicBezier.p3.y -= 3f;
		cubicBezier.p1 = cubicBezier.p0 + previousSegment.getDirection() * 1.5f;
		// p2 copies the previous segment's first control arm, reversed and levelled to that arm's
		// height, so the descent mirrors the way that segment was entered.
		cubicBezier.p2 = cubicBezier.p3 + (previousSegment.getStartpoint() - previousSegment.curves[0].p1);
		cubicBezier.p2.y = previousSegment.curves[0].p1.y;
		addCurve(cubicBezier);
	}

	public override Vector3 getNormalPoint(float t)
	{
		// Below t 0.01 the look-back tangent sample would precede the curve start, so the base
		// normal is used.
		if (t < 0.01f)
		{
			return base.getNormalPoint(t);
		}
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 backwardTangent = -getTangentPoint(t - 0.01f);
		Vector3 binormal = Vector3.Cross(tangentPoint, backwardTangent);
		return Vector3.Cross(tangentPoint, binormal);
	}

	public override bool allowMultipleSupports()
	{
		return false;
	}
}
