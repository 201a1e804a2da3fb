/*
 * Mouse-picking shape for one mesh of a buildable object. It holds the mesh's local vertices,
 * triangles and padded bounds, and tests rays or boxes against them in world space using the game
 * object's current transform. A cheap bounds test runs first, and the per-triangle test runs only
 * when it passes. Instances are pooled: setMesh fills them and recycle clears them. The bounds
 * last computed are kept so the collider can be removed from the spatial structure.
 */
using UnityEngine;

public class MouseCollider
{
	public struct HitInfo
	{
		public bool hitSomething;

		public GameObject hitObject;

		public Vector3 hitPosition;

		public Vector3 hitNormal;

		public float hitDistance;
	}

	private Vector3[] vertices;

	private int[] triangles;

	public BuildableObject buildableObject;

	public GameObject gameObject;

	private Bounds bounds;

	public bool isStatic { get; private set; }

	/// <summary>
	/// World bounds from the last getAndStoreBounds call, needed to find the collider again in the
	/// octree after its object has moved.
	/// </summary>
	public Bounds oldBounds { get; private set; }

	public void setMesh(Mesh mesh, bool isMeshStatic, Vector3 margin)
	{
		vertices = mesh.vertices;
		triangles = mesh.triangles;
		bounds = mesh.bounds;
		// The margin enlarges the whole box, so each face moves out by half of it.
		bounds.size += margin;
		isStatic = isMeshStatic;
	}

	public void recycle()
	{
		gameObject = null;
		buildableObject = null;
		oldBounds = new Bounds(Vector3.zero, Vector3.zero);
		bounds = oldBounds;
		vertices = null;
		triangles = null;
	}

	public void updatePosition()
	{
		MouseCollisions.Instance.updateCollider(this);
	}

	public HitInfo raycast(Ray ray, float maxDistance)
	{
		HitInfo result = default(HitInfo);
		// A miss leaves hitDistance at float.MaxValue and hitSomething false.
		result.hitDistance = float.MaxValue;
		if (gameObject == null)
		{
			Debug.Log("null for GameObject of MouseCollider " + buildableObject);
			return result;
		}
		float boundsDistance;
		if (buildableObject.isActiveAndEnabled && gameObject.activeSelf && gameObject.transform.TransformBounds(bounds).IntersectRay(ray, out boundsDistance) && boundsDistance <= maxDistance)
		{
			for (int i = 0; i < triangles.Length; i += 3)
			{
				Vector3 vertexA = gameObject.transform.TransformPoint(vertices[triangles[i]]);
				Vector3 vertexB = gameObject.transform.TransformPoint(vertices[triangles[i + 1]]);
				Vector3 vertexC = gameObject.transform.TransformPoint(vertices[triangles[i + 2]]);
				float triangleDistance;
				if (TriangleRayIntersectionTest.intersects(vertexA, vertexB, vertexC, ray, out triangleDistance))
				{
					// Keeps only the nearest triangle found so far; a farther hit or one beyond
					// range is ignored.
					if (triangleDistance > maxDistance || triangleDistance > result.hitDistance)
					{
						continue;
					}
					// Which side the normal points to follows the triangle's vertex winding.
					Vector3 normal = Vector3.Cross(vertexC - vertexB, vertexA - vertexB).normalized;
					result.hitDistance = triangleDistance;
					result.hitPosition = ray.GetPoint(triangleDistance);
					result.hitNormal = normal;
					result.hitObject = gameObject;
					result.hitSomething = true;
				}
			}
		}
		return result;
	}

	public HitInfo boxcast(Bounds castBounds)
	{
		HitInfo result = default(HitInfo);
		if (gameObject == null)
		{
			Debug.Log("null for GameObject of MouseCollider " + buildableObject);
			return result;
		}
		if (buildableObject.isActiveAndEnabled && gameObject.activeSelf && gameObject.transform.TransformBounds(bounds).Intersects(castBounds))
		{
			for (int i = 0; i < triangles.Length; i += 3)
			{
				Vector3 vertexA = gameObject.transform.TransformPoint(vertices[triangles[i]]);
				Vector3 vertexB = gameObject.transform.TransformPoint(vertices[triangles[i + 1]]);
				Vector3 vertexC = gameObject.transform.TransformPoint(vertices[triangles[i + 2]]);
				if (TriangleBoxIntersectionTest.intersects(castBounds.center, castBounds.extents, vertexA, vertexB, vertexC))
				{
					result.hitObject = gameObject;
					result.hitSomething = true;
					// Any one overlapping triangle is enough, so the search stops at the first.
					break;
				}
			}
		}
		return result;
	}

	public Bounds getAndStoreBounds()
	{
		if (gameObject == null)
		{
			Debug.LogError("Cannot compute bounds of mouse collider " + buildableObject + " because the game object is gone!");
			return default(Bounds);
		}
		return oldBounds = gameObject.transform.TransformBounds(bounds);
	}
}
