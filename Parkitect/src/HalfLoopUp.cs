using System;
using System.Collections.Generic;
using UnityEngine;

public class HalfLoopUp : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		float num = (float)(1 + this.size);
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		Vector3 vector = Vector3.Cross(Vector3.up, horizontalDirection).normalized * (float)this.offset;
		float num2 = num * lengthMultiplicatorHorizontal;
		float num3 = (float)Mathf.RoundToInt(num2 * 4f) / 4f;
		float num4 = (float)Mathf.CeilToInt(num / 2f) * lengthMultiplicatorHorizontal;
		float num5 = (float)Mathf.RoundToInt(num4 * 4f) / 4f;
		float num6 = num3 + num5;
		CubicBezier quarterCircle = this.getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * num2, Vector3.up * num3);
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		quarterCircle.p3 += vector * lengthMultiplicatorHorizontal * (num3 / num6);
		quarterCircle.p2 += vector * lengthMultiplicatorHorizontal * (num3 / num6) / 2f;
		CubicBezier quarterCircle2 = this.getQuarterCircle(quarterCircle.p3, Vector3.up * num5, -horizontalDirection * num4);
		quarterCircle2.p1 += vector * lengthMultiplicatorHorizontal * (num5 / num6) / 2f;
		quarterCircle2.p3 += vector * lengthMultiplicatorHorizontal * (num5 / num6);
		quarterCircle2.p2 += vector * lengthMultiplicatorHorizontal * (num5 / num6);
		quarterCircle2.p3 = quarterCircle2.p3.RoundToValidTracksegmentEndpointPosition();
		this.addCurve(quarterCircle);
		this.addCurve(quarterCircle2);
	}

	public override float getAdditionalStartRotationForUI()
	{
		return 180f;
	}

	public override float getAdditionalTotalRotation()
	{
		return 180f;
	}

	public override bool canControlBanking()
	{
		return false;
	}

	public override bool allowMultipleSupports()
	{
		return false;
	}

	private CubicBezier getQuarterCircle(Vector3 start, Vector3 firstDirection, Vector3 secondDirection)
	{
		float d = 0.55191505f;
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 vector = cubicBezier.p0 + firstDirection;
		cubicBezier.p1 = cubicBezier.p0 + (vector - cubicBezier.p0) * d;
		cubicBezier.p3 = vector + secondDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - vector) * d;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t)
	{
		Vector3 normalPoint = base.getNormalPoint(0f);
		if (Vector3.Dot(normalPoint, Vector3.down) > 0f)
		{
			normalPoint = Vector3.down;
		}
		else
		{
			normalPoint = Vector3.up;
		}
		Vector3 tangentPoint = this.getTangentPoint(t);
		Vector3 vector = Vector3.Cross(this.getHorizontalDirection(), normalPoint).normalized;
		return Vector3.Cross(tangentPoint, vector).normalized;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		float num = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		if (Mathf.Abs(Mathf.DeltaAngle(num, 0f)) > 1f)
		{
			if (!previousSegment.track.TrackedRide.canPretzelLoop || Mathf.Abs(Mathf.DeltaAngle(num, 180f)) > 1f)
			{
				trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
			}
		}
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}

	public override IEnumerable<SegmentSettingsUI> loadSettingsToUI()
	{
		foreach (SegmentSettingsUI segmentSettingsUI in base.loadSettingsToUI())
		{
			yield return segmentSettingsUI;
		}
		HalfLoopSettingsUI settingsUIInstance = UnityEngine.Object.Instantiate<HalfLoopSettingsUI>(this.segmentSettingsUIGO);
		settingsUIInstance.offset = this.offset;
		yield return settingsUIInstance;
		yield break;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI)
	{
		base.applySettingsFromUI(settingsUI);
		if (settingsUI is HalfLoopSettingsUI)
		{
			HalfLoopSettingsUI halfLoopSettingsUI = (HalfLoopSettingsUI)settingsUI;
			this.offset = halfLoopSettingsUI.offset;
		}
	}

	public HalfLoopSettingsUI segmentSettingsUIGO;

	[NonSerialized]
	[Serialized]
	protected int offset;
}
