/*
 * Builds a level turn of angle degrees as one Bezier. The endpoint lies along a chord built from
 * two perpendicular legs set by size. That chord is rotated differently for travel along a world
 * axis than for diagonal travel. Handle lengths follow the circular-arc rule for the turn angle,
 * and size is capped at 2.
 */
using System;
using UnityEngine;

public class Curve4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		float halfAngle = this.angle / 2f;
		Vector3 direction = previousSegment.getDirection();
		Vector3 axisDirection = previousSegment.getAxisDirection();
		float angleSign = Mathf.Sign(this.angle);
		float segmentSize = this.size;
		float sideLeg = 1f * segmentSize;
		float forwardLeg = 2.5f * segmentSize;
		forwardLeg = 2f * segmentSize + 0.5f;
		// Law of cosines at 90°, so the cosine term vanishes. For size 1, legs 1 and 2.5 give a
		// chord of about 2.69 and a chord angle of about 21.8°.
		float chordLength = Mathf.Sqrt(forwardLeg * forwardLeg + sideLeg * sideLeg - 2f * sideLeg * forwardLeg * Mathf.Cos(1.5707964f));
		float chordAngle = Mathf.Asin(sideLeg * Mathf.Sin(1.5707964f) / chordLength) * 57.29578f;
		// Travel not close to the axis direction (dot below 0.8) measures the angle from 45°
		// instead, about 23.2° for size 1.
		if (Vector3.Dot(direction, axisDirection) < 0.8f)
		{
			chordAngle = 45f - chordAngle;
		}
		chordAngle *= angleSign;
		float radius = sideLeg + forwardLeg;
		// The 4/3·tan(θ/4) handle ratio for a circular arc; a 90° turn gives about 0.552.
		float handleFactor = 4f * Mathf.Tan(Mathf.Abs(this.angle) * 0.017453292f / 4f) / 3f;
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p1 = cubicBezier.p0 + direction * radius * handleFactor;
		cubicBezier.p3 = cubicBezier.p0 + Quaternion.AngleAxis(chordAngle, Vector3.up) * direction * chordLength;
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		// The end handle points back along the direction turned by the full angle, so the curve
		// leaves p3 turned by angle.
		cubicBezier.p2 = cubicBezier.p3 - Quaternion.AngleAxis(this.angle, Vector3.up) * direction * radius * handleFactor;
		this.addCurve(cubicBezier);
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		this.angle = settings.curveAngle;
	}

	public override int getMaximumSize()
	{
		return 2;
	}

	[NonSerialized]
	[Serialized]
	public float angle;
}
