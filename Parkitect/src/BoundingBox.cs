/*
 * Keeps a world-space axis-aligned box built from local bounds and the position, rotation and
 * scale held by the base class. The box is rebuilt whenever the pose or the local bounds change,
 * and visibility, overlap and ray queries all use it.
 */
using UnityEngine;

public class BoundingBox : BoundingVolume
{
	public Bounds bounds;

	/// <summary>
	/// World-space copy of bounds; every query in this class reads this box rather than bounds.
	/// </summary>
	private Bounds liveBounds;

	public void setBounds(Bounds bounds)
	{
		this.bounds = bounds;
		onChangedPosition();
	}

	protected override void onChangedPosition()
	{
		// The box is rebuilt before the base step re-registers the volume.
		recalculateBounds();
		base.onChangedPosition();
	}

	private void recalculateBounds()
	{
		// Only the min and max corners are rotated, and scale is applied per axis after rotation.
		// Vector3.Min/Max below reorder them: min (0,0,0) and max (1,2,1) turned 90° about y give
		// (0,0,0) and (1,2,-1), so the box becomes min (0,0,-1), max (1,2,0).
		Vector3 rotatedMin = rotation * bounds.min;
		rotatedMin.x *= base.scale.x;
		rotatedMin.y *= base.scale.y;
		rotatedMin.z *= base.scale.z;
		Vector3 rotatedMax = rotation * bounds.max;
		rotatedMax.x *= base.scale.x;
		rotatedMax.y *= base.scale.y;
		rotatedMax.z *= base.scale.z;
		liveBounds.min = Vector3.Min(rotatedMin, rotatedMax) + position;
		liveBounds.max = Vector3.Max(rotatedMin, rotatedMax) + position;
		if (hasMask(Layers.Buildvolume))
		{
			// Setting size keeps the center, so each face of a build volume moves in by 0.005.
			liveBounds.size -= new Vector3(0.01f, 0.01f, 0.01f);
		}
	}

	public override bool isVisible(Plane[] cameraFrustumPlanes)
	{
		return GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, liveBounds);
	}

	public override bool collides(BoundingBox boundingBox)
	{
		return IntersectionTester.BoundsBounds(getBounds(), boundingBox.getBounds());
	}

	public override bool collides(BoundingMesh boundingMesh)
	{
		return IntersectionTester.BoundsMesh(getBounds(), boundingMesh);
	}

	public override bool collides(Bounds bounds)
	{
		return IntersectionTester.BoundsBounds(getBounds(), bounds);
	}

	public override bool collides(Ray ray, out float distance)
	{
		return collides(ray, float.PositiveInfinity, out distance);
	}

	public override bool collides(Ray ray, float maxDistance, out float distance)
	{
		if (!liveBounds.IntersectRay(ray, out distance))
		{
			return false;
		}
		// A hit farther than maxDistance counts as a miss, though distance still holds the hit
		// distance.
		return distance <= maxDistance;
	}

	public override Bounds getBounds()
	{
		return liveBounds;
	}
}
