/*
 * Builds a drop segment that tips past vertical as one cubic Bezier continuing from the previous
 * segment's snapped endpoint. Its build check admits it only after level, unbanked track, and its
 * size is never below 5.
 */
using UnityEngine;

public class BeyondVerticalDrop : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		float horizontalLength = 1.5f * lengthMultiplicatorHorizontal;
		CubicBezier cubicBezier = new CubicBezier();
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * horizontalLength + Vector3.down * this.getRealSize();
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		// p1 lies 3 units ahead, twice as far as p3, so the curve swings out past the endpoint and
		// curls back under it. p2 sits straight above p3, so the curve arrives heading straight
		// down.
		cubicBezier.p1 = cubicBezier.p0 + horizontalDirection * 3f * lengthMultiplicatorHorizontal;
		cubicBezier.p2 = cubicBezier.p3 + Vector3.up * 1.5f;
		this.addCurve(cubicBezier);
	}

	public override bool canBeBanked()
	{
		return false;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.05f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_SLOPES);
		}
		// The previous end normal must be within 1° of Vector3.down; otherwise the banked reason
		// is added.
		float normalAngleToDown = Vector3.Angle(previousSegment.getNormal(1f), Vector3.down);
		if (Mathf.Abs(Mathf.DeltaAngle(normalAngleToDown, 0f)) > 1f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_BANKED);
		}
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}

	protected override int getMinimumSize()
	{
		return 5;
	}
}
