using System;
using UnityEngine;

public class Loop4 : TrackSegment4
{
	[NonSerialized]
	[Serialized]
	public int direction;

	protected override void initiate(TrackSegment4 previousSegment)
	{
		float num = getRealSize();
		float num2 = 1.05f;
		float num3 = 1.3f;
		float num4 = previousSegment.getLengthMultiplicatorHorizontal();
		num *= num4;
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		Vector3 rhs = Vector3.Cross(Vector3.up, horizontalDirection).normalized * (float)direction * (float)track.TrackedRide.loopHorizontalSize;
		float size = num + 1f * num4;
		CubicBezier quarterCircle = getQuarterCircle(size, previousSegment.getEndpoint(), horizontalDirection, Vector3.up);
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		quarterCircle.p3 -= horizontalDirection * size * (num2 - 1f);
		quarterCircle.p2 -= horizontalDirection * size * (num2 - 1f);
		quarterCircle.p3 -= Vector3.up * size * (num3 - 1f);
		quarterCircle.p2 -= Vector3.up * size * (num3 - 1f) / 2f;
		quarterCircle.p3 += rhs * num4 / 2f / 2f;
		quarterCircle.p2 += rhs * num4 / 2f / 4f;
		CubicBezier quarterCircle2 = getQuarterCircle(num / 2f, quarterCircle.p3, Vector3.up, -horizontalDirection);
		quarterCircle2.p3 += horizontalDirection * size * (num2 - 1f);
		quarterCircle2.p2 += horizontalDirection * size * (num2 - 1f);
		quarterCircle2.p3 += rhs * num4 / 2f / 2f;
		quarterCircle2.p2 += rhs * num4 / 2f / 4f;
		quarterCircle2.p1 = quarterCircle2.p0 + (quarterCircle.p3 - quarterCircle.p2).normalized * (quarterCircle2.p1 - quarterCircle2.p0).magnitude;
		CubicBezier quarterCircle3 = getQuarterCircle(size, quarterCircle.p0 + horizontalDirection * (num + 2f * num4) + rhs * num4, -horizontalDirection, Vector3.up);
		quarterCircle3.p0 = quarterCircle3.p0.RoundToValidTracksegmentEndpointPosition();
		quarterCircle3.p3 += horizontalDirection * size * (num2 - 1f);
		quarterCircle3.p2 += horizontalDirection * size * (num2 - 1f);
		quarterCircle3.p3 -= Vector3.up * size * (num3 - 1f);
		quarterCircle3.p2 -= Vector3.up * size * (num3 - 1f) / 2f;
		quarterCircle3.p3 -= rhs * num4 / 2f / 2f;
		quarterCircle3.p2 -= rhs * num4 / 2f / 4f;
		CubicBezier quarterCircle4 = getQuarterCircle(num / 2f, quarterCircle3.p3, Vector3.up, horizontalDirection);
		quarterCircle4.p3 -= horizontalDirection * size * (num2 - 1f);
		quarterCircle4.p2 -= horizontalDirection * size * (num2 - 1f);
		quarterCircle4.p3 -= rhs * num4 / 2f / 2f;
		quarterCircle4.p2 -= rhs * num4 / 2f / 4f;
		quarterCircle4.p1 = quarterCircle4.p0 + (quarterCircle3.p3 - quarterCircle3.p2).normalized * (quarterCircle4.p1 - quarterCircle4.p0).magnitude;
		Vector3 p = quarterCircle3.p3;
		Vector3 p2 = quarterCircle3.p2;
		quarterCircle3.p3 = quarterCircle3.p0;
		quarterCircle3.p2 = quarterCircle3.p1;
		quarterCircle3.p0 = p;
		quarterCircle3.p1 = p2;
		p = quarterCircle4.p3;
		p2 = quarterCircle4.p2;
		quarterCircle4.p3 = quarterCircle4.p0;
		quarterCircle4.p2 = quarterCircle4.p1;
		quarterCircle4.p0 = p;
		quarterCircle4.p1 = p2;
		addCurve(quarterCircle);
		addCurve(quarterCircle2);
		addCurve(quarterCircle4);
		addCurve(quarterCircle3);
	}

	private CubicBezier getQuarterCircle(float size, Vector3 start, Vector3 direction, Vector3 up)
	{
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 vector = cubicBezier.p0 + direction * size;
		cubicBezier.p1 = cubicBezier.p0 + (vector - cubicBezier.p0) * 0.55191505f;
		cubicBezier.p3 = vector + up * size;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - vector) * 0.55191505f;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t)
	{
		Vector3 tangentPoint = getTangentPoint(t);
		Vector3 vector = -getTangentPoint(t - 0.01f);
		Vector3 vector2 = Vector3.Cross(tangentPoint, vector).normalized;
		Vector3 normalized = Vector3.Cross(tangentPoint, vector2).normalized;
		if (t < 0.1f || t > 0.9f)
		{
			float num = Mathf.Min(t, Mathf.Abs(t - 1f));
			return Vector3.Lerp(base.getNormalPoint(t), normalized, num / 0.1f);
		}
		return normalized;
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		direction = (int)Mathf.Sign(settings.specialSegmentSettings.curveAngle);
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability obj = new TrackOptionAvailability();
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			obj.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		if (Vector3.Angle(previousSegment.getNormal(1f), Vector3.down) > 0.5f)
		{
			obj.isAvailable = false;
		}
		return base.checkValidBuildOption(previousSegment).merge(obj);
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
