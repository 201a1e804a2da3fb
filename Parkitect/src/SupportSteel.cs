/*
 * Builds a steel support pillar from a track point down to the terrain, moving it sideways when
 * the spot is blocked. build applies supportOffset, turns preferredLocation and the curve
 * direction into a starting side, and determineSupportLocation then tries center, left and right
 * in a cycle. Each candidate is checked against Buildvolume collisions, and only a success updates
 * trueOrigin, bottom and trueBounds. Parts are then assembled under instance: a side connector if
 * the support moved, an angled part, a bounding box, a track connector, a top piece, a base, the
 * extruded shaft and the middle decorators. If no place fits, isVisible reports false; a collision
 * with a new object triggers a rebuild.
 */
using UnityEngine;

public class SupportSteel : SupportTrackedRide
{

	public enum SupportPartOrientation { NORMAL, VERTICAL }
	public enum SupportShape
	{
		TUBE,
		RECTANGULAR
	}

	public enum PreferredSupportLocation
	{
		CENTER,
		LEFT,
		RIGHT,
		INSIDE_CURVE,
		OUTSIDE_CURVE
	}

	/// <summary>
	/// The order CENTER, LEFT, RIGHT sets the cycle walked by determineSupportLocation.
	/// </summary>
	private enum SupportLocation
	{
		CENTER,
		LEFT,
		RIGHT,
	}

	public GameObject supportMiddleGO;
	public GameObject sideConnectorGO;
	public GameObject supportAngledGO;
	public GameObject supportTrackConnectorGO;

	public SupportPartOrientation trackConnectorOrientation;

	// The distance between consecutive support decorators.
	// Setting this to 0 produces one single decorator.
	[SerializeField]
	protected float middleDecoratorSpacings = 0;

	[Tooltip("The distance this support can be moved to the left/right to avoid obstacles")]
	[SerializeField]
	private float moveDistance = 0.6f;

	[SerializeField]
	private bool useTrackConnectorIfMoved = true;

	[Tooltip("Offsets the origin of the support")]
	public float supportOffset = 0;

	public SupportPartOrientation supportOffsetOrientation;

	[OnlyVisibleIf("supportShape", SupportShape.TUBE)]
	public float tubeRadius = 3.14f / 50;
	[OnlyVisibleIf("supportShape", SupportShape.TUBE)]
	public int tubeVertCount = 6;
	[OnlyVisibleIf("supportShape", SupportShape.TUBE)]
	public bool tubeSmoothFaces = true;

	[OnlyVisibleIf("supportShape", SupportShape.RECTANGULAR)]
	public float rectangleSize = 3.14f / 50;

	public SupportShape supportShape;

	public PreferredSupportLocation preferredLocation;

	/// <summary>
	/// This is the actual top of the pillar after the offset and any sideways move, while origin
	/// remains the point where the support meets the track.
	/// </summary>
	private Vector3 trueOrigin;
	private Bounds trueBounds;

	/// <summary>
	/// Stays false when every location fails, which keeps isVisible false.
	/// </summary>
	protected bool foundValidLocation;

	private SupportLocation location;

	protected override void onBecameInvisible(bool collidesWithNewObject)
	{
		base.onBecameInvisible(collidesWithNewObject);

		// A rebuild runs only when a new object collides and the support is allowed to move.
		if (collidesWithNewObject && moveDistance != 0)
		{
			rebuild();
		}
	}

	protected override bool build()
	{
		trueOrigin = origin;
		// NORMAL shifts the origin along the track normal. Any other orientation shifts it
		// straight down.
		if (supportOffsetOrientation == SupportPartOrientation.NORMAL)
		{
			trueOrigin += normal * supportOffset;
		}
		else
		{
			trueOrigin += Vector3.down * supportOffset;
		}

		Vector3 originalOrigin = trueOrigin;

		// This ground point below the offset origin is the pillar foot unless a successful move
		// replaces it.
		bottom = GameController.Instance.park.getTerrain(trueOrigin).getPoint(trueOrigin);

		// The width is the tube diameter or the rectangle side, depending on the shape.
		float supportWidth = tubeRadius * 2;
		if (supportShape == SupportShape.RECTANGULAR)
		{
			supportWidth = rectangleSize;
		}

		trueBounds = getBounds(trueOrigin, bottom, supportWidth);

		SupportLocation preferred = SupportLocation.CENTER;
		if (preferredLocation == PreferredSupportLocation.LEFT)
		{
			preferred = SupportLocation.LEFT;
		}
		else if (preferredLocation == PreferredSupportLocation.RIGHT)
		{
			preferred = SupportLocation.RIGHT;
		}
		else if (preferredLocation == PreferredSupportLocation.INSIDE_CURVE)
		{
			// For the inside-curve setting, a right curve means the right side; a left curve or a
			// straight track falls to LEFT, and OUTSIDE_CURVE likewise falls to RIGHT.
			if (trackShape == TrackShape.CURVE_RIGHT)
			{
				preferred = SupportLocation.RIGHT;
			}
			else
			{
				preferred = SupportLocation.LEFT;
			}
		}
		else if (preferredLocation == PreferredSupportLocation.OUTSIDE_CURVE)
		{
			if (trackShape == TrackShape.CURVE_RIGHT)
			{
				preferred = SupportLocation.LEFT;
			}
			else
			{
				preferred = SupportLocation.RIGHT;
			}
		}

		determineSupportLocation(preferred);

		transform.position = trueOrigin;
		// True after a successful side placement, or after a CENTER placement shifted along the
		// flattened normal.
		bool hasMoved = trueOrigin != originalOrigin;

		// create connecting part from side to top
		Vector3 toSide = left;
		if (hasMoved)
		{
			GameObject connector = Object.Instantiate(sideConnectorGO);
			connector.transform.parent = instance.transform;
			connector.transform.position = trueOrigin;
			connector.transform.forward = (origin - trueOrigin).normalized;

			// Once moved, the side direction points from the track point toward the new origin.
			// Otherwise it is left, with y zeroed in both cases.
			toSide = trueOrigin - origin;

			foreach (BoundingVolume volume in connector.GetComponentsInChildren<BoundingVolume>())
			{
				boundingVolumes.Add(volume);
			}
		}
		toSide.y = 0;
		toSide.Normalize();

		// create angled middle part
		if (supportAngledGO != null)
		{
			SupportAngledSteel angled = Object.Instantiate(supportAngledGO).GetComponent<SupportAngledSteel>();
			angled.origin = trueOrigin;
			// Half of toSide tilts the angled part. For example, direction (0,-1,0) and toSide
			// (1,0,0) give (0.5,-1,0), which normalizes to about (0.447,-0.894,0).
			angled.direction = (direction + toSide * 0.5f).normalized;
			angled.left = left;
			angled.normal = normal;
			angled.material = material;
			angled.transform.parent = instance.transform;
			angled.Initialize();
		}

		// add bounding volumes
		addBoundingBox(trueOrigin, trueBounds);

		// create connecting part from top to tracksegment
		if (supportTrackConnectorGO != null)
		{
			if (!hasMoved || useTrackConnectorIfMoved)
			{
				GameObject connector = Object.Instantiate(supportTrackConnectorGO);
				connector.transform.parent = instance.transform;
				connector.transform.position = origin;

				// LookRotation uses xAxis as up. VERTICAL keeps the connector upright, while
				// NORMAL aligns it with -normal.
				Vector3 xAxis = Vector3.up;
				if (trackConnectorOrientation == SupportPartOrientation.VERTICAL)
				{
					xAxis = Vector3.up;
				}
				else if (trackConnectorOrientation == SupportPartOrientation.NORMAL)
				{
					xAxis = -normal;
				}

				connector.transform.rotation = Quaternion.LookRotation(Vector3.Cross(-left, xAxis), xAxis);
			}
		}

		// add support top part
		if (supportTopGO != null && !hasMoved)
		{
			GameObject top = Object.Instantiate(supportTopGO);
			top.transform.parent = instance.transform;
			top.transform.position = trueOrigin;
			top.transform.up = Vector3.up;
		}

		// add support base
		if (supportBaseGO != null)
		{
			GameObject baseGo = Object.Instantiate(supportBaseGO);
			baseGo.transform.parent = instance.transform;
			baseGo.transform.position = bottom;
			baseGo.transform.up = Vector3.up;
		}

		// add material to GameObject
		instance.gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;

		// add main part consisting of (possibly intersecting) tubes
		Extruder e = getShapeExtruder();
		// The two extrusions are one straight segment from trueOrigin down to bottom. The mesh is
		// converted into instance's local space because these points are world positions.
		e.extrude(trueOrigin, Vector3.down, Vector3.forward);
		e.extrude(bottom, Vector3.down, Vector3.forward);

		Mesh m = e.getMesh(instance.transform.worldToLocalMatrix);
		MeshFilter f = instance.gameObject.AddComponent<MeshFilter>();
		f.sharedMesh = m;
		generatedMeshes.Add(m);

		// add middle tubes
		if (supportMiddleGO != null)
		{
			// Decorators start 0.6 above bottom and repeat every middleDecoratorSpacings while
			// more than 0.2 remains below the top. For example, with a height of 2 and a spacing
			// of 0.5, they sit at 0.6, 1.1 and 1.6. A spacing of 0 or less gives one decorator,
			// provided the height exceeds 0.8.
			float height = trueOrigin.y - bottom.y;

			float pos = 0.6f;
			while (height - pos > 0.2f)
			{
				GameObject middleTube = Object.Instantiate(supportMiddleGO);
				middleTube.transform.parent = instance.transform;
				middleTube.transform.position = bottom + Vector3.up * pos;
				middleTube.transform.up = Vector3.up;

				if (middleDecoratorSpacings <= 0)
				{
					break;
				}

				pos += middleDecoratorSpacings;
			}
		}

		return true;
	}

	private void determineSupportLocation(SupportLocation preferredLocation)
	{
		// The search starts at the preferred entry and wraps around, trying each location once.
		// For example, RIGHT tries RIGHT, then CENTER, then LEFT.
		SupportLocation[] locations = (SupportLocation[])System.Enum.GetValues(typeof(SupportLocation));

		int locationIndex = (int)preferredLocation;
		foundValidLocation = false;
		for (int i = 0; i < locations.Length; i++)
		{
			if (tryPlaceSupportAt(locations[locationIndex]))
			{
				foundValidLocation = true;
				break;
			}

			locationIndex++;
			locationIndex %= locations.Length;
		}
	}

	protected override bool isVisible()
	{
		if (!foundValidLocation)
		{
			return false;
		}

		return base.isVisible();
	}

	private bool tryPlaceSupportAt(SupportLocation location)
	{
		if (location == SupportLocation.CENTER)
		{
			// The normal is multiplied by inverted before its vertical part is measured, so the
			// upward case below depends on inverted's sign.
			float normalDotY = Vector3.Dot(normal * inverted, Vector3.up);

			// When the normal faces up and left rises more steeply than the normal, the pillar
			// moves out along the flattened normal by moveDistance. With a level tangent, this
			// means a roll beyond 45°.
			if (normalDotY > 0 && Mathf.Abs(Vector3.Dot(left, Vector3.up)) > normalDotY)
			{
				Vector3 normalFlat = normal;
				normalFlat.y = 0;
				normalFlat.Normalize();

				Vector3 newTrueOrigin = origin + normalFlat * moveDistance;

				LandPatch terrain = GameController.Instance.park.getTerrain(newTrueOrigin);
				if (terrain == null) return false;

				Vector3 newBottom = terrain.getPoint(newTrueOrigin);

				Bounds newTrueBounds = getBounds(newTrueOrigin, newBottom, tubeRadius * 2);

				if (Collisions.Instance.check(newTrueBounds, BoundingVolume.Layers.Buildvolume, newTrueOrigin) == null)
				{
					trueOrigin = newTrueOrigin;
					bottom = newBottom;
					trueBounds = newTrueBounds;
					return true;
				}
			}
			else
			{
				// The unshifted center is used only when the normal faces down. An up-facing
				// normal with a small bank fails.
				if (normalDotY < 0)
				{
					if (Collisions.Instance.check(trueBounds, BoundingVolume.Layers.Buildvolume, trueOrigin) == null)
					{
						return true;
					}
				}
			}
		}
		else if (location == SupportLocation.LEFT)
		{

			Vector3 leftFlat = left;
			leftFlat.y = 0;
			leftFlat.Normalize();

			// The candidate is moveDistance along the horizontal left direction. State is
			// committed only if the terrain exists and no Buildvolume collides.
			Vector3 newTrueOrigin = origin + leftFlat * moveDistance;

			LandPatch terrain = GameController.Instance.park.getTerrain(newTrueOrigin);
			if (terrain == null) return false;

			Vector3 newBottom = terrain.getPoint(newTrueOrigin);

			Bounds newTrueBounds = getBounds(newTrueOrigin, newBottom, tubeRadius * 2);

			if (Collisions.Instance.check(newTrueBounds, BoundingVolume.Layers.Buildvolume, newTrueOrigin) == null)
			{
				trueOrigin = newTrueOrigin;
				bottom = newBottom;
				trueBounds = newTrueBounds;
				return true;
			}
		}
		else if (location == SupportLocation.RIGHT)
		{
			Vector3 leftFlat = -left;
			leftFlat.y = 0;
			leftFlat.Normalize();

			// This mirrors the left case, using -left.
			Vector3 newTrueOrigin = origin + leftFlat * moveDistance;

			LandPatch terrain = GameController.Instance.park.getTerrain(newTrueOrigin);
			if (terrain == null) return false;

			Vector3 newBottom = terrain.getPoint(newTrueOrigin);

			Bounds newTrueBounds = getBounds(newTrueOrigin, newBottom, tubeRadius * 2);

			if (Collisions.Instance.check(newTrueBounds, BoundingVolume.Layers.Buildvolume, newTrueOrigin) == null)
			{
				trueOrigin = newTrueOrigin;
				bottom = newBottom;
				trueBounds = newTrueBounds;
				return true;
			}
		}

		return false;
	}

	protected Extruder getShapeExtruder()
	{
		Extruder extruder;

		// A TUBE shape uses a tube extruder with the configured vertex count and smoothing. Any
		// other shape uses a square box extruder.
		if (supportShape == SupportShape.TUBE)
		{
			extruder = new TubeExtruder(tubeRadius, tubeVertCount);
			((TubeExtruder)extruder).faceSmoothing = tubeSmoothFaces;
		}
		else
		{
			extruder = new BoxExtruder(rectangleSize, rectangleSize);
		}

		extruder.setUV(15, 15);
		return extruder;
	}
}
