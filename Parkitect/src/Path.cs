/*
 * Represents one path tile: it builds the tile's visuals (platform, supports, handrails, tile mesh
 * and optional tunnel) from its connection bitmask and slope, holds the trash lying on it, and
 * keeps up to four side attachments. Initialize resolves the path style, samples four cell
 * positions and registers with the park's visibility grid, and onKill undoes that registration and
 * kills the trash and attachments. Every change to the attachment array goes through
 * onAttachmentsChanged, which rebuilds the cached __has* flags and counts that guest and staff
 * queries read. spawnDecorators is rerun on style changes and on terraforming, so every spawn step
 * tears down or reuses what a previous run built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class Path : ConnectedBlock, IVisibilityGridEntry
{
	/// <summary>
	/// Identifier that is resolved into pathStyle through the style container in Initialize,
	/// changePathStyle and deserialize.
	/// </summary>
	[NonSerialized] [Serialized] public string pathStyleID;
	/// <summary>
	/// Used as the tile's local Y in spawnCorrectTile, lifting the tile slightly above the block
	/// origin.
	/// </summary>
	public const float pathTileZFightOffsetY = 0.004f;
	/// <summary>
	/// Distance from the tile centre, along a side direction, at which attachments sit; used by
	/// setTopSidePosition and getAttachmentLocalPosition.
	/// </summary>
	protected const float attachmentDistance = 0.34f;
	/// <summary>
	/// Handrails sit further out than attachments (0.485 vs 0.34), near the tile edge.
	/// </summary>
	protected const float handrailDistance = 0.485f;
	
	protected MeshFilter tileMeshFilter;
	
	public GameObject tile { get; protected set; }
	public MeshRenderer tileMeshRenderer { get; private set; }
	/// <summary>
	/// Number of attachments whose hasBeenVandalized is set; recomputed from scratch by
	/// updatedVandalizedObjectsCount.
	/// </summary>
	public int vandalizedObjectsCount { get; private set; }

	/// <summary>
	/// Number of Vomit entries in dirt, so steppedIntoVomit can return early without scanning when
	/// it is zero.
	/// </summary>
	private int vomitCount;
	/// <summary>
	/// Sum of disgustFactor over dirt; removeTrash resets it to exactly 0 when the list empties, so
	/// float residue from repeated subtraction cannot linger.
	/// </summary>
	private float trashCount;
	/// <summary>
	/// Created lazily by the first addTrash, so it and dirtReadOnly are null on a path that never
	/// had trash; readers must allow for null.
	/// </summary>
	private List<Trash> dirt;
	private ReadOnlyCollection<Trash> dirtReadOnly;
	private GameObject tunnel;
	// Side effect: The tunnel can either be a mesh or a collider
	// In case of a collider, there is no reference to it and it gets automatically destroyed by SpawnObjectCommand
	// i.e. tunnel == null then. Therefore we need this field to check if there is a tunnel
	private bool hasTunnel;
	protected PathStyle pathStyle;
	/// <summary>
	/// Indexed by side 0 to 3, so each side holds at most one attachment.
	/// </summary>
	protected PathAttachment[] attachments = new PathAttachment[4];
	protected List<GameObject> handrails;
	[NonSerialized] public bool canHaveHandrails = true;
	
	/// <summary>
	/// Count of non-null slots, kept by onAttachmentsChanged.
	/// </summary>
	protected int attachmentsCount;
	/// <summary>
	/// Cached per-type flags rebuilt by onAttachmentsChanged, letting hot paths such as
	/// canBeSteppedOn skip scanning the array.
	/// </summary>
	private bool __hasSeatings, __hasTrashBins, __hasSigns, __hasPhotoSpots;

	/// <summary>
	/// Example: two trash items with disgustFactor 1 and 0.5, plus one vandalized attachment, give
	/// 2.5.
	/// </summary>
	public float dirtCount
	{
		get { return trashCount + vandalizedObjectsCount; }
	}

	/// <summary>
	/// Last score read from the visibility grid for the four cell positions; excluded from
	/// blueprint serialization.
	/// </summary>
	[NonSerialized]
	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float decoResultScore = 0;

	/// <summary>
	/// Four sample points at the quarter offsets of the tile; only set for non-preview paths, so it
	/// stays null on previews.
	/// </summary>
	private Vector3[] cellPositions;

	/// <summary>
	/// Any dirt at all overrides the decoration value with -1.
	/// </summary>
	public float decoScore
	{
		get { return dirtCount == 0f ? decoResultScore : -1; }
	}

	public CustomColors customColors { get; protected set; }
	protected virtual bool calculateDecoScore => true;

	/// <summary>
	/// Deserialized paths already resolved their style in deserialize, so only fresh paths resolve
	/// it here, before base initialization runs.
	/// </summary>
	public override void Initialize()
	{
		if (!isDeserialized)
		{
			pathStyle = getPathStyleContainer().getPathStyle(pathStyleID);
			setupCustomColors();
		}

		base.Initialize();
		
		if (!isPreview)
		{
			cellPositions = new Vector3[]
			{
				tilePosition + new Vector3(0.25f, 0.75f, 0.25f),
				tilePosition + new Vector3(0.25f, 0.75f, 0.75f),
				tilePosition + new Vector3(0.75f, 0.75f, 0.25f),
				tilePosition + new Vector3(0.75f, 0.75f, 0.75f)
			};
			// Snaps each sample to a half-unit cell centre above the surface. Example: top side at
			// 1.1 gives 1.85, floored to 1.5, plus 0.25 is 1.75.
			for (int i = 0; i < cellPositions.Length; i++)
				cellPositions[i].y = MathUtility.floorToNearest(getTopSideY(cellPositions[i]) + 0.75f, 0.5f) + 0.25f;

			ConnectivityMapper.Instance.triggerRemapping();
			
			GameController.Instance.park.visibilityGrid.add(this);
			
			// Must follow the cellPositions setup, because the listeners are keyed by those cells.
			addDecoScoreListeners();
		}
	}

	// Side effect: Tunnel is a mesh or a collider
	// Situation where the tunnel is a collider: We add the colliders to MouseCollisions in onComplete
	// Then, in start the tunnel is attached and the colliders removed
	// As the colliders are not visibile anyways, we simply remove them from MouseCollisions
	public override void eventStart()
	{
		base.eventStart();
		// A collider-type tunnel has already been released, leaving tunnel null, so only a mesh
		// tunnel's colliders are removed here.
		if (!isPreview && tunnel != null)
			MouseCollisions.Instance.removeColliders(this, tunnel);
	}

	private void addDecoScoreListeners()
	{
		if (calculateDecoScore)
			foreach (var cell in cellPositions)
			{
				// One listener per cell; a change in any of the four recomputes the combined score
				// over all of them.
				GameController.Instance.park.visibilityGrid.addScoreChangedListener(new VisibilityGridCell(cell),
					onDecoScoreChanged);
			}
	}

	private void removeDecoScoreListeners()
	{
		if (calculateDecoScore && cellPositions != null)
		{
			foreach (var cell in cellPositions)
				GameController.Instance.park.visibilityGrid.removeScoreChangedListener(new VisibilityGridCell(cell),
					onDecoScoreChanged);
		}
	}

	private void onDecoScoreChanged(VisibilityGridCell cell)
	{
		// The score is recomputed over all four cells, not just the one that changed.
		decoResultScore = GameController.Instance.park.visibilityGrid.getScore(cellPositions);
	}

	public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
	{
		base.retrieveObjectsBelongingToThis(objectsBelongingToThis);
		// Each attachment adds its own objects as well, so whatever consumes the list treats them
		// as part of this path.
		for (int i = 0; i < attachments.Length; i++)
			if (attachments[i] != null)
				attachments[i].retrieveObjectsBelongingToThis(objectsBelongingToThis);
	}

	protected override LandPatch getRegisteredAtLandPatch()
	{
		return GameController.Instance.park.getTerrain(centerPosition);
	}

	/// <summary>
	/// On ramps, the plain collider is replaced with a convex mesh collider shaped like the tile,
	/// or like the platform when there is no tile, so that picking follows the slope.
	/// </summary>
	protected override void spawnDecorators()
	{
		spawnPlatformAndSupports();
		spawnCorrectTile();
		if (slopeHeight > 0)
		{
			MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
			if (meshCollider == null)
			{
				// Removes the existing collider so the mesh collider is the only collider on the
				// object.
				Destroy(GetComponent<Collider>());
				meshCollider = gameObject.AddComponent<MeshCollider>();
				meshCollider.convex = true;
			}

			// With neither a tile nor a platform, the mesh collider keeps whatever mesh it had
			// before.
			if (tile != null)
				meshCollider.sharedMesh = tile.GetComponentInChildren<MeshFilter>().sharedMesh;
			else if (platform != null)
				meshCollider.sharedMesh = platform.GetComponentInChildren<MeshFilter>().sharedMesh;
		}
	}

	protected override void spawnPlatformAndSupports()
	{
		base.spawnPlatformAndSupports();
		// Handrails are rebuilt after the platform and supports, because they read the tunnel
		// state and the connections.
		spawnHandrails();
		if (!isPreview)
		{
			// Colliders are added first and the tunnel's are then removed, so the tunnel never
			// becomes clickable.
			MouseCollisions.Instance.addColliders(this);
			if (tunnel != null)
				MouseCollisions.Instance.removeColliders(this, tunnel);

			RuntimeBatcher.Instance.addToBatchQueue(gameObject);
		}
	}

	protected override GameObject getSupportPrefab()
	{
		if (slopeHeight <= 0)
			return base.getSupportPrefab();
		return getPlatformTileMapper().supportPillarRampGO;
	}

	/// <summary>
	/// Styles that draw no tile on platforms must respawn the tile once the platform is gone;
	/// DelayedExecution defers this while the platform may still be animating.
	/// </summary>
	public override void onTerraformed()
	{
		// HACK for when tiles are not spawn on platforms, so when the platform is removed the tile needs to be spawned alone
		// platform might be in the middle of being animated, so do it later
		if (!pathStyle.spawnTilesOnPlatforms)
			DelayedExecution.add(gameObject, spawnDecorators);
		else
			base.onTerraformed();
	}
	
	/// <summary>
	/// Returns true when the style defines custom colors. The component is added only once; an
	/// existing component keeps its current colors, because setColors runs only on creation.
	/// </summary>
	protected bool setupCustomColors()
	{
		if (pathStyle.customColors != null && pathStyle.customColors.Length > 0)
		{
			if (customColors == null)
			{
				customColors = gameObject.AddComponent<CustomColors>();
				customColors.setColors(pathStyle.customColors);
				customColors.OnColorsChanged += onCustomColorsChanged;
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Neighbours are told so they can update any part of their look that depends on this path's
	/// style.
	/// </summary>
	protected virtual void onCustomColorsChanged()
	{
		foreach (BlockNeighbour neighbour in getConnected())
		{
			neighbour.block.onNeighbouringBlockStyleChanged();
		}
	}

	/// <summary>
	/// Order matters: style, then colors, then decorators (which apply the colors), then
	/// neighbours. The colors component is destroyed when the new style has no colors.
	/// </summary>
	public void changePathStyle(string pathStyleID)
	{
		this.pathStyleID = pathStyleID;

		pathStyle = getPathStyleContainer().getPathStyle(pathStyleID);
		if (!setupCustomColors() && customColors != null)
			Destroy(customColors);

		spawnDecorators();


		foreach (BlockNeighbour neighbour in getConnected())
		{
			neighbour.block.onNeighbouringBlockStyleChanged();
		}
	}

	protected override void onConnectivityChanged()
	{
		// A new connection can land on a side that holds an attachment, so invalid ones are
		// removed here.
		base.onConnectivityChanged();
		if (!isPreview)
			destructInvalidAttachments();
	}

	/// <summary>
	/// A flat path needs the underground view only when all four corners lie strictly below the
	/// terrain heights h[0] to h[3]. The corners are checked in the order origin, right,
	/// right+forward, forward. The result is false when there is no terrain.
	/// </summary>
	public override bool needsUndergroundViewEnabled()
	{
		if (slopeHeight > 0)
			return base.needsUndergroundViewEnabled();
		
		var underground = false;
		var terrain = gameController.park.getTerrain(centerPosition);
		if (terrain == null)
			return underground;

		float topSideHeight = transform.position.y + getLocalTopSideY(Vector3.zero);
		float rightSideHeight = transform.position.y + getLocalTopSideY(Vector3.right);
		float rightUpSideHeight = transform.position.y + getLocalTopSideY(Vector3.right + Vector3.forward);
		float upSideHeight = transform.position.y + getLocalTopSideY(Vector3.forward);

		underground = topSideHeight < terrain.h[0] &&
		              rightSideHeight < terrain.h[1] &&
		              rightUpSideHeight < terrain.h[2] &&
		              upSideHeight < terrain.h[3];
		return underground;
	}

	/// <summary>
	/// Any previous tunnel is destroyed on every call, because terrain height can change without
	/// onTerraformed reaching this block.
	/// </summary>
	protected override void spawnTunnel()
	{
		base.spawnTunnel();
		// terrain height can change without calling onTerraformed with this block
		if (tunnel != null)
		{
			DestroyPart(tunnel);
			tunnel = null;
			hasTunnel = false;
		}

		if (isBlueprint)
			return;

		var underground = isUnderground();
		var underwater = isUnderwater();
		// Only underwater and not underground uses the glass tunnel; a path that is both gets the
		// regular tunnel.
		if (underground || underwater)
		{
			var connectedSides = getTileMappingBitmask();
			var tileMapper = ScriptableSingleton<AssetManager>.Instance.tunnelTileMapper;
			// use glass tunnel only when underwater but not underground
			if (underwater && !underground)
				tileMapper = ScriptableSingleton<AssetManager>.Instance.glassTunnelTileMapper;

			instantiateTunnel(connectedSides, tileMapper);
		}
	}
	
	/// <summary>
	/// hasTunnel is checked rather than tunnel, because a collider-only tunnel leaves the tunnel
	/// field null.
	/// </summary>
	public override bool isDirectlyCovered()
	{
		if (hasTunnel || base.isDirectlyCovered())
			return true;

		bool covered = gameController.park.hasSolidCover(tilePosition + new TileVector3(0, slopeHeight, 0), 5, 0.5f);
		return covered;
	}

	#region Trash/Dirt

	/// <summary>
	/// Returns the first unreserved trash in insertion order, or null when every item is reserved.
	/// </summary>
	public Trash getTrashForCleaning()
	{
		foreach (var trash in dirt)
		{
			if (trash.reservedForCleaning)
				continue;
			return trash;
		}

		return null;
	}

	/// <summary>
	/// Hit test against each Vomit within 0.15 units, using squared distances to avoid a square
	/// root.
	/// </summary>
	public bool steppedIntoVomit(Vector3 position)
	{
		if (vomitCount <= 0 || dirt == null)
			return false;

		for (int i = 0; i < dirt.Count; i++)
		{
			var trash = dirt[i];
			if (!(trash is Vomit))
				continue;

			if ((trash.cachedTransform.position - position).sqrMagnitude < 0.15f * 0.15f)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Adding the same trash twice is ignored; the very first call creates the list, so no
	/// duplicate check is needed then.
	/// </summary>
	public void addTrash(Trash trash)
	{
		if (dirt == null)
		{
			dirt = new List<Trash>();
			dirtReadOnly = dirt.AsReadOnly();
		}
		else if (dirt.Contains(trash))
			return;

		if (trash is Vomit)
			vomitCount++;

		dirt.Add(trash);
		trashCount += trash.disgustFactor;
	}

	/// <summary>
	/// The cleaned event and the counter updates happen only when the item was actually in the
	/// list; a null or unknown trash returns false.
	/// </summary>
	public bool removeTrash(Trash trash)
	{
		if (trash != null && dirt != null && dirt.Remove(trash))
		{
			if (trash is Vomit)
				vomitCount--;

			EventManager.Instance.RaiseOnTrashCleaned(trash);

			trashCount -= trash.disgustFactor;

			if (!isDirty())
			{
				trashCount = 0;
				vomitCount = 0;
			}

			return true;
		}

		return false;
	}

	public bool isDirty()
	{
		return dirt != null && dirt.Count > 0;
	}

	public ReadOnlyCollection<Trash> getTrash()
	{
		return dirtReadOnly;
	}

	#endregion

	/// <summary>
	/// The despawn sound plays only for serialized paths with a style. Grid and connectivity
	/// cleanup runs only for non-previews, mirroring Initialize.
	/// </summary>
	protected override void onKill()
	{
		if (!dontSerialize && pathStyle != null) pathStyle.despawnSoundEvent.play2D();
		base.onKill();
		if (!isPreview)
		{
			ConnectivityMapper.Instance.triggerRemapping();
			removeDecoScoreListeners();
			gameController.park.visibilityGrid.remove(this);
		}

		if (dirt != null)
		{
			foreach (var trash in dirt)
				trash.Kill();
		}

		foreach (var attachment in attachments)
		{
			if (attachment != null)
				attachment.Kill();
		}
	}

	public virtual PathStyleContainer getPathStyleContainer()
	{
		return ScriptableSingleton<AssetManager>.Instance.pathStyles;
	}

	public override void animateSpawn(int i, int length)
	{
		StartCoroutine(spawnAnimation(i, length));
	}

	/// <summary>
	/// Staggered pop-in. Parts start at zero scale, and the index sets the delay at 0.04 s each, so
	/// i = 9 waits 0.36 s. The platform then rises from 1 unit below and the tile drops from 0.2
	/// above.
	/// </summary>
	private IEnumerator spawnAnimation(int i, int length)
	{
		yield return new WaitForEndOfFrame();
		float delay = i * 0.04f;

		Vector3 scale = Vector3.zero;
		if (tile != null)
			tile.transform.localScale = scale;
		if (platform != null)
			platform.transform.localScale = scale;
		if (handrails != null)
			foreach (var handrail in handrails)
				handrail.transform.localScale = scale;
		if (supports != null)
			foreach (Support support in supports)
				support.animateSpawn(delay);

		// Real time, so the animation still plays while the game is paused or time-scaled.
		yield return new WaitForSecondsRealtime(delay);

		var tilePos = Vector3.zero;
		if (tile != null)
			tilePos = tile.transform.position;
		var platformPos = Vector3.zero;
		var platformTargetY = 0f;
		if (platform != null)
		{
			platformPos = platform.transform.position;
			platformTargetY = platformPos.y;

			platformPos.y--;
			platform.transform.position = platformPos;
		}

		var tileTargetY = tilePos.y;
		tilePos.y += .2f;

		float t = 0;
		// t grows by 15 × unscaled delta per frame, which is about 1/15 s in total. Each Lerp
		// starts from the current value, which eases out. The scale factor t*2 clamps, so full
		// scale is reached by t = 0.5.
		while (t < 1)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 15);
			scale = Vector3.Lerp(scale, Vector3.one, t * 2);
			// Unity's bool conversion also skips a tile that was destroyed during the animation.
			if (tile)
			{
				tilePos.y = Mathf.Lerp(tilePos.y, tileTargetY, t);
				tile.transform.position = tilePos;
				tile.transform.localScale = scale;
			}

			if (platform)
			{
				platform.transform.localScale = scale;
				platformPos.y = Mathf.Lerp(platformPos.y, platformTargetY, t);
				platform.transform.position = platformPos;
			}

			if (handrails != null)
				foreach (var handrail in handrails)
					handrail.transform.localScale = scale;

			yield return null;
		}

		ShockwaveController.Instance.addShockwave(transform.position, .3f);
		GameObject plopParticles = Instantiate(ScriptableSingleton<AssetManager>.Instance.plopParticlesGO);
		plopParticles.transform.position = transform.position;
		// The last path in a batch plays the closing sound; the others play the tunnel sound or
		// the style's sound.
		if (i == length - 1) pathStyle.spawnLastSound.play2D();
		else if (tunnel != null) ScriptableSingleton<SoundAssetManager>.Instance.buildPathTunnel.play2D();
		else pathStyle.spawnSound.play2D();
	}

	/// <summary>
	/// A text sign on the side the walker enters from blocks the categories it lists, where guests
	/// means anyone who is not an employee. When no signs exist, the side lookup is skipped
	/// entirely.
	/// </summary>
	public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
	{
		if (__hasSigns) // micro-optimizing
		{
			int attachmentSide = getConnectedSide(fromBlock);
			// A negative side means fromBlock is not connected, so entry is refused.
			if (attachmentSide < 0)
				return false; // shouldn't really happen

			PathTextSign sign = attachments[attachmentSide] as PathTextSign;
			if (sign != null)
			{
				if (sign.isNoEntryForGuests && !byPerson.isEmployee() ||
				    sign.isNoEntryForJanitors && byPerson is Janitor ||
				    sign.isNoEntryForHaulers && byPerson is Handyman ||
				    sign.isNoEntryForMechanics && byPerson is Mechanic ||
				    sign.isNoEntryForSecurity && byPerson is Security ||
				    sign.isNoEntryForEntertainers && byPerson is Entertainer)
					return false;
			}
		}

		return base.canBeSteppedOn(fromBlock, byPerson);
	}

	public override bool canBeSelected()
	{
		return base.canBeSelected() && !GameController.Instance.park.hidePathsEnabled;
	}


	#region Attachments

	public struct PathAttachmentPoint
	{
		public Path path;
		public int side;
	}

	/// <summary>
	/// A side is offered only when it has no connection, unless the attachment can build across
	/// paths. Ramps offer nothing unless canBuildOnSlopes is set. Example: mapping 0b0101 (sides 0
	/// and 2 connected) yields sides 1 and 3.
	/// </summary>
	public virtual List<PathAttachmentPoint> getAttachmentPoints(PathAttachment forPathAttachment)
	{
		List<PathAttachmentPoint> points = new List<PathAttachmentPoint>();
		if (slopeHeight <= 0 || forPathAttachment.canBuildOnSlopes)
		{
			int mapping = getTileMappingBitmask();
			if ((mapping & (1 << 0)) <= 0 || forPathAttachment.canBuildAcrossPaths)
				points.Add(new PathAttachmentPoint {path = this, side = 0});

			if ((mapping & (1 << 1)) <= 0 || forPathAttachment.canBuildAcrossPaths)
				points.Add(new PathAttachmentPoint {path = this, side = 1});

			if ((mapping & (1 << 2)) <= 0 || forPathAttachment.canBuildAcrossPaths)
				points.Add(new PathAttachmentPoint {path = this, side = 2});

			if ((mapping & (1 << 3)) <= 0 || forPathAttachment.canBuildAcrossPaths)
				points.Add(new PathAttachmentPoint {path = this, side = 3});
		}

		return points;
	}

	/// <summary>
	/// Clamps the target into a ±0.16 square around the centre. Example: relative x of 0.3 moves
	/// walkTo.x by -0.14, which lands on 0.16.
	/// </summary>
	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		if (__hasSeatings || __hasTrashBins)
		{
			// stops persons from assuming they can sit or vomit on what is basically a corner of the path
			const float MAX_DIST = 0.16f;
			var relativeTargetPos = walkTo - centerPosition;
			if (relativeTargetPos.x < -MAX_DIST)
				walkTo.x += -MAX_DIST - relativeTargetPos.x;
			else if (relativeTargetPos.x > MAX_DIST)
				walkTo.x += MAX_DIST - relativeTargetPos.x;
			if (relativeTargetPos.z < -MAX_DIST)
				walkTo.z += -MAX_DIST - relativeTargetPos.z;
			else if (relativeTargetPos.z > MAX_DIST)
				walkTo.z += MAX_DIST - relativeTargetPos.z;
		}

		return base.makeValidWalkToPosition(walkFrom, walkTo);
	}

	#endregion

	#region Duty methods

	/// <summary>
	/// A style that puts no tile on platforms removes the tile whenever a platform exists.
	/// Otherwise the tile is created or reused: slope &gt; 0.5 uses the full ramp, slope &gt; 0 the
	/// half ramp, and a flat tile uses the prefab chosen by the connection bitmask.
	/// </summary>
	protected virtual void spawnCorrectTile()
	{
		if (!pathStyle.spawnTilesOnPlatforms && platform != null)
		{
			if (tile != null)
			{
				DestroyPart(tile.gameObject);
				tile = null;
			}
		}
		else
		{
			bool retainMaterialChanges = true;
			if (tile == null)
			{
				tile = new GameObject("Tile");
				tileMeshRenderer = tile.AddComponent<MeshRenderer>();
				tileMeshFilter = tile.AddComponent<MeshFilter>();
				tile.SetLayerRecursively(LayerMasks.ID_PATHS);

				tile.transform.parent = transform;

				// A freshly created tile has no material replacements to carry over.
				retainMaterialChanges = false;
			}

			int connectedSides = getTileMappingBitmask();
			GameObject prefab;
			if (slopeHeight > 0.5f)
			{
				prefab = getTileMapper().tileRamp;
			}
			else if (slopeHeight > 0f)
			{
				prefab = getTileMapper().tileRampHalf;
			}
			else
			{
				prefab = getTileMapper().getTileFor(connectedSides);
			}

			tileMeshFilter.sharedMesh = prefab.GetComponent<MeshFilter>().sharedMesh;
			var prefabMeshRenderer = prefab.GetComponent<MeshRenderer>();
			tileMeshRenderer.shadowCastingMode = prefabMeshRenderer.shadowCastingMode;
			tileMeshRenderer.sharedMaterials = prefabMeshRenderer.sharedMaterials;

			tile.transform.localPosition = new Vector3(0, pathTileZFightOffsetY, 0);
			if (slopeHeight > 0)
				tile.transform.localRotation = Quaternion.identity;
			else
				tile.transform.forward = getTileMapper().getTileForwardFor(connectedSides);

			// also fixes material when it was changed
			tileMeshRenderer.sharedMaterial = pathStyle.material;

			if (!isPreview)
			{
				MouseCollisions.Instance.addColliders(this);
				if (tunnel != null)
					MouseCollisions.Instance.removeColliders(this, tunnel);

				RuntimeBatcher.Instance.addToBatchQueue(gameObject);
			}

			// On a reused tile, the style material assignment above resets any replacement, so the
			// replacement manager reapplies it on top of the new originals.
			if (retainMaterialChanges)
			{
				var replacementManager = tile.GetComponent<MaterialReplacementManager>();
				if (replacementManager != null)
				{
					replacementManager.reapplyWithChangedOriginalMaterials();
				}
			}
		}

		// Colors target the tile when there is one, and otherwise no transform.
		if (customColors != null)
		{
			if (tile != null)
				customColors.applyToTransform = tile.transform;
			else
				customColors.applyToTransform = null;
			customColors.apply();
		}
	}

	protected virtual PathTileMapper getTileMapper()
	{
		return ScriptableSingleton<AssetManager>.Instance.pathTileMapper;
	}

	protected override PathTileMapper getPlatformTileMapper()
	{
		if (pathStyle == null)
		{
			// Can happen when we add a station exitway. At that time, the path style is not yet set
			return base.getPlatformTileMapper();
		}

		return pathStyle.platformTileMapper;
	}
	
	/// <summary>
	/// Ramps use the style platform's half or full ramp piece. A null prefab means that mapper has
	/// no ramp platform, and platform is left untouched.
	/// </summary>
	protected override void instantiatePlatform(int connectedSides)
	{
		if (slopeHeight > 0)
		{
			var prefab = getPlatformTileMapper().tileRampHalf;
			if (slopeHeight > 0.5f)
				prefab = getPlatformTileMapper().tileRamp;
			if (prefab == null) // TrackTile always has no platform
				return; // so just dont instantiate anything
			platform = Instantiate(prefab, transform);
			platform.transform.localPosition = Vector3.zero;
			platform.transform.localRotation = Quaternion.identity;
		}
		else
		{
			base.instantiatePlatform(connectedSides);
		}
	}

	/// <summary>
	/// Same ramp selection as platforms; flat tunnels are built from the bitmask. Non-preview
	/// tunnels are tagged, reported to the park and removed from mouse picking.
	/// </summary>
	protected void instantiateTunnel(int connectedSides, PathTileMapper tileMapper)
	{
		if (slopeHeight > 0)
		{
			var prefab = tileMapper.tileRampHalf;
			if (slopeHeight > 0.5f)
				prefab = tileMapper.tileRamp;
			tunnel = Instantiate(prefab, transform);
			tunnel.transform.localPosition = Vector3.zero;
			tunnel.transform.localRotation = Quaternion.identity;
		}
		else
		{
			tunnel = tileMapper.instantiateTileFor(connectedSides);
			tunnel.transform.parent = transform;
			tunnel.transform.position = transform.position;
		}

		tunnel.layer = LayerMasks.ID_PATHS;
		hasTunnel = true;

		if (!isPreview)
		{
			tunnel.tag = "Tunnel";
			gameController.park.onAddedTunnelObject(tunnel);
			MouseCollisions.Instance.removeColliders(this, tunnel);
		}
	}

	/// <summary>
	/// Destroys each attachment on a side that now has a connection, unless it can build across
	/// paths. The flags are rebuilt once at the end, and only if something was removed.
	/// </summary>
	private void destructInvalidAttachments()
	{
		bool attachmentDestructed = false;

		int mapping = getTileMappingBitmask();
		if ((mapping & (1 << 0)) != 0 && attachments[0] != null && !attachments[0].canBuildAcrossPaths)
		{
			attachments[0].destruct();
			attachmentDestructed = true;
		}

		if ((mapping & (1 << 1)) != 0 && attachments[1] != null && !attachments[1].canBuildAcrossPaths)
		{
			attachments[1].destruct();
			attachmentDestructed = true;
		}

		if ((mapping & (1 << 2)) != 0 && attachments[2] != null && !attachments[2].canBuildAcrossPaths)
		{
			attachments[2].destruct();
			attachmentDestructed = true;
		}

		if ((mapping & (1 << 3)) != 0 && attachments[3] != null && !attachments[3].canBuildAcrossPaths)
		{
			attachments[3].destruct();
			attachmentDestructed = true;
		}

		if (attachmentDestructed)
			onAttachmentsChanged();
	}

	/// <summary>
	/// Existing rails are destroyed on every call. Blueprints, paths that cannot have rails and
	/// tunnelled paths end up with none. Side offsets are 0:(0,-1), 1:(1,0), 2:(0,1) and 3:(-1,0),
	/// and only sides without a connection are considered.
	/// </summary>
	protected void spawnHandrails()
	{
		if (handrails != null) // recalculate
		{
			foreach (var handrail in handrails)
				DestroyPart(handrail);

			handrails.Clear();
		}

		if (isBlueprint || !canHaveHandrails)
			return;

		// a tunnel doesn't need handrails since there is a wall
		if (tunnel != null)
			return;

		if (handrails == null)
			handrails = new List<GameObject>();

		int mappingBitMask = getTileMappingBitmask();
		if ((mappingBitMask & (1 << 0)) <= 0)
			spawnHandrailAt(0, -1, 0);
		if ((mappingBitMask & (1 << 1)) <= 0)
			spawnHandrailAt(1, 0, 1);
		if ((mappingBitMask & (1 << 2)) <= 0)
			spawnHandrailAt(0, 1, 2);
		if ((mappingBitMask & (1 << 3)) <= 0)
			spawnHandrailAt(-1, 0, 3);
	}

	/// <summary>
	/// A rail is needed when the neighbour terrain's lowest point is below the tile's Y; on ramps,
	/// equal height also counts. Example: a flat path at y = 2 beside terrain lowest at 2 gets no
	/// rail, while a ramp does. Missing terrain means no rail.
	/// </summary>
	protected virtual bool needsHandrailAt(int dx, int dz, int side)
	{
		var neighbourTerrain = gameController.park.getTerrain(centerPosition, dx, 0, dz);
		if (neighbourTerrain == null)
			return false;
		bool needsHandrail;
		if (slopeHeight > 0)
		{
			needsHandrail = neighbourTerrain.getLowestHeight() <= tilePosition.y;
		}
		else
		{
			needsHandrail = neighbourTerrain.getLowestHeight() < tilePosition.y;
		}
		if (needsHandrail && isHandrailReplacedByWall(side))
			return false;
		return needsHandrail;
	}
	
	/// <summary>
	/// A wall on that side that removes adjacent handrails and might block at the tile's height
	/// makes the rail unnecessary.
	/// </summary>
	protected bool isHandrailReplacedByWall(int side)
	{
		foreach (var wall in gameController.park.walls.getWallsForSide(tilePosition.x, tilePosition.z, side))
		{
			if (wall.removeAdjacentHandrails)
				if (wall.mightBlockAtHeight(tilePosition.y))
					return true;
		}

		return false;
	}

	/// <summary>
	/// On ramps, a side whose direction is within 60° of the block's forward (|dot| &gt; 0.5) gets
	/// the flat rail, and the other sides get ramp rails. A null prefab means the style has no
	/// rail, and nothing is spawned.
	/// </summary>
	protected virtual void spawnHandrailAt(int dx, int dz, int side)
	{
		if (!needsHandrailAt(dx, dz, side))
			return;

		GameObject prefab = null;
		if (slopeHeight > 0)
		{
			prefab = pathStyle.handRailRampHalfGO;
			if (slopeHeight > .5f)
				prefab = pathStyle.handRailRampGO;

			var slopeSide = new Vector3(dx, 0, dz);

			// if the angle between the path forward vector and the side is < 60deg choose the regular handrail
			if (Mathf.Abs(Vector3.Dot(transform.forward, slopeSide)) > .5f)
				prefab = pathStyle.handRailGO;
		}
		else
		{
			prefab = pathStyle.handRailGO;
		}

		if (prefab == null) // TrackTile always has no handrails
			return; // so just dont instantiate anything

		GameObject handrail = Instantiate(prefab);
		setTopSidePosition(handrail, handrailDistance, side);
		handrails.Add(handrail);

		if (slopeHeight > 0)
		{
			// no rotation for rails on slopes, the glass sits correctly anyways
			handrail.transform.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// The side is the first one whose forward is within about 37° (dot &gt; 0.8) of the
	/// attachment's facing, falling back to side 0. Any existing attachment on that side is
	/// destroyed and replaced.
	/// </summary>
	public virtual void addAttachment(PathAttachment attachment)
	{
		// get the closest forward for the attachment
		int side = 0;
		for (int i = 0; i < attachmentForwards.Length; i++)
			if (Vector3.Dot(attachment.transform.forward * attachment.getFacingDirection(), attachmentForwards[i]) >
			    .8f)
			{
				side = i;
				break;
			}

		setTopSidePosition(attachment.gameObject, attachmentDistance, side);

		attachment.transform.forward = getAttachmentForward(side) * attachment.getFacingDirection();
		attachment.cachedTransform.syncRead();

		if (attachments[side] != null)
			attachments[side].destruct();
		attachments[side] = attachment;

		onAttachmentsChanged();
	}

	public bool hasAttachmentOnSide(int side)
	{
		return attachments[side] != null;
	}

	/// <summary>
	/// Clears every slot that refers to the attachment, then rebuilds the cached flags.
	/// </summary>
	public virtual void onAttachmentRemoved(PathAttachment attachment)
	{
		for (int i = 0; i < attachments.Length; i++)
		{
			if (attachments[i] == attachment)
				attachments[i] = null;
		}

		onAttachmentsChanged();
	}

	/// <summary>
	/// Rebuilt from scratch rather than adjusted incrementally, so removals and replacements cannot
	/// leave stale flags. The vandalized count is refreshed as well.
	/// </summary>
	private void onAttachmentsChanged()
	{
		__hasSeatings = false;
		__hasTrashBins = false;
		__hasSigns = false;
		__hasPhotoSpots = false;
		attachmentsCount = 0;
		foreach (var attachment in attachments)
		{
			if (attachment == null)
				continue;
			if (!__hasSeatings && attachment is Seating)
				__hasSeatings = true;
			if (!__hasTrashBins && attachment is TrashBin)
				__hasTrashBins = true;
			if (!__hasSigns && attachment is PathTextSign)
				__hasSigns = true;
			if (!__hasPhotoSpots && attachment is PhotoSpot)
				__hasPhotoSpots = true;
			attachmentsCount++;
		}

		updatedVandalizedObjectsCount();
	}

	public int getPathAttachmentsCount()
	{
		return attachmentsCount;
	}

	/// <summary>
	/// Returns the live array, so writes by callers bypass onAttachmentsChanged.
	/// </summary>
	public PathAttachment[] getPathAttachments()
	{
		return attachments;
	}

	public bool canRestOn()
	{
		return __hasSeatings;
	}

	public bool hasTrashBins()
	{
		return __hasTrashBins;
	}

	public bool hasPhotoSpots()
	{
		return __hasPhotoSpots;
	}

	/// <summary>
	/// Starts at a random side so users spread across sides. Example: offset 2 checks sides 2, 3,
	/// 0, 1. Unusable attachments and non-seatings are skipped.
	/// </summary>
	public Seat getFreeSeat()
	{
		int offset = RandomGenerator.Range(0, attachments.Length);
		for (int i = 0; i < attachments.Length; i++)
		{
			var attachment = attachments[(offset + i) % attachments.Length];
			if (attachment == null || !attachment.canBeUsed() || !(attachment is Seating))
				continue;

			var seat = (attachment as Seating).getFreeSeat();
			if (seat != null)
				return seat;
		}

		return null;
	}

	/// <summary>
	/// Same rotating scan; returns the first usable bin that is not full, or null.
	/// </summary>
	public TrashBin getEmptyTrashBin()
	{
		if (!__hasTrashBins)
			return null;
		int offset = RandomGenerator.Range(0, attachments.Length);
		for (int i = 0; i < attachments.Length; i++)
		{
			var attachment = attachments[(offset + i) % attachments.Length];
			if (attachment == null || !attachment.canBeUsed() || !(attachment is TrashBin))
				continue;

			var bin = attachment as TrashBin;
			if (!bin.isFull())
				return bin;
		}

		return null;
	}

	/// <summary>
	/// Returns a usable bin that needs emptying and is not already reserved, so two workers are not
	/// sent to the same bin.
	/// </summary>
	public TrashBin getTrashBinForEmptying()
	{
		if (!__hasTrashBins)
			return null;
		int offset = RandomGenerator.Range(0, attachments.Length);
		for (int i = 0; i < attachments.Length; i++)
		{
			var attachment = attachments[(offset + i) % attachments.Length];
			if (attachment == null || !attachment.canBeUsed() || !(attachment is TrashBin))
				continue;

			var bin = attachment as TrashBin;
			if (!bin.reservedForEmptying && bin.requiresEmptying())
				return bin;
		}

		return null;
	}

	/// <summary>
	/// Returns the first usable photo spot from a random starting side.
	/// </summary>
	public PhotoSpot getPhotoSpot()
	{
		if (!__hasPhotoSpots)
			return null;
		int offset = RandomGenerator.Range(0, attachments.Length);
		for (int i = 0; i < attachments.Length; i++)
		{
			var attachment = attachments[(offset + i) % attachments.Length];
			if (attachment == null || !attachment.canBeUsed() || !(attachment is PhotoSpot))
				continue;

			var bin = attachment as PhotoSpot;
			return bin;
		}

		return null;
	}

	/// <summary>
	/// The attachmentsCount check avoids the scan on paths with no attachments.
	/// </summary>
	public PathAttachment getVandalizedAttachment()
	{
		if (attachmentsCount <= 0)
			return null;

		int offset = RandomGenerator.Range(0, attachments.Length);
		for (int i = 0; i < attachments.Length; i++)
		{
			var attachment = attachments[(offset + i) % attachments.Length];
			if (attachment != null && attachment.hasBeenVandalized)
				return attachment;
		}

		return null;
	}

	public PathAttachment getAttachmentToVandalize()
	{
		if (attachmentsCount <= 0)
			return null;

		int offset = RandomGenerator.Range(0, attachments.Length);
		for (int i = 0; i < attachments.Length; i++)
		{
			var attachment = attachments[(offset + i) % attachments.Length];
			if (attachment != null && attachment.canBeVandalized())
				return attachment;
		}

		return null;
	}

	public void updatedVandalizedObjectsCount()
	{
		vandalizedObjectsCount = 0;
		foreach (var attachment in attachments)
		{
			if (attachment != null && attachment.hasBeenVandalized)
				vandalizedObjectsCount++;
		}
	}

	#endregion

	/// <summary>
	/// Offset along the side's direction scaled by 0.34, without the top-side height that the
	/// world-position variant applies.
	/// </summary>
	public Vector3 getAttachmentLocalPosition(int side)
	{
		return attachmentDirections[side] * attachmentDistance;
	}

	public Vector3 getAttachmentWorldPosition(int side)
	{
		return getTopSideWorldPosition(attachmentDistance, side);
	}

	public override string getDebugInfo()
	{
		string text = base.getDebugInfo();
		text += "\nTrash: " + trashCount;
		text += "\nVandalism: " + vandalizedObjectsCount;
		text += "\nDirt: " + dirtCount;
		if (dirt != null)
			text += "\nDirt Objects: " + dirt.Count;
		text += "\nPersons: " + PeopleOnBlock;
		text += "\nDeco score: " + decoResultScore;
		text += "\nHas solid cover: " + gameController.park.hasSolidCover(tilePosition + new TileVector3(0, slopeHeight, 0), 15, 1f);
		return text;
	}

	/// <summary>
	/// Saves older than version 11 stored the style as an index "pathType" into the style list; it
	/// is converted to an identifier only when that index is in range. The boxed value is a long,
	/// so it is unboxed as long before the int cast.
	/// </summary>
	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
	{
		base.deserialize(context, values);
		
		if (context.header.savegameVersion < 11)
		{
			int oldPathStyle = (int) (long) values["pathType"];
			if (getPathStyleContainer().getPathStyles().Count > oldPathStyle)
				pathStyleID =
					getPathStyleContainer().getPathStyles()[oldPathStyle].identifier;
		}
		// Saves older than version 13 listed attachment references on the path. They are resolved
		// after deserialization finishes, when the referenced objects exist, and each one then
		// attaches itself.
		if (context.header.savegameVersion < 13 && values.ContainsKey("attachments"))
		{
			Deserializer.Instance.addAfterDeserializationHandler(() =>
			{
				var attachments = (List<object>) values["attachments"];
				foreach (string attachmentID in attachments)
				{
					if (attachmentID != null)
					{
						var attachment = Deserializer.Instance.resolveReference<PathAttachment>(attachmentID);
						if (attachment != null)
							attachment.attachToPath(this);
					}
				}
			});
		}

		// Resolved here because Initialize skips this step for deserialized paths.
		pathStyle = getPathStyleContainer().getPathStyle(pathStyleID);
		setupCustomColors();
	}

	public VisibilityGridEntryData visibilityGridData { get; set; }

	/// <summary>
	/// Reports the path as solid opaque in four quarter cells centred 0.25 below the tile position.
	/// </summary>
	public virtual VoxelizeInstruction getVoxelizeInstruction()
	{
		var referenceName = getReferenceName();
		return new VoxelizeInstruction
		{
			flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
			precalculated = new VisibilityGridCell[]
			{
				new VisibilityGridCell(tilePosition + new Vector3(0.25f, -.25f, 0.25f)),
				new VisibilityGridCell(tilePosition + new Vector3(0.25f, -.25f, 0.75f)),
				new VisibilityGridCell(tilePosition + new Vector3(0.75f, -.25f, 0.25f)),
				new VisibilityGridCell(tilePosition + new Vector3(0.75f, -.25f, 0.75f))
			}
		};
	}

	public virtual VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(0f, "path", 1f);
	}
}
