/*
 * Builds a segment of a coaster whose two rails are profiled shapes swept along the curve. prepare
 * defines the two mirrored rail profiles and the collision and build-volume boxes. sampleAt then
 * extrudes both rails, the collision strip and any lift extruders at each sample point. getMesh
 * and getCollisionMesh bake the results into the target object's local space, and afterExtrusion
 * adds nothing beyond the base class.
 */
using UnityEngine;

public class MiniCoasterMeshGenerator : MeshGenerator
{
	private ShapeExtruder leftTubeExtruder;

	private ShapeExtruder rightTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float buildVolumeHeight = 0.75f;

	protected override void Initialize()
	{
		base.Initialize();
		// Each rail sits half of this, 0.1399, to either side of the pivot in sampleAt.
		trackWidth = 0.2798f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		leftTubeExtruder = new ShapeExtruder();
		// Eight-point outline lying entirely at x ≤ 0: it runs from the origin down 0.06481 and
		// out to x = -0.02672, with an inner edge at -0.0063.
		leftTubeExtruder.setShape(new Vector3[8]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(0f, -0.06481f, 0f),
			new Vector3(-0.02672f, -0.06481f, 0f),
			new Vector3(-0.02672f, -0.05915f, 0f),
			new Vector3(-0.0063f, -0.05915f, 0f),
			new Vector3(-0.0063f, -0.00567f, 0f),
			new Vector3(-0.02672f, -0.00567f, 0f),
			new Vector3(-0.02672f, 0f, 0f)
		}, false);
		leftTubeExtruder.setUV(15, 14);
		rightTubeExtruder = new ShapeExtruder();
		// Mirror of the left profile across x = 0; of the two rail extruders, only this one is set
		// inverted.
		rightTubeExtruder.setShape(new Vector3[8]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(0f, -0.06481f, 0f),
			new Vector3(0.02672f, -0.06481f, 0f),
			new Vector3(0.02672f, -0.05915f, 0f),
			new Vector3(0.0063f, -0.05915f, 0f),
			new Vector3(0.0063f, -0.00567f, 0f),
			new Vector3(0.02672f, -0.00567f, 0f),
			new Vector3(0.02672f, 0f, 0f)
		}, false);
		rightTubeExtruder.setInverted(true);
		rightTubeExtruder.setUV(15, 14);
		// Collision box is trackWidth wide and 0.03 tall. The build volume has the same width, is
		// 0.75 tall and has capped ends.
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.03f);
		buildVolumeMeshExtruder = new BoxExtruder(trackWidth, 0.75f);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(leftTubeExtruder, rightTubeExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 position = trackPivot + normalized * trackWidth / 2f;
		Vector3 position2 = trackPivot - normalized * trackWidth / 2f;
		leftTubeExtruder.extrude(position, tangentPoint, normal);
		rightTubeExtruder.extrude(position2, tangentPoint, normal);
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			Vector3 position3 = trackPivot + normal * getCenterPointOffsetY();
			// The lift's reference point is 0.03 above the pivot along the normal, then lowered by
			// half the chain lift height.
			liftExtruder.extrude(position3 - normal * (chainLiftHeight / 2f), tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(leftTubeExtruder, rightTubeExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	public override float getCenterPointOffsetY()
	{
		return 0.03f;
	}

	/// <summary>
	/// Friction wheels use the same 0.03 offset as the centre point.
	/// </summary>
	public override float getFrictionWheelOffsetY()
	{
		return getCenterPointOffsetY();
	}

	public override float trackOffsetY()
	{
		return 0.14f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.065f;
	}

	public override float getTunnelWidth()
	{
		return 0.65f;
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
		return 0.06f;
	}
}
