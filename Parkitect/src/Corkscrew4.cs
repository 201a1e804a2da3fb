using System;
using UnityEngine;

public class Corkscrew4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		Vector3 vector = Vector3.Cross(Vector3.up, previousSegment.getDirection()).normalized;
		float num = 180f;
		if (this.angle > 0f)
		{
			vector *= -1f;
			num *= -1f;
		}
		float num2 = (float)(this.track.TrackedRide.minCorkscrewSize - 1) + (float)this.size;
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		cubicBezier.p3 = cubicBezier.p0 + previousSegment.getHorizontalDirection() * lengthMultiplicatorHorizontal * (0.5f + num2) - vector * lengthMultiplicatorHorizontal * (0.5f + num2);
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		if (Vector3.Dot(previousSegment.getNormal(1f), Vector3.down) < 0f)
		{
			cubicBezier.p3.y = cubicBezier.p3.y - num2;
			this.deltaRotation += -num;
		}
		else
		{
			cubicBezier.p3.y = cubicBezier.p3.y + num2;
			this.deltaRotation += num;
		}
		cubicBezier.p1 = cubicBezier.p0 + previousSegment.getDirection() * num2;
		cubicBezier.p2 = cubicBezier.p3 + vector * num2;
		this.addCurve(cubicBezier);
	}

	public override float getAdditionalStartRotationForUI()
	{
		return 180f;
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		this.angle = settings.specialSegmentSettings.curveAngle;
	}

	public override TrackOptionAvailability checkValidBuildOption(TrackSegment4 previousSegment)
	{
		TrackOptionAvailability trackOptionAvailability = new TrackOptionAvailability();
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
