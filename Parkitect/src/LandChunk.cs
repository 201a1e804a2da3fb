/*
 * Builds one terrain mesh for a rectangular block of land patches, from (fromX, fromZ) up to but
 * not including (toX, toZ). render() walks every patch in that block. renderPatch appends the
 * top-surface triangles and any cliff walls to shared vertex, normal and uv buffers, while
 * MaterialManager sorts the triangle indices into one submesh per material. render then loads the
 * mesh, bounding mesh, collider and splat texture, and empties the buffers for the next call. Side
 * decorators are combined one per material on the next enabled Update through sideDecoratorsDirty.
 * Ground decorators are drawn every Update outside underground mode, and the visibility callbacks
 * switch the component, and so its Update, on and off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class LandChunk : MonoBehaviour
{
	public class MaterialManager
	{
		/// <summary>
		/// Materials in order of first use; a material's position in this list is its submesh index
		/// and also its slot in indizesLists.
		/// </summary>
		List<Material> materials = new List<Material>();

		List<List<int>> indizesLists = new List<List<int>>();

		Dictionary<Material, int> materialIndexMapping = new Dictionary<Material, int>();

		/// <summary>
		/// The first call for a material gives it the next free slot, so terrain added first gets 0
		/// and a cliff material added later gets 1. The index is a vertex index, and each three
		/// calls for the same material form one triangle.
		/// </summary>
		public void addIndex(int index, Material material)
		{
			int value;
			if (!this.materialIndexMapping.TryGetValue(material, out value))
			{
				value = this.materials.Count;
				this.materials.Add(material);
				this.indizesLists.Add(new List<int>(2048));
				this.materialIndexMapping.Add(material, value);
			}
			this.indizesLists[value].Add(index);
		}

		/// <summary>
		/// Returns the live list, which Clear() empties, so callers must read or copy it before the
		/// next Clear.
		/// </summary>
		public List<Material> getMaterials()
		{
			return this.materials;
		}

		public List<List<int>> getIndizesLists()
		{
			return this.indizesLists;
		}

		public void Clear()
		{
			this.materials.Clear();
			this.indizesLists.Clear();
			this.materialIndexMapping.Clear();
		}
	}

	public class SideDecoratorsManager
	{
		//maps material to a list of mesh/transforms. this allows us to combine them into one mesh per material later
		Dictionary<Material, List<SideDecoratorEntry>> materialEntriesAssoc = new Dictionary<Material, List<SideDecoratorEntry>>();

		public List<GameObject> generatedGameObjects = new List<GameObject>();

		List<Mesh> generatedMeshes = new List<Mesh>();

		/// <summary>
		/// Returns the entry so the caller can change its side or active flag after adding it, up
		/// until the next combine.
		/// </summary>
		public SideDecoratorEntry add(Mesh mesh, Material material, Matrix4x4 transform)
		{
			List<SideDecoratorEntry> list;
			if (!this.materialEntriesAssoc.TryGetValue(material, out list))
			{
				list = new List<SideDecoratorEntry>(40);
				this.materialEntriesAssoc.Add(material, list);
			}
			SideDecoratorEntry sideDecoratorEntry = new SideDecoratorEntry();
			sideDecoratorEntry.mesh = mesh;
			sideDecoratorEntry.transform = transform;
			list.Add(sideDecoratorEntry);
			return sideDecoratorEntry;
		}

		/// <summary>
		/// Drops only the collected entries; objects built by the last combine stay until
		/// clearGeneratedObjects or the next combine.
		/// </summary>
		public void clearData()
		{
			this.materialEntriesAssoc.Clear();
		}

		/// <summary>
		/// Destroys every mesh and GameObject made by combine, so rebuilding never leaks the
		/// previous ones.
		/// </summary>
		public void clearGeneratedObjects()
		{
			foreach (Mesh mesh in this.generatedMeshes)
			{
				UnityEngine.Object.Destroy(mesh);
			}
			this.generatedMeshes.Clear();
			foreach (GameObject gameObject in this.generatedGameObjects)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
			this.generatedGameObjects.Clear();
		}

		/// <summary>
		/// Counts active entries first so the CombineInstance array has exactly that size, then
		/// fills it in a second pass. A material whose entries are all inactive produces no object.
		/// Each entry's matrix is baked into the merged mesh, and the child sits at the parent's
		/// local origin, so the matrices act as parent-local transforms.
		/// </summary>
		public void combine(GameObject parent)
		{
			this.clearGeneratedObjects();
			foreach (KeyValuePair<Material, List<SideDecoratorEntry>> keyValuePair in this.materialEntriesAssoc)
			{
				int activeEntryCount = 0;
				for (int i = 0; i < keyValuePair.Value.Count; i++)
				{
					SideDecoratorEntry sideDecoratorEntry = keyValuePair.Value[i];
					if (sideDecoratorEntry.active)
					{
						activeEntryCount++;
					}
				}
				if (activeEntryCount > 0)
				{
					CombineInstance[] combineInstances = new CombineInstance[activeEntryCount];
					int combineIndex = 0;
					for (int j = 0; j < keyValuePair.Value.Count; j++)
					{
						SideDecoratorEntry entryToCombine = keyValuePair.Value[j];
						if (entryToCombine.active)
						{
							combineInstances[combineIndex].mesh = entryToCombine.mesh;
							combineInstances[combineIndex].transform = entryToCombine.transform;
							combineIndex++;
						}
					}
					GameObject gameObject = new GameObject("SideDecorators");
					this.generatedGameObjects.Add(gameObject);
					gameObject.transform.parent = parent.transform;
					gameObject.transform.localPosition = Vector3.zero;
					gameObject.transform.localRotation = Quaternion.identity;
					MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
					Mesh mesh = new Mesh();
					mesh.CombineMeshes(combineInstances);
					this.generatedMeshes.Add(mesh);
					meshFilter.mesh = mesh;
					MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
					meshRenderer.sharedMaterial = keyValuePair.Key;
					meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
				}
			}
		}

		public class SideDecoratorEntry
		{
			public Mesh mesh;
			public Matrix4x4 transform;
			public int side;
			/// <summary>
			/// Defaults to true; an entry set to false is left out of the next combine.
			/// </summary>
			public bool active = true;
		}
	}

	public class GroundDecoratorsManager
	{
		class GroundDecoratorsEntry
		{
			public Mesh mesh;
			public Material material;

			/// <summary>
			/// Cached concatenation of all per-patch transforms; null marks it stale so render
			/// rebuilds it.
			/// </summary>
			Matrix4x4[] combinedTransformsArray;

			//maps each LandPatch that holds ground decorators to some transforms. this allows us to remove them once the land patch is destroyed/modified
			Dictionary<LandPatch, List<Matrix4x4>> transforms = new Dictionary<LandPatch, List<Matrix4x4>>();

			//contains the combined transforms of each LandPatch, so we can render them all by one call
			List<Matrix4x4> combinedTransformsList = new List<Matrix4x4>();

			/// <summary>
			/// Rebuilds the cached array only when it is null, so frames without edits reuse it.
			/// Instancing draws every transform in one call; without it, one DrawMesh is issued per
			/// transform.
			/// </summary>
			public void render()
			{
				if (this.combinedTransformsArray == null)
				{
					this.combinedTransformsList.Clear();
					foreach (List<Matrix4x4> value in this.transforms.Values)
					{
						this.combinedTransformsList.AddRange(value);
					}
					this.combinedTransformsArray = this.combinedTransformsList.ToArray();
				}
				if (SystemInfo.supportsInstancing)
				{
					Graphics.DrawMeshInstanced(this.mesh, 0, this.material, this.combinedTransformsArray, this.combinedTransformsArray.Length, null, ShadowCastingMode.Off);
				}
				else
				{
					Matrix4x4[] transformsArray = this.combinedTransformsArray;
					foreach (Matrix4x4 decoratorTransform in transformsArray)
					{
						Graphics.DrawMesh(this.mesh, decoratorTransform, this.material, 0, null, 0, null, ShadowCastingMode.Off);
					}
				}
			}

			public void addTransform(LandPatch landPatch, Matrix4x4 transform)
			{
				List<Matrix4x4> list;
				if (!this.transforms.TryGetValue(landPatch, out list))
				{
					list = new List<Matrix4x4>(20);
					this.transforms.Add(landPatch, list);
				}
				list.Add(transform);
				// Any addition makes the cached array stale.
				this.combinedTransformsArray = null;
			}

			public void removeGroundDecorators(LandPatch landPatch)
			{
				// The cache is dropped only when the patch actually had transforms here, so
				// removing an unknown patch costs no rebuild.
				if (this.transforms.Remove(landPatch))
				{
					this.combinedTransformsArray = null;
				}
			}
		}

		//contains each GroundDecoratorEntry (a mesh/material pair, with associated transforms)
		List<GroundDecoratorsEntry> decoratorsEntries = new List<GroundDecoratorsEntry>();

		//maps meshes to indizes of decoratorsEntries
		Dictionary<Mesh, int> meshIndexMapping = new Dictionary<Mesh, int>();

		/// <summary>
		/// Entries are keyed by mesh alone: the material from the first call for a mesh is kept,
		/// and later calls with that mesh but another material still draw with the first one.
		/// </summary>
		public void addMesh(LandPatch landPatch, Mesh mesh, Material material, Matrix4x4 matrix)
		{
			int entryIndex;
			GroundDecoratorsEntry groundDecoratorsEntry;
			if (!this.meshIndexMapping.TryGetValue(mesh, out entryIndex))
			{
				entryIndex = this.decoratorsEntries.Count;
				groundDecoratorsEntry = new GroundDecoratorsEntry();
				this.decoratorsEntries.Add(groundDecoratorsEntry);
				groundDecoratorsEntry.mesh = mesh;
				groundDecoratorsEntry.material = material;
				this.meshIndexMapping.Add(mesh, entryIndex);
			}
			// Read back from the list so new and existing entries take the same path.
			groundDecoratorsEntry = this.decoratorsEntries[entryIndex];
			groundDecoratorsEntry.addTransform(landPatch, matrix);
		}

		/// <summary>
		/// Visits every entry because a patch may hold transforms under several meshes; entries
		/// left with no transforms stay and draw zero instances.
		/// </summary>
		public void removeGroundDecorators(LandPatch landPatch)
		{
			foreach (GroundDecoratorsEntry ent in this.decoratorsEntries)
			{
				ent.removeGroundDecorators(landPatch);
			}
		}

		public void render()
		{
			foreach (GroundDecoratorsEntry ent in this.decoratorsEntries)
			{
				ent.render();
			}
		}

		public void Clear()
		{
			this.decoratorsEntries.Clear();
			this.meshIndexMapping.Clear();
		}
	}

	public const int texturesPerTile = 2;

	public const int textureSplatMapSize = 256;

	/// <summary>
	/// One splat texture spans 128 tiles per axis, which is why renderPatch scales tile uvs by
	/// 1/128 = 0.0078125.
	/// </summary>
	public const int tilesPerTexture = 128;

	/// <summary>
	/// fromX/fromZ are inclusive and toX/toZ exclusive, as render's loops and contains() both use
	/// them.
	/// </summary>
	[System.NonSerialized]
	public int fromX;

	[System.NonSerialized]
	public int fromZ;

	[System.NonSerialized]
	public int toX;

	[System.NonSerialized]
	public int toZ;

	private GameController gameController;

	private Mesh terrainMesh;

	private BoundingMesh boundingMesh;

	private Renderer meshRenderer;

	public WaterChunk waterChunk;

	private MaterialManager materialManager = new MaterialManager();

	public GroundDecoratorsManager groundDecoratorsManager = new GroundDecoratorsManager();

	public SideDecoratorsManager sideDecoratorsManager = new SideDecoratorsManager();

	/// <summary>
	/// Scratch buffers reused by every render call and cleared at its end; the capacity only avoids
	/// early regrowth.
	/// </summary>
	private List<Vector3> vertices = new List<Vector3>(2048);

	private List<Vector3> normals = new List<Vector3>(2048);

	private List<Vector2> uv = new List<Vector2>(2048);

	private List<int> combinedIndizes = new List<int>(2048);

	public const int chunkSize = 16;

	private const int lowestPossiblePoint = -1;

	/// <summary>
	/// Set by render and cleared by the next enabled Update, which rebuilds the side decorator
	/// meshes once.
	/// </summary>
	public bool sideDecoratorsDirty = false;

	/// <summary>
	/// Needs a Renderer and a MeshFilter already on this object, and render also needs a
	/// MeshCollider. Calling OnBecameInvisible here starts the chunk disabled until it becomes
	/// visible.
	/// </summary>
	void Awake()
	{
		this.gameController = GameController.Instance;
		this.meshRenderer = this.GetComponent<Renderer>();
		this.boundingMesh = gameObject.AddComponent<BoundingMesh>();
		boundingMesh.layers = BoundingVolume.Layers.Terrain;
		this.terrainMesh = new Mesh();
		var meshFilter = gameObject.GetComponent<MeshFilter>();
		meshFilter.sharedMesh = terrainMesh;
		OnBecameInvisible();
		this.gameController.park.OnUndergroundModeEnabledChanged += this.onUndergroundModeEnabledChanged;
	}

	public void render()
	{
		// Old side decorator entries are dropped before the patches are walked again.
		this.sideDecoratorsManager.clearData();
		for (int i = this.fromX; i < this.toX; i++)
		{
			for (int j = this.fromZ; j < this.toZ; j++)
			{
				LandPatch landPatch = this.gameController.park.getTerrain(i, j);
				this.renderPatch(landPatch);
				landPatch.onBatchLandchunk(this);
			}
		}
		// Each patch in the block adds at least six vertices, so this is empty only when the block
		// contains no patches.
		if (vertices.Count > 0)
		{
			terrainMesh.Clear();
			// Material i and submesh i come from the same MaterialManager slot, so the order of
			// this array matches SetTriangles(…, i) below.
			this.meshRenderer.sharedMaterials = this.materialManager.getMaterials().ToArray();
			terrainMesh.subMeshCount = this.materialManager.getMaterials().Count;
			terrainMesh.SetVertices(vertices);
			terrainMesh.SetNormals(normals);

			List<List<int>> indizesList = this.materialManager.getIndizesLists();
			for (int i = 0; i < indizesList.Count; i++)
			{
				List<int> indizes = indizesList[i];
				terrainMesh.SetTriangles(indizes, i);
				// All submeshes' indices are joined into one list for the bounding mesh, which
				// takes no material split.
				combinedIndizes.AddRange(indizes);
			}
			
			terrainMesh.SetUVs(0, uv);
			boundingMesh.setMesh(vertices.ToArray(), combinedIndizes.ToArray());
			gameObject.GetComponent<MeshCollider> ().sharedMesh = terrainMesh;
			gameObject.GetComponent<MeshFilter> ().sharedMesh = terrainMesh;
		}
		else
		{
			this.meshRenderer.enabled = false;
		}
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		// The splat texture is looked up by the chunk's lowest corner tile.
		materialPropertyBlock.SetTexture("_SplatTex", this.gameController.park.getTerrainTexture(this.fromX, this.fromZ));
		this.meshRenderer.SetPropertyBlock(materialPropertyBlock);
		MaterialReplacementManager component = this.GetComponent<MaterialReplacementManager>();
		if (component != null)
		{
			component.reapplyWithChangedOriginalMaterials();
		}
		// Side decorators are combined on the next Update rather than here, so several renders
		// within one frame lead to a single combine.
		this.sideDecoratorsDirty = true;
		// Must run after the mesh has been filled; the next render call then starts from empty
		// buffers.
		this.vertices.Clear();
		this.normals.Clear();
		this.uv.Clear();
		this.materialManager.Clear();
		this.combinedIndizes.Clear();
	}

	/// <summary>
	/// The generated decorator objects and the terrain mesh are created at runtime here, so they
	/// are destroyed with the chunk.
	/// </summary>
	void OnDestroy()
	{
		this.sideDecoratorsManager.clearGeneratedObjects();
		UnityEngine.Object.Destroy(this.terrainMesh);
	}

	void Update()
	{
		if (!this.gameController.park.isInUndergroundMode())
		{
			this.groundDecoratorsManager.render();
		}
		if (this.sideDecoratorsDirty)
		{
			this.sideDecoratorsDirty = false;
			this.sideDecoratorsManager.combine(gameObject);
		}
	}

	/// <summary>
	/// Shows or hides the objects that exist now; objects built by a later combine are not touched
	/// by this handler.
	/// </summary>
	private void onUndergroundModeEnabledChanged(bool undergroundModeEnabled, bool wasRequestedByUser)
	{
		foreach (GameObject go in sideDecoratorsManager.generatedGameObjects)
		{
			go.SetActive(!undergroundModeEnabled);
		}
	}

	void OnBecameVisible()
	{
		this.enabled = true;
	}

	void OnBecameInvisible()
	{
		// While the game quits the component stays enabled.
		if (GameController.Instance.isQuittingGame)
		{
			return;
		}
		this.enabled = false;
	}

	/// <summary>
	/// Adds the patch's two surface triangles, then goes over its four sides and adds a wall
	/// wherever this patch stands above the neighbour across that side.
	/// </summary>
	private void renderPatch(LandPatch patch)
	{
		float uvTileSizeX = 0.0078125f;
		float uvTileSizeZ = 0.0078125f;
		// A tile's uv block is its position modulo 128 times 1/128; for example x = 130 gives 130
		// % 128 = 2 and an offset of 2 × 0.0078125 = 0.015625.
		Vector2 uvTileOffset = new Vector2((patch.x % tilesPerTexture) * uvTileSizeX, (patch.z % tilesPerTexture) * uvTileSizeZ);


		Vector3[] cornerPoints = patch.CornerPoints;
		this.vertices.Add(patch.Triangles [0].vertex0);
		this.vertices.Add(patch.Triangles [0].vertex1);
		this.vertices.Add(patch.Triangles [0].vertex2);
		this.vertices.Add(patch.Triangles [1].vertex0);
		this.vertices.Add(patch.Triangles [1].vertex1);
		this.vertices.Add(patch.Triangles [1].vertex2);

		Vector2 uvTileSize = new Vector2(uvTileSizeX, uvTileSizeZ);
		this.uv.Add(Vector2.Scale(patch.Triangles [0].uv0, uvTileSize) + uvTileOffset);
		this.uv.Add(Vector2.Scale(patch.Triangles [0].uv1, uvTileSize) + uvTileOffset);
		this.uv.Add(Vector2.Scale(patch.Triangles [0].uv2, uvTileSize) + uvTileOffset);
		this.uv.Add(Vector2.Scale(patch.Triangles [1].uv0, uvTileSize) + uvTileOffset);
		this.uv.Add(Vector2.Scale(patch.Triangles [1].uv1, uvTileSize) + uvTileOffset);
		this.uv.Add(Vector2.Scale(patch.Triangles [1].uv2, uvTileSize) + uvTileOffset);

		// Each triangle's negated normal goes on all three of its vertices, so the surface is
		// flat-shaded per triangle.
		this.normals.Add(-patch.Triangles[0].normal);
		this.normals.Add(-patch.Triangles[0].normal);
		this.normals.Add(-patch.Triangles[0].normal);
		this.normals.Add(-patch.Triangles[1].normal);
		this.normals.Add(-patch.Triangles[1].normal);
		this.normals.Add(-patch.Triangles[1].normal);

		Material terrainMaterial = ScriptableSingleton<AssetManager>.Instance.terrainMaterial;
		// Counts −6 to −1 are the six surface vertices just added, in triangle order.
		this.materialManager.addIndex(this.vertices.Count - 6, terrainMaterial);
		this.materialManager.addIndex(this.vertices.Count - 5, terrainMaterial);
		this.materialManager.addIndex(this.vertices.Count - 4, terrainMaterial);
		this.materialManager.addIndex(this.vertices.Count - 3, terrainMaterial);
		this.materialManager.addIndex(this.vertices.Count - 2, terrainMaterial);
		this.materialManager.addIndex(this.vertices.Count - 1, terrainMaterial);

		// The patch's previous side decorators are cleared before the sides below may add new
		// ones.
		patch.removeTileSideDecorators();
		bool previousSideHasCliff = false;
		bool firstSideHasCliff = false;

		for (int i = 0; i < 4; i++)
		{
			int nextCorner = (i + 1) % 4;
			// Crossing the edge with up drops its height part and gives a horizontal normal: an
			// edge running along x, (a, b, 0), gives (0, 0, a) normalized, so rounding it picks
			// the neighbour at z ± 1.
			Vector3 sideNormal = Vector3.Cross(cornerPoints[i] - cornerPoints[nextCorner], Vector3.up).normalized;
			// When there is no neighbour patch these −1 values remain, so walls run down to y =
			// −1.
			float neighbourHeightAtCorner = -1f;
			float neighbourHeightAtNextCorner = -1f;
			bool skipNeighbourCheck = false;
			bool isParkBorderSide = false;
			// Side 0 faces z = 0, side 1 faces x = xSize − 1, side 2 faces z = zSize − 1 and side
			// 3 faces x = 0; such sides get walls but no decorators.
			if ((i == 0 && patch.z == 0)
				|| ((i == 1 && patch.x == this.gameController.park.xSize - 1) || ((i == 2 && patch.z == this.gameController.park.zSize - 1) || (i == 3 && patch.x == 0))))
			{
				isParkBorderSide = true;
			}
			if (!skipNeighbourCheck)
			{
				LandPatch neighbourPatch = this.gameController.park.getTerrain(patch.x + Mathf.RoundToInt(sideNormal.x), patch.z + Mathf.RoundToInt(sideNormal.z));
				// The neighbour sees the shared edge in reverse, so for side 0 our corner 0
				// matches its corner 3 and our corner 1 matches its corner 2.
				int neighbourNextCorner = (i + 2) % 4;
				int neighbourCorner = (neighbourNextCorner + 1) % 4;
				if (neighbourPatch != null)
				{
					neighbourHeightAtCorner = neighbourPatch.h[neighbourCorner];
					neighbourHeightAtNextCorner = neighbourPatch.h[neighbourNextCorner];
					// No wall is needed when neither end of the edge is above the neighbour.
					if (patch.h[i] <= neighbourHeightAtCorner && patch.h[nextCorner] <= neighbourHeightAtNextCorner)
					{
						continue;
					}
				}
			}
			// The top edge of the wall, with u running from 0 to 1 along it.
			this.vertices.Add(cornerPoints[i]);
			this.vertices.Add(cornerPoints[nextCorner]);
			this.uv.Add(new Vector2(0f, 0f));
			this.uv.Add(new Vector2(1f, 0f));
			this.normals.Add(sideNormal);
			this.normals.Add(sideNormal);
			int loweredCornerCount = 0;
			int sideVertexCount = 2;
			bool hasCliff = false;
			Vector3 cliffBottomAtCorner = cornerPoints[i];
			Vector3 cliffBottomAtNextCorner = cornerPoints[nextCorner];
			// A lowered corner's v is the height drop, so the cliff texture repeats once per unit
			// of height: height 3 over a neighbour at 1 gives v = 2.
			if (patch.h[i] > neighbourHeightAtCorner)
			{
				Vector3 loweredCorner = cornerPoints[i];
				loweredCorner.y = neighbourHeightAtCorner;
				this.vertices.Add(loweredCorner);
				this.uv.Add(new Vector2(0f, cornerPoints[i].y - loweredCorner.y));
				this.normals.Add(sideNormal);
				loweredCornerCount++;
				sideVertexCount++;
				hasCliff = true;
				cliffBottomAtCorner = loweredCorner;
			}
			if (patch.h[nextCorner] > neighbourHeightAtNextCorner)
			{
				Vector3 loweredNextCorner = cornerPoints[nextCorner];
				loweredNextCorner.y = neighbourHeightAtNextCorner;
				this.vertices.Add(loweredNextCorner);
				this.uv.Add(new Vector2(1f, cornerPoints[nextCorner].y - loweredNextCorner.y));
				this.normals.Add(sideNormal);
				loweredCornerCount++;
				sideVertexCount++;
				hasCliff = true;
				cliffBottomAtNextCorner = loweredNextCorner;
			}
			if (hasCliff && !isParkBorderSide)
			{
				// On the last side, a cliff on side 0 as well means the wall wraps around to where
				// it began.
				bool needToAppendAContinousPiece = (i == 3) && firstSideHasCliff;

				patch.addTileSideDecorator(i, cornerPoints[i], cornerPoints[nextCorner], cliffBottomAtCorner, cliffBottomAtNextCorner, this, previousSideHasCliff, needToAppendAContinousPiece);
			}
			previousSideHasCliff = hasCliff;
			if (i == 0)
			{
				firstSideHasCliff = hasCliff;
			}
			// The same cliff material object for every patch of a terrain type shares a single
			// submesh.
			Material cliffMaterial = ScriptableSingleton<AssetManager>.Instance.terrainTypes[patch.TerrainType].cliffMaterial;
			// The first triangle joins the two top vertices with the first lowered vertex at
			// offset 2.
			this.materialManager.addIndex(this.vertices.Count - sideVertexCount, cliffMaterial);
			this.materialManager.addIndex(this.vertices.Count - sideVertexCount + 1, cliffMaterial);
			this.materialManager.addIndex(this.vertices.Count - sideVertexCount + 2, cliffMaterial);
			// With both corners lowered, sideVertexCount is 4 and offsets 0–3 are topCorner,
			// topNext, lowCorner and lowNext; the triangles (0,1,2) and (3,2,1) make the quad.
			if (loweredCornerCount > 1)
			{
				this.materialManager.addIndex(this.vertices.Count - sideVertexCount + 3, cliffMaterial);
				this.materialManager.addIndex(this.vertices.Count - sideVertexCount + 2, cliffMaterial);
				this.materialManager.addIndex(this.vertices.Count - sideVertexCount + 1, cliffMaterial);
			}
		}
	}

	/// <summary>
	/// Samples eight points around the position, 0.1 and 0.2 units away, and averages the negated
	/// normals of the patches found; the result is not normalized.
	/// </summary>
	private Vector3 calculateSmoothNormal(Vector3 position)
	{
		Vector3 normal = Vector3.zero;
		int c = 0;
		this.getNormalAt(position + new Vector3(0.2f, 0f, 0.1f), ref c, ref normal);
		this.getNormalAt(position + new Vector3(0.2f, 0f, -0.1f), ref c, ref normal);
		this.getNormalAt(position + new Vector3(-0.2f, 0f, 0.1f), ref c, ref normal);
		this.getNormalAt(position + new Vector3(-0.2f, 0f, -0.1f), ref c, ref normal);
		this.getNormalAt(position + new Vector3(0.1f, 0f, 0.2f), ref c, ref normal);
		this.getNormalAt(position + new Vector3(0.1f, 0f, -0.2f), ref c, ref normal);
		this.getNormalAt(position + new Vector3(-0.1f, 0f, 0.2f), ref c, ref normal);
		this.getNormalAt(position + new Vector3(-0.1f, 0f, -0.2f), ref c, ref normal);
		normal = normal / c;
		return normal;
	}

	/// <summary>
	/// A sample outside any patch neither adds a normal nor raises the count, so the average uses
	/// only the samples that were found.
	/// </summary>
	private void getNormalAt(Vector3 position, ref int c, ref Vector3 normal)
	{
		LandPatch terrain = this.gameController.park.getTerrain(position);
		if (terrain != null)
		{
			normal += -terrain.getNormal(position);
			c++;
		}
	}

	/// <summary>
	/// Lower bounds are inclusive and upper bounds exclusive, the same as render's loops.
	/// </summary>
	public bool contains(LandPatch landPatch)
	{
		return this.fromX <= landPatch.x && this.toX > landPatch.x && this.fromZ <= landPatch.z && this.toZ > landPatch.z;
	}
}
