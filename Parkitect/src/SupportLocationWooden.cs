/*
 * Places wooden supports: it turns off track-geometry sampling, so rebuild always takes the first
 * configured support. It fills the new SupportWooden with crossedSides and with world x and z and
 * the minimum rail y from crossedTile.
 */
using System;
using UnityEngine;

public class SupportLocationWooden : SupportLocation
{

	[NonSerialized]
	public int crossedSides;
	public CrossedTileInfo crossedTile;

	protected override void Awake()
	{
		base.Awake();
		collectTrackSegmentInfo = false;
	}

	protected override Support instantiateSupport(Support supportGO, MeshGenerator meshGenerator, TrackSegment4 trackSegment, float t, Vector3 point, Vector3 normal, Vector3 tangent, Vector3 left, Vector3 centerTubeMiddle)
	{
		SupportWooden support = UnityEngine.Object.Instantiate(supportGO) as SupportWooden;
		support.crossedSides = crossedSides;
		support.x = crossedTile.getWorldX();
		support.y = crossedTile.getMinYOnRails();
		support.z = crossedTile.getWorldZ();
		return support;
	}
}
