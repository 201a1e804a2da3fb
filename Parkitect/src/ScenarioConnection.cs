/*
 * Draws a path between two campaign markers as a chain of cubic Bézier segments in local space,
 * spread evenly over one global t from 0 to 1. update samples the chain into an arc-length table
 * and rebuilds a flat extruded mesh from it. getLength and getTForDistance read that stored table,
 * so update must have run before they are used. The shader property _UnlockDistance holds how far
 * the unlock has progressed: Awake sets it to 0 and setUnlocked sets it to the full length. The
 * unlock coroutine raises it frame by frame while moving particles along the curve, and finally
 * unlocks the target marker.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class ScenarioConnection : MonoBehaviour {
	[Serializable]
	public class ScenarioBezierCurve {
		public Vector3 p0;
		public Vector3 p1;
		public Vector3 p2;
		public Vector3 p3;

		public void drawDebug ( Transform transform ) {
			Debug.DrawLine ( transform.TransformPoint(p0), transform.TransformPoint(p1), Color.cyan );
			Debug.DrawLine ( transform.TransformPoint(p2), transform.TransformPoint(p3), Color.yellow );
		}

		/// <summary>
		/// Bernstein form of a cubic Bézier: t 0 gives p0 and t 1 gives p3.
		/// </summary>
		public Vector3 getPoint ( float t ) {
			float u = 1 - t;
			float tt = t * t;
			float uu = u * u;
			return uu * u *p0 + 3 * uu * t * p1 + 3 * u * tt * p2 + tt * t * p3;
		}

		/// <summary>
		/// Derivative 3(1-t)²(p1-p0) + 6(1-t)t(p2-p1) + 3t²(p3-p2), normalized to a direction.
		/// </summary>
		public Vector3 getTangentPoint ( float t ) {
			Vector3 a = p1 - p0;
			Vector3 b = p2 - p1;
			Vector3 c = p3 - p2;
			float i = 1 - t;
			return ( i*i * 3 * a + 2 * i * t * 3 * b + t*t * 3 * c ).normalized;
		}
	}

	public delegate void OnUnlockDistanceChangedHandler( float unlockDistance );
	/// <summary>
	/// Raised every frame of the unlock animation with the distance reached.
	/// </summary>
	public event OnUnlockDistanceChangedHandler OnUnlockDistanceChanged;

	public List<ScenarioBezierCurve> curves = new List<ScenarioBezierCurve>();
	public ScenarioMarker connectsFrom;
	public ScenarioMarker connectsTo;
	public bool unavailableInDemo;

	/// <summary>
	/// Holds lengthCount+1 cumulative lengths, where index i is the length at t = i/100.
	/// </summary>
	[SerializeField][HideInInspector] private float[] arcLengths; // needs to be serializable

	private MaterialPropertyBlock materialPropertyBlock;
	private const int lengthCount = 100;

	public bool isUnlocking { get; private set; }

	/// <summary>
	/// Registers with both markers so ScenarioMarker.isUnlocked and the end-of-unlock check can
	/// walk these connections.
	/// </summary>
	void Awake () {
		connectsFrom.outgoingConnections.Add(this);
		connectsTo.incomingConnections.Add(this);

		materialPropertyBlock = new MaterialPropertyBlock();
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		meshRenderer.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetFloat( "_UnlockDistance", 0 );
		meshRenderer.SetPropertyBlock(materialPropertyBlock);
	}

	public void unlock() {
		StartCoroutine( animateUnlock() );
	}

	/// <summary>
	/// Distance grows by two units per unscaled second and is clamped to the path length, so the
	/// loop ends exactly at getLength.
	/// </summary>
	private IEnumerator animateUnlock() {
		isUnlocking = true;

		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

		GameObject unlockParticles = GameObject.Instantiate( AssetManager.Instance.scenarioConnectionUnlockParticlesGO ) as GameObject;
		MHandle pathSound = SoundAssetManager.Instance.campaignNewPath.play2D(-1);
		float unlockDistance = 0;
		bool hasPlayedMarkerUnlock = false;
		while ( unlockDistance < getLength() ) {
			unlockDistance = Mathf.Clamp( unlockDistance + Time.unscaledDeltaTime * 2, 0, getLength() );
			if (OnUnlockDistanceChanged != null) {
				OnUnlockDistanceChanged( unlockDistance );
			}
			
			meshRenderer.GetPropertyBlock(materialPropertyBlock);
			materialPropertyBlock.SetFloat("_UnlockDistance", unlockDistance);
			meshRenderer.SetPropertyBlock(materialPropertyBlock);

			float pos_t = getTForDistance( unlockDistance );
			Vector3 unlockPosition = getPoint(pos_t);
			unlockParticles.transform.position = unlockPosition;
			unlockParticles.transform.forward = getTangentPoint( pos_t );

			// Keeps the camera on a point just ahead of the unlock front.
			CampaignMapController.Instance.cameraController.setToIfOutsideScreenBounds( unlockPosition + Vector3.right * 3.5f, 0.2f );

			// Fires once, within 0.1 of the end.
			if ( !hasPlayedMarkerUnlock && unlockDistance > getLength() - 0.1f ) {
				hasPlayedMarkerUnlock = true;

				// If another incoming connection starts from a completed marker, the target was
				// already unlocked, so its appear animation and particles are skipped.
				bool atLeastOneConnectionCompleted = false;
				foreach ( ScenarioConnection scenarioConnection in connectsTo.incomingConnections ) {
					if( scenarioConnection != this && scenarioConnection.connectsFrom.isCompleted() ) {
						atLeastOneConnectionCompleted = true;
						break;
					}
				}

				if (!atLeastOneConnectionCompleted) {
					ParticleSystem particleSystem = GameObject.Instantiate(AssetManager.Instance.scenarioConnectionUnlockFinishedParticlesGO);
					particleSystem.transform.position = connectsTo.transform.position;
					UnityEngine.GameObject.Destroy(particleSystem.gameObject, 10);

					connectsTo.animateUnlock();
				}
			}

			yield return null;
		}

		if (pathSound != null) {
			pathSound.Stop();
		}

		// Shrinks the particles to nothing over a quarter second before destroying them.
		float t = 0;
		while ( t < 1 ) {
			t = Mathf.Clamp01( t + Time.unscaledDeltaTime * 4 );
			unlockParticles.transform.localScale = Vector3.one * Mathfx.Sinerp( 1, 0, t );
			yield return null;
		}

		GameObject.Destroy( unlockParticles.gameObject );

		setUnlocked();

		isUnlocking = false;
	}

	public void setUnlocked() {
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		meshRenderer.GetPropertyBlock(materialPropertyBlock);
			materialPropertyBlock.SetFloat("_UnlockDistance", getLength());
		meshRenderer.SetPropertyBlock(materialPropertyBlock);
	}

	/// <summary>
	/// On a straight 10-unit path, each of the 100 samples adds 0.1, so arcLengths[50] is 5.
	/// </summary>
	public void update () {
		// calculate arc lengths

		arcLengths = new float[lengthCount + 1];
		arcLengths[0] = 0;
		Vector3 previousPointOnCurve = getPoint(0);
	    float distance = 0;

	    for ( int i = 1; i <= lengthCount; i++) {
	        float point_t = i / (float)lengthCount;
			Vector3 pointOnCurve = getPoint( point_t );
	        distance += (pointOnCurve - previousPointOnCurve).magnitude;
	        arcLengths[i] = distance;
	        previousPointOnCurve = pointOnCurve;
	    }

		// re-create mesh
		const float extrusionSize = 0.1f;
		// Extrudes 0.1-wide strip slices every 0.05 units of length. Placing them by distance
		// rather than t keeps the spacing even where the curve speeds up.
		PlaneExtruder extruder = new PlaneExtruder( extrusionSize, true );
		extruder.setUVRange( 0, 1, getLength(), 1 );
		extruder.cleanUVRepeat = false;

		for ( float d = 0; d < getLength(); d += 0.05f ) {
			float point_t = getTForDistance( d );
			extruder.extrude( getPoint(point_t), getTangentPoint(point_t), Vector3.down );
		}

		foreach(Vector2 v in extruder.uv) {
			extruder.uv2.Add(v);
		}

		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if ( meshFilter.sharedMesh != null ) {
			// Destroys the previously generated mesh before replacing it; DestroyImmediate also
			// works outside play mode.
			DestroyImmediate(meshFilter.sharedMesh);
		}
		// Points from getPoint are in world space, so the world-to-local matrix brings them back
		// into this object's space.
		meshFilter.sharedMesh = extruder.getMesh ( transform.worldToLocalMatrix );
	}

	/// <summary>
	/// The binary search ends with index at or just above the bracketing sample, and the step back
	/// leaves arcLengths[index] &lt;= distance. The position between index and index+1 is then
	/// interpolated linearly. A distance halfway between arcLengths[40] and arcLengths[41] gives
	/// (40 + 0.5)/100 = 0.405.
	/// </summary>
	public float getTForDistance( float distance ) {
	    // Binary search
	    int i = 0;
	    int j = lengthCount;
	    int index = 0;
	    while ( i < j ) {
	        index = i + ( j - i ) / 2;
	        if ( arcLengths[index] < distance ) {
	            i = index + 1;
	        } else {
	            j = index;
	        }
	    }
	    if ( arcLengths[index] > distance ) {
	        index--;
	    }

		if ( index < 0 || index >= lengthCount + 1 ) {
			Debug.Log("index " + index + " / dist " + distance);
		}

	    float lengthBefore = arcLengths[index];
	    // Exact hits, such as distance 0 or the full length, return i/100 without reading index+1,
	    // which at index 100 would be past the table.
	    if (lengthBefore == distance) {
	        return index / (float)lengthCount;
	    } else {
	        return (index + (distance - lengthBefore) / (arcLengths[index + 1] - lengthBefore)) / lengthCount;
	    }
	}

	public float getLength() {
		return arcLengths[lengthCount];
	}

	public Vector3 getPoint( float t ) {
		int index = curveIndex(ref t);
		return transform.TransformPoint(curves[index].getPoint(t));
	}

	public Vector3 getTangentPoint( float t ) {
		int index = curveIndex (ref t);
		return transform.TransformDirection(curves[index].getTangentPoint(t));
	}

	/// <summary>
	/// Maps global t to a segment and rewrites t to that segment's local t. With 3 curves, 0.5
	/// gives segment 1 at local 0.5, and 1 is capped to segment 2 at local 1.
	/// </summary>
	protected int curveIndex( ref float t ) {
		float global_t = t;

		float step = 1f / curves.Count;
		int index = Mathf.Min( (int)(global_t / step), curves.Count-1);
		t = global_t / step - index;

		return index;
	}
}
