/*
 * Base for vertical supports. build adds a Support-layer box from this position down to bottom,
 * and, when the prefabs are set, a base piece at ground level and a top piece at the origin.
 * createInstanceObject replaces the child "Instance" object that holds generated parts. getBounds
 * and addBoundingBox are shared by subclasses to size and register collision boxes.
 */
using System;
using UnityEngine;

public class SupportPillar : Support
{
	public enum TrackShape { STRAIGHT, CURVE_LEFT, CURVE_RIGHT };

	[NonSerialized]
	public Vector3 origin;

	public float colliderWidth = 0.1f;

	protected GameObject instance; // holds the entire mesh (pillar)

	/// <summary>
	/// Bounds are relative to the top point. The center sits half the height below it, and min.y is
	/// pushed 0.05 further down. For example, with top y 4, bottom y 1 and width 0.1, the center is
	/// (0,-1.5,0), the size y is 3 and min.y is -3.05.
	/// </summary>
	protected Bounds getBounds(Vector3 top, Vector3 bottom, float width)
	{
		float height = top.y - bottom.y;
		Bounds bounds = new Bounds();
		bounds.center = -Vector3.up * height / 2;
		bounds.size = new Vector3(width, height, width);

		Vector3 min = bounds.min;
		min.y -= 0.05f;
		bounds.min = min;
		return bounds;
	}

	protected BoundingBox addBoundingBox(Vector3 top, float width)
	{
		return addBoundingBox(top, getBounds(top, bottom, width));
	}

	protected BoundingBox addBoundingBox(Vector3 top, Bounds bounds)
	{
		BoundingBox b = instance.AddComponent<BoundingBox>();
		b.setManuallyPositioned();
		b.layers = BoundingVolume.Layers.Support;
		b.setBounds(bounds);
		b.setPosition(top, Quaternion.identity);
		boundingVolumes.Add(b);
		return b;
	}

	protected override void createInstanceObject()
	{
		if (instance != null)
		{
			UnityEngine.Object.Destroy(instance);
			// Destroy is deferred until the end of the frame. Detaching removes the old object
			// from this transform's children immediately.
			instance.transform.parent = null;
		}

		instance = new GameObject("Instance");
		instance.transform.parent = transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
	}

	protected override bool build()
	{
		// add bounding box
		base.build();
		addBoundingBox(transform.position, colliderWidth);

		// add support base
		if (supportBaseGO != null)
		{
			GameObject baseGo = UnityEngine.Object.Instantiate(supportBaseGO);
			baseGo.transform.parent = transform;
			baseGo.transform.localPosition = Vector3.zero;
			// The base moves down in local space by the height above bottom, and its up vector is
			// forced to world up.
			baseGo.transform.Translate(0, -(transform.position.y - bottom.y), 0);
			baseGo.transform.up = Vector3.up;
		}

		if (supportTopGO != null)
		{
			GameObject topGo = UnityEngine.Object.Instantiate(supportTopGO);
			topGo.transform.parent = transform;
			topGo.transform.localPosition = Vector3.zero;
			topGo.transform.localRotation = Quaternion.identity;
		}

		return true;
	}

}
