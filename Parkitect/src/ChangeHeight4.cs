using System;
using UnityEngine;

public class ChangeHeight4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		Vector3 direction = previousSegment.getDirection();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		float num = previousSegment.getDeltaHeight();
		float lengthMultiplicator = previousSegment.getLengthMultiplicator();
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		float num2 = this.deltaHeight;
		if (Mathf.Abs(this.deltaHeight) > 4f)
		{
			num2 = 4f * Mathf.Sign(this.deltaHeight);
		}
		float num3 = num;
		if (Mathf.Abs(num) > 4f)
		{
			num3 = 4f * Mathf.Sign(num);
		}
		int a = Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(num2 - num3) / this.track.TrackedRide.maxDeltaHeightPerUnit));
		if (Mathf.Sign(num3) != Mathf.Sign(num2) && Mathf.Abs(num3) > 0.1f && Mathf.Abs(num2) > 0.1f)
		{
			a = Mathf.Max(2, a);
		}
		float num4 = (float)Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(num2 - num3) / 2f));
		float num5 = (float)(this.size + (a - 1)) + num4 - 1f;
		float num6 = num5 / num4;
		Debug.Log(string.Concat(new object[]
		{
			a,
			" / tilesCount ",
			num5,
			" / minTiles ",
			num4,
			" / sizeMult ",
			num6
		}));
		Debug.Log("prevHeight " + num + " / height " + this.deltaHeight);
		Vector3 vector = horizontalDirection * (lengthMultiplicatorHorizontal / 2f) + Vector3.up * num3 / 2f;
		Vector3 vector2 = -(horizontalDirection * (lengthMultiplicatorHorizontal / 2f) + Vector3.up * num2 / 2f);
		if (Mathf.Abs(this.deltaHeight) > 4f)
		{
			vector2 = -Vector3.up * (num2 / 2f);
			num5 -= 0.5f;
		}
		if (Mathf.Abs(num) > 4f)
		{
			vector = Vector3.up * (num3 / 2f);
			num5 -= 0.5f;
		}
		int num7 = Math.Sign(Mathf.Abs(num2) - Mathf.Abs(num3));
		if (num7 > 0)
		{
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * num5) + Vector3.up * ((num3 * (num4 - 0.5f) + num2 / 2f) * num6);
		}
		else if (num7 < 0)
		{
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * num5) + Vector3.up * ((num3 / 2f + num2 * (num4 - 0.5f)) * num6);
		}
		else
		{
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * num5) + Vector3.up * ((num3 / 2f + num2 / 2f) * num6);
		}
		Vector3 b = vector * num6;
		Vector3 b2 = vector2 * num6;
		if (num7 > 0)
		{
			b = vector.normalized * (0.1f * lengthMultiplicatorHorizontal * num5);
		}
		else if (num7 < 0 || (num7 == 0 && num4 <= 1f))
		{
			b2 = vector2.normalized * (0.1f * lengthMultiplicatorHorizontal * num5);
		}
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p1 = cubicBezier.p0 + b;
		cubicBezier.p2 = cubicBezier.p3 + b2;
		Debug.Log(cubicBezier.p3.ToString("R"));
		this.addCurve(cubicBezier);
	}

	public override void initiateFromSettings(TrackSegmentSettings settings, bool isPreview)
	{
		base.initiateFromSettings(settings, isPreview);
		this.deltaHeight = settings.deltaHeight;
	}

	private const float maxHeightSubdivisionsPerUnit = 0.125f;

	[NonSerialized]
	[Serialized]
	public float deltaHeight;
}
