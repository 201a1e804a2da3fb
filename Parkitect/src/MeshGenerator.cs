/*
 * Builds the per-segment geometry and attachments of a tracked ride: lift, launch and brake
 * extruders, a box extrusion for the build volume, crossbeams, friction wheels, indicators and
 * deco score trackers. The extruder fields are reset in prepare and then read by sampleAt and
 * afterExtrusion, so prepare must run first for each segment. afterSamplingAt tags newly added
 * model-extruder vertices with the sample's t. afterMeshGeneration then merges crossbeams and
 * destroys the temporary meshes. Subclasses supply railHalfHeight, trackOffsetY and the mesh
 * getters, and the offset getters place everything relative to getTrackPivot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class MeshGenerator : ScriptableObject
{
	/// <summary>
	/// One crossbeam mesh with its world-space transform, collected until all beams are combined
	/// into one mesh.
	/// </summary>
	protected struct CrossbeamInstance
	{
		public Mesh mesh;

		public Matrix4x4 transform;
	}

	/// <summary>
	/// Because the lists are references, copies of this struct passed by value still fill the same
	/// lists. uv2 holds one entry per crossbeam vertex, in instance order, so it lines up with the
	/// combined mesh.
	/// </summary>
	protected struct CrossbeamData
	{
		public List<CrossbeamInstance> crossbeamInstances;

		public List<Vector2> uv2;

		public void addInstance(Mesh mesh, Matrix4x4 transform)
		{
			CrossbeamInstance crossbeamInstance = default(CrossbeamInstance);
			crossbeamInstance.mesh = mesh;
			crossbeamInstance.transform = transform;
			crossbeamInstances.Add(crossbeamInstance);
		}
	}

	/// <summary>
	/// Picks which prefab to use for the beam with the given index along the segment.
	/// </summary>
	protected delegate GameObject CrossbeamVariation(TrackSegment4 trackSegment, int beamNumber);

	public SupportInstantiator supportInstantiator;

	public TunnelMeshGenerator tunnelMeshGenerator;

	public Material material;

	public Material liftMaterial;

	public GameObject crossBeamGO;

	public GameObject frictionWheelsGO;

	public GameObject lsmFinGO;

	public StationPlatform stationPlatformGO;

	public GameObject stationHandRailGO;

	public float stationHandrailOffset = 0.485f;

	public float heartlineOffset;

	public StationStateDisplay stationStateDisplayGO;

	public TrackSegmentRotationIndicator rotationIndicatorGO;

	public GameObject targetVelocityIndicatorGO;

	public Color[] customColors;

	/// <summary>
	/// Set to null by prepare; lift meshes are built from liftExtruders instead.
	/// </summary>
	[Obsolete("Use instantiateLiftExtruder override")]
	protected Extruder liftExtruder;

	/// <summary>
	/// Cleared in prepare and filled with at most one extruder by the base class. Each entry
	/// becomes a ChainLift child in afterExtrusion, and a non-empty list disables lift friction
	/// wheels through useFrictionWheels.
	/// </summary>
	protected List<Extruder> liftExtruders = new List<Extruder>();

	protected LSMExtruder lsmExtruder;

	protected BrakeExtruder brakeExtruder;

	protected BoxExtruder buildVolumeMeshExtruder;

	[NonSerialized]
	protected float chainLiftWidth = 0.06f;

	[NonSerialized]
	protected float chainLiftHeight = 0.02f;

	/// <summary>
	/// Target spacing only; the beam methods stretch it so that a whole number of beams fits the
	/// segment length.
	/// </summary>
	[NonSerialized]
	protected float crossBeamSpacing = 0.5f;

	[NonSerialized]
	protected float frictionWheelSpacing = 0.3f;

	[NonSerialized]
	protected float liftFrictionWheelSpacing = 0.6f;

	[NonSerialized]
	protected bool bendCrossBeamsToTrackShape;

	/// <summary>
	/// Meshes that are needed only until the crossbeams are combined; afterMeshGeneration destroys
	/// them and clears the list.
	/// </summary>
	[NonSerialized]
	protected List<Mesh> cleanedUpMeshes = new List<Mesh>();

	/// <summary>
	/// Set by subclasses through setModelExtruders; a null value skips uv2 tagging and the end()
	/// calls.
	/// </summary>
	[NonSerialized]
	private Extruder[] modelExtruders;

	public float trackWidth { get; protected set; }

	public bool createUnderwaterTunnels { get; protected set; }

	protected MeshGenerator()
	{
	}

	/// <summary>
	/// The defaults are assigned before Initialize, so a subclass that sets trackWidth or
	/// createUnderwaterTunnels there overrides them.
	/// </summary>
	public void OnEnable()
	{
		trackWidth = 0.5f;
		createUnderwaterTunnels = true;
		Initialize();
	}

	protected virtual void Initialize()
	{
	}

	public virtual void prepare(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		// A rise of more than 0.1 marks the segment itself as a lift hill; this code sets the flag
		// but never clears it.
		if (trackSegment.track.TrackedRide.everyUpIsLift && trackSegment.getEndpoint().y - trackSegment.getStartpoint().y > 0.1f)
		{
			trackSegment.isLifthill = true;
		}
		liftExtruders.Clear();
		liftExtruder = null;
		// A lift mesh is built for chain lifts, or when there is no friction wheel prefab to show
		// instead. If the override returns null, no mesh is added and useFrictionWheels stays
		// true.
		if (trackSegment.isLifthill && (trackSegment.usesChainLift() || frictionWheelsGO == null))
		{
			Extruder extruder = instantiateLiftExtruder(trackSegment);
			if (extruder != null)
			{
				liftExtruders.Add(extruder);
			}
		}
		lsmExtruder = null;
		if (trackSegment.isLaunch)
		{
			lsmExtruder = instantiateLSMExtruder(trackSegment);
		}
		brakeExtruder = null;
		// Starts the brake strip at t = 0 for brake and station segments, but only when the ride
		// allows brakes.
		if (useBrakeGraphics(trackSegment) && (trackSegment.isBrake() || trackSegment is Station))
		{
			Vector3 normal = trackSegment.getNormal(0f);
			Vector3 point = getTrackPivot(trackSegment.getPoint(0f), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(0f);
			brakeExtruder = new BrakeExtruder(point, tangentPoint, normal);
		}
		if (tunnelMeshGenerator != null)
		{
			tunnelMeshGenerator.prepare(trackSegment);
		}
	}

	protected void setModelExtruders(params Extruder[] modelExtruders)
	{
		this.modelExtruders = modelExtruders;
	}

	public virtual void sampleAt(TrackSegment4 trackSegment, float t)
	{
		if (tunnelMeshGenerator != null)
		{
			tunnelMeshGenerator.sampleAt(trackSegment, t);
		}
		if (lsmExtruder != null)
		{
			lsmExtruder.sampleAt(trackSegment, t);
		}
		// Block brakes and stations are skipped here because afterExtrusion lays out their brakes
		// as separate pads.
		if (brakeExtruder != null && !(trackSegment is BlockBrake) && !(trackSegment is Station))
		{
			Vector3 normal = trackSegment.getNormal(t);
			Vector3 point = getTrackPivot(trackSegment.getPoint(t), normal) + normal * getFrictionWheelOffsetY();
			Vector3 tangentPoint = trackSegment.getTangentPoint(t);
			brakeExtruder.sampleAt(point, tangentPoint, normal);
		}
	}

	/// <summary>
	/// Pads each model extruder's uv2 up to its vertex count with (t, 0). Only the vertices added
	/// since the previous call receive this sample's t. If uv2 already has as many entries as there
	/// are vertices, nothing is added.
	/// </summary>
	public void afterSamplingAt(TrackSegment4 trackSegment, float t)
	{
		if (modelExtruders != null)
		{
			Extruder[] extruders = modelExtruders;
			foreach (Extruder extruder in extruders)
			{
				addExtruderUV2(extruder, t);
			}
		}
	}

	protected void addExtruderUV2(Extruder extruder, float t)
	{
		while (extruder.uv2.Count < extruder.vertices.Count)
		{
			extruder.uv2.Add(new Vector2(t, 0f));
		}
	}

	public virtual void afterExtrusion(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		if (modelExtruders != null)
		{
			Extruder[] extruders = modelExtruders;
			foreach (Extruder extruder in extruders)
			{
				extruder.end();
			}
			// end() can add closing vertices, and this call tags them with t = 1.
			afterSamplingAt(trackSegment, 1f);
		}
		if (trackSegment.isLifthill)
		{
			foreach (Extruder liftExtruder in liftExtruders)
			{
				// The lift mesh is converted into putMeshOnGO's local space, so the child must sit
				// at zero local position with identity rotation to line up.
				GameObject gameObject = new GameObject("ChainLift");
				if (trackSegment.track != null)
				{
					ChainLiftAnimator chainLiftAnimator = gameObject.AddComponent<ChainLiftAnimator>();
					chainLiftAnimator.setTrackedRide(trackSegment.track.TrackedRide);
				}
				MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				meshRenderer.sharedMaterials = getLiftMaterials();
				MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
				(meshFilter.mesh = liftExtruder.getMesh(putMeshOnGO.transform.worldToLocalMatrix)).RecalculateBounds();
				gameObject.transform.parent = putMeshOnGO.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localRotation = Quaternion.identity;
			}
			// With the base useFrictionWheels, lift wheels appear only when no lift extruder was
			// created.
			if (useFrictionWheels() && frictionWheelsGO != null)
			{
				addLiftFrictionWheels(trackSegment, putMeshOnGO);
			}
		}
		if (brakeExtruder != null)
		{
			if (trackSegment is BlockBrake || trackSegment is Station)
			{
				// Pads and wheels alternate, and each cycle covers length / brakeCount. Example
				// with length 3.7: brakeCount = 3 and brakeLength = 1.2333 − 0.3 = 0.9333. In each
				// pass a wheel goes 0.15 in, a pad starts 0.15 later, and the pad runs 0.9333
				// before end() closes it. Distance goes 0 → 1.2333 → 2.4667 → 3.7, so three pads
				// are made.
				float brakeDistance = 0f;
				int brakeCount = (int)trackSegment.getLength();
				float brakeLength = trackSegment.getLength() / brakeCount - frictionWheelSpacing;
				while (brakeDistance < trackSegment.getLength() - brakeLength)
				{
					brakeDistance += frictionWheelSpacing / 2f;
					float tForDistance = trackSegment.getTForDistance(brakeDistance);
					Vector3 normal = trackSegment.getNormal(tForDistance);
					Vector3 samplePosition = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
					Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
					if (frictionWheelsGO != null)
					{
						GameObject frictionWheel = UnityEngine.Object.Instantiate(frictionWheelsGO, samplePosition, Quaternion.LookRotation(tangentPoint, -normal * getInverted()));
						frictionWheel.transform.parent = putMeshOnGO.transform;
					}
					brakeDistance += frictionWheelSpacing / 2f;
					tForDistance = trackSegment.getTForDistance(brakeDistance);
					normal = trackSegment.getNormal(tForDistance);
					samplePosition = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
					tangentPoint = trackSegment.getTangentPoint(tForDistance);
					brakeExtruder.sampleAt(samplePosition, tangentPoint, normal);
					brakeDistance += brakeLength;
					tForDistance = trackSegment.getTForDistance(brakeDistance);
					normal = trackSegment.getNormal(tForDistance);
					samplePosition = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
					tangentPoint = trackSegment.getTangentPoint(tForDistance);
					brakeExtruder.sampleAt(samplePosition, tangentPoint, normal);
					brakeExtruder.end();
				}
			}
			// Both the continuous strip and the pad layout end up on the segment here.
			brakeExtruder.addToSegment(trackSegment, putMeshOnGO);
		}
		if (lsmExtruder != null)
		{
			lsmExtruder.end();
			lsmExtruder.addToSegment(trackSegment, putMeshOnGO);
		}
		// The build volume is extruded between points 0.04 in from each end, using adaptive steps
		// in t. iterations is shared by the inner and outer loops, so all halvings and steps
		// together are capped at about 500.
		float tForDistance2 = trackSegment.getTForDistance(0.04f);
		float tForDistance3 = trackSegment.getTForDistance(trackSegment.getLength() - 0.04f);
		int iterations = 0;
		while (tForDistance2 < tForDistance3)
		{
			Vector3 normal2 = trackSegment.getNormal(tForDistance2);
			Vector3 pivot = getTrackPivot(trackSegment.getPoint(tForDistance2), normal2);
			Vector3 tangentPoint2 = trackSegment.getTangentPoint(tForDistance2);
			// The box is centred half its height, plus the build volume offset, beneath the pivot
			// along the normal, and −normal is passed as its up direction.
			buildVolumeMeshExtruder.extrude(pivot - normal2 * (buildVolumeMeshExtruder.height / 2f + getBuildVolumeOffsetY()), tangentPoint2, -normal2);
			// The first try spans the whole remaining range. It is halved once if the chord strays
			// more than 5° from the segment direction or the segment rolls 360° or more.
			float stepWidth = tForDistance3 - tForDistance2;
			if (Vector3.Angle(trackSegment.getDirection(), trackSegment.getPoint(tForDistance2 + stepWidth) - trackSegment.getPoint(tForDistance2)) > 5f || Mathf.Abs(trackSegment.deltaRotation) >= 360f)
			{
				stepWidth /= 2f;
			}
			float angleChange = 0f;
			angleChange = Vector3.Angle(trackSegment.getTangentPoint(tForDistance2), trackSegment.getTangentPoint(tForDistance2 + stepWidth));
			angleChange = Mathf.Max(angleChange, Vector3.Angle(trackSegment.getNormal(tForDistance2), trackSegment.getNormal(tForDistance2 + stepWidth)));
			// Halves until the tangent and normal turn by at most 20°, or until the step reaches
			// 0.01. Example: remaining 1.0 with a 50° change is tried at 0.5 (say 25°) and then
			// accepted at 0.25 (say 12°).
			while (stepWidth > 0.01f && angleChange > 20f)
			{
				stepWidth /= 2f;
				angleChange = Vector3.Angle(trackSegment.getTangentPoint(tForDistance2), trackSegment.getTangentPoint(tForDistance2 + stepWidth));
				angleChange = Mathf.Max(angleChange, Vector3.Angle(trackSegment.getNormal(tForDistance2), trackSegment.getNormal(tForDistance2 + stepWidth)));
				iterations++;
				if (iterations > 500)
				{
					break;
				}
			}
			float previousT = tForDistance2;
			tForDistance2 += stepWidth;
			// If the step is too small to change t, the loop stops instead of spinning forever.
			if (Mathf.Approximately(previousT, tForDistance2))
			{
				break;
			}
			iterations++;
			if (iterations > 500)
			{
				Debug.LogError("Too many iterations! End: " + tForDistance3 + " / Current: " + tForDistance2 + " / step width " + stepWidth);
				break;
			}
		}
		// The loop can stop on or just short of the end without extruding there, so the end sample
		// is added explicitly.
		Vector3 normal3 = trackSegment.getNormal(tForDistance3);
		Vector3 endPivot = getTrackPivot(trackSegment.getPoint(tForDistance3), normal3);
		Vector3 tangentPoint3 = trackSegment.getTangentPoint(tForDistance3);
		buildVolumeMeshExtruder.extrude(endPivot - normal3 * (buildVolumeMeshExtruder.height / 2f + getBuildVolumeOffsetY()), tangentPoint3, -normal3);
		// Supports are placed using this generator's offset getters, which is why this is passed
		// in.
		if (trackSegment.canHaveSupports() && supportInstantiator != null)
		{
			supportInstantiator.instantiateSupports(this, trackSegment, putMeshOnGO);
		}
		// The indicator is placed at the segment start, lifted along the normal by the rotation
		// indicator offset. The velocity indicator below reuses the same offset getter.
		if (trackSegment.isChangeCarRotation && rotationIndicatorGO != null)
		{
			Vector3 normal4 = trackSegment.getNormal(0f);
			Vector3 rotationIndicatorPivot = getTrackPivot(trackSegment.getPoint(0f), normal4);
			Vector3 tangentPoint4 = trackSegment.getTangentPoint(0f);
			TrackSegmentRotationIndicator trackSegmentRotationIndicator = UnityEngine.Object.Instantiate(rotationIndicatorGO);
			trackSegmentRotationIndicator.transform.parent = putMeshOnGO.transform;
			trackSegmentRotationIndicator.transform.position = rotationIndicatorPivot + normal4 * getRotationIndicatorOffsetY();
			trackSegmentRotationIndicator.transform.rotation = Quaternion.LookRotation(tangentPoint4, -normal4);
			trackSegmentRotationIndicator.setTrackSegment(trackSegment);
		}
		if (trackSegment.isChangeTrainTargetVelocity && targetVelocityIndicatorGO != null)
		{
			Vector3 normal5 = trackSegment.getNormal(0f);
			Vector3 velocityIndicatorPivot = getTrackPivot(trackSegment.getPoint(0f), normal5);
			Vector3 tangentPoint5 = trackSegment.getTangentPoint(0f);
			GameObject velocityIndicator = UnityEngine.Object.Instantiate(targetVelocityIndicatorGO);
			velocityIndicator.transform.parent = putMeshOnGO.transform;
			velocityIndicator.transform.position = velocityIndicatorPivot + normal5 * getRotationIndicatorOffsetY();
			velocityIndicator.transform.rotation = Quaternion.LookRotation(tangentPoint5, -normal5);
		}
	}

	public virtual void afterMeshGeneration(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		// Crossbeams come first because they may replace the track mesh and queue the old one in
		// cleanedUpMeshes, which the loop below destroys.
		addCrossbeams(trackSegment, putMeshOnGO);
		if (tunnelMeshGenerator != null)
		{
			tunnelMeshGenerator.afterMeshGeneration(trackSegment);
		}
		for (int i = 0; i < cleanedUpMeshes.Count; i++)
		{
			UnityEngine.Object.Destroy(cleanedUpMeshes[i]);
		}
		cleanedUpMeshes.Clear();
		addDecoScoreTrackers(trackSegment, 1f);
	}

	/// <summary>
	/// Trackers are spread evenly with the spacing stretched to fit, at cell midpoints. Example:
	/// length 3.4 with spacing 1 gives 3 trackers at spacing 1.1333, placed at 0.567, 1.7 and
	/// 2.833. A segment shorter than half the spacing rounds to zero; the division then gives an
	/// infinite spacing and no tracker is added.
	/// </summary>
	protected virtual void addDecoScoreTrackers(TrackSegment4 trackSegment, float decoScoreTrackerSpacing)
	{
		if (!trackSegment.isPreview)
		{
			int trackerCount = Mathf.RoundToInt(trackSegment.getLength() / decoScoreTrackerSpacing);
			decoScoreTrackerSpacing = trackSegment.getLength() / trackerCount;
			float distance = decoScoreTrackerSpacing / 2f;
			while (distance < trackSegment.getLength())
			{
				float tForDistance = trackSegment.getTForDistance(distance);
				distance += decoScoreTrackerSpacing;
				Vector3 normal = trackSegment.getNormal(tForDistance);
				Vector3 pivot = getTrackPivot(trackSegment.getPoint(tForDistance), normal);
				trackSegment.addDecoScoreTracker(new VisibilityGridCell(pivot));
			}
		}
	}

	/// <summary>
	/// The wheel count ignores one spacing of length, and the real spacing stretches the count over
	/// the full length, with the first wheel half a spacing in. Example with length 3: round(2.4 /
	/// 0.6) = 4, spacing 0.75, wheels at 0.3, 1.05, 1.8 and 2.55.
	/// </summary>
	protected virtual void addLiftFrictionWheels(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		float usableLength = trackSegment.getLength() - liftFrictionWheelSpacing;
		int wheelCount = Mathf.RoundToInt(usableLength / liftFrictionWheelSpacing);
		float wheelSpacing = trackSegment.getLength() / wheelCount;
		float distance = liftFrictionWheelSpacing / 2f;
		int iterations = 0;
		while (distance < trackSegment.getLength())
		{
			float tForDistance = trackSegment.getTForDistance(distance);
			Vector3 normal = trackSegment.getNormal(tForDistance);
			Vector3 wheelPosition = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
			Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
			GameObject gameObject = UnityEngine.Object.Instantiate(frictionWheelsGO, wheelPosition, Quaternion.LookRotation(tangentPoint, -normal * getInverted()));
			gameObject.transform.parent = putMeshOnGO.transform;
			distance += wheelSpacing;
			iterations++;
			if (iterations > 500)
			{
				Debug.LogError("Too many iterations!");
				break;
			}
		}
	}

	/// <summary>
	/// This expects putMeshOnGO to have a MeshFilter with a shared mesh.
	/// </summary>
	protected virtual void addCrossbeams(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		if (crossBeamGO == null)
		{
			return;
		}
		CrossbeamData crossbeamData = instantiateCrossbeams(trackSegment);
		if (crossbeamData.crossbeamInstances == null || crossbeamData.crossbeamInstances.Count <= 0)
		{
			return;
		}
		CombineInstance[] combineInstances;
		MeshFilter trackMeshFilter = putMeshOnGO.GetComponent<MeshFilter>();
		// With a single submesh, the beams are merged into the track mesh and share its material.
		// Otherwise they go into a separate Crossbeams child that uses the prefab's materials.
		bool hasSingleSubMesh = trackMeshFilter.sharedMesh.subMeshCount == 1;
		List<Vector2> combinedUV2 = new List<Vector2>();
		int instanceIndex = 0;
		if (hasSingleSubMesh)
		{
			combineInstances = new CombineInstance[crossbeamData.crossbeamInstances.Count + 1];
			combineInstances[0].mesh = trackMeshFilter.sharedMesh;
			combineInstances[0].transform = Matrix4x4.identity;
			// The track's uv2 is padded with zeros to its vertex count, so the appended beam uv2
			// entries line up after CombineMeshes.
			trackMeshFilter.sharedMesh.GetUVs(1, combinedUV2);
			for (int i = combinedUV2.Count; i < trackMeshFilter.sharedMesh.vertexCount; i++)
			{
				combinedUV2.Add(Vector2.zero);
			}
			instanceIndex++;
		}
		else
		{
			combineInstances = new CombineInstance[crossbeamData.crossbeamInstances.Count];
		}
		for (int j = 0; j < crossbeamData.crossbeamInstances.Count; j++)
		{
			CrossbeamInstance current = crossbeamData.crossbeamInstances[j];
			combineInstances[instanceIndex].mesh = current.mesh;
			// Instance transforms are world space, so they are converted into putMeshOnGO's local
			// space.
			combineInstances[instanceIndex].transform = putMeshOnGO.transform.worldToLocalMatrix * current.transform;
			instanceIndex++;
		}
		combinedUV2.AddRange(crossbeamData.uv2);
		Mesh mesh = new Mesh();
		mesh.CombineMeshes(combineInstances);
		mesh.SetUVs(1, combinedUV2);
		if (hasSingleSubMesh)
		{
			trackMeshFilter.sharedMesh = mesh;
			// The original track mesh is no longer referenced and is destroyed in
			// afterMeshGeneration.
			cleanedUpMeshes.Add(combineInstances[0].mesh);
		}
		else
		{
			GameObject gameObject = new GameObject("Crossbeams");
			gameObject.transform.parent = putMeshOnGO.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterials = crossBeamGO.GetComponent<MeshRenderer>().sharedMaterials;
			MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.sharedMesh = mesh;
		}
	}

	protected virtual CrossbeamData instantiateCrossbeams(TrackSegment4 trackSegment)
	{
		CrossbeamData result = default(CrossbeamData);
		result.crossbeamInstances = new List<CrossbeamInstance>();
		result.uv2 = new List<Vector2>();
		if (bendCrossBeamsToTrackShape)
		{
			// The method group is passed as the CrossbeamVariation delegate, so an override of
			// getCrossbeamVariation is honoured by both layouts.
			instantiateBentCrossbeams(trackSegment, result, getCrossbeamVariation, crossBeamSpacing);
		}
		else
		{
			instantiatePositionedCrossbeams(trackSegment, result, getCrossbeamVariation, crossBeamSpacing);
		}
		return result;
	}

	/// <summary>
	/// Beams are rigid and evenly spaced, with the first one spacing in and the last at the segment
	/// end. Example: length 2.3 with spacing 0.5 rounds 4.6 to 5 beams 0.46 apart, at 0.46 through
	/// 2.3. Every vertex of a beam gets that beam's t in uv2.
	/// </summary>
	protected virtual void instantiatePositionedCrossbeams(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossbeamVariation, float crossBeamSpacing)
	{
		int beamCount = Mathf.RoundToInt(trackSegment.getLength() / crossBeamSpacing);
		float beamSpacing = trackSegment.getLength() / beamCount;
		float distance = beamSpacing;
		for (int i = 0; i < beamCount; i++)
		{
			float tForDistance = trackSegment.getTForDistance(distance);
			distance += beamSpacing;
			Vector3 normal = trackSegment.getNormal(tForDistance);
			Vector3 pivot = getTrackPivot(trackSegment.getPoint(tForDistance), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
			Vector3 pos = pivot + normal * getCrossBeamOffsetY();
			Mesh sharedMesh = getCrossbeamVariation(trackSegment, i).GetComponent<MeshFilter>().sharedMesh;
			crossbeamData.addInstance(sharedMesh, Matrix4x4.TRS(pos, Quaternion.LookRotation(tangentPoint, -normal), Vector3.one));
			Vector2 beamUV2 = new Vector2(tForDistance, 0f);
			for (int j = 0; j < sharedMesh.vertexCount; j++)
			{
				crossbeamData.uv2.Add(beamUV2);
			}
		}
	}

	/// <summary>
	/// Each beam gets its own mesh copy, whose rear part is bent back to meet the previous beam.
	/// For the first beam, the previous beam is the segment start, using its start normal and
	/// tangent.
	/// </summary>
	protected void instantiateBentCrossbeams(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossBeamVariation, float crossBeamSpacing)
	{
		int beamCount = Mathf.RoundToInt(trackSegment.getLength() / crossBeamSpacing);
		float beamSpacing = trackSegment.getLength() / beamCount;
		float distance = beamSpacing;
		Vector3 normal = trackSegment.getNormal(0f);
		Vector3 tangentPoint = trackSegment.getTangentPoint(0f);
		Vector3 previousBeamPosition = getTrackPivot(trackSegment.getStartpoint(), normal) + normal * getCrossBeamOffsetY();
		List<Vector3> vertices = new List<Vector3>();
		for (int i = 0; i < beamCount; i++)
		{
			float tForDistance = trackSegment.getTForDistance(distance);
			distance += beamSpacing;
			Vector3 normal2 = trackSegment.getNormal(tForDistance);
			Vector3 pivot = getTrackPivot(trackSegment.getPoint(tForDistance), normal2);
			Vector3 tangentPoint2 = trackSegment.getTangentPoint(tForDistance);
			Vector3 side = Vector3.Cross(normal2, tangentPoint2).normalized;
			Vector3 beamPosition = pivot + normal2 * getCrossBeamOffsetY();
			Mesh sharedMesh = getCrossBeamVariation(trackSegment, i).GetComponent<MeshFilter>().sharedMesh;
			Matrix4x4 beamMatrix = Matrix4x4.TRS(beamPosition, Quaternion.LookRotation(tangentPoint2, -normal2), Vector3.one);
			Matrix4x4 inverse = beamMatrix.inverse;
			Vector3 previousSide = Vector3.Cross(normal, tangentPoint).normalized;
			// In beam-local space, this rotation turns the current side direction onto the
			// previous beam's side direction.
			Matrix4x4 bendRotation = Matrix4x4.TRS(Vector3.zero, Quaternion.FromToRotation(inverse.MultiplyVector(side), inverse.MultiplyVector(previousSide)), Vector3.one);
			Vector3 v = -Vector3.forward * crossBeamSpacing;
			Vector3 rhs = bendRotation.MultiplyPoint3x4(v);
			Vector3 point = beamMatrix.MultiplyPoint3x4(rhs);
			// After rotating, the point at v would land at the world point 'point'. This
			// translation moves it onto the previous beam position, converted back into local
			// space.
			Matrix4x4 bendTranslation = Matrix4x4.TRS(inverse.MultiplyVector(previousBeamPosition - point), Quaternion.identity, Vector3.one);
			// The copy is queued for destruction, because only the combined mesh made from it is
			// kept.
			Mesh mesh = UnityEngine.Object.Instantiate(sharedMesh);
			cleanedUpMeshes.Add(mesh);
			// GetVertices replaces the list's contents, so the same list can be reused for every
			// beam.
			mesh.GetVertices(vertices);
			Vector2 beamUV2 = new Vector2(tForDistance, 0f);
			for (int j = 0; j < vertices.Count; j++)
			{
				Vector3 vertex = vertices[j];
				// Only vertices nearer to v than to the origin are bent, which are those more than
				// half of crossBeamSpacing behind the beam along −forward.
				if ((vertex - v).sqrMagnitude < vertex.sqrMagnitude)
				{
					vertex = (bendTranslation * bendRotation).MultiplyPoint3x4(vertex);
					vertices[j] = vertex;
				}
				crossbeamData.uv2.Add(beamUV2);
			}
			mesh.SetVertices(vertices);
			crossbeamData.addInstance(mesh, beamMatrix);
			previousBeamPosition = beamPosition;
			normal = normal2;
			tangentPoint = tangentPoint2;
		}
	}

	protected virtual GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		return crossBeamGO;
	}

	/// <summary>
	/// Moves the sample point along the normal by railHalfHeight, then up in world space by
	/// trackOffsetY.
	/// </summary>
	public Vector3 getTrackPivot(Vector3 samplePoint, Vector3 normal)
	{
		return samplePoint + normal * railHalfHeight() + Vector3.up * trackOffsetY();
	}

	public Vector3 getTrackPivotLocal(TrackSegment4 trackSegment, float t, Vector3 normal)
	{
		return trackSegment.transform.InverseTransformPoint(getTrackPivot(trackSegment.getPoint(t), normal));
	}

	public Vector3 getTunnelBottom(Vector3 samplePoint, Vector3 normal)
	{
		// getInverted flips the side of the pivot that the tunnel offset is applied to.
		return getTrackPivot(samplePoint, normal) + normal * (getInverted() * getTunnelOffsetY());
	}

	public Vector3 getTunnelSampleBottom(TrackSegment4 trackSegment, Vector3 samplePoint, Vector3 normal)
	{
		return getTrackPivot(samplePoint, normal) + normal * (getInverted() * getTunnelSampleOffsetY(trackSegment));
	}

	public virtual bool shouldCreateTunnel(TrackSegment4 trackSegment, Vector3 samplePoint, float obstacleY)
	{
		return samplePoint.y < obstacleY;
	}

	/// <summary>
	/// dir selects the side: +1 along cross(normal, tangent), −1 opposite. Example: with width 0.5
	/// and dir = 1, the edge is 0.25 from the pivot.
	/// </summary>
	public virtual Vector3 getRailEdge(TrackSegment4 trackSegment, float t, int dir)
	{
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 pivot = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 side = Vector3.Cross(normal, tangentPoint).normalized;
		return pivot + side * (dir * getRailWidth() / 2f);
	}

	public virtual float getCenterPointOffsetY()
	{
		return 0f;
	}

	public virtual float getCrossBeamOffsetY()
	{
		return getCenterPointOffsetY();
	}

	/// <summary>
	/// Cancels the railHalfHeight in getTrackPivot, so wheels sit at the sample point raised only
	/// by trackOffsetY.
	/// </summary>
	public virtual float getFrictionWheelOffsetY()
	{
		return 0f - railHalfHeight();
	}

	public virtual float getSupportOffsetY()
	{
		return 0f;
	}

	public virtual float getRotationIndicatorOffsetY()
	{
		return getCenterPointOffsetY();
	}

	protected virtual float getBuildVolumeOffsetY()
	{
		return 0f;
	}

	public virtual float getTunnelOffsetY()
	{
		return 0f;
	}

	public virtual float getTunnelSampleOffsetY(TrackSegment4 trackSegment)
	{
		return getTunnelOffsetY();
	}

	public virtual float getTunnelSampleWidth()
	{
		return getTunnelWidth();
	}

	public virtual float getTunnelWidth()
	{
		return 0.5f;
	}

	public virtual float getTunnelHeight()
	{
		return 1f;
	}

	/// <summary>
	/// Used as a sign multiplier for friction wheel up vectors and tunnel offsets.
	/// </summary>
	public virtual int getInverted()
	{
		return 1;
	}

	public virtual float getRailWidth()
	{
		return trackWidth;
	}

	protected abstract float railHalfHeight();

	public abstract float trackOffsetY();

	public abstract Mesh getCollisionMesh(GameObject putMeshOnGO);

	public abstract Extruder getBuildVolumeMeshExtruder();

	public abstract Mesh getMesh(GameObject putMeshOnGO);

	protected virtual bool useFrictionWheels()
	{
		if (liftExtruders.Count != 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The lift material comes first, then the main track material.
	/// </summary>
	protected virtual Material[] getLiftMaterials()
	{
		return new Material[2]
		{
			liftMaterial,
			material
		};
	}

	protected virtual Extruder instantiateLiftExtruder(TrackSegment4 trackSegment)
	{
		return new ChainLiftExtruder(chainLiftWidth, chainLiftHeight, trackSegment.getLength());
	}

	protected virtual LSMExtruder instantiateLSMExtruder(TrackSegment4 trackSegment)
	{
		return new LSMExtruder(lsmFinGO);
	}

	protected virtual bool useBrakeGraphics(TrackSegment4 trackSegment)
	{
		return trackSegment.track.TrackedRide.canHaveBrakes;
	}
}
