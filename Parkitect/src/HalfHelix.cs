using System;
using System.Collections.Generic;
using UnityEngine;

public class HalfHelix : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		if (this.deltaHeight == 0f)
		{
			this.deltaHeight = -this.track.TrackedRide.halfHelixDeltaHeightChange;
		}
		float num = (float)(1 + (this.track.TrackedRide.minHalfHelixSize - 1)) + (float)this.size / 2f;
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		Vector3 vector = Vector3.Cross(Vector3.up, horizontalDirection).normalized * Mathf.Sign(this.angle);
		float d = num * lengthMultiplicatorHorizontal;
		CubicBezier quarterCircle = this.getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * d, vector * d);
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		quarterCircle.p2.y += this.deltaHeight / 2f;
		quarterCircle.p3.y += this.deltaHeight;
		CubicBezier quarterCircle2 = this.getQuarterCircle(quarterCircle.p3, vector * d, -horizontalDirection * d);
		quarterCircle2.p1.y += this.deltaHeight / 2f;
		quarterCircle2.p2.y += this.deltaHeight;
		quarterCircle2.p3.y += this.deltaHeight;
		quarterCircle2.p3 = quarterCircle2.p3.RoundToValidTracksegmentEndpointPosition();
		this.addCurve(quarterCircle);
		this.addCurve(quarterCircle2);
	}

	private CubicBezier getQuarterCircle(Vector3 start, Vector3 horizontalDirection, Vector3 orthogonalDirection)
	{
		float d = 0.55191505f;
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 vector = cubicBezier.p0 + horizontalDirection;
		cubicBezier.p1 = cubicBezier.p0 + (vector - cubicBezier.p0) * d;
		cubicBezier.p3 = vector + orthogonalDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - vector) * d;
		return cubicBezier;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		if (previousSegment.isSplashdown)
		{
			trackOptionAvailability.isAvailable = false;
		}
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		this.angle = settings.specialSegmentSettings.curveAngle;
	}

	public override IEnumerable<SegmentSettingsUI> loadSettingsToUI()
	{
		foreach (SegmentSettingsUI segmentSettingsUI in base.loadSettingsToUI())
		{
			yield return segmentSettingsUI;
		}
		if (!this.track.TrackedRide.everyUpIsLift)
		{
			HelixSettingsUI settingsUIInstance = UnityEngine.Object.Instantiate<HelixSettingsUI>(this.segmentSettingsUIGO);
			settingsUIInstance.deltaHeight = this.deltaHeight;
			yield return settingsUIInstance;
		}
		yield break;
	}

	public override void applySettingsFromUI(SegmentSettingsUI settingsUI)
	{
		base.applySettingsFromUI(settingsUI);
		if (settingsUI is HelixSettingsUI)
		{
			HelixSettingsUI helixSettingsUI = (HelixSettingsUI)settingsUI;
			this.deltaHeight = helixSettingsUI.deltaHeight;
		}
	}

	public HelixSettingsUI segmentSettingsUIGO;

	[NonSerialized]
	[Serialized]
	public float angle;

	[NonSerialized]
	[Serialized]
	protected float deltaHeight;
}
