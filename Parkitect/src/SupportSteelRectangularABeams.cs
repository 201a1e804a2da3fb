/*
 * Builds a rectangular-beam A-frame: a horizontal crossbar across the track width at origin and
 * two legs that reach the terrain. A ray is cast from each end of the crossbar, angled outward,
 * against the terrain layer, and build returns false if either ray misses. It then adds two bases
 * facing outward and one box extrusion that holds the closed-ended crossbar followed by the two
 * legs. A single vertex list feeds both the Support-layer bounding mesh and the rendered mesh, and
 * an optional top piece sits at origin.
 */
using UnityEngine;

public class SupportSteelRectangularABeams : SupportTrackedRide
{
	public float width;
	public float height;

	protected override bool build()
	{
		// The point called right lies on the +left side, and its ray also heads toward +left, so
		// each leg splays outward.
		Vector3 right = origin + left * track.TrackedRide.meshGenerator.trackWidth / 2;
		Vector3 leftPoint = origin - left * track.TrackedRide.meshGenerator.trackWidth / 2;
		Vector3 leftDi = (direction + this.left * 0.5f).normalized;
		Vector3 rightDi = (direction - this.left * 0.5f).normalized;

		Vector3 leftBottom;
		Vector3 rightBottom;

		Ray r = new Ray(right, leftDi);
		RaycastHit rhit;
		if (Physics.Raycast(r, out rhit, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
		{
			leftBottom = rhit.point;
		}
		else
		{
			return false;
		}

		r = new Ray(leftPoint, rightDi);
		if (Physics.Raycast(r, out rhit, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
		{
			rightBottom = rhit.point;
		}
		else
		{
			return false;
		}

		transform.position = origin;

		GameObject bGo = Object.Instantiate(supportBaseGO);
		bGo.transform.parent = instance.transform;
		bGo.transform.position = leftBottom;
		Vector3 v = leftBottom - origin;
		v.y = 0;
		bGo.transform.forward = v;

		bGo = Object.Instantiate(supportBaseGO);
		bGo.transform.parent = instance.transform;
		bGo.transform.position = rightBottom;
		v = rightBottom - origin;
		v.y = 0;
		bGo.transform.forward = v;

		instance.AddComponent<MeshRenderer>().sharedMaterial = material;

		BoxExtruder e = new BoxExtruder(width, height);
		e.setUV(15, 15);
		e.closeEnds = true;
		// The crossbar reaches width/2 past each leg point so it covers the tops of the legs. Only
		// this run has closed ends.
		e.extrude(leftPoint - this.left * width / 2, this.left, normal);
		e.extrude(right + this.left * width / 2, this.left, normal);
		e.end();
		e.closeEnds = false;

		// The first leg runs from right to leftBottom, and the second from leftPoint to
		// rightBottom.
		e.extrude(right, Vector3.down, Vector3.forward);
		e.extrude(leftBottom, Vector3.down, Vector3.forward);
		e.end();
		e.extrude(leftPoint, Vector3.down, Vector3.forward);
		e.extrude(rightBottom, Vector3.down, Vector3.forward);
		// The vertices are converted to instance's local space, which is why getMesh below uses
		// the identity matrix.
		e.transform(instance.transform.worldToLocalMatrix);

		BoundingMesh m = instance.AddComponent<BoundingMesh>();
		m.layers = BoundingVolume.Layers.Support;
		m.setMesh(e.vertices.ToArray(), e.indizes.ToArray());
		boundingVolumes.Add(m);

		Mesh me = e.getMesh(Matrix4x4.identity);
		MeshFilter f = instance.AddComponent<MeshFilter>();
		f.mesh = me;
		generatedMeshes.Add(me);

		if (supportTopGO != null)
		{
			GameObject topGo = Object.Instantiate(supportTopGO);
			topGo.transform.parent = instance.transform;
			topGo.transform.position = origin;
			topGo.transform.up = Vector3.up;
		}

		return true;
	}
}
