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
		float num = 1f - t;
		float num2 = num * num;
		float num3 = t * t;
		return num2 * num * this.p0 + 3f * num2 * t * this.p1 + 3f * num * num3 * this.p2 + num3 * t * this.p3;
	}

	public Vector3 getTangentPoint(float t)
	{
		Vector3 vector = this.p1 - this.p0;
		Vector3 vector2 = this.p2 - this.p1;
		Vector3 vector3 = this.p3 - this.p2;
		float num = 1f - t;
		return (num * num * 3f * vector + 2f * num * t * 3f * vector2 + t * t * 3f * vector3).normalized;
	}

	public void inverseTransform(Transform transform)
	{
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
