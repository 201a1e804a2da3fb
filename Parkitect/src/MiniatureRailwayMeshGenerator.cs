/*
 * Builds a segment of a small railway: two box rails, a wide flat board along the track, and
 * support frames of top beam, bottom beam and two poles. The frames are placed about every 0.5
 * units wherever the track clears its base. prepare creates the extruders and must run before
 * sampleAt, which extrudes the rails, board, collision strip and lift extruders at each sample
 * point. afterExtrusion adds the frames, and getMesh merges frames, rails and board into one mesh
 * for a single material.
 */
using System;
using UnityEngine;

public class MiniatureRailwayMeshGenerator : MeshGenerator
{
	private BoxExtruder leftBeamExtruder;

	private BoxExtruder rightBeamExtruder;

	private BoxExtruder supportConnectorExtruder;

	private BoxExtruder collisionMeshExtruder;

	private BoxExtruder boardMeshExtruder;

	public Material beamMaterial;

	private const float sideBeamWidth = 0.03159f;

	private const float sideBeamHeight = 0.03662f;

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

	protected override void Initialize()
	{
		base.Initialize();
		// Rails sit half of this, 0.13054, either side of the pivot; the collision strip is the
		// same width and the board twice as wide.
		trackWidth = 0.26108f;
	}

	public override void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.prepare(trackSegment, putMeshOnGO);
		// Set on every prepare, after base.prepare has run, not in Initialize.
		crossBeamSpacing = 0.25f;
		putMeshOnGO.GetComponent<Renderer>().sharedMaterial = material;
		leftBeamExtruder = new BoxExtruder(0.03159f, 0.03662f);
		leftBeamExtruder.setUV(0, 9);
		rightBeamExtruder = new BoxExtruder(0.03159f, 0.03662f);
		rightBeamExtruder.setUV(0, 9);
		collisionMeshExtruder = new BoxExtruder(trackWidth, 0.03662f);
		buildVolumeMeshExtruder = new BoxExtruder(trackWidth, 0.85f);
		buildVolumeMeshExtruder.closeEnds = true;
		supportConnectorExtruder = new BoxExtruder(0.0943f, 0.09284f);
		supportConnectorExtruder.setUV(15, 15);
		supportConnectorExtruder.closeEnds = true;
		// Board is 2 × 0.26108 = 0.52216 wide and 0.01 thick. sampleAt places it 0.03662 along the
		// normal above the pivot, which equals the rail height.
		boardMeshExtruder = new BoxExtruder(trackWidth * 2f, 0.01f);
		boardMeshExtruder.setUV(3, 0);
		// The support extruder is not passed to setModelExtruders here, though getMesh still
		// merges it.
		setModelExtruders(leftBeamExtruder, rightBeamExtruder, boardMeshExtruder);
	}

	public override void sampleAt(TrackSegment4 trackSegment, float t)
	{
		base.sampleAt(trackSegment, t);
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 side = Vector3.Cross(normal, tangentPoint).normalized;
		Vector3 position = trackPivot + normal * getCenterPointOffsetY();
		leftBeamExtruder.extrude(trackPivot + side * trackWidth / 2f, tangentPoint, normal);
		rightBeamExtruder.extrude(trackPivot - side * trackWidth / 2f, tangentPoint, normal);
		collisionMeshExtruder.extrude(trackPivot, tangentPoint, normal);
		boardMeshExtruder.extrude(trackPivot + normal * 0.03662f, tangentPoint, normal);
		foreach (Extruder liftExtruder in liftExtruders)
		{
			// Lift extruders use the centre point as is, with no lowering.
			liftExtruder.extrude(position, tangentPoint, normal);
		}
	}

	public override void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		base.afterExtrusion(trackSegment, putMeshOnGO);
		CrossedTiles crossedTiles = trackSegment.getCrossedTiles();
		// About one frame per 0.5 units: a length of 1.6 gives RoundToInt(3.2) = 3 and a spacing
		// of 0.5333. A length under 0.25 rounds to 0, gives infinite spacing, and the loop never
		// runs.
		int connectorCount = Mathf.RoundToInt(trackSegment.getLength() / 0.5f);
		float connectorSpacing = trackSegment.getLength() / connectorCount;
		// Starts one spacing in, so no frame stands at the segment start; with length 1.6 the
		// interior frames fall near 0.5333 and 1.0667.
		float distance = connectorSpacing;
		while (distance < trackSegment.getLength())
		{
			float tForDistance = trackSegment.getTForDistance(distance);
			distance += connectorSpacing;
			Vector3 normal = trackSegment.getNormal(tForDistance);
			Vector3 trackPivot = getTrackPivot(trackSegment.getPoint(tForDistance), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
			Vector3 side = Vector3.Cross(normal, tangentPoint).normalized;
			// Starts at the pivot height. It is replaced by the left rail tile's lowest-on-rails
			// height if that tile is crossed, then can only be raised by the right rail tile's,
			// through Max.
			float crossedTileY = trackPivot.y;
			Vector3 leftRailPoint = trackPivot + side * (getRailWidth() / 2f);
			Vector3 rightRailPoint = trackPivot - side * (getRailWidth() / 2f);
			float lowestRailY = Mathf.Min(leftRailPoint.y, rightRailPoint.y);
			int x = Mathf.FloorToInt(leftRailPoint.x);
			int z = Mathf.FloorToInt(leftRailPoint.z);
			if (crossedTiles.isCrossed(x, z))
			{
				crossedTileY = crossedTiles.getCrossedTile(x, z).getMinYOnRails();
			}
			x = Mathf.FloorToInt(rightRailPoint.x);
			z = Mathf.FloorToInt(rightRailPoint.z);
			if (crossedTiles.isCrossed(x, z))
			{
				crossedTileY = Mathf.Max(crossedTileY, crossedTiles.getCrossedTile(x, z).getMinYOnRails());
			}
			float supportBaseY = MathUtility.floorToNearest(crossedTileY, 0.5f);
			// Frames are built only when the lower rail point is more than 0.2 above the base and
			// the base is not below the terrain at the pivot.
			if (lowestRailY - supportBaseY > 0.2f && supportBaseY >= GameController.Instance.park.getHeightAt(trackPivot))
			{
				supportConnectorExtruder.closeEnds = true;
				supportConnectorExtruder.setWidth(0.0943f);
				supportConnectorExtruder.setHeight(0.09284f);
				supportConnectorExtruder.extrude(trackPivot + normal * 0.08744f - side * 0.4f, side, normal);
				supportConnectorExtruder.extrude(trackPivot + normal * 0.08744f + side * 0.4f, side, normal);
				supportConnectorExtruder.end();
				supportConnectorExtruder.setWidth(0.085f);
				supportConnectorExtruder.setHeight(0.08294f);
				Vector3 p = trackPivot + normal * 0.08744f;
				// Raising the bottom beam's centre by half its 0.08294 height puts its underside
				// on supportBaseY; the flattened side axis keeps it horizontal on a bank.
				p.y = supportBaseY + 0.04147f;
				Vector3 a = side;
				a.y = 0f;
				a.Normalize();
				supportConnectorExtruder.extrude(p - a * 0.525f, a, Vector3.down);
				supportConnectorExtruder.extrude(p + a * 0.525f, a, Vector3.down);
				supportConnectorExtruder.end();
				supportConnectorExtruder.closeEnds = false;
				Vector3 poleNormal = tangentPoint;
				poleNormal.y = 0f;
				supportConnectorExtruder.setWidth(0.05645f);
				supportConnectorExtruder.setHeight(0.05645f);
				Vector3 poleTop = trackPivot + normal * 0.08744f - side * 0.30893f;
				Vector3 position = poleTop;
				// Each foot is always 0.4725 from the bottom beam centre along the flat axis,
				// within the beam's 0.525 half length, whatever the bank. Each top stays at
				// 0.30893 along the banked side axis.
				position = p - a * 0.47249997f;
				position.y = supportBaseY;
				supportConnectorExtruder.extrude(poleTop, Vector3.down, poleNormal);
				supportConnectorExtruder.extrude(position, Vector3.down, poleNormal);
				supportConnectorExtruder.end();
				poleTop = trackPivot + normal * 0.08744f + side * 0.30893f;
				position = poleTop;
				position = p + a * 0.47249997f;
				position.y = supportBaseY;
				supportConnectorExtruder.extrude(poleTop, Vector3.down, poleNormal);
				supportConnectorExtruder.extrude(position, Vector3.down, poleNormal);
				supportConnectorExtruder.end();
			}
			// Runs for every sample, whether or not a frame was built.
			addExtruderUV2(supportConnectorExtruder, tForDistance);
		}
	}

	public override Mesh getMesh(GameObject putMeshOnGO)
	{
		return MeshCombiner.start().add(supportConnectorExtruder, leftBeamExtruder, rightBeamExtruder, boardMeshExtruder)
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

	public override float getCenterPointOffsetY()
	{
		return 0.01831f;
	}

	public override float trackOffsetY()
	{
		return 0.06692f;
	}

	public override float getTunnelOffsetY()
	{
		// 0.06692 - 0.01831 - 0.005 = 0.04361.
		return trackOffsetY() - railHalfHeight() - 0.005f;
	}

	public override float getTunnelWidth()
	{
		return 0.6f;
	}

	public override float getTunnelHeight()
	{
		return 0.92f;
	}

	protected override float railHalfHeight()
	{
		// Same 0.01831 as the centre point offset, which is half the 0.03662 rail height.
		return 0.01831f;
	}
}
