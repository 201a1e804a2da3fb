/*
 * Reads a blueprint file twice, once into a ghost preview and once into real objects when built.
 * Both passes deserialize through options, activate the objects, and shift them by getPivot so the
 * group is centred at the origin. They then call onAfterDeserialization and Dispose on the
 * deserializer before Initialize. build also turns the group to face forward and moves it to the
 * target position, yielding only buildable objects. actualBuiltObjects, gathered in the preview
 * pass, decides isUnderground.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlueprintBuilder : Builder {

	public string filePath;

	private LoadOptions options;

	private bool _skipDeco = false;
	public bool skipDeco {
		get {
			return _skipDeco;
		}
		set {
			_skipDeco = value;

			// One flag sets all four skip options together; options keeps its default until this
			// setter runs.
			options = new LoadOptions {
				skipDeco = skipDeco,
				skipPaths = skipDeco,
				skipShops = skipDeco,
				skipUtility = skipDeco
			};
		}
	}

	private List<SerializedMonoBehaviour> serializedObjects = new List<SerializedMonoBehaviour>();
	private bool containsBlocksOrTracks = false;

	protected override void OnEnable() {
		base.OnEnable();

		// The mask is replaced with terrain only, and forward is reset so each placement starts
		// facing Vector3.forward.
		this.hitLayerMask = 1 << LayerMasks.ID_TERRAIN;

		forward = Vector3.forward;

		acceleration = 0;
		drag = 0;
	}

	protected override void instantiateBuildableObjectPreview() {

		ghost = new GameObject( "BlueprintGhost" );

		SavegameDeserializer file = new SavegameDeserializer( filePath, new SerializationContext( SerializationContext.Context.Blueprint ) );
		// start() is called before reading, and onAfterDeserialization and Dispose come only after
		// the objects are moved, in both passes.
		Deserializer.Instance.start();

		foreach ( ISerialized serialized in file.loadNextObject(options) ) {

			SerializedMonoBehaviour obj = serialized as SerializedMonoBehaviour;
			if ( obj != null ) {

				serializedObjects.Add( obj );
				BuildableObject buildableObject = obj as BuildableObject;
				if ( buildableObject != null ) {
					// One block or track segment is enough to make isUnderground ignore every
					// other object type.
					if ( buildableObject is Block || buildableObject is TrackSegment4 ) {
						containsBlocksOrTracks = true;
					}

					actualBuiltObjects.Add( buildableObject );
				}
			}
		}

		// A load that yields no serialized objects calls stopBuilding.
		if ( serializedObjects.Count == 0 ) {
			stopBuilding();
		}

		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			SerializedMonoBehaviour obj = serializedObjects[i];
			// Every loaded object is marked preview, blueprint and not to be serialized, then
			// parented under the ghost.
			obj.isPreview = true;
			obj.dontSerialize = true;
			obj.isBlueprint = true;
			obj.transform.parent = ghost.transform;
			obj.gameObject.SetActive( true );
		}

		Vector3 pivot = getPivot();
		// Center objects
		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			SerializedMonoBehaviour obj = serializedObjects[i];
			// Subtracting the pivot moves the group's centre to the ghost's origin; blocks get
			// dontRegisterBlock as ghost copies.
			obj.transform.position -= pivot;

			Block block = obj as Block;
			if ( block != null ) {
				block.dontRegisterBlock = true;
			}
		}

		Deserializer.Instance.onAfterDeserialization();
		Deserializer.Instance.Dispose();

		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			serializedObjects[i].Initialize();
		}

		turnIntoGhostMaterial( ghost.transform, ghostMaterial );
	}


	/// <summary>
	/// Floors x and z without the +0.5 used for single tiles, matching the floored pivot; for
	/// example, 3.7 becomes 3.
	/// </summary>
	protected override Vector3 makeValidBuildPosition(Vector3 position) {
		return new Vector3( Mathf.FloorToInt( position.x ), getRoundedHeight( position.y ), Mathf.FloorToInt( position.z ) );
	}

	protected override float getGhostOffsetY() {
		return 0;
	}

	protected override void instantiateBuildIndicator() {
	}

	protected override void instantiateNoBuildIndicator() {

	}

	protected override Vector3 getAutoRotation() {
		return Vector3.zero;
	}

	protected override void startAnimateSpawn(BuildableObject builtObjectInstance) {

		spawnDust( builtObjectInstance, builtObjectInstance.transform.position );
		// After spawning dust, this builder's own game object is destroyed.
		Destroy( gameObject );
	}

	protected override void onBuild() {
		base.onBuild();

		GameController.Instance.cameraController.shake( 0.33f, 0.075f );
		defaultSpawnSound.play2D();
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position) {

		// Clears the preview-pass list so the file is loaded afresh as real objects.
		serializedObjects.Clear();

		SavegameDeserializer file = new SavegameDeserializer( filePath, new SerializationContext( SerializationContext.Context.Blueprint ) );
		Deserializer.Instance.start();

		foreach ( ISerialized serialized in file.loadNextObject( options ) ) {

			SerializedMonoBehaviour obj = serialized as SerializedMonoBehaviour;
			if ( obj != null ) {
				serializedObjects.Add( obj );
			}
		}

		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			serializedObjects[i].gameObject.SetActive( true );
		}

		Vector3 pivot = getPivot();

		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			serializedObjects[i].transform.position -= pivot;
		}

		// Each object's position and rotation are turned by the rotation facing forward, with
		// Vector3.zero as the pivot, which is the group centre after the pivot shift.
		Quaternion rot = Quaternion.LookRotation( forward );
		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			SerializedMonoBehaviour smb = serializedObjects[i];
			smb.transform.position = ExtensionMethods.RotateAroundPivot( smb.transform.position, Vector3.zero, rot );
			smb.transform.rotation *= rot;
		}

		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			SerializedMonoBehaviour smb = serializedObjects[i];
			smb.transform.position += position;

			// Blocks are told they are positioned only after their final position is set.
			if (smb is Block)
				(smb as Block).onPositionedForPreview();
		}

		Deserializer.Instance.onAfterDeserialization();
		Deserializer.Instance.Dispose();

		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			SerializedMonoBehaviour smb = serializedObjects[i];
			smb.Initialize();

			BuildableObject buildableObject = smb as BuildableObject;
			if (buildableObject != null) {
				// Non-buildable objects are initialised but not yielded.
				yield return buildableObject;
			}
		}
	}

	protected override bool isUnderground() {
		for ( int i = 0; i < actualBuiltObjects.Count; i++ ) {
			BuildableObject buildableObject = actualBuiltObjects[i];
			// When blocks or tracks are present, only they are checked; otherwise every built
			// object is checked.
			if ( !containsBlocksOrTracks || buildableObject is Block || buildableObject is TrackSegment4 ) {
				if ( actualBuiltObjects[i].needsUndergroundViewEnabled() ) {
					return true;
				}
			}
		}
		return false;
	}

	private Vector3 getPivot() {

		// The x and z of the pivot are the centre of the bounding box of buildable,
		// non-tracked-ride positions, so x from 2 to 7 gives 4.5, floored to 4. The y is the
		// lowest block or station start point, falling back to the lowest buildable object.
		float minHeight = float.MaxValue;
		float blockMinHeight = float.MaxValue;
		Vector3 minX = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
		Vector3 maxX = new Vector3( float.MinValue, float.MinValue, float.MinValue );

		for ( int i = 0; i < serializedObjects.Count; i++ ) {
			SerializedMonoBehaviour obj = serializedObjects[i];

			Station station = obj as Station;
			if ( station != null ) {
				Vector3 startpoint = station.getStartpoint();
				startpoint = new Vector3( Mathf.FloorToInt( startpoint.x ), MathUtility.roundToTileY( startpoint.y ), Mathf.FloorToInt( startpoint.z ) );
				if ( startpoint.y < blockMinHeight ) {
					blockMinHeight = startpoint.y;
				}
			}

			if ( obj is BuildableObject && !( obj is TrackedRide ) ) {
				if ( obj.transform.position.y < minHeight ) {
					minHeight = obj.transform.position.y;
				}

				if ( obj is Block ) {
					if ( obj.transform.position.y < blockMinHeight ) {
						blockMinHeight = obj.transform.position.y;
					}
				}

				minX = Vector3.Min( minX, obj.transform.position );
				maxX = Vector3.Max( maxX, obj.transform.position );
			}
		}

		if ( blockMinHeight == float.MaxValue ) {
			blockMinHeight = minHeight;
		}

		Vector3 pivot = minX + ( maxX - minX ) / 2;
		pivot.y = blockMinHeight;
		pivot = new Vector3( Mathf.FloorToInt( pivot.x ), MathUtility.roundToTileY( pivot.y ), Mathf.FloorToInt( pivot.z ) );

		return pivot;
	}

}
