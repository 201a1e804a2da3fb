/*
 * A component placed at parameter t along a track segment that decides whether a support belongs
 * there and which support prefab to spawn, and it rebuilds whenever the terrain changes. rebuild
 * works out the tube-middle point, offset sideways by sideOffset, and drops the support when there
 * is no terrain, when clearance is 0.25 or less, or when the normal is almost horizontal. It then
 * picks a configuration by height. If the chosen index matches the active one, the existing
 * support is rebuilt in place; otherwise the existing support is destroyed and a new one is
 * created through the overridable instantiateSupport. When collectTrackSegmentInfo is false, the
 * geometry and height checks are skipped and the first configured setting is used, if there is
 * one.
 */
using System;
using UnityEngine;

public class SupportLocation : MonoBehaviour, ITerraformListener
{

	[NonSerialized]
	public TrackSegment4 trackSegment;
	[NonSerialized]
	public float t;
	[NonSerialized]
	public float sideOffset;

	private Support supportInstance;
	private BoundingBox boundingBox;

	/// <summary>
	/// -1 means no support is active. Because a selected index is never negative, the next rebuild
	/// is forced to create a fresh support.
	/// </summary>
	private int activeSupportConfigurationIndex = -1;

	protected bool collectTrackSegmentInfo = true;

	protected virtual void Awake()
	{
		boundingBox = gameObject.AddComponent<BoundingBox>();
		boundingBox.layers |= BoundingVolume.Layers.Support;
		// A tiny 0.1 box on the Support layer marks this location.
		boundingBox.setBounds(new Bounds { size = Vector3.one * 0.1f });
	}

	public void onTerraformed()
	{
		rebuild();
	}

	public void rebuild()
	{
		MeshGenerator meshGenerator = trackSegment.track.TrackedRide.meshGenerator;

		Vector3 centerPoint = Vector3.zero, normal = Vector3.zero, tanget = Vector3.zero, left = Vector3.zero, centerTubeMiddle = Vector3.zero;

		float height = 0;

		if (collectTrackSegmentInfo)
		{
			//compute position + orientation
			normal = trackSegment.getNormal(t);
			centerPoint = meshGenerator.getTrackPivot(trackSegment.getPoint(t), normal);
			tanget = trackSegment.getTangentPoint(t);
			left = Vector3.Cross(normal, tanget).normalized;

			// The point lies along the normal by the mesh generator's center and support offsets,
			// then moves sideways along left by sideOffset.
			centerTubeMiddle = centerPoint + normal * (meshGenerator.getCenterPointOffsetY() + meshGenerator.getSupportOffsetY()) + left * sideOffset;

			// check for intersection with ground. Intersections -> no support
			transform.parent = trackSegment.transform;
			transform.position = centerTubeMiddle;

			LandPatch terrain = GameController.Instance.park.getTerrain(centerTubeMiddle);
			if (terrain == null)
			{
				destroySupport();
				return;
			}
			height = centerTubeMiddle.y - terrain.getPoint(centerTubeMiddle).y;

			if (height <= 0.25f)
			{
				//tetrisblock inside the ground
				destroySupport();
				return;
			}

			if (Mathf.Abs(Vector3.Dot(Vector3.down, normal)) < 0.01f)
			{
				//tetrisblock pointed 90° towards the ground
				destroySupport();
				return;
			}

		}

		// select support

		SupportConfiguration supportConfiguration = trackSegment.track.TrackedRide.supportConfiguration;

		Support supportPrefab = null;

		// what confiturations are valid at this height?
		// determine the latest one, use that if height gets below the next one
		int usedConfigurationIndex = 0;

		if (collectTrackSegmentInfo)
		{
			// The loop keeps the last setting whose minimum height is met. For example, with
			// minima 0, 2 and 5 and a height of 3, it selects index 1. If no minimum is met, the
			// prefab stays null and the index stays 0.
			for (int i = 0; i < supportConfiguration.supportSettings.Length; i++)
			{
				SupportSettings setting = supportConfiguration.supportSettings[i];

				if (height >= setting.minimumHeightAboveGround)
				{
					supportPrefab = setting.supportGO;
					usedConfigurationIndex = i;
				}
			}
		}
		else if(supportConfiguration.supportSettings.Length > 0)
		{
			supportPrefab = supportConfiguration.supportSettings[0].supportGO;
		}

		//rebuild if there is a support, selected as good as possible
		if (activeSupportConfigurationIndex == usedConfigurationIndex && supportInstance != null)
		{
			supportInstance.rebuild();
			return;
		}

		destroySupport();

		if (supportPrefab != null)
		{
			supportInstance = instantiateSupport(supportPrefab, meshGenerator, trackSegment, t, centerPoint, normal, tanget, left, centerTubeMiddle);
			supportInstance.transform.parent = transform;
			supportInstance.Initialize();
			activeSupportConfigurationIndex = usedConfigurationIndex;
		}
	}

	/// <summary>
	/// Resetting the index ensures the next selection spawns a new support instead of rebuilding
	/// one.
	/// </summary>
	private void destroySupport()
	{
		if (supportInstance != null)
		{
			trackSegment.DestroyPart(supportInstance.gameObject);
		}
		activeSupportConfigurationIndex = -1;
	}

	protected virtual Support instantiateSupport(Support supportGO, MeshGenerator meshGenerator, TrackSegment4 trackSegment, float t, Vector3 point, Vector3 normal, Vector3 tangent, Vector3 left, Vector3 centerTubeMiddle)
	{
		SupportTrackedRide support = UnityEngine.Object.Instantiate(supportGO) as SupportTrackedRide;
		support.origin = centerTubeMiddle;
		support.direction = Vector3.down;
		support.left = left;
		support.tangent = tangent;
		support.normal = normal;
		support.inverted = meshGenerator.getInverted();
		support.track = trackSegment.track;

		if (collectTrackSegmentInfo)
		{
			// The tangent at t - 0.05 crossed with the current tangent gives a vector whose
			// vertical part carries the turn direction. A positive value marks a right curve, a
			// negative value a left curve, and exactly zero a straight track.
			Vector3 forwardPlus = trackSegment.getTangentPoint(t - 0.05f);
			Vector3 up = Vector3.Cross(forwardPlus, tangent);
			float angle = Vector3.Dot(up, Vector3.up);

			if (angle > 0)
			{
				support.trackShape = SupportPillar.TrackShape.CURVE_RIGHT;
			}
			else if (angle < 0)
			{
				support.trackShape = SupportPillar.TrackShape.CURVE_LEFT;
			}
			else
			{
				support.trackShape = SupportPillar.TrackShape.STRAIGHT;
			}
		}

		return support;
	}
}
