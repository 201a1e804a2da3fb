/*
 * Builds the mesh for one track segment of a two-rail coaster: box rails, a flat collision strip
 * and, where the track stands high enough, support frames made of beams and poles. prepare creates
 * every extruder and the random generator, so it must run before the others. sampleAt is then
 * called at each sample point to extrude the rails, the collision strip and any lift extruders.
 * afterExtrusion walks the segment about every 0.5 units to add supports, and getMesh and
 * getCollisionMesh bake the collected geometry into the target object's local space.
 */
using System;
using UnityEngine;

public class MineTrainCoasterMeshGenerator : MeshGenerator
{
	private BoxExtruder leftBeamExtruder;

	private BoxExtruder rightBeamExtruder;

	/// <summary>
	/// One extruder draws every support part: top beam, bottom beam and two poles. Its width,
	/// height and closeEnds are changed before each part, and end() is called after each.
	/// </summary>
	private BoxExtruder supportConnectorExtruder;

	private BoxExtruder collisionMeshExtruder;

	/// <summary>
	/// Crossbeam prefabs picked at random by getCrossbeamVariation; the array needs at least one
	/// entry for that pick to return an element.
	/// </summary>
	public GameObject[] crossBeamGOs;

	public Material beamMaterial;

	private const float sideBeamWidth = 0.04782f;

	private const float sideBeamHeight = 0.03054f;

	private const float supportConnectorTopBeamWidth = 0.0943f;

	private const float supportConnectorTopBeamHeight = 0.09284f;

	private const float supportConnectorTopBeamLength = 0.8f;

	private const float supportConnectorTopBeamOffsetY = 0.08744f;

	private const float supportConnectorBottomBeamWidth = 0.085f;

	private const float supportConnectorBottomBeamHeight = 0.08294f;

	private const float supportConnectorBottomBeamLength = 1.05f;

	private const float supportConnectorPoleWidth = 0.05645f;

	private const float supportConnectorPoleOffset = 0.30893f;

	private const float buildVolumeHeight = 0.85f;

	private System.Random randomGenerator;

	protected override void Initialize()
	{
		base.Initialize();
		trackWidth = 0.34406f;
		crossBeamSpacing = 0.16666667f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		// The seed is the rounded product of the segment's x, y and z, so a segment at the same
		// position always picks the same crossbeams. For example, (2, 1.5, 3) gives seed 9, and
		// any zero coordinate gives seed 0.
		randomGenerator = new System.Random(Mathf.RoundToInt(trackSegment.transform.position.x * trackSegment.transform.position.y * trackSegment.transform.position.z));
		putMeshOnGO.GetComponent<Renderer>().sharedMaterials = new Material[2]
		{
			material,
			beamMaterial
		};
		leftBeamExtruder = new BoxExtruder(0.04782f, 0.03054f);
		leftBeamExtruder.setUV(0, 9);
		rightBeamExtruder = new BoxExtruder(0.04782f, 0.03054f);
		rightBeamExtruder.setUV(0, 9);
		// Constructed at the top beam's size; afterExtrusion sets the size again before each part
		// anyway.
		supportConnectorExtruder = new BoxExtruder(0.0943f, 0.09284f);
		supportConnectorExtruder.setUV(15, 15);
		supportConnectorExtruder.closeEnds = true;
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.03054f);
		buildVolumeMeshExtruder = new BoxExtruder(getRailWidth(), 0.85f);
		buildVolumeMeshExtruder.closeEnds = true;
		setModelExtruders(leftBeamExtruder, rightBeamExtruder, supportConnectorExtruder);
	}

	protected override Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
	{
		Extruder extruder = base.instantiateLiftExtruder(trackSegment);
		extruder.setUV(0, 9);
		return extruder;
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		// Unit vector across the track, perpendicular to both normal and tangent; each rail sits
		// half a trackWidth, 0.17203, from the pivot along it.
		Vector3 sideDirection = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 leftBeamPosition = trackPivot + sideDirection * trackWidth / 2f;
		Vector3 rightBeamPosition = trackPivot - sideDirection * trackWidth / 2f;
		Vector3 centerPosition = trackPivot + normal * getCenterPointOffsetY();
		leftBeamExtruder.extrude(leftBeamPosition, tangentPoint, normal);
		rightBeamExtruder.extrude(rightBeamPosition, tangentPoint, normal);
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			liftExtruder.extrude(centerPosition - normal * 0.006f, tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		CrossedTiles crossedTiles = trackSegment.getCrossedTiles();
		// Supports fall about every 0.5 units: a length of 2.3 gives RoundToInt(4.6) = 5, spaced
		// 0.46 apart. A length under 0.25 rounds to 0 and makes the spacing infinite, so the loop
		// runs once, at distance 0.
		int supportCount = Mathf.RoundToInt(trackSegment.getLength() / 0.5f);
		float supportSpacing = trackSegment.getLength() / supportCount;
		float distance = 0f;
		// Starts at distance 0, so the segment start gets a support sample. The strict test skips
		// a sample that lands exactly on the full length.
		while (distance < trackSegment.getLength())
		{
			float tForDistance = trackSegment.getTForDistance(distance);
			distance += supportSpacing;
			Vector3 normal = trackSegment.getNormal(tForDistance);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(tForDistance), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
			Vector3 sideDirection = Vector3.Cross(normal, tangentPoint).normalized;
			// Starts at the pivot height. If the tile under the left rail edge is crossed, its
			// lowest-on-rails height replaces that value outright; the right edge's tile can then
			// only raise it, through Max.
			float minYOnRails = trackPivot.y;
			Vector3 leftEdge = trackPivot + sideDirection * (getRailWidth() / 2f);
			Vector3 rightEdge = trackPivot - sideDirection * (getRailWidth() / 2f);
			float lowestRailY = Mathf.Min(leftEdge.y, rightEdge.y);
			int x = Mathf.FloorToInt(leftEdge.x);
			int z = Mathf.FloorToInt(leftEdge.z);
			if (crossedTiles.isCrossed(x, z))
			{
				minYOnRails = crossedTiles.getCrossedTile(x, z).getMinYOnRails();
			}
			x = Mathf.FloorToInt(rightEdge.x);
			z = Mathf.FloorToInt(rightEdge.z);
			if (crossedTiles.isCrossed(x, z))
			{
				minYOnRails = Mathf.Max(minYOnRails, crossedTiles.getCrossedTile(x, z).getMinYOnRails());
			}
			float supportBaseY = MathUtility.floorToNearest(minYOnRails, 0.5f);
			// A support is built only when the lower rail edge, which is the lower side on a bank,
			// is more than 0.2 above the support base and that base is not below the terrain at
			// the pivot.
			if (lowestRailY - supportBaseY > 0.2f && supportBaseY >= GameController.Instance.park.getHeightAt(trackPivot))
			{
				supportConnectorExtruder.closeEnds = true;
				supportConnectorExtruder.setWidth(0.0943f);
				supportConnectorExtruder.setHeight(0.09284f);
				supportConnectorExtruder.extrude(trackPivot + normal * 0.08744f - sideDirection * 0.4f, sideDirection, normal);
				supportConnectorExtruder.extrude(trackPivot + normal * 0.08744f + sideDirection * 0.4f, sideDirection, normal);
				supportConnectorExtruder.end();
				supportConnectorExtruder.setWidth(0.085f);
				supportConnectorExtruder.setHeight(0.08294f);
				Vector3 p = trackPivot + normal * 0.08744f;
				// Raising the bottom beam's centre by half its 0.08294 height, 0.04147, puts its
				// underside on supportBaseY.
				p.y = supportBaseY + 0.04147f;
				// Side axis flattened so the bottom beam stays horizontal on a bank; its half
				// length 0.525 gives the full 1.05.
				Vector3 a = sideDirection;
				a.y = 0f;
				a.Normalize();
				supportConnectorExtruder.extrude(p - a * 0.525f, a, Vector3.down);
				supportConnectorExtruder.extrude(p + a * 0.525f, a, Vector3.down);
				supportConnectorExtruder.end();
				supportConnectorExtruder.closeEnds = false;
				Vector3 flatTangent = tangentPoint;
				flatTangent.y = 0f;
				supportConnectorExtruder.setWidth(0.05645f);
				supportConnectorExtruder.setHeight(0.05645f);
				Vector3 poleTop = trackPivot + normal * 0.08744f - sideDirection * 0.30893f;
				Vector3 p2 = poleTop;
				// When sideDirection dips more than 0.1, the pole at -sideDirection is on the
				// raised side. Its foot moves to 0.4725 from the bottom beam centre along the flat
				// axis, inside the beam's 0.525 half length, instead of lying straight below its
				// top. The pole on the other side keeps its foot under its top.
				if (sideDirection.y < -0.1f)
				{
					p2 = p - a * 0.47249997f;
				}
				p2.y = supportBaseY;
				supportConnectorExtruder.extrude(poleTop, Vector3.down, flatTangent);
				supportConnectorExtruder.extrude(p2, Vector3.down, flatTangent);
				supportConnectorExtruder.end();
				poleTop = trackPivot + normal * 0.08744f + sideDirection * 0.30893f;
				p2 = poleTop;
				// Mirror case: a bank the other way moves the foot of the pole at +sideDirection.
				if (sideDirection.y > 0.1f)
				{
					p2 = p + a * 0.47249997f;
				}
				p2.y = supportBaseY;
				supportConnectorExtruder.extrude(poleTop, Vector3.down, flatTangent);
				supportConnectorExtruder.extrude(p2, Vector3.down, flatTangent);
				supportConnectorExtruder.end();
			}
			// Runs for every sample, whether or not a support was built there.
			addExtruderUV2(supportConnectorExtruder, tForDistance);
		}
	}

	protected override GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		return crossBeamGOs[randomGenerator.Next(0, crossBeamGOs.Length)];
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(supportConnectorExtruder).add(leftBeamExtruder, rightBeamExtruder)
			.end(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Mesh getCollisionMesh(GameObject putMeshOnGO)
	{
		return collisionMeshExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix);
	}

	public override Extruder getBuildVolumeMeshExtruder()
	{
		return buildVolumeMeshExtruder;
	}

	/// <summary>
	/// 0.01527 is half the 0.03054 rail height, the same value railHalfHeight returns.
	/// </summary>
	public override float getCenterPointOffsetY()
	{
		return 0.01527f;
	}

	public override float trackOffsetY()
	{
		return 0.065f;
	}

	public override float getTunnelOffsetY()
	{
		return 0.045f;
	}

	public override float getTunnelWidth()
	{
		return 0.9f;
	}

	public override float getTunnelHeight()
	{
		return 0.9f;
	}

	public override float getRailWidth()
	{
		return 0.55f;
	}

	protected override float railHalfHeight()
	{
		return 0.01527f;
	}
}
