/*
 * Builds a short entry piece for a loop as one Bézier that moves half a unit ahead, shifts 0.5
 * along world z and rises 3, with normals taken from the curve's own bending.
 */
using UnityEngine;

public class LoopIn4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		addCurve(cubicBezier);
		cubicBezier.p0 = previousSegment.getEndpoint();
		cubicBezier.p3 = cubicBezier.p0 + previousSegment.getHorizontalDirection() * 0.5f;
		cubicBezier.p3.z += 0.5f;
		cubicBezier.p3.y += 3f;
		cubicBezier.p1 = cubicBezier.p0 + previousSegment.getDirection() * 2f;
		cubicBezier.p2 = cubicBezier.p3 + previousSegment.getHorizontalDirection() * 1.5f;
	}

	public override Vector3 getNormalPoint(float t)
	{
		// Below t 0.01 the look-back sample would fall before the start, so the base normal is
		// used.
		if (t < 0.01f)
		{
			return base.getNormalPoint(t);
		}
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 reversedPreviousTangent = -getTangentPoint(t - 0.01f);
		// The bend axis from the tangent and an earlier reversed tangent; crossing it with the
		// tangent gives a normal in the bending plane.
		Vector3 sideAxis = Vector3.Cross(tangentPoint, reversedPreviousTangent);
		return Vector3.Cross(tangentPoint, sideAxis);
	}

	public override bool allowMultipleSupports()
	{
		return false;
	}
}
