using System;
using UnityEngine;

public class SuspendedCar : Car
{
	public Transform swingAxis;

	private float currentAngleInRad;

	private float angularVelocity;

	public float maxSwingAngle = 90f;

	public float angularFriction = 0.2f;

	public float armLength = 1.1f;

	public float swingStrength = 1f;

	private Vector3 previousSwingPointPosition;

	private Vector3 previousCarVelocityVector;

	private const float gravity = 9.8f;

	private int warmUpFrames;

	private bool warmedUp;

	public override void reposition(float deltaTime, float position, int lane, Car previousCar)
	{
		base.reposition(deltaTime, position, lane, previousCar);
		if (isPreview)
		{
			return;
		}
		if (warmUpFrames > 2)
		{
			warmedUp = true;
		}
		Vector3 rhs = track.getTangentPoint((!(train.velocity > 0f)) ? currentBackTrackPosition : currentTrackPosition);
		Vector3 vector = base.transform.position + currentFrontNormal * armLength;
		float num = angularFriction;
		if (track.trackSegments[(int)currentTrackPosition] is Station)
		{
			num = 0.99f;
		}
		Vector3 vector2 = (vector - previousSwingPointPosition) / deltaTime * 3f;
		float num2 = 0f;
		if (warmedUp)
		{
			Vector3 vector3 = (previousCarVelocityVector - vector2) / deltaTime;
			Vector3 vector4 = vector3;
			vector4.y -= 9.8f;
			num2 = Vector3.Dot(vector4, Vector3.Cross(currentFrontNormal, rhs)) / 9.8f * swingStrength;
		}
		float num3 = -9.8f * Mathf.Sin(currentAngleInRad) / armLength;
		if (warmedUp)
		{
			num3 -= num2;
		}
		angularVelocity -= angularVelocity * num * deltaTime;
		angularVelocity += num3 * deltaTime;
		currentAngleInRad += angularVelocity * deltaTime;
		if (Mathf.Abs(currentAngleInRad) > maxSwingAngle * ((float)Math.PI / 180f))
		{
			angularVelocity = 0f;
		}
		currentAngleInRad = Mathf.Clamp(currentAngleInRad, (0f - maxSwingAngle) * ((float)Math.PI / 180f), maxSwingAngle * ((float)Math.PI / 180f));
		Vector3 eulerAngles = swingAxis.eulerAngles;
		eulerAngles.z = currentAngleInRad * 57.29578f;
		swingAxis.eulerAngles = eulerAngles;
		onRepositionAxis(deltaTime, currentTrackPosition, currentBackTrackPosition);
		previousSwingPointPosition = vector;
		previousCarVelocityVector = vector2;
		warmUpFrames++;
	}

	public override bool isReadyForLettingGuestsInAndOut()
	{
		if (base.isReadyForLettingGuestsInAndOut() && Mathf.Abs(angularVelocity) <= 0.1f)
		{
			return Mathf.Abs(currentAngleInRad) * 57.29578f < 1f;
		}
		return false;
	}

	protected override bool repositionAxisDuringCarRepositioningStep()
	{
		return false;
	}
}
