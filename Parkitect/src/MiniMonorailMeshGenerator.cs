/*
 * Builds a segment of a single-beam monorail with a thin power rail along one side. prepare sets
 * up a capped eight-point beam profile, a small box for the power rail, and boxes for collision
 * and build volume. sampleAt sweeps the beam at the centre point and the power rail at a fixed
 * sideways and upward offset from the pivot, along with the collision strip and any lift
 * extruders. getMesh merges the beam and power rail in the target object's local space.
 */
using UnityEngine;

public class MiniMonorailMeshGenerator : MeshGenerator
{
	private ShapeExtruder beamExtruder;

	private BoxExtruder powerRailTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float powerRailTubeWidth = 0.0074f;

	private const float powerRailTubeHeight = 0.00948f;

	/// <summary>
	/// The side offset of 0.035971 exceeds the beam profile's 0.031076 half width by 0.004895,
	/// slightly more than the rail box's 0.0037 half width.
	/// </summary>
	private const float powerRailTubeOffsetNormal = 0.034688f;

	private const float powerRailTubeOffsetLeft = -0.035971f;

	private const float buildVolumeWidth = 0.55f;

	private const float buildVolumeHeight = 0.65f;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.25068f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		beamExtruder = new ShapeExtruder();
		// Symmetric outline 0.062152 wide with bevelled corners, hanging from y = 0 down to
		// -0.093972 below the point it is extruded at.
		beamExtruder.setShape(new Vector3[8]
		{
			new Vector3(0.024861f, 0f, 0f),
			new Vector3(0.031076f, -0.00744f, 0f),
			new Vector3(0.031076f, -0.086532f, 0f),
			new Vector3(0.024861f, -0.093972f, 0f),
			new Vector3(-0.024861f, -0.093972f, 0f),
			new Vector3(-0.031076f, -0.086532f, 0f),
			new Vector3(-0.031076f, -0.00744f, 0f),
			new Vector3(-0.024861f, 0f, 0f)
		}, true);
		beamExtruder.setUV(14, 15);
		beamExtruder.closeEnds = true;
		powerRailTubeExtruder = new BoxExtruder(0.0074f, 0.00948f);
		powerRailTubeExtruder.setUV(14, 15);
		// Collision box is trackWidth by 0.1. The build volume is a fixed 0.55 by 0.65 box,
		// independent of trackWidth.
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.1f);
		buildVolumeMeshExtruder = new BoxExtruder(0.55f, 0.65f);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(beamExtruder, powerRailTubeExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
		// Power rail base point: the pivot pushed along the negative side offset. The 0.034688
		// normal offset is added when extruding.
		Vector3 position = trackPivot + normalized * -0.035971f;
		// The beam hangs from this point; lift extruders use the same point, lowered by half the
		// chain lift height.
		Vector3 position2 = trackPivot + normal * getCenterPointOffsetY();
		beamExtruder.extrude(position2, tangentPoint, normal);
		powerRailTubeExtruder.extrude(position + normal * 0.034688f, tangentPoint, normal);
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			liftExtruder.extrude(position2 - normal * (chainLiftHeight / 2f), tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(beamExtruder, powerRailTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float getCrossBeamOffsetY()
	{
		return 0.12703f;
	}

	public override float getSupportOffsetY()
	{
		return 0.1f;
	}

	public override float trackOffsetY()
	{
		return 0.11f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.1f;
	}

	public override float getTunnelWidth()
	{
		return 0.6f;
	}

	public override float getTunnelHeight()
	{
		return 0.85f;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}
}
