/*
 * Builds one Bezier that carries the track from the previous segment's slope to the slope
 * deltaHeight. Both slopes are clamped to ±4, and a slope past that also turns that end's handle
 * vertical. The horizontal span grows with size, the number of height steps and the slope
 * difference. The endpoint height depends on whether the track gets steeper, shallower or stays
 * equally steep. initiate reads deltaHeight, which initiateFromSettings copies from the settings,
 * so it must be set first.
 */
using System;
using UnityEngine;

public class ChangeHeight4 : TrackSegment4
{
	protected override void initiate(TrackSegment4 previousSegment)
	{
		CubicBezier cubicBezier = new CubicBezier();
		Vector3 direction = previousSegment.getDirection();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection();
		float previousDeltaHeight = previousSegment.getDeltaHeight();
		float lengthMultiplicator = previousSegment.getLengthMultiplicator();
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		float clampedDeltaHeight = this.deltaHeight;
		if (Mathf.Abs(this.deltaHeight) > 4f)
		{
			clampedDeltaHeight = 4f * Mathf.Sign(this.deltaHeight);
		}
		float clampedPreviousDeltaHeight = previousDeltaHeight;
		if (Mathf.Abs(previousDeltaHeight) > 4f)
		{
			clampedPreviousDeltaHeight = 4f * Mathf.Sign(previousDeltaHeight);
		}
		// There is at least one step. Slopes of opposite sign, both beyond 0.1 in magnitude, force
		// at least two.
		int heightSteps = Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(clampedDeltaHeight - clampedPreviousDeltaHeight) / this.track.TrackedRide.maxDeltaHeightPerUnit));
		if (Mathf.Sign(clampedPreviousDeltaHeight) != Mathf.Sign(clampedDeltaHeight) && Mathf.Abs(clampedPreviousDeltaHeight) > 0.1f && Mathf.Abs(clampedDeltaHeight) > 0.1f)
		{
			heightSteps = Mathf.Max(2, heightSteps);
		}
		float minTiles = Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(clampedDeltaHeight - clampedPreviousDeltaHeight) / 2f));
		// Example: from level to level, heightSteps and minTiles are both 1, so tilesCount equals
		// size and sizeMultiplier equals size.
		float tilesCount = (this.size + (heightSteps - 1)) + minTiles - 1f;
		float sizeMultiplier = tilesCount / minTiles;
		Debug.Log(string.Concat(new object[]
		{
			heightSteps,
			" / tilesCount ",
			tilesCount,
			" / minTiles ",
			minTiles,
			" / sizeMult ",
			sizeMultiplier
		}));
		Debug.Log("prevHeight " + previousDeltaHeight + " / height " + this.deltaHeight);
		Vector3 startHandle = horizontalDirection * (lengthMultiplicatorHorizontal / 2f) + Vector3.up * clampedPreviousDeltaHeight / 2f;
		Vector3 endHandle = -(horizontalDirection * (lengthMultiplicatorHorizontal / 2f) + Vector3.up * clampedDeltaHeight / 2f);
		// A slope beyond 4 in magnitude gets a purely vertical handle and trims half a tile from
		// the horizontal span; the same holds for the start below.
		if (Mathf.Abs(this.deltaHeight) > 4f)
		{
			endHandle = -Vector3.up * (clampedDeltaHeight / 2f);
			tilesCount -= 0.5f;
		}
		if (Mathf.Abs(previousDeltaHeight) > 4f)
		{
			startHandle = Vector3.up * (clampedPreviousDeltaHeight / 2f);
			tilesCount -= 0.5f;
		}
		// The value is +1 when the track gets steeper, -1 when shallower and 0 when equally steep.
		// It selects the endpoint height formula and which handle gets shortened.
		int steepnessChangeSign = Math.Sign(Mathf.Abs(clampedDeltaHeight) - Mathf.Abs(clampedPreviousDeltaHeight));
		if (steepnessChangeSign > 0)
		{
			// Getting steeper: the old slope covers minTiles - 0.5 tiles and the new slope half a
			// tile, scaled by sizeMultiplier. Example: from level to a slope of 1 with heightSteps
			// 1 and size 1, tilesCount and sizeMultiplier are 1, so the end rises 0.5.
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * tilesCount) + Vector3.up * ((clampedPreviousDeltaHeight * (minTiles - 0.5f) + clampedDeltaHeight / 2f) * sizeMultiplier);
		}
		else if (steepnessChangeSign < 0)
		{
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * tilesCount) + Vector3.up * ((clampedPreviousDeltaHeight / 2f + clampedDeltaHeight * (minTiles - 0.5f)) * sizeMultiplier);
		}
		else
		{
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * tilesCount) + Vector3.up * ((clampedPreviousDeltaHeight / 2f + clampedDeltaHeight / 2f) * sizeMultiplier);
		}
		Vector3 startHandleOffset = startHandle * sizeMultiplier;
		Vector3 endHandleOffset = endHandle * sizeMultiplier;
		// The handle on the flatter end is replaced by one 0.1 × lengthMultiplicatorHorizontal ×
		// tilesCount long in the same direction. For equal slopes over a single tile, the end
		// handle is the one replaced.
		if (steepnessChangeSign > 0)
		{
			startHandleOffset = startHandle.normalized * (0.1f * lengthMultiplicatorHorizontal * tilesCount);
		}
		else if (steepnessChangeSign < 0 || (steepnessChangeSign == 0 && minTiles <= 1f))
		{
			endHandleOffset = endHandle.normalized * (0.1f * lengthMultiplicatorHorizontal * tilesCount);
		}
		// p3 is snapped before p2 is placed, so the end handle hangs from the final endpoint.
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p1 = cubicBezier.p0 + startHandleOffset;
		cubicBezier.p2 = cubicBezier.p3 + endHandleOffset;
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
