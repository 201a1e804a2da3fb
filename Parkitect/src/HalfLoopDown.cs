/*
 * Builds the falling half of a loop. Two quarter circles take the track forward and down, then
 * down and back, turning it 180° in pitch, with an optional sideways drift of offset units. Drops
 * snap to multiples of 0.25, and the drift is split between the quarters by each one's share of
 * the total drop. getNormalPoint keeps the normal from rolling. The build check needs level track
 * whose end normal is near Vector3.up, or near Vector3.down when the ride allows pretzel loops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HalfLoopDown : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		float loopSize = (1 + this.size);
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		Vector3 sideOffset = Vector3.Cross(Vector3.up, horizontalDirection).normalized * this.offset;
		// Example: size 2 at multiplier 1 gives loopSize 3. The first quarter runs 2 forward and 2
		// down, the second 3 down and 3 back, so the segment drops 5 and ends 1 unit behind its
		// start.
		float firstQuarterLength = Mathf.CeilToInt(loopSize / 2f) * lengthMultiplicatorHorizontal;
		// RoundToInt of four times the length, divided by 4, snaps the drop to the nearest 0.25.
		float firstQuarterDrop = Mathf.RoundToInt(firstQuarterLength * 4f) / 4f;
		float secondQuarterLength = loopSize * lengthMultiplicatorHorizontal;
		float secondQuarterDrop = Mathf.RoundToInt(secondQuarterLength * 4f) / 4f;
		float totalDrop = firstQuarterDrop + secondQuarterDrop;
		CubicBezier quarterCircle = this.getQuarterCircle(previousSegment.getEndpoint(), horizontalDirection * firstQuarterLength, Vector3.down * firstQuarterDrop);
		// Only the start is snapped here; the joint between the quarters stays unsnapped and the
		// final end is snapped later.
		quarterCircle.p0 = quarterCircle.p0.RoundToValidTracksegmentEndpointPosition();
		// The first quarter's end moves by its share of offset × lengthMultiplicatorHorizontal
		// (2/5 in the example) and p2 by half that. The second quarter adds the remaining 3/5, so
		// the two shares sum to the full drift.
		quarterCircle.p3 += sideOffset * lengthMultiplicatorHorizontal * (firstQuarterDrop / totalDrop);
		quarterCircle.p2 += sideOffset * lengthMultiplicatorHorizontal * (firstQuarterDrop / totalDrop) / 2f;
		// The second quarter begins at the first one's already shifted end.
		CubicBezier quarterCircle2 = this.getQuarterCircle(quarterCircle.p3, Vector3.down * secondQuarterDrop, -horizontalDirection * secondQuarterLength);
		quarterCircle2.p1 += sideOffset * lengthMultiplicatorHorizontal * (secondQuarterDrop / totalDrop) / 2f;
		quarterCircle2.p3 += sideOffset * lengthMultiplicatorHorizontal * (secondQuarterDrop / totalDrop);
		quarterCircle2.p2 += sideOffset * lengthMultiplicatorHorizontal * (secondQuarterDrop / totalDrop);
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
		// The standard handle ratio for approximating a quarter circle with a cubic Bezier.
		float d = 0.55191505f;
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = start;
		Vector3 corner = cubicBezier.p0 + firstDirection;
		cubicBezier.p1 = cubicBezier.p0 + (corner - cubicBezier.p0) * d;
		cubicBezier.p3 = corner + secondDirection;
		cubicBezier.p2 = cubicBezier.p3 - (cubicBezier.p3 - corner) * d;
		return cubicBezier;
	}

	public override Vector3 getNormalPoint(float t)
	{
		// The start normal only decides between straight down and straight up, whatever t is.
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
		Vector3 sideDirection = Vector3.Cross(this.getHorizontalDirection(), normalPoint).normalized;
		// The result is perpendicular to both the tangent and a side vector fixed by the segment's
		// horizontal direction. The normal therefore follows the pitch through the loop but never
		// rolls.
		return Vector3.Cross(tangentPoint, sideDirection).normalized;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		float angleToDown = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		// An end normal within 1° of Vector3.up always passes, and one within 1° of Vector3.down
		// passes only with canPretzelLoop. Any other normal gets the banked reason.
		if (!previousSegment.track.TrackedRide.canPretzelLoop || Mathf.Abs(Mathf.DeltaAngle(angleToDown, 0f)) > 1f)
		{
			if (Mathf.Abs(Mathf.DeltaAngle(angleToDown, 180f)) > 1f)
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
		// The offset UI is added after every base UI and starts from the current offset.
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
			// initiate reads offset, so the new drift appears once the curves are built again.
			this.offset = halfLoopSettingsUI.offset;
		}
	}

	public HalfLoopSettingsUI segmentSettingsUIGO;

	[NonSerialized]
	[Serialized]
	protected int offset;
}
