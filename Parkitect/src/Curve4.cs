using System;
using UnityEngine;

public class Curve4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		float num = this.angle / 2f;
		Vector3 vector = previousSegment.getDirection();
		Vector3 axisDirection = previousSegment.getAxisDirection();
		float num2 = Mathf.Sign(this.angle);
		float num3 = (float)this.size;
		float num4 = 1f * num3;
		float num5 = 2.5f * num3;
		num5 = 2f * num3 + 0.5f;
		float num6 = Mathf.Sqrt(num5 * num5 + num4 * num4 - 2f * num4 * num5 * Mathf.Cos(1.5707964f));
		float num7 = Mathf.Asin(num4 * Mathf.Sin(1.5707964f) / num6) * 57.29578f;
		if (Vector3.Dot(vector, axisDirection) < 0.8f)
		{
			num7 = 45f - num7;
		}
		num7 *= num2;
		float d = num4 + num5;
		float d2 = 4f * Mathf.Tan(Mathf.Abs(this.angle) * 0.017453292f / 4f) / 3f;
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p1 = cubicBezier.p0 + vector * d * d2;
		cubicBezier.p3 = cubicBezier.p0 + Quaternion.AngleAxis(num7, Vector3.up) * vector * num6;
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p2 = cubicBezier.p3 - Quaternion.AngleAxis(this.angle, Vector3.up) * vector * d * d2;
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
