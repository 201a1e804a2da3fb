/*
 * Builds a half helix from two quarter-circle Beziers. Together they turn the track 180° toward
 * the side given by the sign of angle, changing height by deltaHeight in each quarter. The radius
 * comes from the ride's minimum half-helix size plus half the segment size. deltaHeight can be
 * edited through a HelixSettingsUI unless the ride makes every climb a lift.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HalfHelix : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		// Zero counts as unset. The ride's downward default is written back into deltaHeight, so
		// it also shows in the UI and in later builds.
		if (this.deltaHeight == 0f)
		{
			this.deltaHeight = -this.track.TrackedRide.halfHelixDeltaHeightChange;
		}
		// Example: minHalfHelixSize 2 and size 1 give a radius of 2.5 before scaling by
		// lengthMultiplicatorHorizontal.
		float radius = (1 + (this.track.TrackedRide.minHalfHelixSize - 1)) + this.size / 2f;
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		Vector3 turnDirection = Vector3.Cross(Vector3.up, horizontalDirection).normalized * Mathf.Sign(this.angle);
		float scaledRadius = radius * lengthMultiplicatorHorizontal;
		CubicBezier firstQuarterCircle = this.getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * scaledRadius, turnDirection * scaledRadius);
		firstQuarterCircle.p0 = firstQuarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		// The first quarter ends deltaHeight above or below its start. Raising p2 by half tilts
		// its arrival along that slope.
		firstQuarterCircle.p2.y += this.deltaHeight / 2f;
		firstQuarterCircle.p3.y += this.deltaHeight;
		// The second quarter starts at the first one's raised end and adds another deltaHeight, so
		// the whole segment changes height by twice deltaHeight. Its p1 offset equals the first
		// curve's p3 - p2, so the tangent carries across the joint. p2 at full height lets it
		// leave level.
		CubicBezier secondQuarterCircle = this.getQuarterCircle(firstQuarterCircle.p3, turnDirection * scaledRadius, -horizontalDirection * scaledRadius);
		secondQuarterCircle.p1.y += this.deltaHeight / 2f;
		secondQuarterCircle.p2.y += this.deltaHeight;
		secondQuarterCircle.p3.y += this.deltaHeight;
		secondQuarterCircle.p3 = secondQuarterCircle.p3.RoundToValidTracksegmentEndpointPosition();
		this.addCurve(firstQuarterCircle);
		this.addCurve(secondQuarterCircle);
	}

	private CubicBezier getQuarterCircle(Vector3 start, Vector3 horizontalDirection, Vector3 orthogonalDirection)
	{
		// The well-known ratio that makes a cubic Bezier approximate a quarter circle whose
		// handles point at the corner of its bounding square.
		float circleHandleFactor = 0.55191505f;
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 corner = cubicBezier.p0 + horizontalDirection;
		cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * circleHandleFactor;
		cubicBezier.p3 = corner + orthogonalDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * circleHandleFactor;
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
			// A previous splashdown disables the option without adding a reason.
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
		// Rides where every climb is a lift get no height UI and keep deltaHeight as it is.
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
