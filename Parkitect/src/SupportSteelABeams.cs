/*
 * Builds an A-frame steel support: two tubes splay down from a shared top point at origin +
 * offset, one toward each side. build casts a ray along each leg direction against the terrain
 * layer and returns false if either ray misses. Otherwise it builds both legs, each with a base, a
 * tube mesh, a bounding mesh and decorators, plus an optional top piece. The location search in
 * SupportSteel is not used here.
 */
using UnityEngine;

public class SupportSteelABeams : SupportSteel
{
	public Vector3 offset;

	protected override bool build()
	{
		// Adding or subtracting half of left tilts each leg. With direction straight down, this
		// gives about 27° from vertical.
		Vector3 leftDirection = (direction + left * 0.5f).normalized;
		Vector3 rightDirection = (direction - left * 0.5f).normalized;

		Vector3 leftBottom;
		Vector3 rightBottom;

		Vector3 a = origin + offset;

		Ray r = new Ray(a, leftDirection);
		RaycastHit rhit;
		if (Physics.Raycast(r, out rhit, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
		{
			leftBottom = rhit.point;
		}
		else
		{
			return false;
		}

		r = new Ray(a, rightDirection);
		if (Physics.Raycast(r, out rhit, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
		{
			rightBottom = rhit.point;
		}
		else
		{
			return false;
		}

		transform.position = a;

		// This is set directly because SupportSteel.isVisible returns false without it.
		foundValidLocation = true;
		instantiateSupport(leftDirection, a, leftBottom);
		instantiateSupport(rightDirection, a, rightBottom);

		// add support top part
		if (supportTopGO != null)
		{
			GameObject topGo = Object.Instantiate(supportTopGO);
			topGo.transform.parent = instance.transform;
			topGo.transform.position = a;
			topGo.transform.up = Vector3.up;
		}


		return true;
	}

	private void instantiateSupport(Vector3 direction, Vector3 top, Vector3 bottom)
	{
		// add support base
		GameObject bGo = Object.Instantiate(supportBaseGO);
		bGo.transform.parent = instance.transform;
		bGo.transform.position = bottom;
		// The base faces horizontally outward, away from the top.
		Vector3 v = bottom - top;
		v.y = 0;
		bGo.transform.forward = v;

		GameObject go = new GameObject("Tube");
		go.transform.parent = instance.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		Extruder e = new TubeExtruder(tubeRadius, tubeVertCount);
		e.setUV(15, 15);

		e.extrude(top, Vector3.down, Vector3.forward);
		e.extrude(bottom, Vector3.down, Vector3.forward);
		// The vertices are moved into instance's local space once. That is why both the bounding
		// mesh and getMesh with the identity matrix use the same coordinates.
		e.transform(instance.transform.worldToLocalMatrix);

		BoundingMesh m = instance.AddComponent<BoundingMesh>();
		m.layers = BoundingVolume.Layers.Support;
		m.setMesh(e.vertices.ToArray(), e.indizes.ToArray());
		boundingVolumes.Add(m);

		Mesh me = e.getMesh(Matrix4x4.identity);
		MeshFilter f = go.AddComponent<MeshFilter>();
		f.mesh = me;
		generatedMeshes.Add(me);

		// This is the slanted leg length. Decorators climb from the bottom against direction,
		// which points toward the ground, and their up vector follows the leg.
		float height = (top - bottom).magnitude;

		float pos = 0.6f;
		while (height - pos > 0.2f)
		{
			GameObject middleTube = Object.Instantiate(supportMiddleGO);
			middleTube.transform.parent = instance.transform;
			middleTube.transform.position = bottom - direction * pos;
			middleTube.transform.up = -direction;

			if (middleDecoratorSpacings <= 0)
			{
				break;
			}

			pos += middleDecoratorSpacings;
		}
	}
}
