/*
 * Merges a person's head, torso and legs skinned meshes into one SkinnedMeshRenderer on a rig root
 * and reuses earlier results. The index overload picks parts from a BodyPartsContainer and calls
 * the GameObject overload. On a cache miss that overload builds the combined mesh, bones and bind
 * poses; on a hit it copies them from StitchedPersonMeshCache. In both cases the root's Animator
 * is then rebound and its bounds reset. Cache entries are keyed by the instance IDs of the three
 * part objects.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PersonStitcher
{
	/// <summary>
	/// A part type with zero entries is passed on as null, which skips that part and leaves its
	/// segment of the cache key empty.
	/// </summary>
	public static void stitch(GameObject rootGO, BodyPartsContainer bodyPartsContainer, int head, int torso, int legs)
	{
		GameObject headGO = null;
		if(bodyPartsContainer.getHeadsCount(true) > 0)
		{
			headGO = bodyPartsContainer.getHead(head, true);
		}

		GameObject torsoGO = null;
		if(bodyPartsContainer.getTorsosCount(true) > 0)
		{
			torsoGO = bodyPartsContainer.getTorso(torso, true);
		}

		GameObject legsGO = null;
		if(bodyPartsContainer.getLegsCount(true) > 0)
		{
			legsGO = bodyPartsContainer.getLegs(legs, true);
		}

		stitch(rootGO, headGO, torsoGO, legsGO);
	}

	public static void stitch(GameObject rootGO, GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		if (!StitchedPersonMeshCache.Instance.contains(headGO, torsoGO, legsGO))
		{
			List<SkinnedMeshRenderer> bodyParts = new List<SkinnedMeshRenderer>();

			if(headGO != null)
			{
				// The true argument also collects renderers on inactive children.
				bodyParts.AddRange(headGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			if(torsoGO != null)
			{
				bodyParts.AddRange(torsoGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}
			if(legsGO != null)
			{
				bodyParts.AddRange(legsGO.GetComponentsInChildren<SkinnedMeshRenderer>(true));
			}

			List<Transform> bones = new List<Transform>();
			List<CombineInstance> combines = new List<CombineInstance>();

			int numSubMeshes = 0;
			foreach (SkinnedMeshRenderer smr in bodyParts)
			{
				numSubMeshes += smr.sharedMesh.subMeshCount;
			}

			for (int i = 0; i < bodyParts.Count; i++)
			{
				SkinnedMeshRenderer smr = bodyParts[i];
				Transform[] myBones = smr.bones;
				
				foreach (Transform bone in myBones)
				{
					// Bones are matched by name in the root hierarchy; a name that is not found is
					// logged and left out of the bone list.
					Transform tempBone = rootGO.transform.FindRecursive(bone.name);
					if (tempBone == null)
					{
						Debug.LogError("Bone doesn't exist on root! " + bone.name);
					}
					else
					{
						// Copies the part's pose onto the root bone, so the bind poses computed
						// below use that pose.
						tempBone.localPosition = bone.localPosition;
						tempBone.localRotation = bone.localRotation;
						
						bones.Add(tempBone);
					}
				}
				
				CombineInstance combineInstance = new CombineInstance();
				combineInstance.mesh = smr.sharedMesh;
				// Bones and combine entries are appended in the same part order, and each part's
				// world matrix is baked into its vertices.
				combineInstance.transform = smr.transform.localToWorldMatrix;
				combines.Add(combineInstance);
			}

			var combinedBindPoses = new List<Matrix4x4>();

			for (int i = 0; i < bones.Count; i++)
			{
				// Each bind pose maps from the root's local space into that bone's local space,
				// using the current world matrices.
				combinedBindPoses.Add(bones[i].worldToLocalMatrix * rootGO.transform.localToWorldMatrix);
			}
			Transform[] combinedBones = bones.ToArray();

			var skinnedMeshRenderer = rootGO.GetComponent<SkinnedMeshRenderer>();
			if (skinnedMeshRenderer == null)
			{
				skinnedMeshRenderer = rootGO.AddComponent<SkinnedMeshRenderer>(); 
			}
			skinnedMeshRenderer.bones = combinedBones;

			// hack: applied change of CustomPeeps 2.2.0 - set meh rotation to last children.
			skinnedMeshRenderer.rootBone = rootGO.transform.FindRecursive(bodyParts[bodyParts.Count-1].rootBone.name);

			// hack: always assign last material
			skinnedMeshRenderer.sharedMaterial = bodyParts[bodyParts.Count-1].sharedMaterial;


			Mesh combinedMesh = new Mesh();
			combinedMesh.name = "StitchedPeep " + StitchedPersonMeshCache.Instance.getHash(headGO, torsoGO, legsGO);
			// Merging submeshes yields one submesh to match the single shared material; the last
			// flag applies the combine transforms.
			combinedMesh.CombineMeshes(combines.ToArray(),
				true /* merge subMeshes*/,
				true);
			combinedMesh.RecalculateBounds();
			skinnedMeshRenderer.sharedMesh = combinedMesh;

			// cache the stitched mesh
			StitchedPersonMeshCache.CachedPersonMeshEntry cachedPersonMeshEntry = 
				StitchedPersonMeshCache.Instance.add(combinedMesh, headGO, torsoGO, legsGO);

			// add only creates an empty entry under the key, and these lines fill it in.
			// Dictionary.Add would throw on an existing key, which the contains check above rules
			// out.
			cachedPersonMeshEntry.bones = combinedBones;
			cachedPersonMeshEntry.sharedMaterial = skinnedMeshRenderer.sharedMaterial;
			cachedPersonMeshEntry.sharedMesh = combinedMesh;
		}
		else
		{
			var cachedPersonMeshEntry = StitchedPersonMeshCache.Instance.get(headGO, torsoGO, legsGO);
			var skinnedMeshRenderer = rootGO.GetComponent<SkinnedMeshRenderer>();
			if (skinnedMeshRenderer == null)
			{
				skinnedMeshRenderer = rootGO.AddComponent<SkinnedMeshRenderer>();
			}
			skinnedMeshRenderer.bones = cachedPersonMeshEntry.bones;
			skinnedMeshRenderer.sharedMaterial = cachedPersonMeshEntry.sharedMaterial;
			skinnedMeshRenderer.sharedMesh = cachedPersonMeshEntry.sharedMesh;
		}

		Animator anim = rootGO.GetComponent<Animator>();
		// The root must already carry an Animator; Rebind makes it pick up the new bone set.
		anim.Rebind();

		SkinnedMeshRenderer smr2 = rootGO.GetComponent<SkinnedMeshRenderer>();
		// Bounds come from the shared mesh, so new and cached stitches end up with the same
		// bounds.
		smr2.localBounds = smr2.sharedMesh.bounds;
	}
}

class StitchedPersonMeshCache : MonoBehaviour
{
	public class CachedPersonMeshEntry
	{
		public Mesh sharedMesh;
		public Transform[] bones;
		public Material sharedMaterial;
	}

	private static StitchedPersonMeshCache __instance;
	Dictionary<string, CachedPersonMeshEntry> meshCache = new Dictionary<string, CachedPersonMeshEntry>(); 

	public static StitchedPersonMeshCache Instance
	{
		get
		{
			// Created lazily on a new GameObject and kept across scene loads.
			if (__instance == null)
			{
				var go = new GameObject("StitchedPersonMeshCache");
				__instance = go.AddComponent<StitchedPersonMeshCache>();
				DontDestroyOnLoad(__instance);
			}
			
			return __instance;
		}
	}

	public bool contains(GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		return meshCache.ContainsKey(getHash(headGO, torsoGO, legsGO));
	}

	public CachedPersonMeshEntry get(GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		// The dictionary indexer throws if the key is missing, so call contains first.
		return meshCache[getHash(headGO, torsoGO, legsGO)];
	}

	public CachedPersonMeshEntry add(Mesh mesh, GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		var cachedPersonMeshEntry = new CachedPersonMeshEntry();
		meshCache.Add(getHash(headGO, torsoGO, legsGO), cachedPersonMeshEntry);

		return cachedPersonMeshEntry;
	}

	/// <summary>
	/// Instance IDs of 12 and 34 with a null legs part give the key "12/34/".
	/// </summary>
	public string getHash(GameObject headGO, GameObject torsoGO, GameObject legsGO)
	{
		var head = (headGO != null ? headGO.GetInstanceID().ToString() : string.Empty);
		var torso = (torsoGO != null ? torsoGO.GetInstanceID().ToString() : string.Empty);
		var legs = (legsGO != null ? legsGO.GetInstanceID().ToString() : string.Empty);
		
		return head + "/" + torso + "/" + legs;
	}
}
