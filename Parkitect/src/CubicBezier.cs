/*
 * Holds four serialized control points of a cubic Bezier and evaluates position and unit tangent
 * for a parameter t. At t = 0 the curve is at p0 and at t = 1 at p3, while p1 and p2 only shape
 * it. It can also move its points into a transform's local space and draw its handles for
 * debugging.
 */
using System;
using UnityEngine;

public class CubicBezier : SerializedRawObject
{
	public void drawDebug(Transform transform)
	{
		Debug.DrawLine(transform.TransformPoint(this.p0), transform.TransformPoint(this.p1), Color.cyan);
		Debug.DrawLine(transform.TransformPoint(this.p2), transform.TransformPoint(this.p3), Color.yellow);
	}

	public override string ToString()
	{
		return string.Format("[CubicBezier] " + this.p0.ToString("R") + " / " + this.p1.ToString("R") + " / " + this.p2.ToString("R") + " / " + this.p3.ToString("R"), Array.Empty<object>());
	}

	public Vector3 getPoint(float t)
	{
		float oneMinusT = 1f - t;
		float oneMinusTSquared = oneMinusT * oneMinusT;
		float tSquared = t * t;
		// Bernstein form: the weights (1-t)³, 3(1-t)²t, 3(1-t)t² and t³ always sum to 1.
		return oneMinusTSquared * oneMinusT * this.p0 + 3f * oneMinusTSquared * t * this.p1 + 3f * oneMinusT * tSquared * this.p2 + tSquared * t * this.p3;
	}

	public Vector3 getTangentPoint(float t)
	{
		Vector3 delta01 = this.p1 - this.p0;
		Vector3 delta12 = this.p2 - this.p1;
		Vector3 delta23 = this.p3 - this.p2;
		float oneMinusT = 1f - t;
		// Derivative of getPoint, normalized; when all control points coincide it has no length
		// and normalized yields a zero vector.
		return (oneMinusT * oneMinusT * 3f * delta01 + 2f * oneMinusT * t * 3f * delta12 + t * t * 3f * delta23).normalized;
	}

	public void inverseTransform(Transform transform)
	{
		// Four identical points only trigger a warning; the points are still transformed.
		if (this.p0 == this.p1 && this.p0 == this.p2 && this.p0 == this.p3)
		{
			Debug.LogWarning("The control points on this curve appear to have not been set.");
		}
		this.p0 = transform.InverseTransformPoint(this.p0);
		this.p1 = transform.InverseTransformPoint(this.p1);
		this.p2 = transform.InverseTransformPoint(this.p2);
		this.p3 = transform.InverseTransformPoint(this.p3);
	}

	[Serialized]
	public Vector3 p0;

	[Serialized]
	public Vector3 p1;

	[Serialized]
	public Vector3 p2;

	[Serialized]
	public Vector3 p3;
}
