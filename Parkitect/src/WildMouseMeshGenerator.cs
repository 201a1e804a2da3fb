/*
 * Builds a wild mouse track segment from two tubes swept along it, one on each side of the pivot,
 * plus a collision box and a build-volume box. prepare creates the extruders for each segment,
 * sampleAt gives them one frame per t, and getMesh and getCollisionMesh read them back, so prepare
 * must run first.
 */
using UnityEngine;

public class WildMouseMeshGenerator : MeshGenerator
{
	private TubeExtruder leftTubeExtruder;

	private TubeExtruder rightTubeExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float sideTubesRadius = 0.022835f;

	private const int sideTubesVertCount = 8;

	private const float buildVolumeHeight = 0.7f;

	protected override void Initialize()
	{
		base.Initialize();
		// sampleAt places the rails at ±trackWidth/2, which is ±0.188 here.
		this.trackWidth = 0.376f;
		this.crossBeamSpacing = 0.3f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = this.material;
		this.leftTubeExtruder = new TubeExtruder(0.022835f, 8);
		this.leftTubeExtruder.setUV(15, 14);
		this.rightTubeExtruder = new TubeExtruder(0.022835f, 8);
		this.rightTubeExtruder.setUV(15, 14);
		// The collision box spans the track width and is as tall as the tube radius, the value
		// railHalfHeight also returns.
		this.collisionMeshExtruder = new BoxExtruder(this.trackWidth, 0.022835f);
		// The build volume is as wide as the track (0.376) and 0.7 tall, with closed ends.
		this.buildVolumeMeshExtruder = new BoxExtruder(this.trackWidth, 0.7f);
		this.buildVolumeMeshExtruder.closeEnds = true;
		base.setModelExtruders(new Extruder[]
		{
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
		// For normal (0,1,0) and tangent (0,0,1) this side axis is (1,0,0), so the left rail lands
		// at x +0.188 and the right rail at x -0.188.
		Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 position = trackPivot + normalized * this.trackWidth / 2f;
		Vector3 position2 = trackPivot - normalized * this.trackWidth / 2f;
		// The center point is the pivot moved getCenterPointOffsetY along the normal; only the
		// lift extruders use it.
		Vector3 pivot = trackPivot + normal * this.getCenterPointOffsetY();
		this.leftTubeExtruder.extrude(position, tangentPoint, normal);
		this.rightTubeExtruder.extrude(position2, tangentPoint, normal);
		this.collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		foreach (Extruder extruder in this.liftExtruders)
		{
			// Lift extruders run a fixed 0.006 below the center point along the normal, rather
			// than at a fraction of the chain-lift height.
			extruder.extrude(pivot - normal * 0.006f, tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		// This adds nothing to the base behaviour.
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(new Extruder[]
		{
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

	public override float trackOffsetY()
	{
		return 0.2225f;
	}

	public override float getSupportOffsetY()
	{
		return 0.05f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.15f;
	}

	public override float getTunnelWidth()
	{
		return 0.7f;
	}

	public override float getTunnelHeight()
	{
		return 0.95f;
	}

	protected override float railHalfHeight()
	{
		// This matches the tube radius and the collision box height.
		return 0.022835f;
	}
}
