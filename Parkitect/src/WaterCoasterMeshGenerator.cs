/*
 * Builds the mesh for one water coaster segment. The segment is ordinary rail track, a level
 * splashdown trough, or a splashdown that changes height and so gets both. prepare reads
 * isSplashdown and the segment type into two flags and creates only the extruders those flags
 * need. sampleAt then gives the rail extruders one frame per t and passes the same t to the nested
 * WaterTrackExtruder, which builds the trough at the segment's lowest end height. getMesh merges
 * rail and trough geometry into the main mesh, while afterExtrusion turns the water-surface and
 * terrain-cut planes into child objects with their own materials.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WaterCoasterMeshGenerator : MeshGenerator
{
	/// <summary>
	/// Holds the trough parts: six thin side beams, the trough cross-section, the water plane and a
	/// terrain-cut plane. Its frame always uses a downward normal and a horizontal tangent, so the
	/// trough stays level whatever the rails' slope or bank.
	/// </summary>
	private class WaterTrackExtruder
	{
		public BoxExtruder leftSideTopBeamExtruder;

		public BoxExtruder leftSideMiddleBeamExtruder;

		public BoxExtruder leftSideBottomBeamExtruder;

		public BoxExtruder rightSideTopBeamExtruder;

		public BoxExtruder rightSideMiddleBeamExtruder;

		public BoxExtruder rightSideBottomBeamExtruder;

		public ShapeExtruder tubeExtruder;

		public PlaneExtruder waterExtruder;

		public PlaneExtruder cutTerrainExtruder;

		private const float sideBeamHeight = 0.010102f;

		private const float sideBeamWidth = 0.010103f;

		private const float sideTopBeamOffsetY = 0.303813f;

		private const float sideMiddleBeamOffsetY = 0.283731f;

		private const float sideBottomBeamOffsetY = 0.26331902f;

		private const float sideBeamOffsetSide = 0.383209f;

		private const float centerPointOffsetY = 0f;

		private const float waterWidth = 0.752f;

		/// <summary>
		/// This is the height of the water plane above the trough pivot; shouldCreateTunnel repeats
		/// 0.23 as the water surface offset.
		/// </summary>
		public const float waterHeight = 0.23f;

		/// <summary>
		/// This back-reference supplies getTrackPivot and the tubeCapGO prefab.
		/// </summary>
		private WaterCoasterMeshGenerator meshGenerator;

		public WaterTrackExtruder(WaterCoasterMeshGenerator meshGenerator)
		{
			this.meshGenerator = meshGenerator;
		}

		/// <summary>
		/// Recreates every trough extruder for each segment. The water and terrain-cut U ranges
		/// start at the full segment length, and sampleAt narrows them on a height-changing
		/// segment.
		/// </summary>
		public void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
		{
			this.leftSideTopBeamExtruder = new BoxExtruder(0.010103f, 0.010102f);
			this.leftSideTopBeamExtruder.setUV(14, 14);
			this.leftSideMiddleBeamExtruder = new BoxExtruder(0.010103f, 0.010102f);
			this.leftSideMiddleBeamExtruder.setUV(14, 14);
			this.leftSideBottomBeamExtruder = new BoxExtruder(0.010103f, 0.010102f);
			this.leftSideBottomBeamExtruder.setUV(14, 14);
			this.rightSideTopBeamExtruder = new BoxExtruder(0.010103f, 0.010102f);
			this.rightSideTopBeamExtruder.setUV(14, 14);
			this.rightSideMiddleBeamExtruder = new BoxExtruder(0.010103f, 0.010102f);
			this.rightSideMiddleBeamExtruder.setUV(14, 14);
			this.rightSideBottomBeamExtruder = new BoxExtruder(0.010103f, 0.010102f);
			this.rightSideBottomBeamExtruder.setUV(14, 14);
			this.tubeExtruder = new ShapeExtruder();
			// The trough outline is a closed loop of twelve points, mirrored about x = 0, giving
			// an outer wall and an inner floor joined at the rims.
			this.tubeExtruder.setShape(new Vector3[]
			{
				new Vector3(0.375824f, 0.246553f, 0f),
				new Vector3(0.406714f, 0.246553f, 0f),
				new Vector3(0.403316f, -0.024233f, 0f),
				new Vector3(0.37721f, -0.05f, 0f),
				new Vector3(-0.37721f, -0.05f, 0f),
				new Vector3(-0.403316f, -0.024233f, 0f),
				new Vector3(-0.406714f, 0.246553f, 0f),
				new Vector3(-0.375824f, 0.246553f, 0f),
				new Vector3(-0.375824f, 0.051909f, 0f),
				new Vector3(-0.349887f, 0.025972f, 0f),
				new Vector3(0.349887f, 0.025972f, 0f),
				new Vector3(0.375824f, 0.051909f, 0f)
			}, true);
			this.tubeExtruder.setUV(15, 14);
			this.waterExtruder = new PlaneExtruder(0.752f, true);
			this.waterExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);
			this.cutTerrainExtruder = new PlaneExtruder(0.752f, true);
			this.cutTerrainExtruder.setUVRange(0f, 1f, trackSegment.getLength(0), 1f);
		}

		public void sampleAt(TrackSegment4 trackSegment, float t)
		{
			// The whole trough is built at the lower of the two end heights. For example, start y
			// 2 and end y 0 put every trough sample at y 0.
			float startY = trackSegment.getStartpoint().y;
			float endY = trackSegment.getEndpoint().y;
			float lowestY = Mathf.Min(startY, endY);
			if (trackSegment is ChangeHeight4)
			{
				// A height-changing splashdown is sampled only at its ends: every t strictly
				// between 0 and 1 returns before extruding, so the trough becomes a straight run
				// between two samples.
				if (t > 0f && t < 1f)
				{
					return;
				}
				bool startsHigher = startY > endY;
				// Only the high end (t = 0 when the start is higher, t = 1 otherwise) is moved to
				// a cap point; the low end skips this block and extrudes at its own t.
				if ((startsHigher && t == 0f) || (!startsHigher && t == 1f))
				{
					float previousT = 0f;
					float capT = t;
					Vector3 startpoint = trackSegment.getStartpoint();
					// Walks the curve in 0.25 steps of distance. Each point is tested for lying
					// more than 0.43 (0.23 water height plus 0.2) above lowestY, and the walk
					// stops at the first point whose side differs from the high end's. Example:
					// start y 2, end y 0, threshold 0.43; the first point at or below 0.43 ends
					// the walk.
					for (float distance = 0f; distance < trackSegment.getLength(0); distance += 0.25f)
					{
						float tForDistance = trackSegment.getTForDistance(distance, 0);
						Vector3 point = trackSegment.getPoint(tForDistance, 0);
						bool isAboveWater = point.y > lowestY + 0.23f + 0.2f;
						if (isAboveWater != startsHigher)
						{
							capT = previousT;
							Vector3 waterStart = startpoint;
							Vector3 waterEnd = trackSegment.getEndpoint();
							// Going down, the cap is the last sample still above the threshold and
							// the water runs from it to the segment end. Going up, the cap is the
							// first sample above the threshold and the water runs from the segment
							// start to it.
							if (!startsHigher)
							{
								capT = tForDistance;
								waterStart = trackSegment.getStartpoint();
								waterEnd = point;
							}
							// Replacing t makes the extrusion below happen at the cap rather than
							// at the segment end.
							t = capT;
							// The water length is measured in the horizontal plane only and
							// becomes the U extent of both planes.
							waterStart.y = 0f;
							waterEnd.y = 0f;
							float waterLength = Vector3.Distance(waterStart, waterEnd);
							this.waterExtruder.setUVRange(0f, 1f, waterLength, 1f);
							this.cutTerrainExtruder.setUVRange(0f, 1f, waterLength, 1f);
							break;
						}
						previousT = tForDistance;
						startpoint = point;
					}
					// If the walk finds no crossing, capT stays at the end's own t and both U
					// ranges keep the full segment length from prepare.
					Vector3 down = Vector3.down;
					Vector3 capPoint = trackSegment.getPoint(capT, 0);
					// The cap prefab is placed 0.05 below lowestY, faces along the horizontal
					// tangent with world up as its up vector, and is parented to the segment so it
					// moves with it.
					capPoint.y = lowestY - 0.05f;
					Vector3 position = this.meshGenerator.getTrackPivot(capPoint, down);
					Vector3 tangentPoint = trackSegment.getTangentPoint(capT);
					tangentPoint.y = 0f;
					tangentPoint.Normalize();
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.meshGenerator.tubeCapGO, position, Quaternion.LookRotation(tangentPoint, -down));
					gameObject.transform.parent = trackSegment.transform;
				}
			}
			Vector3 extrudeNormal = Vector3.down;
			Vector3 samplePoint = trackSegment.getPoint(t, 0);
			// Flattening every sample to lowestY with a downward normal means "- extrudeNormal *
			// h" lifts a part h above the pivot.
			samplePoint.y = lowestY;
			Vector3 trackPivot = this.meshGenerator.getTrackPivot(samplePoint, extrudeNormal);
			Vector3 sampleTangent = trackSegment.getTangentPoint(t);
			// Dropping the tangent's vertical part keeps the trough level even on a sloped
			// segment.
			sampleTangent.y = 0f;
			sampleTangent.Normalize();
			// Here Cross(down, (0,0,1)) is (-1,0,0), so for that heading the "left" beams land at
			// x -0.383209 and the "right" beams at +0.383209.
			Vector3 sideDirection = Vector3.Cross(extrudeNormal, sampleTangent).normalized;
			Vector3 centerPoint = trackPivot + extrudeNormal * 0f;
			// There are three beams per side, at 0.3038, 0.2837 and 0.2633 above the pivot, each
			// 0.383209 out from the center.
			this.leftSideTopBeamExtruder.extrude(centerPoint - extrudeNormal * 0.303813f + sideDirection * 0.383209f, sampleTangent, extrudeNormal);
			this.leftSideMiddleBeamExtruder.extrude(centerPoint - extrudeNormal * 0.283731f + sideDirection * 0.383209f, sampleTangent, extrudeNormal);
			this.leftSideBottomBeamExtruder.extrude(centerPoint - extrudeNormal * 0.26331902f + sideDirection * 0.383209f, sampleTangent, extrudeNormal);
			this.rightSideTopBeamExtruder.extrude(centerPoint - extrudeNormal * 0.303813f - sideDirection * 0.383209f, sampleTangent, extrudeNormal);
			this.rightSideMiddleBeamExtruder.extrude(centerPoint - extrudeNormal * 0.283731f - sideDirection * 0.383209f, sampleTangent, extrudeNormal);
			this.rightSideBottomBeamExtruder.extrude(centerPoint - extrudeNormal * 0.26331902f - sideDirection * 0.383209f, sampleTangent, extrudeNormal);
			this.tubeExtruder.extrude(centerPoint, sampleTangent, extrudeNormal);
			// The water plane sits at 0.23 and the terrain-cut plane at 0.22, which is 0.01 below
			// the water surface.
			this.waterExtruder.extrude(centerPoint - extrudeNormal * 0.23f, sampleTangent, extrudeNormal);
			this.cutTerrainExtruder.extrude(centerPoint - extrudeNormal * 0.22f, sampleTangent, extrudeNormal);
		}
	}

	/// <summary>
	/// The water child renderer in afterExtrusion uses this material.
	/// </summary>
	[SerializeField]
	private Material waterMaterial;

	[SerializeField]
	private Material cutTerrainMaterial;

	/// <summary>
	/// WaterTrackExtruder instantiates this prefab at the high end of a height-changing splashdown.
	/// </summary>
	[SerializeField]
	private GameObject tubeCapGO;

	/// <summary>
	/// The rail extruders are assigned in prepare only when normalTrack is set and otherwise keep
	/// their earlier values, so every use is guarded by normalTrack.
	/// </summary>
	private TubeExtruder leftSideTopTubeExtruder;

	private TubeExtruder leftSideMiddleTubeExtruder;

	private TubeExtruder leftSideBottomTubeExtruder;

	private TubeExtruder rightSideTopTubeExtruder;

	private TubeExtruder rightSideMiddleTubeExtruder;

	private TubeExtruder rightSideBottomTubeExtruder;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private ShapeExtruder leftBottomBeamExtruder;

	private ShapeExtruder rightBottomBeamExtruder;

	private BoxExtruder collisionMeshExtruder;

	private WaterCoasterMeshGenerator.WaterTrackExtruder waterTrackExtruder;

	private const float sideTopTubeRadius = 0.011879f;

	private const int sideTopTubeVertCount = 5;

	private const float sideTopTubeOffsetY = 0.186186f;

	private const float sideTopTubeOffsetSide = 0.289422f;

	private const float sideMiddleTubeRadius = 0.008987f;

	private const int sideMiddleTubeVertCount = 5;

	private const float sideMiddleTubeOffsetY = 0.159528f;

	private const float sideMiddleTubeOffsetSide = 0.316871f;

	private const float sideBottomTubeRadius = 0.021961f;

	private const int sideButtomTubeVertCount = 6;

	private const float sideBottomTubeOffsetY = 0.127112f;

	private const float sideBottomTubeOffsetSide = 0.316871f;

	private const float sideTubesRadius = 0.022189f;

	private const int sideTubesVertCount = 6;

	private const float bottomBeamOffsetSide = 0.206765f;

	private const float buildVolumeHeight = 0.7f;

	private const float buildVolumeWidth = 0.75f;

	/// <summary>
	/// Set from trackSegment.isSplashdown in prepare; it decides whether the trough is built.
	/// </summary>
	private bool waterTrack;

	/// <summary>
	/// This is false only for a splashdown segment that is not a ChangeHeight4.
	/// </summary>
	private bool normalTrack = true;

	/// <summary>
	/// A reused buffer that is cleared and refilled from the two flags in both prepare and getMesh.
	/// </summary>
	private List<Extruder> extruderList = new List<Extruder>();

	protected override void Initialize()
	{
		base.Initialize();
		this.trackWidth = 0.41353f;
		this.crossBeamSpacing = 0.2f;
		// The trough builder is created once per generator and re-prepared for each splashdown
		// segment.
		this.waterTrackExtruder = new WaterCoasterMeshGenerator.WaterTrackExtruder(this);
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;
		this.waterTrack = trackSegment.isSplashdown;
		// A non-splashdown segment gets rails only. A splashdown ChangeHeight4 gets rails and
		// trough. Any other splashdown gets the trough only.
		this.normalTrack = (!this.waterTrack || trackSegment is ChangeHeight4);
		if (this.normalTrack)
		{
			this.leftSideTopTubeExtruder = new TubeExtruder(0.011879f, 5);
			this.leftSideTopTubeExtruder.setUV(14, 14);
			this.leftSideMiddleTubeExtruder = new TubeExtruder(0.008987f, 5);
			this.leftSideMiddleTubeExtruder.setUV(14, 14);
			this.leftSideBottomTubeExtruder = new TubeExtruder(0.021961f, 6);
			this.leftSideBottomTubeExtruder.setUV(14, 14);
			this.rightSideTopTubeExtruder = new TubeExtruder(0.011879f, 5);
			this.rightSideTopTubeExtruder.setUV(14, 14);
			this.rightSideMiddleTubeExtruder = new TubeExtruder(0.008987f, 5);
			this.rightSideMiddleTubeExtruder.setUV(14, 14);
			this.rightSideBottomTubeExtruder = new TubeExtruder(0.021961f, 6);
			this.rightSideBottomTubeExtruder.setUV(14, 14);
			this.leftTubeExtruder = new TubeExtruder(0.022189f, 6);
			this.leftTubeExtruder.setUV(15, 14);
			this.rightTubeExtruder = new TubeExtruder(0.022189f, 6);
			this.rightTubeExtruder.setUV(15, 14);
			this.leftBottomBeamExtruder = new ShapeExtruder();
			this.leftBottomBeamExtruder.setShape(new Vector3[]
			{
				new Vector3(0.003496f, -0.017996f, 0f),
				new Vector3(0.003496f, -0.050127f, 0f),
				new Vector3(0.021712f, -0.052891f, 0f),
				new Vector3(0.021712f, -0.056974f, 0f),
				new Vector3(-0.021712f, -0.056974f, 0f),
				new Vector3(-0.021712f, -0.052891f, 0f),
				new Vector3(-0.003496f, -0.050127f, 0f),
				new Vector3(-0.003496f, -0.017996f, 0f)
			}, true);
			this.leftBottomBeamExtruder.setUV(15, 14);
			this.rightBottomBeamExtruder = new ShapeExtruder();
			this.rightBottomBeamExtruder.setShape(new Vector3[]
			{
				new Vector3(0.003496f, -0.017996f, 0f),
				new Vector3(0.003496f, -0.050127f, 0f),
				new Vector3(0.021712f, -0.052891f, 0f),
				new Vector3(0.021712f, -0.056974f, 0f),
				new Vector3(-0.021712f, -0.056974f, 0f),
				new Vector3(-0.021712f, -0.052891f, 0f),
				new Vector3(-0.003496f, -0.050127f, 0f),
				new Vector3(-0.003496f, -0.017996f, 0f)
			}, true);
			this.rightBottomBeamExtruder.setUV(15, 14);
		}
		if (this.waterTrack)
		{
			this.waterTrackExtruder.prepare(trackSegment, putMeshOnGO);
		}
		// The collision box is always built: trackWidth (0.41353) wide and as tall as the side
		// tube radius, the same value railHalfHeight returns.
		this.collisionMeshExtruder = new BoxExtruder(this.trackWidth, 0.022189f);
		this.buildVolumeMeshExtruder = new BoxExtruder(0.75f, 0.7f);
		this.buildVolumeMeshExtruder.closeEnds = true;
		this.extruderList.Clear();
		if (this.normalTrack)
		{
			this.extruderList.Add(this.leftSideTopTubeExtruder);
			this.extruderList.Add(this.leftSideMiddleTubeExtruder);
			this.extruderList.Add(this.leftSideBottomTubeExtruder);
			this.extruderList.Add(this.rightSideTopTubeExtruder);
			this.extruderList.Add(this.rightSideMiddleTubeExtruder);
			this.extruderList.Add(this.rightSideBottomTubeExtruder);
			this.extruderList.Add(this.leftTubeExtruder);
			this.extruderList.Add(this.rightTubeExtruder);
			this.extruderList.Add(this.leftBottomBeamExtruder);
			this.extruderList.Add(this.rightBottomBeamExtruder);
		}
		// Only the beams and the trough outline join the model extruders. The water and
		// terrain-cut planes are left out because afterExtrusion gives them separate objects.
		if (this.waterTrack)
		{
			this.extruderList.Add(this.waterTrackExtruder.leftSideTopBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.leftSideMiddleBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.leftSideBottomBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.rightSideTopBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.rightSideMiddleBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.rightSideBottomBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.tubeExtruder);
		}
		base.setModelExtruders(this.extruderList.ToArray());
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = base.getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		if (this.normalTrack)
		{
			// For normal (0,1,0) and tangent (0,0,1) the side axis is (1,0,0), so the side tubes
			// land at x ±0.2067 (half of 0.41353).
			Vector3 sideDirection = Vector3.Cross(normal, tangentPoint).normalized;
			Vector3 leftTubePosition = trackPivot + sideDirection * this.trackWidth / 2f;
			Vector3 rightTubePosition = trackPivot - sideDirection * this.trackWidth / 2f;
			Vector3 pivot = trackPivot + normal * this.getCenterPointOffsetY();
			// Three rails per side hang below the pivot along the normal: at 0.1862, 0.1595 and
			// 0.1271 down, and 0.2894, 0.3169 and 0.3169 out.
			this.leftSideTopTubeExtruder.extrude(trackPivot - normal * 0.186186f + sideDirection * 0.289422f, tangentPoint, normal);
			this.leftSideMiddleTubeExtruder.extrude(trackPivot - normal * 0.159528f + sideDirection * 0.316871f, tangentPoint, normal);
			this.leftSideBottomTubeExtruder.extrude(trackPivot - normal * 0.127112f + sideDirection * 0.316871f, tangentPoint, normal);
			this.rightSideTopTubeExtruder.extrude(trackPivot - normal * 0.186186f - sideDirection * 0.289422f, tangentPoint, normal);
			this.rightSideMiddleTubeExtruder.extrude(trackPivot - normal * 0.159528f - sideDirection * 0.316871f, tangentPoint, normal);
			this.rightSideBottomTubeExtruder.extrude(trackPivot - normal * 0.127112f - sideDirection * 0.316871f, tangentPoint, normal);
			// The bottom beams share one eight-point profile mirrored about x = 0, placed 0.206765
			// to each side.
			this.leftBottomBeamExtruder.extrude(trackPivot + sideDirection * 0.206765f, tangentPoint, normal);
			this.rightBottomBeamExtruder.extrude(trackPivot - sideDirection * 0.206765f, tangentPoint, normal);
			this.leftTubeExtruder.extrude(leftTubePosition, tangentPoint, normal);
			this.rightTubeExtruder.extrude(rightTubePosition, tangentPoint, normal);
			foreach (Extruder extruder in this.liftExtruders)
			{
				// Lift extruders hang half the chain-lift height below the center point, which is
				// the pivot moved getCenterPointOffsetY along the normal.
				extruder.extrude(pivot - normal * (this.chainLiftHeight / 2f), tangentPoint, normal);
			}
		}
		if (this.waterTrack)
		{
			// The trough gets the same t but builds its own level frame from the segment, ignoring
			// normal and bank.
			this.waterTrackExtruder.sampleAt(trackSegment, t);
		}
		// The collision box follows the rail frame even on a splashdown that has no rails.
		this.collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		if (this.waterTrack)
		{
			// The water plane is skipped when it received no vertices.
			if (this.waterTrackExtruder.waterExtruder.vertices.Count > 0)
			{
				// The mesh is built in putMeshOnGO's local space and registered with the segment.
				// The child gets zero local position and identity rotation so those local vertices
				// line up.
				Mesh waterMesh = this.waterTrackExtruder.waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				trackSegment.addGeneratedMesh(waterMesh);
				GameObject waterGO = new GameObject("Water");
				waterGO.transform.parent = putMeshOnGO.transform;
				waterGO.transform.localPosition = Vector3.zero;
				waterGO.transform.localRotation = Quaternion.identity;
				MeshRenderer waterRenderer = waterGO.AddComponent<MeshRenderer>();
				waterRenderer.sharedMaterial = this.waterMaterial;
				// A property block sets _FlowSpeed for this renderer alone, without touching the
				// shared waterMaterial. Example: targetVelocity 36 gives 36 × 0.2777778 ×
				// 0.33333334 ≈ 3.33.
				MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
				waterRenderer.GetPropertyBlock(materialPropertyBlock);
				materialPropertyBlock.SetFloat("_FlowSpeed", trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333334f);
				waterRenderer.SetPropertyBlock(materialPropertyBlock);
				MeshFilter waterMeshFilter = waterGO.AddComponent<MeshFilter>();
				waterMeshFilter.mesh = waterMesh;
			}
			if (this.waterTrackExtruder.cutTerrainExtruder.vertices.Count > 0)
			{
				Mesh cutTerrainMesh = this.waterTrackExtruder.cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				trackSegment.addGeneratedMesh(cutTerrainMesh);
				GameObject cutTerrainGO = new GameObject("CutTerrain");
				cutTerrainGO.transform.parent = putMeshOnGO.transform;
				cutTerrainGO.transform.localPosition = Vector3.zero;
				cutTerrainGO.transform.localRotation = Quaternion.identity;
				// The cut plane goes on the layer given by LayerMasks.ID_TERRAINCLIPS and uses
				// cutTerrainMaterial.
				cutTerrainGO.layer = LayerMasks.ID_TERRAINCLIPS;
				MeshRenderer cutTerrainRenderer = cutTerrainGO.AddComponent<MeshRenderer>();
				cutTerrainRenderer.sharedMaterial = this.cutTerrainMaterial;
				MeshFilter cutTerrainMeshFilter = cutTerrainGO.AddComponent<MeshFilter>();
				cutTerrainMeshFilter.mesh = cutTerrainMesh;
			}
		}
	}

	protected override MeshGenerator.CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		// Only segments with rails get crossbeams; a trough-only splashdown gets a default
		// CrossbeamData.
		if (this.normalTrack)
		{
			return base.instantiateCrossbeams(trackSegment);
		}
		return default(MeshGenerator.CrossbeamData);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		// This rebuilds the list exactly as prepare did, so the merged mesh matches the extruders
		// that sampleAt filled for this segment.
		this.extruderList.Clear();
		if (this.normalTrack)
		{
			this.extruderList.Add(this.leftSideTopTubeExtruder);
			this.extruderList.Add(this.leftSideMiddleTubeExtruder);
			this.extruderList.Add(this.leftSideBottomTubeExtruder);
			this.extruderList.Add(this.rightSideTopTubeExtruder);
			this.extruderList.Add(this.rightSideMiddleTubeExtruder);
			this.extruderList.Add(this.rightSideBottomTubeExtruder);
			this.extruderList.Add(this.leftTubeExtruder);
			this.extruderList.Add(this.rightTubeExtruder);
			this.extruderList.Add(this.leftBottomBeamExtruder);
			this.extruderList.Add(this.rightBottomBeamExtruder);
		}
		if (this.waterTrack)
		{
			this.extruderList.Add(this.waterTrackExtruder.leftSideTopBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.leftSideMiddleBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.leftSideBottomBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.rightSideTopBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.rightSideMiddleBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.rightSideBottomBeamExtruder);
			this.extruderList.Add(this.waterTrackExtruder.tubeExtruder);
		}
		return MeshCombiner.start().add(this.extruderList.ToArray()).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return this.collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return this.buildVolumeMeshExtruder;
	}

	public override float trackOffsetY()
	{
		return 0.075f;
	}

	public override bool shouldCreateTunnel(TrackSegment4 trackSegment, Vector3 samplePoint, float obstacleY)
	{
		// On a splashdown, the water surface is the pivot at lowestY with a downward normal, plus
		// 0.23. If that surface is above obstacleY, no tunnel is made. Example: pivot y 1.0 gives
		// a surface at 1.23, so an obstacle at 1.1 returns false. Otherwise the base class
		// decides.
		if (trackSegment.isSplashdown)
		{
			float startY = trackSegment.getStartpoint().y;
			float endY = trackSegment.getEndpoint().y;
			float lowestY = Mathf.Min(startY, endY);
			Vector3 waterPivot = samplePoint;
			waterPivot.y = lowestY;
			waterPivot = base.getTrackPivot(waterPivot, Vector3.down);
			float waterSurfaceY = waterPivot.y + 0.23f;
			if (waterSurfaceY > obstacleY)
			{
				return false;
			}
		}
		return base.shouldCreateTunnel(trackSegment, samplePoint, obstacleY);
	}

	public override float getTunnelOffsetY()
	{
		return 0.05f;
	}

	public override float getTunnelWidth()
	{
		return 0.7f;
	}

	public override float getTunnelHeight()
	{
		return 0.85f;
	}

	protected override float railHalfHeight()
	{
		// This matches the side tube radius and the collision box height.
		return 0.022189f;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}
}
