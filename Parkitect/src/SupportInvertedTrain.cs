/*
 * Builds a support for an inverted track by standing at origin, facing the tangent flattened to
 * horizontal, and dropping one beam from each of two marker transforms down to the terrain. Each
 * beam is made of three parts under instance: a middle piece stretched to the marker's height
 * above ground, a Support-layer bounding box covering that span, and a base piece at ground level.
 * If either marker has no terrain below it or is less than 0.25 above the ground, the support's
 * GameObject is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SupportInvertedTrain : SupportTrackedRide
{
	public GameObject supportMiddleGO;
	public Transform leftMarker;
	public Transform rightMarker;

	protected override bool build()
	{
		boundingVolumes.AddRange(GetComponentsInChildren<BoundingVolume>());

		transform.position = origin;

		// Zeroing y keeps the support upright, since a sloped tangent would tilt the whole object.
		Vector3 newForward = tangent;
		newForward.y = 0;
		transform.forward = newForward;

		addBeam(leftMarker);
		addBeam(rightMarker);

		return true;
	}

	private void addBeam(Transform startPositionMarker)
	{
		LandPatch terrain = GameController.Instance.park.getTerrain(startPositionMarker.position);
		if (terrain == null)
		{
			Object.Destroy(gameObject);
			return;
		}

		Vector3 groundPoint = terrain.getPoint(startPositionMarker.position);
		float height = startPositionMarker.position.y - groundPoint.y;
		if (height < 0.25f)
		{
			Object.Destroy(gameObject);
			return;
		}

		// Parenting to the marker with zero local position and rotation copies the marker's world
		// pose. Reparenting to instance afterwards keeps that pose.
		GameObject middleGo = Object.Instantiate(supportMiddleGO);
		middleGo.transform.parent = startPositionMarker.transform;
		middleGo.transform.localPosition = Vector3.zero;
		middleGo.transform.localRotation = Quaternion.identity;
		middleGo.transform.parent = instance.transform;

		// The middle piece keeps this object's x and z scale, and its y scale becomes the height.
		// For example, a marker at y 3.0 over ground at 1.0 gives a y scale of 2.0.
		Vector3 scale = transform.localScale;
		scale.y = height;
		middleGo.transform.localScale = scale;

		BoundingBox supportVolume = instance.AddComponent<BoundingBox>();
		supportVolume.setManuallyPositioned();
		supportVolume.layers = BoundingVolume.Layers.Support;
		supportVolume.setBounds(getBounds(startPositionMarker.position, groundPoint, 0.12f));
		supportVolume.setPosition(startPositionMarker.position, Quaternion.identity);
		boundingVolumes.Add(supportVolume);

		GameObject baseGo = Object.Instantiate(supportBaseGO);
		baseGo.transform.parent = startPositionMarker.transform;
		baseGo.transform.localPosition = Vector3.zero;
		// The local translation lowers the base by the marker's height, so it lands on the ground
		// point.
		baseGo.transform.Translate(0, -(startPositionMarker.position.y - groundPoint.y), 0);
		baseGo.transform.localRotation = Quaternion.identity;
		baseGo.transform.parent = instance.transform;
	}
}
