/*
 * Builds the track mesh for a boat transport ride. Each sample extrudes two thin tubes at the
 * track's edges and a flat collision box between them. The build-volume box that prepare creates
 * shares the same full track width. prepare must be called before sampleAt and the mesh getters,
 * because it creates a fresh set of extruders for each segment.
 */
using UnityEngine;

public class BoatTransportMeshGenerator : MeshGenerator
{
	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float sideTubesRadius = 0.01f;

	private const int sideTubesVertCount = 5;

	private const float buildVolumeHeight = 1.15f;

	protected override void Initialize()
	{
		base.Initialize();
		// Full span between the two side tubes. It also sets the width of the collision and
		// build-volume boxes.
		trackWidth = 0.92446f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		leftTubeExtruder = new TubeExtruder(0.01f, 5);
		leftTubeExtruder.setUV(15, 14);
		rightTubeExtruder = new TubeExtruder(0.01f, 5);
		rightTubeExtruder.setUV(15, 14);
		// The collision box is only 0.01 thick but covers the whole track width.
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.01f);
		buildVolumeMeshExtruder = new BoxExtruder(trackWidth, 1.15f);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(leftTubeExtruder, rightTubeExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// The sideways axis comes from the cross product of normal and tangent. The tubes sit half
		// of trackWidth to each side, so about 0.462 from the pivot.
		Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 position = trackPivot + normalized * trackWidth / 2f;
		Vector3 position2 = trackPivot - normalized * trackWidth / 2f;
		leftTubeExtruder.extrude(position, tangentPoint, normal);
		rightTubeExtruder.extrude(position2, tangentPoint, normal);
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		// The visible mesh holds only the two tubes; the collision box is returned separately by
		// getCollisionMesh.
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

	public override float trackOffsetY()
	{
		// A negative offset places this track below the pivot, unlike the dark ride's +0.075.
		return -0.075f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.1f;
	}

	public override float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
	{
		return -0.1f;
	}

	public override float getSupportOffsetY()
	{
		return 0.1f;
	}

	public override float getTunnelWidth()
	{
		return 1.35f;
	}

	public override float getTunnelHeight()
	{
		return 1.3f;
	}

	protected override float railHalfHeight()
	{
		return 0.01f;
	}
}
