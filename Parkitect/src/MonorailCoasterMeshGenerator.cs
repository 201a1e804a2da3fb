/*
 * Builds a segment of a single-beam coaster whose track is one I-shaped profile swept along the
 * curve. prepare defines the 16-point profile and the collision and build-volume boxes. sampleAt
 * extrudes the beam at the centre point, the collision strip at the pivot and any lift extruders
 * at each sample point. getMesh bakes only the beam into the target object's local space, and
 * getCollisionMesh bakes the strip.
 */
using UnityEngine;

public class MonorailCoasterMeshGenerator : MeshGenerator
{
	private ShapeExtruder beamExtruder;

	private BoxExtruder collisionMeshExtruder;

	private const float buildVolumeWidth = 0.4f;

	private const float buildVolumeHeight = 0.65f;

	protected override void Initialize()
	{
		base.Initialize();
		// Matches the profile's full width of 2 × 0.061756 = 0.123512 to within rounding; the
		// collision box is trackWidth on each side.
		trackWidth = 0.12352f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		beamExtruder = new ShapeExtruder();
		// Symmetric I-section hanging below y = 0. It has a top flange 0.024429 deep with bevelled
		// outer corners, a web narrowed to x = ±0.041685, and a bottom flange 0.003296 thick, for
		// 0.109347 overall depth.
		beamExtruder.setShape(new Vector3[16]
		{
			new Vector3(0.060754f, 0f, 0f),
			new Vector3(0.061756f, -0.001221f, 0f),
			new Vector3(0.061756f, -0.023208f, 0f),
			new Vector3(0.060754f, -0.024429f, 0f),
			new Vector3(0.041685f, -0.024429f, 0f),
			new Vector3(0.041685f, -0.106051f, 0f),
			new Vector3(0.061756f, -0.106051f, 0f),
			new Vector3(0.061756f, -0.109347f, 0f),
			new Vector3(-0.061756f, -0.109347f, 0f),
			new Vector3(-0.061756f, -0.106051f, 0f),
			new Vector3(-0.041685f, -0.106051f, 0f),
			new Vector3(-0.041685f, -0.024429f, 0f),
			new Vector3(-0.060754f, -0.024429f, 0f),
			new Vector3(-0.061756f, -0.023208f, 0f),
			new Vector3(-0.061756f, -0.001221f, 0f),
			new Vector3(-0.060754f, 0f, 0f)
		}, true);
		beamExtruder.setUV(15, 14);
		collisionMeshExtruder = new BoxExtruder(trackWidth, trackWidth);
		// Build volume is a fixed 0.4 by 0.65 box with capped ends, independent of trackWidth.
		buildVolumeMeshExtruder = new BoxExtruder(0.4f, 0.65f);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(beamExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 position = trackPivot + normal * getCenterPointOffsetY();
		beamExtruder.extrude(position, tangentPoint, normal);
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			// Lift extruders are centred on the beam's extrusion point, lowered by half the chain
			// lift height.
			liftExtruder.extrude(position - normal * (chainLiftHeight / 2f), tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(beamExtruder).end(putMeshOnGO.transform.worldToLocalMatrix);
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
		return 0.11f;
	}

	public override float getSupportOffsetY()
	{
		return 0.115f;
	}

	protected override float getBuildVolumeOffsetY()
	{
		return -0.1f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.1f;
	}

	public override float getTunnelWidth()
	{
		return 0.38f;
	}

	public override float getTunnelHeight()
	{
		return 0.63f;
	}

	protected override float railHalfHeight()
	{
		return 0f;
	}
}
