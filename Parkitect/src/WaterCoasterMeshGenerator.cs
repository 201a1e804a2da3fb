using System;
using System.Collections.Generic;
using UnityEngine;

public class WaterCoasterMeshGenerator : MeshGenerator
{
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

		public const float waterHeight = 0.23f;

		private WaterCoasterMeshGenerator meshGenerator;

		public WaterTrackExtruder(WaterCoasterMeshGenerator meshGenerator)
		{
			this.meshGenerator = meshGenerator;
		}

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
			float y = trackSegment.getStartpoint().y;
			float y2 = trackSegment.getEndpoint().y;
			float num = Mathf.Min(y, y2);
			if (trackSegment is ChangeHeight4)
			{
				if (t > 0f && t < 1f)
				{
					return;
				}
				bool flag = y > y2;
				if ((flag && t == 0f) || (!flag && t == 1f))
				{
					float t2 = 0f;
					float num2 = t;
					Vector3 startpoint = trackSegment.getStartpoint();
					for (float num3 = 0f; num3 < trackSegment.getLength(0); num3 += 0.25f)
					{
						float tForDistance = trackSegment.getTForDistance(num3, 0);
						Vector3 point = trackSegment.getPoint(tForDistance, 0);
						bool flag2 = point.y > num + 0.23f + 0.2f;
						if (flag2 != flag)
						{
							num2 = t2;
							Vector3 vector = startpoint;
							Vector3 vector2 = trackSegment.getEndpoint();
							if (!flag)
							{
								num2 = tForDistance;
								vector = trackSegment.getStartpoint();
								vector2 = point;
							}
							t = num2;
							vector.y = 0f;
							vector2.y = 0f;
							float num4 = Vector3.Distance(vector, vector2);
							this.waterExtruder.setUVRange(0f, 1f, num4, 1f);
							this.cutTerrainExtruder.setUVRange(0f, 1f, num4, 1f);
							break;
						}
						t2 = tForDistance;
						startpoint = point;
					}
					Vector3 down = Vector3.down;
					Vector3 point2 = trackSegment.getPoint(num2, 0);
					point2.y = num - 0.05f;
					Vector3 position = this.meshGenerator.getTrackPivot(point2, down);
					Vector3 tangentPoint = trackSegment.getTangentPoint(num2);
					tangentPoint.y = 0f;
					tangentPoint.Normalize();
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.meshGenerator.tubeCapGO, position, Quaternion.LookRotation(tangentPoint, -down));
					gameObject.transform.parent = trackSegment.transform;
				}
			}
			Vector3 down2 = Vector3.down;
			Vector3 point3 = trackSegment.getPoint(t, 0);
			point3.y = num;
			Vector3 trackPivot = this.meshGenerator.getTrackPivot(point3, down2);
			Vector3 tangentPoint2 = trackSegment.getTangentPoint(t);
			tangentPoint2.y = 0f;
			tangentPoint2.Normalize();
			Vector3 normalized = Vector3.Cross(down2, tangentPoint2).normalized;
			Vector3 vector3 = trackPivot + down2 * 0f;
			this.leftSideTopBeamExtruder.extrude(vector3 - down2 * 0.303813f + normalized * 0.383209f, tangentPoint2, down2);
			this.leftSideMiddleBeamExtruder.extrude(vector3 - down2 * 0.283731f + normalized * 0.383209f, tangentPoint2, down2);
			this.leftSideBottomBeamExtruder.extrude(vector3 - down2 * 0.26331902f + normalized * 0.383209f, tangentPoint2, down2);
			this.rightSideTopBeamExtruder.extrude(vector3 - down2 * 0.303813f - normalized * 0.383209f, tangentPoint2, down2);
			this.rightSideMiddleBeamExtruder.extrude(vector3 - down2 * 0.283731f - normalized * 0.383209f, tangentPoint2, down2);
			this.rightSideBottomBeamExtruder.extrude(vector3 - down2 * 0.26331902f - normalized * 0.383209f, tangentPoint2, down2);
			this.tubeExtruder.extrude(vector3, tangentPoint2, down2);
			this.waterExtruder.extrude(vector3 - down2 * 0.23f, tangentPoint2, down2);
			this.cutTerrainExtruder.extrude(vector3 - down2 * 0.22f, tangentPoint2, down2);
		}
	}

	[SerializeField]
	private Material waterMaterial;

	[SerializeField]
	private Material cutTerrainMaterial;

	[SerializeField]
	private GameObject tubeCapGO;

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

	private bool waterTrack;

	private bool normalTrack = true;

	private List<Extruder> extruderList = new List<Extruder>();

	protected override void Initialize()
	{
		base.Initialize();
		this.trackWidth = 0.41353f;
		this.crossBeamSpacing = 0.2f;
		this.waterTrackExtruder = new WaterCoasterMeshGenerator.WaterTrackExtruder(this);
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;
		this.waterTrack = trackSegment.isSplashdown;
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
			Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
			Vector3 position = trackPivot + normalized * this.trackWidth / 2f;
			Vector3 position2 = trackPivot - normalized * this.trackWidth / 2f;
			Vector3 pivot = trackPivot + normal * this.getCenterPointOffsetY();
			this.leftSideTopTubeExtruder.extrude(trackPivot - normal * 0.186186f + normalized * 0.289422f, tangentPoint, normal);
			this.leftSideMiddleTubeExtruder.extrude(trackPivot - normal * 0.159528f + normalized * 0.316871f, tangentPoint, normal);
			this.leftSideBottomTubeExtruder.extrude(trackPivot - normal * 0.127112f + normalized * 0.316871f, tangentPoint, normal);
			this.rightSideTopTubeExtruder.extrude(trackPivot - normal * 0.186186f - normalized * 0.289422f, tangentPoint, normal);
			this.rightSideMiddleTubeExtruder.extrude(trackPivot - normal * 0.159528f - normalized * 0.316871f, tangentPoint, normal);
			this.rightSideBottomTubeExtruder.extrude(trackPivot - normal * 0.127112f - normalized * 0.316871f, tangentPoint, normal);
			this.leftBottomBeamExtruder.extrude(trackPivot + normalized * 0.206765f, tangentPoint, normal);
			this.rightBottomBeamExtruder.extrude(trackPivot - normalized * 0.206765f, tangentPoint, normal);
			this.leftTubeExtruder.extrude(position, tangentPoint, normal);
			this.rightTubeExtruder.extrude(position2, tangentPoint, normal);
			foreach (Extruder extruder in this.liftExtruders)
			{
				extruder.extrude(pivot - normal * (this.chainLiftHeight / 2f), tangentPoint, normal);
			}
		}
		if (this.waterTrack)
		{
			this.waterTrackExtruder.sampleAt(trackSegment, t);
		}
		this.collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		if (this.waterTrack)
		{
			if (this.waterTrackExtruder.waterExtruder.vertices.Count > 0)
			{
				Mesh mesh = this.waterTrackExtruder.waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				trackSegment.addGeneratedMesh(mesh);
				GameObject gameObject = new GameObject("Water");
				gameObject.transform.parent = putMeshOnGO.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localRotation = Quaternion.identity;
				MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
				meshRenderer.sharedMaterial = this.waterMaterial;
				MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
				meshRenderer.GetPropertyBlock(materialPropertyBlock);
				materialPropertyBlock.SetFloat("_FlowSpeed", trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * 0.33333334f);
				meshRenderer.SetPropertyBlock(materialPropertyBlock);
				MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
				meshFilter.mesh = mesh;
			}
			if (this.waterTrackExtruder.cutTerrainExtruder.vertices.Count > 0)
			{
				Mesh mesh2 = this.waterTrackExtruder.cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
				trackSegment.addGeneratedMesh(mesh2);
				GameObject gameObject2 = new GameObject("CutTerrain");
				gameObject2.transform.parent = putMeshOnGO.transform;
				gameObject2.transform.localPosition = Vector3.zero;
				gameObject2.transform.localRotation = Quaternion.identity;
				gameObject2.layer = 25;
				MeshRenderer meshRenderer2 = gameObject2.AddComponent<MeshRenderer>();
				meshRenderer2.sharedMaterial = this.cutTerrainMaterial;
				MeshFilter meshFilter2 = gameObject2.AddComponent<MeshFilter>();
				meshFilter2.mesh = mesh2;
			}
		}
	}

	protected override MeshGenerator.CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		if (this.normalTrack)
		{
			return base.instantiateCrossbeams(trackSegment);
		}
		return default(MeshGenerator.CrossbeamData);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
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
		if (trackSegment.isSplashdown)
		{
			float y = trackSegment.getStartpoint().y;
			float y2 = trackSegment.getEndpoint().y;
			float num = Mathf.Min(y, y2);
			Vector3 samplePoint2 = samplePoint;
			samplePoint2.y = num;
			samplePoint2 = base.getTrackPivot(samplePoint2, Vector3.down);
			float num2 = samplePoint2.y + 0.23f;
			if (num2 > obstacleY)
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
		return 0.022189f;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}
}
