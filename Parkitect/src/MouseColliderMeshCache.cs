/*
 * Reference-counted cache of a mesh's vertices, triangles and bounds, keyed by the mesh and held
 * on a lazily created scene object. addMesh copies the data on first use and counts each use;
 * removeMesh drops the entry once its count reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class MouseColliderMeshCache : MonoBehaviour
{
	public class MouseColliderMeshData
	{
		public int usesCount;

		public Vector3[] vertices;

		public int[] triangles;

		public Bounds bounds;
	}

	private static MouseColliderMeshCache __instance;

	private Dictionary<Mesh, MouseColliderMeshData> meshDataCache = new Dictionary<Mesh, MouseColliderMeshData>();

	public static MouseColliderMeshCache Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new GameObject("MouseColliderMeshCache").AddComponent<MouseColliderMeshCache>();
			}
			return __instance;
		}
	}

	public MouseColliderMeshData addMesh(Mesh mesh)
	{
		MouseColliderMeshData output;
		if (!meshDataCache.TryGetValue(mesh, out output))
		{
			output = new MouseColliderMeshData();
			output.bounds = mesh.bounds;
			output.vertices = mesh.vertices;
			output.triangles = mesh.triangles;
			meshDataCache.Add(mesh, output);
		}
		output.usesCount++;
		return output;
	}

	public void removeMesh(Mesh mesh)
	{
		MouseColliderMeshData value;
		if (meshDataCache.TryGetValue(mesh, out value))
		{
			value.usesCount--;
			// A mesh not in the cache is ignored, so extra removals do nothing.
			if (value.usesCount <= 0)
			{
				meshDataCache.Remove(mesh);
			}
		}
	}
}
