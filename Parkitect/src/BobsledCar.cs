/*
 * Hangs the bobsled body below its track point as a damped pendulum. Each reposition measures the
 * swing point's velocity and acceleration across frames, adds gravity, and turns the sideways part
 * into angular acceleration about the track tangent. The result rotates the car about local z and
 * moves it down by armLength. If the swing differs from the track banking by more than
 * trackTubeDerailAngle, or the first car feels negative vertical g, the whole train derails.
 */
using UnityEngine;

public class BobsledCar : Car
{
	private const float trackTubeDerailAngle = 75.0f;

	public float maxSwingAngle = 90.0f;
	public float angularFriction = 0.2f;
	public float swingStrength = 1.0f;

	private float currentAngleInRad = 0.0f;
	private float angularVelocity = 0.0f;
	private float armLength = 0.455f;

	private Vector3 previousSwingPointPosition;
	private Vector3 previousCarVelocityVector;

	private const float gravity = 4.9f;

	// needed for frame 1 and frame 2 since the back cars havnt moved at frame 2
	private int warmUpFrames = 0;
	private bool warmedUp = false;

	public override void reposition(float deltaTime, float position, int lane, Car previousCar) {
		base.reposition(deltaTime, position, lane, previousCar);

		// Velocity differences are only used after two counted frames; until then the swing angle
		// is copied from the track banking.
		if(warmUpFrames >= 2) {
			warmedUp = true;
		}

		Vector3 armVector = Vector3.down;

		Vector3 trackTangent = track.getTangentPoint(currentTrackPosition);
		Vector3 swingPointPosition = transform.position + armVector*armLength;

		float friction = angularFriction;
		TrackSegment4 currentTrackSegment = track.trackSegments[(int)currentTrackPosition];
		// Lifthills, stations and brakes damp the swing strongly and ease the angle back to 0.
		bool isOnLifthill = currentTrackSegment.isLifthill || currentTrackSegment is Station || currentTrackSegment.isBrake();
		if(isOnLifthill) {
			friction = 0.99f;
		}

		Vector3 carVelocityVector = (swingPointPosition-previousSwingPointPosition)/deltaTime;
		// The velocity is scaled by 3 here, and the acceleration is divided by 3 again for the
		// vertical g force.
		carVelocityVector *= 3.0f;

		float angleForce = 0.0f;
		float verticalGForce = 0.0f;
		if(warmedUp) {
			Vector3 lastFrameCarAccelerationVector = (previousCarVelocityVector-carVelocityVector)/deltaTime;
			Vector3 accelerationWithGravity = lastFrameCarAccelerationVector;
			accelerationWithGravity.y -= gravity;

			angleForce = Vector3.Dot(accelerationWithGravity, Vector3.Cross(armVector, trackTangent))/gravity*swingStrength;
			
			verticalGForce = Vector3.Dot(accelerationWithGravity/3.0f, armVector)/gravity;
		}

		// Pendulum term -g·sin(θ)/L: at θ = 0.1 rad it gives about -4.9·0.0998/0.455 ≈ -1.08
		// rad/s².
		float angle = -gravity * Mathf.Sin(currentAngleInRad)/armLength;
		if(warmedUp) {
			angle -= angleForce;
		}

		angularVelocity -= angularVelocity*friction*deltaTime;
		angularVelocity += angle*deltaTime;
		currentAngleInRad += angularVelocity*deltaTime;

		if(isOnLifthill) {
			angularVelocity = 0.0f;
			currentAngleInRad = Mathf.Lerp(currentAngleInRad, 0.0f, deltaTime*5.0f);
		}

		// At the limit the swing stops and the angle is clamped to ±maxSwingAngle.
		if(Mathf.Abs(currentAngleInRad) > maxSwingAngle*Mathf.Deg2Rad) {
			angularVelocity = 0.0f;
		}

		currentAngleInRad = Mathf.Clamp(currentAngleInRad, -maxSwingAngle*Mathf.Deg2Rad, maxSwingAngle*Mathf.Deg2Rad);

		Vector3 angles = transform.localEulerAngles;
		angles.z = currentAngleInRad*Mathf.Rad2Deg;
		transform.localEulerAngles = angles;
		transform.position += (-transform.up*armLength);

		// compareVector is straight down with its tangent part removed; the signed angle between
		// it and the front normal measures the track banking.
		Vector3 compareVector = Vector3.Cross(trackTangent, Vector3.Cross(Vector3.down, trackTangent));
		float trackAngle = Vector3.Angle(currentFrontNormal, compareVector)*Mathf.Sign(Vector3.Dot(Vector3.Cross(compareVector, currentFrontNormal), trackTangent));
		if(!warmedUp) {
			currentAngleInRad = trackAngle*Mathf.Deg2Rad;
		}

		if(deltaTime > 0) { // not preview
			// check if derail
			if(!isOnLifthill && (carNumber == 0 && verticalGForce < -1.0f || Mathf.Abs(Mathf.DeltaAngle(currentAngleInRad*Mathf.Rad2Deg, trackAngle)) > trackTubeDerailAngle)) {
				train.onDerail();
				
				// dont do this in preview, it causes the cars to be broken in the shader props
				if(train.isPreview == false) {
					// Each car becomes a free rigidbody moving forward at a third of the train
					// speed, and the car list is then emptied.
					foreach(Car car in train.cars) {
						Rigidbody rigidbody = car.GetComponent<Rigidbody>();
						rigidbody.isKinematic = false;
						
						rigidbody.velocity = car.transform.forward*train.velocity * 0.333333333f;
						car.onDerail();
					}

					train.cars.Clear();
				}
			}
			// Frames that run while a game is loading do not count toward the warm-up.
			if(gameController.isLoadingGame == false) {
				warmUpFrames++;
			}
		}

		previousSwingPointPosition = swingPointPosition;
		previousCarVelocityVector = carVelocityVector;
	}

	public override bool isReadyForLettingGuestsInAndOut() {
		// Guests board only when the car hangs almost still: angular velocity of at most 0.1 and
		// an angle under 1 degree.
		return base.isReadyForLettingGuestsInAndOut() && Mathf.Abs(angularVelocity) <= 0.1f && Mathf.Abs(currentAngleInRad)*Mathf.Rad2Deg < 1.0f;
	}
}
