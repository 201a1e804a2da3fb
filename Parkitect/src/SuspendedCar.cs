/*
 * Simulates a car hanging from a swing arm as a damped pendulum. After the base repositioning, it
 * estimates the swing point's acceleration from the last frames' positions. It projects that
 * acceleration plus gravity onto the sideways axis to push the pendulum, then integrates velocity
 * and angle. The angle is clamped to maxSwingAngle and written to swingAxis. Guests may enter and
 * leave only once the swing has nearly stopped.
 */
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
		// The first three calls skip the push, since the earliest ones compare against unset
		// previous position and velocity.
		if (warmUpFrames > 2)
		{
			warmedUp = true;
		}
		// Takes the tangent at the leading end of the car: the front when moving forward, the back
		// otherwise, including at rest.
		Vector3 trackTangent = track.getTangentPoint((!(train.velocity > 0f)) ? currentBackTrackPosition : currentTrackPosition);
		Vector3 swingPointPosition = base.transform.position + currentFrontNormal * armLength;
		float friction = angularFriction;
		// In a station, friction rises from the 0.2 default to 0.99 so the swing dies down
		// quickly.
		if (track.trackSegments[(int)currentTrackPosition] is Station)
		{
			friction = 0.99f;
		}
		// The factor 3 also scales the derived acceleration threefold.
		Vector3 carVelocityVector = (swingPointPosition - previousSwingPointPosition) / deltaTime * 3f;
		float angleForce = 0f;
		if (warmedUp)
		{
			Vector3 lastFrameCarAccelerationVector = (previousCarVelocityVector - carVelocityVector) / deltaTime;
			Vector3 accelerationWithGravity = lastFrameCarAccelerationVector;
			accelerationWithGravity.y -= 9.8f;
			// Crossing the normal with the tangent gives the sideways axis. The result is in units
			// of g times swingStrength, so 9.8 along that axis gives a force of 1 × swingStrength.
			angleForce = Vector3.Dot(accelerationWithGravity, Vector3.Cross(currentFrontNormal, trackTangent)) / 9.8f * swingStrength;
		}
		// Restoring term −g·sin(θ)/L: with L 1.1 and θ 30°, about −4.45 rad/s².
		float angularAcceleration = -9.8f * Mathf.Sin(currentAngleInRad) / armLength;
		if (warmedUp)
		{
			angularAcceleration -= angleForce;
		}
		// Friction is a proportional loss taken before acceleration is added. At 0.2 and 60 fps,
		// velocity loses about 0.33% per frame.
		angularVelocity -= angularVelocity * friction * deltaTime;
		angularVelocity += angularAcceleration * deltaTime;
		currentAngleInRad += angularVelocity * deltaTime;
		// Reaching the limit zeroes the velocity so the swing does not keep pressing past the
		// clamp; the default 90° is π/2 radians.
		if (Mathf.Abs(currentAngleInRad) > maxSwingAngle * ((float)Math.PI / 180f))
		{
			angularVelocity = 0f;
		}
		currentAngleInRad = Mathf.Clamp(currentAngleInRad, (0f - maxSwingAngle) * ((float)Math.PI / 180f), maxSwingAngle * ((float)Math.PI / 180f));
		Vector3 eulerAngles = swingAxis.eulerAngles;
		// Written in degrees to the z Euler angle, keeping x and y.
		eulerAngles.z = currentAngleInRad * 57.29578f;
		swingAxis.eulerAngles = eulerAngles;
		// The axis is repositioned here after the swing is set;
		// repositionAxisDuringCarRepositioningStep returns false for this car type.
		onRepositionAxis(deltaTime, currentTrackPosition, currentBackTrackPosition);
		previousSwingPointPosition = swingPointPosition;
		previousCarVelocityVector = carVelocityVector;
		warmUpFrames++;
	}

	public override bool isReadyForLettingGuestsInAndOut()
	{
		// The base check must pass, swing speed must be at most 0.1 rad/s, and the angle must be
		// under 1 degree.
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
