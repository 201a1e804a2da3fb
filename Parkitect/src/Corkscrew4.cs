/*
 * Builds a corkscrew as one Bezier. It leaves along the previous direction and arrives turned a
 * quarter turn sideways. Its end is displaced forward and sideways by equal amounts and one
 * corkscrewSize up or down. The sign of angle picks the side and the sign of the 180° added to
 * deltaRotation; the previous end normal picks climb or drop.
 */
using System;
using UnityEngine;

public class Corkscrew4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		Vector3 sideDirection = Vector3.Cross(Vector3.up, previousSegment.getDirection()).normalized;
		float rotationChange = 180f;
		if (this.angle > 0f)
		{
			sideDirection *= -1f;
			rotationChange *= -1f;
		}
		// Example: minCorkscrewSize 3 and size 1 give corkscrewSize 3, so p3 lands 3.5 horizontal
		// units forward and 3.5 to the side, 3 units up or down.
		float corkscrewSize = (float)(this.track.TrackedRide.minCorkscrewSize - 1) + (float)this.size;
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		cubicBezier.p3 = cubicBezier.p0 + previousSegment.getHorizontalDirection() * lengthMultiplicatorHorizontal * (0.5f + corkscrewSize) - sideDirection * lengthMultiplicatorHorizontal * (0.5f + corkscrewSize);
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		// An end normal pointing away from down makes the curve drop and reverses the rotation;
		// otherwise it climbs.
		if (Vector3.Dot(previousSegment.getNormal(1f), Vector3.down) < 0f)
		{
			cubicBezier.p3.y = cubicBezier.p3.y - corkscrewSize;
			this.deltaRotation += -rotationChange;
		}
		else
		{
			cubicBezier.p3.y = cubicBezier.p3.y + corkscrewSize;
			this.deltaRotation += rotationChange;
		}
		cubicBezier.p1 = cubicBezier.p0 + previousSegment.getDirection() * corkscrewSize;
		// p2 lies on the side of p3, so the curve arrives moving against sideDirection.
		cubicBezier.p2 = cubicBezier.p3 + sideDirection * corkscrewSize;
		this.addCurve(cubicBezier);
	}

	public override float getAdditionalStartRotationForUI()
	{
		return 180f;
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		// The turn direction comes from the special segment settings, not from
		// settings.curveAngle.
		this.angle = settings.specialSegmentSettings.curveAngle;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
		// Only previous slopes up to 0.75 in magnitude are accepted.
		if (Mathf.Abs(previousSegment.getDeltaHeight()) > 0.75f)
		{
			trackOptionAvailability.addNotAvailableReason(GlobalStrings.TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES);
		}
		return base.checkValidBuildOption(previousSegment).merge(trackOptionAvailability);
	}

	[NonSerialized]
	[Serialized]
	public float angle;
}
