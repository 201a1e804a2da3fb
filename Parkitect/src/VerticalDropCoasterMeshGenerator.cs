/*
 * Builds the track mesh for one vertical-drop coaster segment by sweeping three tubes along it:
 * two rails, one on each side of the pivot, and a center tube raised along the normal. prepare
 * creates fresh extruders for each segment, sampleAt gives them one frame per sampled t, and
 * getMesh and getCollisionMesh read them back, so prepare must run before the other three. On
 * segments that run close to vertical, the center tube is not sampled and crossbeams use
 * flatCrossbeamGO instead of the base variation.
 */
using UnityEngine;

public class VerticalDropCoasterMeshGenerator : MeshGenerator
{
	public GameObject flatCrossbeamGO;

	private TubeExtruder centerTubeExtruder;

	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float tubesRadius = 0.03421f;

	private const int tubesVertCount = 6;

	private const float buildVolumeWidth = 0.92f;

	private const float buildVolumeHeight = 0.85f;

	protected override void Initialize()
	{
		base.Initialize();
		// sampleAt places the rails at ±trackWidth/2 from the pivot, which is ±0.23736 here.
		this.trackWidth = 0.47472f;
		this.crossBeamSpacing = 0.33333334f;
		this.bendCrossBeamsToTrackShape = true;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;
		// All three tubes share the radius and side count held in the constants above.
		this.centerTubeExtruder = new TubeExtruder(0.03421f, 6);
		this.centerTubeExtruder.setUV(15, 14);
		this.centerTubeExtruder.closeEnds = true;
		this.leftTubeExtruder = new TubeExtruder(0.03421f, 6);
		this.leftTubeExtruder.setUV(15, 14);
		this.leftTubeExtruder.closeEnds = true;
		this.rightTubeExtruder = new TubeExtruder(0.03421f, 6);
		this.rightTubeExtruder.setUV(15, 14);
		this.rightTubeExtruder.closeEnds = true;
		// The collision box spans the full track width and is as tall as the tube radius, which is
		// the same value that railHalfHeight returns.
		this.collisionMeshExtruder = new BoxExtruder(this.trackWidth, 0.03421f);
		this.buildVolumeMeshExtruder = new BoxExtruder(0.92f, 0.85f);
		this.buildVolumeMeshExtruder.closeEnds = true;
		base.setModelExtruders(new Extruder[]
		{
			this.centerTubeExtruder,
			this.leftTubeExtruder,
			this.rightTubeExtruder
		});
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = base.getTrackPivot(trackSegment.getPoint(t, 0), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// The side axis is Cross(normal, tangent). With normal (0,1,0) and tangent (0,0,1) it is
		// (1,0,0), so the left rail lands at x +0.23736 and the right rail at x -0.23736.
		Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 position = trackPivot + normalized * this.trackWidth / 2f;
		Vector3 position2 = trackPivot - normalized * this.trackWidth / 2f;
		// Near-vertical segments skip the center tube, so it gets no samples on them, although
		// getMesh still passes its extruder to the combiner.
		if (!this.useFlatTrackType(trackSegment))
		{
			// The center tube sits 0.33222 along the normal from the rail pivot, using the value
			// from getCenterPointOffsetY.
			Vector3 pivot = trackPivot + normal * this.getCenterPointOffsetY();
			this.centerTubeExtruder.extrude(pivot, tangentPoint, normal);
		}
		this.leftTubeExtruder.extrude(position, tangentPoint, normal);
		this.rightTubeExtruder.extrude(position2, tangentPoint, normal);
		this.collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		foreach (Extruder extruder in this.liftExtruders)
		{
			// Lift extruders are centred half the chain-lift height below the pivot along the
			// normal.
			extruder.extrude(trackPivot - normal * (this.chainLiftHeight / 2f), tangentPoint, normal);
		}
	}

	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		// This uses the same vertical test as sampleAt, so segments that drop the center tube also
		// get the flat crossbeam prefab.
		if (this.useFlatTrackType(trackSegment))
		{
			return this.flatCrossbeamGO;
		}
		return base.getCrossbeamVariation(trackSegment, beamNumber);
	}

	private bool useFlatTrackType(TrackSegment4 trackSegment)
	{
		// The first check uses the unit chord of the first curve; |dot with up| > 0.98 means it
		// lies within about 11.5 degrees of straight up or down. The second check applies the same
		// 0.98 threshold to getDirection(), and either check alone is enough.
		return Mathf.Abs(Vector3.Dot((trackSegment.curves[0].p1 - trackSegment.curves[0].p0).normalized, Vector3.up)) > 0.98f || Mathf.Abs(Vector3.Dot(trackSegment.getDirection(), Vector3.up)) > 0.98f;
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(new Extruder[]
		{
			this.centerTubeExtruder,
			this.leftTubeExtruder,
			this.rightTubeExtruder
		}).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return this.collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return this.buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY()
	{
		return 0.33222f;
	}

	public override float getCrossBeamOffsetY()
	{
		return 0f;
	}

	public override float trackOffsetY()
	{
		return 0.41f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.35f;
	}

	public override float getTunnelWidth()
	{
		return 0.95f;
	}

	public override float getTunnelHeight()
	{
		return 1.3f;
	}

	protected override float railHalfHeight()
	{
		return 0.03421f;
	}
}
