using UnityEngine;

public class BoundingBox : BoundingVolume
{
	public Bounds bounds;

	private Bounds liveBounds;

	public void setBounds(Bounds bounds)
	{
		this.bounds = bounds;
		onChangedPosition();
	}

	protected override void onChangedPosition()
	{
		recalculateBounds();
		base.onChangedPosition();
	}

	private void recalculateBounds()
	{
		Vector3 vector = rotation * bounds.min;
		vector.x *= base.scale.x;
		vector.y *= base.scale.y;
		vector.z *= base.scale.z;
		Vector3 vector2 = rotation * bounds.max;
		vector2.x *= base.scale.x;
		vector2.y *= base.scale.y;
		vector2.z *= base.scale.z;
		liveBounds.min = Vector3.Min(vector, vector2) + position;
		liveBounds.max = Vector3.Max(vector, vector2) + position;
		if (hasMask(Layers.Buildvolume))
		{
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
		return distance <= maxDistance;
	}

	public override Bounds getBounds()
	{
		return liveBounds;
	}
}
