/*
 * Starts a new tracked ride as a single one-tile station. The preview is a TrackedRide with a
 * Track4 and one Station segment whose straight curve runs along local X. build creates the real
 * ride at the tile centre, with its curve rotated by forward. onAfterBuild then opens the track
 * builder window for that ride, and Kill uses the end of its first segment to decide on
 * underground mode.
 */
using System.Collections.Generic;
using UnityEngine;
using Parkitect.UI;

public class TrackedRideBuilder : Builder
{
	public GameObject buildIndicatorGO;

	public GameObject buildIndicatorNoBuildGO;

	private TrackedRide builtRide;

	protected override void Start()
	{
		base.Start();
		// Water is always hittable, and terrain is added only for rides that are not restricted to
		// water.
		this.hitLayerMask = LayerMasks.WATER;
		TrackedRide trackedRide = builtObjectGO as TrackedRide;
		if (!trackedRide.canOnlyPlaceOnWater)
		{
			this.hitLayerMask = (this.hitLayerMask | LayerMasks.TERRAIN);
		}
	}

	protected override void instantiateBuildableObjectPreview()
	{
		TrackedRide trackedRide = GameObject.Instantiate(builtObjectGO as TrackedRide);
		trackedRide.canBeRefunded = false;
		trackedRide.dontSerialize = true;
		trackedRide.isPreview = true;
		trackedRide.Initialize();
		// The ghost is the preview ride itself, parented under this builder.
		this.ghost = trackedRide.gameObject;
		this.ghost.name = "Ghost";
		this.ghost.transform.parent = base.transform;

		Track4 track = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
		trackedRide.Track = track;
		track.dontSerialize = true;
		track.isPreview = true;
		track.Initialize();

		Vector3 localPosition = new Vector3(0, 0, 0);

		Station trackSegment = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Station>(Prefabs.Station);
		trackSegment.canBeRefunded = false;
		trackSegment.dontSerialize = true;
		trackSegment.isPreview = true;
		trackSegment.dontRenderTunnels = true;
	
		// create curve
		CubicBezier curve = new CubicBezier();
		// This is a straight line one unit long, from -0.5 to 0.5 on local X, with its control
		// points at the quarter marks.
		curve.p0 = localPosition + new Vector3(-0.5f, 0, 0);
		curve.p1 = localPosition + new Vector3(-0.25f, 0, 0);
		curve.p2 = localPosition + new Vector3(0.25f, 0, 0);
		curve.p3 = localPosition + new Vector3(0.5f, 0, 0);

		// add curve to track segment
		trackSegment.addCurve(curve);

		// The segment is added to the track at index 0 before it is initialised.
		track.addSegment(trackSegment, 0);
		trackSegment.Initialize();

		// Offsets the station platform block half a unit along local X.
		trackSegment.stationPlatformBlock.transform.localPosition = new Vector3(0.5f, 0f, 0f);

		this.actualBuiltObjects.Add(trackedRide);
		// The ride and segment are tracked as built objects; the track itself is not added.
		this.actualBuiltObjects.Add(trackSegment);
	}

	protected override void instantiateBuildIndicator()
	{
		this.buildIndicator = GameObject.Instantiate(buildIndicatorGO);
		this.buildIndicator.transform.parent = base.transform;

		GameObject gridProjector = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.gridCellProjectorGO);
		gridProjector.transform.parent = this.buildIndicator.transform;
		gridProjector.transform.localPosition = new Vector3() + new Vector3(0f, 1f, 0f);
	}

	protected override void instantiateNoBuildIndicator()
	{
		this.buildIndicator = GameObject.Instantiate(buildIndicatorNoBuildGO);
		this.buildIndicator.transform.parent = base.transform;
	}

	protected override void setBuildIndicatorForward()
	{
		// Turned 90° about the vertical axis relative to forward.
		this.buildIndicator.transform.forward = Quaternion.AngleAxis(90f, Vector3.up) * forward;
	}

	protected override Vector3 getAutoRotation()
	{
		return Vector3.zero;
	}

	protected override Vector3 makeValidPreviewPosition(Vector3 position)
	{
		// Preview positions snap to the tile centre (3.7 → 3.5). Build positions snap to the tile
		// corner (3.7 → 3), and build adds 0.5 back, so both end at the same centre.
		return new Vector3((float)((int)position.x) + 0.5f, this.getRoundedHeight(position.y), (float)((int)position.z) + 0.5f);
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		position = new Vector3((float)((int)position.x), this.getRoundedHeight(position.y), (float)((int)position.z));
		return position;
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		Vector3 tileCenterPos = position + new Vector3(0.5f, 0, 0.5f);

		TrackedRide trackedRide = GameObject.Instantiate(builtObjectGO as TrackedRide);
		trackedRide.transform.position = tileCenterPos;
		trackedRide.Initialize();

		// create track
		Track4 track = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
		trackedRide.Track = track;
		track.Initialize();

		// create track segment
		TrackSegment4 segment1 = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackSegment4>(Prefabs.Station);

		Quaternion rot = Quaternion.LookRotation(this.forward);

		// create curve
		CubicBezier curve = new CubicBezier();
		// rot maps local X into the ride's frame. With forward equal to Vector3.forward it is the
		// identity, and the curve runs from x - 0.5 to x + 0.5 through the tile centre.
		curve.p0 = tileCenterPos + rot * new Vector3(-0.5f, 0, 0);
		curve.p1 = tileCenterPos + rot * new Vector3(-0.25f, 0, 0);
		curve.p2 = tileCenterPos + rot * new Vector3(0.25f, 0, 0);
		curve.p3 = tileCenterPos + rot * new Vector3(0.5f, 0, 0);

		// add curve to track segment
		segment1.addCurve(curve);

		track.addSegment(segment1, 0);
		segment1.Initialize();

		// The ride is yielded before its segment.
		yield return trackedRide;
		yield return segment1;
	}

	protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask)
	{
		BuilderMousePositionInfo builderMousePositionInfo = base.getHitInfo(mousePosition, layerMask);
		if(builderMousePositionInfo.hitLayerMask == LayerMasks.TERRAIN)
		{
			// On terrain hits the height becomes the highest point of the patch. The 0.0001 nudge
			// makes a hit exactly on a tile border read the tile toward +X/+Z.
			LandPatch terrain = gameController.park.getTerrain(builderMousePositionInfo.hitPosition + new Vector3(0.0001f, 0f, 0.0001f));
			builderMousePositionInfo.hitPosition.y = terrain.getHighestHeight();
		}
		return builderMousePositionInfo;
	}

	protected override void onAfterBuild(BuildableObject builtObjectInstance)
	{
		TrackedRide trackedRideInstance = builtObjectInstance as TrackedRide;
		// build also yields the station segment, which fails this cast and is ignored here.
		if (trackedRideInstance == null)
		{
			return;
		}
		this.builtRide = trackedRideInstance;
		UIWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(ScriptableSingleton<UIAssetManager>.Instance.trackBuilderWindowGO, null);
		TrackBuilder trackBuilder = window.GetComponent<TrackBuilder>();
		trackBuilder.stationToggle.isOn = true;
		trackBuilder.onStartEditing(trackedRideInstance);
		// Keeps the terrain grid and underground mode on, because track editing continues in the
		// opened window.
		this.shouldDisableTerrainGridAndUndergroundMode = false;
	}

	protected override void Kill()
	{
		base.Kill();
		if (this.builtRide != null)
		{
			// After the base teardown, the park re-checks underground mode using the tunnel bottom
			// sampled at the end (t = 1) of the ride's first segment.
			TrackSegment4 trackSegment = this.builtRide.Track.trackSegments[0];
			gameController.park.checkForceEnableUndergroundMode(this.builtRide.meshGenerator.getTunnelSampleBottom(trackSegment, trackSegment.getPoint(1f, 0), trackSegment.getNormal(1f)));
		}
	}

	protected override void startAnimateSpawn(BuildableObject buildObjectInstance)
	{ 
	}
}
