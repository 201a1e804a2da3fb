/*
 * Holds a triangle mesh in local space and keeps a world-space copy of its vertices, plus an
 * axis-aligned box around it, in step with the base class's position and rotation. It answers
 * overlap and ray queries; the bounded ray test checks the box first and only then each triangle.
 */
using UnityEngine;

public class BoundingMesh : BoundingVolume
{
	private Vector3[] localVertices;

	private Bounds bounds;

	private Vector3 localMin;

	private Vector3 localMax;

	public Vector3[] vertices { get; private set; }

	public int[] triangles { get; private set; }

	public void setMesh(Vector3[] vertices, int[] triangles)
	{
		// Clearing the world array makes onChangedPosition allocate one that matches the new
		// vertex count. vertices must hold at least one entry, since its first element seeds the
		// local extents.
		this.vertices = null;
		localVertices = vertices;
		this.triangles = triangles;
		localMin = vertices[0];
		localMax = vertices[0];
		foreach (Vector3 vector in vertices)
		{
			localMin = Vector3.Min(localMin, vector);
			localMax = Vector3.Max(localMax, vector);
		}
		// Only position and rotation are applied to the mesh; scale is not used here.
		setPosition(base.transform.position, base.transform.rotation);
	}

	protected override void onChangedPosition()
	{
		// Before setMesh has run there is nothing to transform, so only the base step runs.
		if (localVertices == null)
		{
			base.onChangedPosition();
			return;
		}
		if (vertices == null)
		{
			vertices = new Vector3[localVertices.Length];
		}
		for (int i = 0; i < localVertices.Length; i++)
		{
			vertices[i] = rotation * localVertices[i] + position;
		}
		// The box comes from the two rotated local extremes, reordered per axis.
		Vector3 a = rotation * localMin + position;
		Vector3 b = rotation * localMax + position;
		bounds.SetMinMax(Vector3.Min(a, b), Vector3.Max(a, b));
		base.onChangedPosition();
	}

	public override bool isVisible(Plane[] cameraFrustumPlanes)
	{
		// Meshes are always reported visible; no frustum test is done.
		return true;
	}

	public override bool collides(BoundingBox boundingBox)
	{
		return IntersectionTester.BoundsMesh(boundingBox.getBounds(), this);
	}

	public override bool collides(BoundingMesh boundingMesh)
	{
		return IntersectionTester.MeshMesh(this, boundingMesh);
	}

	public override bool collides(Bounds bounds)
	{
		return IntersectionTester.BoundsMesh(bounds, this);
	}

	public override bool collides(Ray ray, out float distance)
	{
		// This overload tests only the box, not the triangles.
		return bounds.IntersectRay(ray, out distance);
	}

	public override bool collides(Ray ray, float maxDistance, out float distance)
	{
		if (!bounds.IntersectRay(ray, out distance))
		{
			return false;
		}
		if (distance > maxDistance)
		{
			return false;
		}
		bool hit = false;
		// Starting at maxDistance limits hits to that range, and each closer triangle lowers it,
		// so the nearest hit wins.
		float nearest = maxDistance;
		float triangleDistance;
		for (int i = 0; i < triangles.Length; i += 3)
		{
			// triangles holds vertex indices in groups of three, one group per triangle.
			if (TriangleRayIntersectionTest.intersects(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]], ray, out triangleDistance) && triangleDistance <= nearest)
			{
				nearest = triangleDistance;
				hit = true;
			}
		}
		if (hit)
		{
			// On a miss, distance keeps the box-entry distance.
			distance = nearest;
		}
		return hit;
	}

	public override Bounds getBounds()
	{
		return bounds;
	}
}
