using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class MeshGenerator : ScriptableObject
{
	protected struct CrossbeamInstance
	{
		public Mesh mesh;

		public Matrix4x4 transform;
	}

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

	[Obsolete("Use instantiateLiftExtruder override")]
	protected Extruder liftExtruder;

	protected List<Extruder> liftExtruders = new List<Extruder>();

	protected LSMExtruder lsmExtruder;

	protected BrakeExtruder brakeExtruder;

	protected BoxExtruder buildVolumeMeshExtruder;

	[NonSerialized]
	protected float chainLiftWidth = 0.06f;

	[NonSerialized]
	protected float chainLiftHeight = 0.02f;

	[NonSerialized]
	protected float crossBeamSpacing = 0.5f;

	[NonSerialized]
	protected float frictionWheelSpacing = 0.3f;

	[NonSerialized]
	protected float liftFrictionWheelSpacing = 0.6f;

	[NonSerialized]
	protected bool bendCrossBeamsToTrackShape;

	[NonSerialized]
	protected List<Mesh> cleanedUpMeshes = new List<Mesh>();

	[NonSerialized]
	private Extruder[] modelExtruders;

	public float trackWidth { get; protected set; }

	public bool createUnderwaterTunnels { get; protected set; }

	protected MeshGenerator()
	{
	}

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
		if (trackSegment.track.TrackedRide.everyUpIsLift && trackSegment.getEndpoint().y - trackSegment.getStartpoint().y > 0.1f)
		{
			trackSegment.isLifthill = true;
		}
		liftExtruders.Clear();
		liftExtruder = null;
		if (trackSegment.isLifthill && (trackSegment.usesChainLift() || (UnityEngine.Object)frictionWheelsGO == (UnityEngine.Object)null))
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
		if (useBrakeGraphics(trackSegment) && (trackSegment.isBrake() || trackSegment is Station))
		{
			Vector3 normal = trackSegment.getNormal(0f);
			Vector3 point = getTrackPivot(trackSegment.getPoint(0f), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(0f);
			brakeExtruder = new BrakeExtruder(point, tangentPoint, normal);
		}
		if ((UnityEngine.Object)tunnelMeshGenerator != (UnityEngine.Object)null)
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
		if ((UnityEngine.Object)tunnelMeshGenerator != (UnityEngine.Object)null)
		{
			tunnelMeshGenerator.sampleAt(trackSegment, t);
		}
		if (lsmExtruder != null)
		{
			lsmExtruder.sampleAt(trackSegment, t);
		}
		if (brakeExtruder != null && !(trackSegment is BlockBrake) && !(trackSegment is Station))
		{
			Vector3 normal = trackSegment.getNormal(t);
			Vector3 point = getTrackPivot(trackSegment.getPoint(t), normal) + normal * getFrictionWheelOffsetY();
			Vector3 tangentPoint = trackSegment.getTangentPoint(t);
			brakeExtruder.sampleAt(point, tangentPoint, normal);
		}
	}

	public void afterSamplingAt(TrackSegment4 trackSegment, float t)
	{
		if (modelExtruders != null)
		{
			Extruder[] array = modelExtruders;
			foreach (Extruder extruder in array)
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
			Extruder[] array = modelExtruders;
			foreach (Extruder extruder in array)
			{
				extruder.end();
			}
			afterSamplingAt(trackSegment, 1f);
		}
		if (trackSegment.isLifthill)
		{
			foreach (Extruder liftExtruder in liftExtruders)
			{
				GameObject gameObject = new GameObject("ChainLift");
				if ((UnityEngine.Object)trackSegment.track != (UnityEngine.Object)null)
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
			if (useFrictionWheels() && (UnityEngine.Object)frictionWheelsGO != (UnityEngine.Object)null)
			{
				addLiftFrictionWheels(trackSegment, putMeshOnGO);
			}
		}
		if (brakeExtruder != null)
		{
			if (trackSegment is BlockBrake || trackSegment is Station)
			{
				float num = 0f;
				int num2 = (int)trackSegment.getLength();
				float num3 = trackSegment.getLength() / (float)num2 - frictionWheelSpacing;
				while (num < trackSegment.getLength() - num3)
				{
					num += frictionWheelSpacing / 2f;
					float tForDistance = trackSegment.getTForDistance(num);
					Vector3 normal = trackSegment.getNormal(tForDistance);
					Vector3 vector = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
					Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
					if ((UnityEngine.Object)frictionWheelsGO != (UnityEngine.Object)null)
					{
						GameObject gameObject2 = (GameObject)UnityEngine.Object.Instantiate(frictionWheelsGO, vector, Quaternion.LookRotation(tangentPoint, -normal * getInverted()));
						gameObject2.transform.parent = putMeshOnGO.transform;
					}
					num += frictionWheelSpacing / 2f;
					tForDistance = trackSegment.getTForDistance(num);
					normal = trackSegment.getNormal(tForDistance);
					vector = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
					tangentPoint = trackSegment.getTangentPoint(tForDistance);
					brakeExtruder.sampleAt(vector, tangentPoint, normal);
					num += num3;
					tForDistance = trackSegment.getTForDistance(num);
					normal = trackSegment.getNormal(tForDistance);
					vector = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
					tangentPoint = trackSegment.getTangentPoint(tForDistance);
					brakeExtruder.sampleAt(vector, tangentPoint, normal);
					brakeExtruder.end();
				}
			}
			brakeExtruder.addToSegment(trackSegment, putMeshOnGO);
		}
		if (lsmExtruder != null)
		{
			lsmExtruder.end();
			lsmExtruder.addToSegment(trackSegment, putMeshOnGO);
		}
		float tForDistance2 = trackSegment.getTForDistance(0.04f);
		float tForDistance3 = trackSegment.getTForDistance(trackSegment.getLength() - 0.04f);
		int num4 = 0;
		while (tForDistance2 < tForDistance3)
		{
			Vector3 normal2 = trackSegment.getNormal(tForDistance2);
			Vector3 vector2 = getTrackPivot(trackSegment.getPoint(tForDistance2), normal2);
			Vector3 tangentPoint2 = trackSegment.getTangentPoint(tForDistance2);
			buildVolumeMeshExtruder.extrude(vector2 - normal2 * (buildVolumeMeshExtruder.height / 2f + getBuildVolumeOffsetY()), tangentPoint2, -normal2);
			float num5 = tForDistance3 - tForDistance2;
			if (Vector3.Angle(trackSegment.getDirection(), trackSegment.getPoint(tForDistance2 + num5) - trackSegment.getPoint(tForDistance2)) > 5f || Mathf.Abs(trackSegment.deltaRotation) >= 360f)
			{
				num5 /= 2f;
			}
			float num6 = 0f;
			num6 = Vector3.Angle(trackSegment.getTangentPoint(tForDistance2), trackSegment.getTangentPoint(tForDistance2 + num5));
			num6 = Mathf.Max(num6, Vector3.Angle(trackSegment.getNormal(tForDistance2), trackSegment.getNormal(tForDistance2 + num5)));
			while (num5 > 0.01f && num6 > 20f)
			{
				num5 /= 2f;
				num6 = Vector3.Angle(trackSegment.getTangentPoint(tForDistance2), trackSegment.getTangentPoint(tForDistance2 + num5));
				num6 = Mathf.Max(num6, Vector3.Angle(trackSegment.getNormal(tForDistance2), trackSegment.getNormal(tForDistance2 + num5)));
				num4++;
				if (num4 > 500)
				{
					break;
				}
			}
			float num7 = tForDistance2;
			tForDistance2 += num5;
			if (Mathf.Approximately(num7, tForDistance2))
			{
				break;
			}
			num4++;
			if (num4 > 500)
			{
				Debug.LogError("Too many iterations! End: " + tForDistance3 + " / Current: " + tForDistance2 + " / step width " + num5);
				break;
			}
		}
		Vector3 normal3 = trackSegment.getNormal(tForDistance3);
		Vector3 vector3 = getTrackPivot(trackSegment.getPoint(tForDistance3), normal3);
		Vector3 tangentPoint3 = trackSegment.getTangentPoint(tForDistance3);
		buildVolumeMeshExtruder.extrude(vector3 - normal3 * (buildVolumeMeshExtruder.height / 2f + getBuildVolumeOffsetY()), tangentPoint3, -normal3);
		if (trackSegment.canHaveSupports() && (UnityEngine.Object)supportInstantiator != (UnityEngine.Object)null)
		{
			supportInstantiator.instantiateSupports(this, trackSegment, putMeshOnGO);
		}
		if (trackSegment.isChangeCarRotation && (UnityEngine.Object)rotationIndicatorGO != (UnityEngine.Object)null)
		{
			Vector3 normal4 = trackSegment.getNormal(0f);
			Vector3 vector4 = getTrackPivot(trackSegment.getPoint(0f), normal4);
			Vector3 tangentPoint4 = trackSegment.getTangentPoint(0f);
			TrackSegmentRotationIndicator trackSegmentRotationIndicator = (TrackSegmentRotationIndicator)UnityEngine.Object.Instantiate(rotationIndicatorGO);
			trackSegmentRotationIndicator.transform.parent = putMeshOnGO.transform;
			trackSegmentRotationIndicator.transform.position = vector4 + normal4 * getRotationIndicatorOffsetY();
			trackSegmentRotationIndicator.transform.rotation = Quaternion.LookRotation(tangentPoint4, -normal4);
			trackSegmentRotationIndicator.setTrackSegment(trackSegment);
		}
		if (trackSegment.isChangeTrainTargetVelocity && (UnityEngine.Object)targetVelocityIndicatorGO != (UnityEngine.Object)null)
		{
			Vector3 normal5 = trackSegment.getNormal(0f);
			Vector3 vector5 = getTrackPivot(trackSegment.getPoint(0f), normal5);
			Vector3 tangentPoint5 = trackSegment.getTangentPoint(0f);
			GameObject gameObject3 = (GameObject)UnityEngine.Object.Instantiate(targetVelocityIndicatorGO);
			gameObject3.transform.parent = putMeshOnGO.transform;
			gameObject3.transform.position = vector5 + normal5 * getRotationIndicatorOffsetY();
			gameObject3.transform.rotation = Quaternion.LookRotation(tangentPoint5, -normal5);
		}
	}

	public virtual void afterMeshGeneration(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		addCrossbeams(trackSegment, putMeshOnGO);
		if ((UnityEngine.Object)tunnelMeshGenerator != (UnityEngine.Object)null)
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

	protected virtual void addDecoScoreTrackers(TrackSegment4 trackSegment, float decoScoreTrackerSpacing)
	{
		if (!trackSegment.isPreview)
		{
			int num = Mathf.RoundToInt(trackSegment.getLength() / decoScoreTrackerSpacing);
			decoScoreTrackerSpacing = trackSegment.getLength() / (float)num;
			float num2 = decoScoreTrackerSpacing / 2f;
			while (num2 < trackSegment.getLength())
			{
				float tForDistance = trackSegment.getTForDistance(num2);
				num2 += decoScoreTrackerSpacing;
				Vector3 normal = trackSegment.getNormal(tForDistance);
				Vector3 vector = getTrackPivot(trackSegment.getPoint(tForDistance), normal);
				trackSegment.addDecoScoreTracker(new VisibilityGridCell(vector));
			}
		}
	}

	protected virtual void addLiftFrictionWheels(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		float num = trackSegment.getLength() - liftFrictionWheelSpacing;
		int num2 = Mathf.RoundToInt(num / liftFrictionWheelSpacing);
		float num3 = trackSegment.getLength() / (float)num2;
		float num4 = liftFrictionWheelSpacing / 2f;
		int num5 = 0;
		while (num4 < trackSegment.getLength())
		{
			float tForDistance = trackSegment.getTForDistance(num4);
			Vector3 normal = trackSegment.getNormal(tForDistance);
			Vector3 vector = getTrackPivot(trackSegment.getPoint(tForDistance), normal) + normal * getFrictionWheelOffsetY();
			Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(frictionWheelsGO, vector, Quaternion.LookRotation(tangentPoint, -normal * getInverted()));
			gameObject.transform.parent = putMeshOnGO.transform;
			num4 += num3;
			num5++;
			if (num5 > 500)
			{
				Debug.LogError("Too many iterations!");
				break;
			}
		}
	}

	protected virtual void addCrossbeams(TrackSegment4 trackSegment, GameObject putMeshOnGO)
	{
		if ((UnityEngine.Object)crossBeamGO == (UnityEngine.Object)null)
		{
			return;
		}
		CrossbeamData crossbeamData = instantiateCrossbeams(trackSegment);
		if (crossbeamData.crossbeamInstances == null || crossbeamData.crossbeamInstances.Count <= 0)
		{
			return;
		}
		CombineInstance[] array;
		MeshFilter component = putMeshOnGO.GetComponent<MeshFilter>();
		bool flag = component.sharedMesh.subMeshCount == 1;
		List<Vector2> list2 = new List<Vector2>();
		int num = 0;
		if (flag)
		{
			array = new CombineInstance[crossbeamData.crossbeamInstances.Count + 1];
			array[0].mesh = component.sharedMesh;
			array[0].transform = Matrix4x4.identity;
			component.sharedMesh.GetUVs(1, list2);
			for (int i = list2.Count; i < component.sharedMesh.vertexCount; i++)
			{
				list2.Add(Vector2.zero);
			}
			num++;
		}
		else
		{
			array = new CombineInstance[crossbeamData.crossbeamInstances.Count];
		}
		for (int j = 0; j < crossbeamData.crossbeamInstances.Count; j++)
		{
			CrossbeamInstance current = crossbeamData.crossbeamInstances[j];
			array[num].mesh = current.mesh;
			array[num].transform = putMeshOnGO.transform.worldToLocalMatrix * current.transform;
			num++;
		}
		list2.AddRange(crossbeamData.uv2);
		Mesh mesh = new Mesh();
		mesh.CombineMeshes(array);
		mesh.SetUVs(1, list2);
		if (flag)
		{
			component.sharedMesh = mesh;
			cleanedUpMeshes.Add(array[0].mesh);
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
			instantiateBentCrossbeams(trackSegment, result, getCrossbeamVariation, crossBeamSpacing);
		}
		else
		{
			instantiatePositionedCrossbeams(trackSegment, result, getCrossbeamVariation, crossBeamSpacing);
		}
		return result;
	}

	protected virtual void instantiatePositionedCrossbeams(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossbeamVariation, float crossBeamSpacing)
	{
		int num = Mathf.RoundToInt(trackSegment.getLength() / crossBeamSpacing);
		float num2 = trackSegment.getLength() / (float)num;
		float num3 = num2;
		for (int i = 0; i < num; i++)
		{
			float tForDistance = trackSegment.getTForDistance(num3);
			num3 += num2;
			Vector3 normal = trackSegment.getNormal(tForDistance);
			Vector3 vector = getTrackPivot(trackSegment.getPoint(tForDistance), normal);
			Vector3 tangentPoint = trackSegment.getTangentPoint(tForDistance);
			Vector3 pos = vector + normal * getCrossBeamOffsetY();
			Mesh sharedMesh = getCrossbeamVariation(trackSegment, i).GetComponent<MeshFilter>().sharedMesh;
			crossbeamData.addInstance(sharedMesh, Matrix4x4.TRS(pos, Quaternion.LookRotation(tangentPoint, -normal), Vector3.one));
			Vector2 vector2 = new Vector2(tForDistance, 0f);
			for (int j = 0; j < sharedMesh.vertexCount; j++)
			{
				crossbeamData.uv2.Add(vector2);
			}
		}
	}

	protected void instantiateBentCrossbeams(TrackSegment4 trackSegment, CrossbeamData crossbeamData, CrossbeamVariation getCrossBeamVariation, float crossBeamSpacing)
	{
		int num = Mathf.RoundToInt(trackSegment.getLength() / crossBeamSpacing);
		float num2 = trackSegment.getLength() / (float)num;
		float num3 = num2;
		Vector3 normal = trackSegment.getNormal(0f);
		Vector3 tangentPoint = trackSegment.getTangentPoint(0f);
		Vector3 vector = getTrackPivot(trackSegment.getStartpoint(), normal) + normal * getCrossBeamOffsetY();
		List<Vector3> list = new List<Vector3>();
		for (int i = 0; i < num; i++)
		{
			float tForDistance = trackSegment.getTForDistance(num3);
			num3 += num2;
			Vector3 normal2 = trackSegment.getNormal(tForDistance);
			Vector3 vector2 = getTrackPivot(trackSegment.getPoint(tForDistance), normal2);
			Vector3 tangentPoint2 = trackSegment.getTangentPoint(tForDistance);
			Vector3 normalized = Vector3.Cross(normal2, tangentPoint2).normalized;
			Vector3 vector3 = vector2 + normal2 * getCrossBeamOffsetY();
			Mesh sharedMesh = getCrossBeamVariation(trackSegment, i).GetComponent<MeshFilter>().sharedMesh;
			Matrix4x4 matrix4x = Matrix4x4.TRS(vector3, Quaternion.LookRotation(tangentPoint2, -normal2), Vector3.one);
			Matrix4x4 inverse = matrix4x.inverse;
			Vector3 normalized2 = Vector3.Cross(normal, tangentPoint).normalized;
			Matrix4x4 matrix4x2 = Matrix4x4.TRS(Vector3.zero, Quaternion.FromToRotation(inverse.MultiplyVector(normalized), inverse.MultiplyVector(normalized2)), Vector3.one);
			Vector3 v = -Vector3.forward * crossBeamSpacing;
			Vector3 rhs = matrix4x2.MultiplyPoint3x4(v);
			Vector3 point = matrix4x.MultiplyPoint3x4(rhs);
			Matrix4x4 matrix4x3 = Matrix4x4.TRS(inverse.MultiplyVector(vector - point), Quaternion.identity, Vector3.one);
			Mesh mesh = (Mesh)UnityEngine.Object.Instantiate(sharedMesh);
			cleanedUpMeshes.Add(mesh);
			mesh.GetVertices(list);
			Vector2 vector4 = new Vector2(tForDistance, 0f);
			for (int j = 0; j < list.Count; j++)
			{
				Vector3 vector5 = list[j];
				if ((vector5 - v).sqrMagnitude < vector5.sqrMagnitude)
				{
					vector5 = (matrix4x3 * matrix4x2).MultiplyPoint3x4(vector5);
					list[j] = vector5;
				}
				crossbeamData.uv2.Add(vector4);
			}
			mesh.SetVertices(list);
			crossbeamData.addInstance(mesh, matrix4x);
			vector = vector3;
			normal = normal2;
			tangentPoint = tangentPoint2;
		}
	}

	protected virtual GameObject getCrossbeamVariation(TrackSegment4 trackSegment, int beamNumber)
	{
		return crossBeamGO;
	}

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
		return getTrackPivot(samplePoint, normal) + normal * ((float)getInverted() * getTunnelOffsetY());
	}

	public Vector3 getTunnelSampleBottom(TrackSegment4 trackSegment, Vector3 samplePoint, Vector3 normal)
	{
		return getTrackPivot(samplePoint, normal) + normal * ((float)getInverted() * getTunnelSampleOffsetY(trackSegment));
	}

	public virtual bool shouldCreateTunnel(TrackSegment4 trackSegment, Vector3 samplePoint, float obstacleY)
	{
		return samplePoint.y < obstacleY;
	}

	public virtual Vector3 getRailEdge(TrackSegment4 trackSegment, float t, int dir)
	{
		Vector3 normal = trackSegment.getNormal(t);
		Vector3 vector = getTrackPivot(trackSegment.getPoint(t), normal);
		Vector3 tangentPoint = trackSegment.getTangentPoint(t);
		Vector3 normalized = Vector3.Cross(normal, tangentPoint).normalized;
		return vector + normalized * ((float)dir * getRailWidth() / 2f);
	}

	public virtual float getCenterPointOffsetY()
	{
		return 0f;
	}

	public virtual float getCrossBeamOffsetY()
	{
		return getCenterPointOffsetY();
	}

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
