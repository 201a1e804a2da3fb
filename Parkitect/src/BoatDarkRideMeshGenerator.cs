/*
 * Builds the track meshes for a boat ride in which each segment gets a set of extruders in
 * prepare, is fed one sample at a time through sampleAt, and is then turned into visible,
 * collision and build-volume meshes. Ordinary segments and sloped splashdown segments get two thin
 * top beams and two profiled bottom beams. Splashdown segments also get a water channel from the
 * nested extruder: a tube, a water surface and a terrain-cutting plane, all laid flat at the
 * segment's lower end height. The two flags set in prepare steer sampleAt,
 * instantiateLiftExtruder, instantiateCrossbeams, getMesh and afterExtrusion, so prepare must run
 * first for each segment.
 */
using UnityEngine;

public class BoatDarkRideMeshGenerator : MeshGenerator
{
	/// <summary>
	/// Produces the flat water channel of a splashdown segment from three extruders fed together:
	/// the tube body, the water surface plane and a slightly lower plane that clips terrain.
	/// </summary>
	private class WaterTrackExtruder
	{
		public ShapeExtruder tubeExtruder;

		public PlaneExtruder waterExtruder;

		public PlaneExtruder cutTerrainExtruder;

		private const float centerPointOffsetY = 0f;

		private const float waterWidth = 0.98f;

		public const float waterHeight = 0.22f;

		/// <summary>
		/// Outer generator, used here for getTrackPivot and for the tube cap prefab.
		/// </summary>
		private BoatDarkRideMeshGenerator meshGenerator;

		public WaterTrackExtruder(BoatDarkRideMeshGenerator meshGenerator)
		{
			this.meshGenerator = meshGenerator;
		}

		/// <summary>
		/// Creates fresh extruders for each segment, so no geometry carries over from the previous
		/// segment. The UV ranges start at the full segment length, and sampleAt shortens them when
		/// a slope's water stretch is shorter.
		/// </summary>
		public void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
		{
			tubeExtruder = new ShapeExtruder();
			// The closed profile is the channel's cross-section: outer walls, floor and inner lip.
			tubeExtruder.setShape(new Vector3[18]
			{
				new Vector3(0.479659f, 0.243826f, 0f),
				new Vector3(0.495929f, 0.243826f, 0f),
				new Vector3(0.495929f, 0.113903f, 0f),
				new Vector3(0.479396f, -0.009499f, 0f),
				new Vector3(0.471974f, -0.015993f, 0f),
				new Vector3(-0.471974f, -0.015993f, 0f),
				new Vector3(-0.479396f, -0.009499f, 0f),
				new Vector3(-0.495929f, 0.113903f, 0f),
				new Vector3(-0.495929f, 0.243826f, 0f),
				new Vector3(-0.479659f, 0.243826f, 0f),
				new Vector3(-0.479936f, 0.116009f, 0f),
				new Vector3(-0.464916f, 0.056813f, 0f),
				new Vector3(-0.423123f, 0.01502f, 0f),
				new Vector3(-0.363928f, 0f, 0f),
				new Vector3(0.363928f, 0f, 0f),
				new Vector3(0.423123f, 0.01502f, 0f),
				new Vector3(0.464916f, 0.056813f, 0f),
				new Vector3(0.479936f, 0.116009f, 0f)
			}, loopAround: true);
			tubeExtruder.setUV(15, 14);
			waterExtruder = new PlaneExtruder(0.98f, true);
			waterExtruder.setUVRange(0f, 1f, trackSegment.getLength(), 1f);
			cutTerrainExtruder = new PlaneExtruder(0.98f, true);
			cutTerrainExtruder.setUVRange(0f, 1f, trackSegment.getLength(), 1f);
		}

		/// <summary>
		/// Every sample is placed at the lower of the segment's two end heights, so the channel
		/// stays horizontal even on a slope. For a ChangeHeight4 segment only the two end samples
		/// produce geometry, and the one at the high end is moved down the slope to where the track
		/// first comes within 0.42 of the low height.
		/// </summary>
		public void sampleAt(TrackSegment4 trackSegment, float t)
		{
			float startY = trackSegment.getStartpoint().y;
			float endY = trackSegment.getEndpoint().y;
			float lowestY = Mathf.Min(startY, endY);
			if (trackSegment is ChangeHeight4)
			{
				// Interior samples of a slope add nothing, so the channel between the two end
				// samples is one straight flat stretch.
				if (t > 0f && t < 1f)
				{
					return;
				}
				// This branch runs only for the high end: t = 0 when the slope goes down, t = 1
				// when it goes up.
				bool goesDown = startY > endY;
				if ((goesDown && t == 0f) || (!goesDown && t == 1f))
				{
					float a = 0f;
					float b = t;
					Vector3 startpoint = trackSegment.getStartpoint();
					// Walks the segment in 0.25 distance steps, tracking the previous sample in a
					// and startpoint, until the track crosses the height lowestY + 0.22 + 0.2. If
					// it never crosses, b keeps the original t and the UV ranges keep the full
					// length.
					for (float distance = 0f; distance < trackSegment.getLength(); distance += 0.25f)
					{
						float tForDistance = trackSegment.getTForDistance(distance);
						Vector3 point = trackSegment.getPoint(tForDistance);
						// Going down, the test turns true at the first point below the threshold;
						// going up, at the first point above it. For example, with start y = 2 and
						// end y = 0 the threshold is 0.42, and the walk stops at the first point
						// under 0.42.
						if (point.y > lowestY + 0.22f + 0.2f != goesDown)
						{
							// Going down, the water starts at the last point still above the
							// threshold and runs to the segment end. Going up, it runs from the
							// segment start to the first point above the threshold.
							b = a;
							Vector3 waterStart = startpoint;
							Vector3 waterEnd = trackSegment.getEndpoint();
							if (!goesDown)
							{
								b = tForDistance;
								waterStart = trackSegment.getStartpoint();
								waterEnd = point;
							}
							// Replaces t so the shared extrusion below lands at the moved point b
							// rather than at the segment end.
							t = b;
							waterStart.y = 0f;
							waterEnd.y = 0f;
							// The UV length is the horizontal distance of the water stretch,
							// because both ends have their height zeroed first.
							float length = Vector3.Distance(waterStart, waterEnd);
							waterExtruder.setUVRange(0f, 1f, length, 1f);
							cutTerrainExtruder.setUVRange(0f, 1f, length, 1f);
							break;
						}
						a = tForDistance;
						startpoint = point;
					}
					// Places a cap prefab at b, at the low height and facing along the flattened
					// tangent. Parenting it to the segment ties the cap to that segment's
					// transform.
					Vector3 down = Vector3.down;
					Vector3 capPoint = trackSegment.getPoint(b);
					capPoint.y = lowestY;
					Vector3 capPosition = meshGenerator.getTrackPivot(capPoint, down);
					Vector3 tangentPoint = trackSegment.getTangentPoint(b);
					tangentPoint.y = 0f;
					tangentPoint.Normalize();
					GameObject tubeCap = Object.Instantiate(meshGenerator.tubeCapGO, capPosition, Quaternion.LookRotation(tangentPoint, -down));
					tubeCap.transform.parent = trackSegment.transform;
				}
			}
			Vector3 downward = Vector3.down;
			// Projects the sample to the lower end height before taking the pivot, which keeps the
			// channel level.
			Vector3 samplePoint = trackSegment.getPoint(t);
			samplePoint.y = lowestY;
			Vector3 trackPivot = meshGenerator.getTrackPivot(samplePoint, downward);
			// The tangent's vertical part is dropped and the rest renormalised, so the profile
			// stays upright on slopes.
			Vector3 flatTangent = trackSegment.getTangentPoint(t);
			flatTangent.y = 0f;
			flatTangent.Normalize();
			Vector3 sideDirection = Vector3.Cross(downward, flatTangent).normalized;
			Vector3 tubePosition = trackPivot + downward * 0f;
			tubeExtruder.extrude(tubePosition, flatTangent, downward);
			// The water surface sits 0.22 above the tube pivot and the cut plane 0.21 above it, so
			// the cut plane is 0.01 below the water.
			waterExtruder.extrude(tubePosition - downward * 0.22f, flatTangent, downward);
			cutTerrainExtruder.extrude(tubePosition - downward * 0.21f, flatTangent, downward);
		}
	}

	/// <summary>
	/// Set in the inspector; it is used on the water child object that afterExtrusion creates.
	/// </summary>
	[SerializeField]
	private Material waterMaterial;

	/// <summary>
	/// Set in the inspector; it is used on the terrain-clipping child object that afterExtrusion
	/// creates.
	/// </summary>
	[SerializeField]
	private Material cutTerrainMaterial;

	/// <summary>
	/// Prefab that the nested extruder instantiates at the high end of a sloped splashdown segment.
	/// </summary>
	[SerializeField]
	private GameObject tubeCapGO;

	private BoxExtruder leftTopBeamExtruder;

	private BoxExtruder rightTopBeamExtruder;

	private ShapeExtruder leftBottomBeamExtruder;

	private ShapeExtruder rightBottomBeamExtruder;

	private BoxExtruder collisionMeshExtruder;

	private WaterTrackExtruder waterTrackExtruder;

	/// <summary>
	/// True for splashdown segments; it adds the water channel.
	/// </summary>
	private bool waterTrack;

	/// <summary>
	/// True for any segment that is not splashdown, or is a ChangeHeight4. Sloped splashdown
	/// segments therefore get both the beams and the water channel.
	/// </summary>
	private bool normalTrack = true;

	private const float sideBeamWidth = 0.01131f;

	private const float sideBeamHeight = 0.03599f;

	private const float sideBeamOffsetY = 0.055032f;

	private const float sideBeamOffsetSide = 0.401422f;

	private const float bottomBeamOffsetSide = 0.162553f;

	private const float buildVolumeHeight = 0.7f;

	private const float buildVolumeWidth = 0.95f;

	/// <summary>
	/// Reused buffer that prepare and getMesh clear and refill with the same extruders, chosen by
	/// the two flags.
	/// </summary>
	private System.Collections.Generic.List<Extruder> extruderList = new System.Collections.Generic.List<Extruder>();

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.325106f;
		// Spacing handed to the base class, which builds the crossbeams.
		crossBeamSpacing = 1f / 3f;
		waterTrackExtruder = new WaterTrackExtruder(this);
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		waterTrack = trackSegment.isSplashdown;
		// Flat splashdown segments lose their beams, lift belts and crossbeams and keep only the
		// channel and the collision box.
		normalTrack = !waterTrack || trackSegment is ChangeHeight4;
		if (normalTrack)
		{
			leftTopBeamExtruder = new BoxExtruder(0.01131f, 0.03599f);
			leftTopBeamExtruder.setUV(14, 14);
			rightTopBeamExtruder = new BoxExtruder(0.01131f, 0.03599f);
			rightTopBeamExtruder.setUV(14, 14);
			leftBottomBeamExtruder = new ShapeExtruder();
			leftBottomBeamExtruder.setShape(new Vector3[8]
			{
				new Vector3(-0.038043f, 0f, 0f),
				new Vector3(0.038043f, 0f, 0f),
				new Vector3(0.038043f, -0.012095f, 0f),
				new Vector3(0.027341f, -0.012095f, 0f),
				new Vector3(0.027341f, -0.055841f, 0f),
				new Vector3(-0.027341f, -0.055841f, 0f),
				new Vector3(-0.027341f, -0.012095f, 0f),
				new Vector3(-0.038043f, -0.012095f, 0f)
			}, loopAround: false);
			leftBottomBeamExtruder.setUV(15, 14);
			rightBottomBeamExtruder = new ShapeExtruder();
			rightBottomBeamExtruder.setShape(new Vector3[8]
			{
				new Vector3(-0.038043f, 0f, 0f),
				new Vector3(0.038043f, 0f, 0f),
				new Vector3(0.038043f, -0.012095f, 0f),
				new Vector3(0.027341f, -0.012095f, 0f),
				new Vector3(0.027341f, -0.055841f, 0f),
				new Vector3(-0.027341f, -0.055841f, 0f),
				new Vector3(-0.027341f, -0.012095f, 0f),
				new Vector3(-0.038043f, -0.012095f, 0f)
			}, loopAround: false);
			rightBottomBeamExtruder.setUV(15, 14);
		}
		if (waterTrack)
		{
			// Must run before the list below is filled, because this call creates tubeExtruder.
			waterTrackExtruder.prepare(trackSegment, putMeshOnGO);
		}
		// The collision box is 0.1 high and as wide as trackWidth, so it is narrower than the
		// channel.
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.1f);
		buildVolumeMeshExtruder = new BoxExtruder(0.95f, 0.7f);
		buildVolumeMeshExtruder.closeEnds = true;
		extruderList.Clear();
		if (normalTrack)
		{
			extruderList.Add(leftTopBeamExtruder);
			extruderList.Add(rightTopBeamExtruder);
			extruderList.Add(leftBottomBeamExtruder);
			extruderList.Add(rightBottomBeamExtruder);
		}
		if (waterTrack)
		{
			extruderList.Add(waterTrackExtruder.tubeExtruder);
		}
		setModelExtruders(extruderList.ToArray());
	}

	/// <summary>
	/// On beam-carrying segments two conveyor belts are used, offset to each side by the bottom
	/// beam offset. The left belt goes straight into liftExtruders, and the right belt is returned
	/// to the caller.
	/// </summary>
	protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
	{
		if (normalTrack)
		{
			ConveyorBeltExtruder conveyorBeltExtruder = new ConveyorBeltExtruder(0.12f);
			conveyorBeltExtruder.offsetLeft = 0.162553f;
			liftExtruders.Add(conveyorBeltExtruder);
			ConveyorBeltExtruder result = new ConveyorBeltExtruder(0.12f);
			result.offsetLeft = -0.162553f;
			return result;
		}
		return base.instantiateLiftExtruder(trackSegment);
	}

	/// <summary>
	/// The beams follow the real banked track frame, while the water channel samples its own
	/// flattened frame.
	/// </summary>
	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		if (normalTrack)
		{
			// Cross of normal and tangent gives the sideways axis: plus is the left side, minus is
			// the right.
			Vector3 sideDirection = Vector3.Cross(normal, tangentPoint).normalized;
			Vector3 leftBeamPosition = trackPivot + sideDirection * trackWidth / 2f;
			Vector3 rightBeamPosition = trackPivot - sideDirection * trackWidth / 2f;
			Vector3 centerPoint = trackPivot + normal * getCenterPointOffsetY();
			// The top beams sit 0.401422 to each side and 0.055032 below the pivot along the
			// normal.
			leftTopBeamExtruder.extrude(trackPivot - normal * 0.055032f + sideDirection * 0.401422f, tangentPoint, normal);
			rightTopBeamExtruder.extrude(trackPivot - normal * 0.055032f - sideDirection * 0.401422f, tangentPoint, normal);
			leftBottomBeamExtruder.extrude(trackPivot + sideDirection * 0.162553f, tangentPoint, normal);
			rightBottomBeamExtruder.extrude(trackPivot - sideDirection * 0.162553f, tangentPoint, normal);
			foreach (Extruder liftExtruder in liftExtruders)
			{
				// Each lift belt is centred half of chainLiftHeight below the centre point.
				liftExtruder.extrude(centerPoint - normal * (chainLiftHeight / 2f), tangentPoint, normal);
			}
		}
		if (waterTrack)
		{
			waterTrackExtruder.sampleAt(trackSegment, t);
		}
		// The collision box is extruded for every segment type along the real track frame.
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
	}

	/// <summary>
	/// Turns the water and cut-terrain geometry into separate child objects, each with its own
	/// material. Both meshes are registered with the segment through addGeneratedMesh. When an
	/// extruder received no samples it is skipped, which avoids empty meshes.
	/// </summary>
	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		if (!waterTrack)
		{
			return;
		}
		if (waterTrackExtruder.waterExtruder.vertices.Count > 0)
		{
			Mesh waterMesh = waterTrackExtruder.waterExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
			trackSegment.addGeneratedMesh(waterMesh);
			GameObject waterGO = new GameObject("Water");
			waterGO.transform.parent = putMeshOnGO.transform;
			waterGO.transform.localPosition = Vector3.zero;
			waterGO.transform.localRotation = Quaternion.identity;
			MeshRenderer waterRenderer = waterGO.AddComponent<MeshRenderer>();
			waterRenderer.sharedMaterial = waterMaterial;
			MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
			waterRenderer.GetPropertyBlock(materialPropertyBlock);
			// The flow speed scales the ride's target velocity by 0.2777778 and then by one third;
			// for a target velocity of 9 this gives about 0.833.
			materialPropertyBlock.SetFloat("_FlowSpeed", trackSegment.track.TrackedRide.targetVelocity * 0.2777778f * (1f / 3f));
			waterRenderer.SetPropertyBlock(materialPropertyBlock);
			MeshFilter waterMeshFilter = waterGO.AddComponent<MeshFilter>();
			waterMeshFilter.mesh = waterMesh;
		}
		if (waterTrackExtruder.cutTerrainExtruder.vertices.Count > 0)
		{
			Mesh cutTerrainMesh = waterTrackExtruder.cutTerrainExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
			trackSegment.addGeneratedMesh(cutTerrainMesh);
			GameObject cutTerrainGO = new GameObject("CutTerrain");
			cutTerrainGO.transform.parent = putMeshOnGO.transform;
			cutTerrainGO.transform.localPosition = Vector3.zero;
			cutTerrainGO.transform.localRotation = Quaternion.identity;
			// The terrain-clips layer lets this plane act on terrain instead of drawing as
			// scenery.
			cutTerrainGO.layer = LayerMasks.ID_TERRAINCLIPS;
			MeshRenderer cutTerrainRenderer = cutTerrainGO.AddComponent<MeshRenderer>();
			cutTerrainRenderer.sharedMaterial = cutTerrainMaterial;
			MeshFilter cutTerrainMeshFilter = cutTerrainGO.AddComponent<MeshFilter>();
			cutTerrainMeshFilter.mesh = cutTerrainMesh;
		}
	}

	/// <summary>
	/// Flat splashdown segments return the default, empty crossbeam data.
	/// </summary>
	protected override MeshGenerator.CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		if (normalTrack)
		{
			return base.instantiateCrossbeams(trackSegment);
		}
		return default(MeshGenerator.CrossbeamData);
	}

	/// <summary>
	/// Rebuilds the same extruder list as prepare, since normalTrack and waterTrack may have
	/// changed only in prepare.
	/// </summary>
	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		extruderList.Clear();
		if (normalTrack)
		{
			extruderList.Add(leftTopBeamExtruder);
			extruderList.Add(rightTopBeamExtruder);
			extruderList.Add(leftBottomBeamExtruder);
			extruderList.Add(rightBottomBeamExtruder);
		}
		if (waterTrack)
		{
			extruderList.Add(waterTrackExtruder.tubeExtruder);
		}
		return MeshCombiner.start().add(extruderList.ToArray()).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float trackOffsetY()
	{
		return 0.075f;
	}

	/// <summary>
	/// On a splashdown segment the water surface is computed the same way the channel is placed. If
	/// that surface is above the obstacle, no tunnel is made and the base rule is never consulted.
	/// </summary>
	public override bool shouldCreateTunnel(TrackSegment4 trackSegment, Vector3 samplePoint, float obstacleY)
	{
		if (trackSegment.isSplashdown)
		{
			float startY = trackSegment.getStartpoint().y;
			float endY = trackSegment.getEndpoint().y;
			float lowestY = Mathf.Min(startY, endY);
			Vector3 waterPivot = samplePoint;
			waterPivot.y = lowestY;
			waterPivot = getTrackPivot(waterPivot, Vector3.down);
			// The water surface is 0.22 above the channel pivot, matching waterHeight.
			float waterSurfaceY = waterPivot.y + 0.22f;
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

	/// <summary>
	/// Splashdown segments sample tunnels 0.1 lower; other segments use the base offset.
	/// </summary>
	public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
	{
		if (trackSegment.isSplashdown)
		{
			return -0.1f;
		}
		return base.getTunnelSampleOffsetY(trackSegment);
	}

	public override float getTunnelWidth()
	{
		return 0.965f;
	}

	public override float getTunnelHeight()
	{
		return 0.8f;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}

	protected override Material[] getLiftMaterials()
	{
		return new Material[1] { liftMaterial };
	}
}
