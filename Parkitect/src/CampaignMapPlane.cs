/*
 * Animates a plane that flies across the campaign map once its scenario is completed; Awake
 * deactivates it otherwise. While idle, Update counts down a random 5–20 second timer, then puts
 * the plane just beyond one camera edge, starts its loop sound and steers it toward waypoints
 * 20–30 units ahead in a random direction. Once it passes the far edge by 20 units it goes idle
 * again. A click starts a barrel roll and makes it chase the cursor. Camera bounds come from
 * CampaignMapController.Instance.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class CampaignMapPlane : MonoBehaviour {

	public Transform propeller;
	public Transform rudder;
	public Transform leftTailFlap;
	public Transform rightTailFlap;

	public CaldavoEvent runloop;

	[ScenarioGUIDProperty]
	public string scenarioGUID;

	private Vector3 velocity;
	private Vector3 lerpedAcceleration;
	private Vector3 nextTargetPosition;

	private bool followCursor;
	private float followTime;

	private bool barrelRoll;
	private float barrelRollTime;

	private float flyDirection;

	private bool running;
	private float runningTimer;
	
	/// <summary>
	/// About 11.1 units per second, with acceleration scaled by about 1.39. Positions advance at a
	/// third of velocity, so the plane moves at roughly 3.7 units per second.
	/// </summary>
	private const float maxSpeed = 10000f / (15 * 60);
	private const float accelerationSpeed = maxSpeed / 8;
	private const float flyZRange = 5;

	void Awake()
	{
		if (!CampaignProgress.Instance.isScenarioCompleted(scenarioGUID)) {
			gameObject.SetActive(false);
		}
	}

	void Start() {
		// flyDirection is still 0 here, so the first placement is 20 units past maxPos.
		setToOffScreenPosition();
		resetRunningTimer();
	}

	void Update() {
		if (!running) {
			runningTimer -= Time.deltaTime;

			if (runningTimer < 0) {
				// The integer Random.Range(0, 2) returns 0 or 1, giving each direction an even
				// chance.
				flyDirection = (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1);
				
				transform.position = new Vector3(flyDirection > 0 ? CampaignMapController.Instance.cameraController.minPos - 10 : CampaignMapController.Instance.cameraController.maxPos + 10,
					transform.position.y, getRandomZTarget());
				this.runloop.playFlat(transform);
				setNextTargetPosition();
				running = true;
			}

			return;
		}

		propeller.Rotate(0, 0, -3600 * Time.deltaTime, Space.Self);

		if (!barrelRoll) {
			steer();
		}
	}

	private void resetRunningTimer() {
		runningTimer = UnityEngine.Random.Range(5f, 20f);
	}

	private void setToOffScreenPosition() {
		transform.position = new Vector3(flyDirection > 0 ? CampaignMapController.Instance.cameraController.minPos - 20 : CampaignMapController.Instance.cameraController.maxPos + 20,
			transform.position.y, getRandomZTarget());
	}

	private void setNextTargetPosition() {
		nextTargetPosition = transform.position + new Vector3(flyDirection * UnityEngine.Random.Range(20f, 30f), 0, 0);
		nextTargetPosition.z = getRandomZTarget();
	}

	/// <summary>
	/// Intersects the view's centre ray with a camera-facing plane through the plane. The full view
	/// height at that distance scales a uniform z offset of ±0.4 × height. For example, distance
	/// 100 at a 12° field of view gives a height of about 21 and an offset within about ±8.4.
	/// </summary>
	private float getRandomZTarget() {
		Plane plane = new Plane(-Camera.main.transform.forward, transform.position);

		Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
		float hitDistance;
		plane.Raycast(ray, out hitDistance);
		float halfHeightInWorldSize = 2 * hitDistance * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);

		return ray.GetPoint(hitDistance).z + Random.Range(-halfHeightInWorldSize, halfHeightInWorldSize) / 2 * 0.8f;
	}

	private void steer() {

		Vector3 targetPosition = getTargetPosition();

		Vector3 target = targetPosition - transform.position;
		Vector3 targetVelocity = target.normalized * maxSpeed;

		Vector3 targetAcceleration = targetVelocity - velocity;
		Vector3 acceleration = targetAcceleration * accelerationSpeed;

		// When the wanted acceleration opposes the current velocity, it is swapped for a sideways
		// push of equal size, signed toward the target, so the plane turns instead of braking.
		if (Vector3.Dot(acceleration, velocity) < 0) {
			acceleration = Vector3.Cross(velocity, Vector3.up).normalized * acceleration.magnitude;
			acceleration *= Mathf.Sign(Vector3.Dot(acceleration, target));

			if (followCursor) {
				// followTime grows only in frames where the plane is turning back. After more than
				// 15 such seconds it stops chasing the cursor.
				followTime += Time.deltaTime;

				if (followTime > 15) {
					followCursor = false;
					setNextTargetPosition();
				}
			}
		}
		
		// Smoothing the acceleration also drives the banking below, where up is tilted by
		// acceleration / 30.
		lerpedAcceleration = Vector3.Lerp(lerpedAcceleration, acceleration, Time.deltaTime * 5);

		velocity = Vector3.ClampMagnitude(velocity + lerpedAcceleration * Time.deltaTime, maxSpeed);
		transform.position += velocity * Time.deltaTime * (1f / 3f);
		transform.rotation = Quaternion.LookRotation(velocity, Vector3.up + lerpedAcceleration / 30);

		Vector3 rudderVelocity = target;
		
		// The rudder gets the same sideways substitution, so a target behind the plane yields a
		// full turn deflection instead of a reversed one.
		if (Vector3.Dot(rudderVelocity, velocity) < 0) {
			rudderVelocity = Vector3.Cross(velocity, Vector3.up).normalized * rudderVelocity.magnitude;
			rudderVelocity *= Mathf.Sign(Vector3.Dot(rudderVelocity, target));
		}

		Vector3 transformedTargetVelocity = transform.InverseTransformVector(rudderVelocity);
		// Signed yaw to the target in local space. The rudder takes half of it, and the tail flaps
		// take a third with opposite signs.
		float steeringAngle = Vector3.SignedAngle(transformedTargetVelocity, Vector3.forward, Vector3.up);
		
		rudder.transform.localRotation = Quaternion.Euler(0, steeringAngle / 2, 0);
		leftTailFlap.localRotation = Quaternion.Euler(-steeringAngle / 3, 0, 0);
		rightTailFlap.localRotation = Quaternion.Euler(steeringAngle / 3, 0, 0);
	}

	private Vector3 getTargetPosition() {
		if (followCursor) {
			Plane plane = new Plane(Vector3.up, transform.position);

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			float hitDistance;
			plane.Raycast(ray, out hitDistance);
			return ray.GetPoint(hitDistance);
		}
		else {
			// The waypoint's height is matched to the plane's so it flies level.
			nextTargetPosition.y = transform.position.y;

			// A waypoint within 10 units is replaced. If the plane is also more than 20 units past
			// the far camera edge, it goes idle, its loop sound is stopped and the idle timer
			// restarts.
			if (Vector3.Distance(transform.position, nextTargetPosition) < 10) {
				if ((flyDirection > 0 && transform.position.x > CampaignMapController.Instance.cameraController.maxPos + 20) ||
				    (flyDirection < 0 && transform.position.x < CampaignMapController.Instance.cameraController.minPos - 20)) {
					running = false;
					runloop.stop(5f);

					resetRunningTimer();
				}

				setNextTargetPosition();
			}

			return nextTargetPosition;
		}
	}

	private System.Collections.IEnumerator animateBarrelRoll() {
		Quaternion startRotation = transform.rotation;
		int barrelRollDirection = 1;

		Vector3 targetPosition = getTargetPosition();
		//roll 90 degrees in the direction of target position
		barrelRollDirection = -(int)Mathf.Sign(Vector3.Dot(transform.right, (targetPosition - transform.position)));

		while (barrelRollTime < 1) {
			// At 0.7 per second the roll lasts about 1.4 seconds. The plane keeps moving with its
			// last velocity because Update skips steer while barrelRoll is set.
			barrelRollTime = Mathf.Clamp01(barrelRollTime + Time.deltaTime * 0.7f);
			transform.position += velocity * Time.deltaTime * (1f / 3f);
			transform.rotation = startRotation * Quaternion.Euler(0, 0, Mathfx.InOutBack(0, 360 * barrelRollDirection, barrelRollTime));

			yield return null;
		}

		barrelRoll = false;
	}

	/// <summary>
	/// A click during a roll restarts cursor following without starting a second roll.
	/// </summary>
	void OnMouseDown() {
		if (!barrelRoll) {
			barrelRoll = true;
			barrelRollTime = 0;
			StartCoroutine(animateBarrelRoll());
		}

		followCursor = true;
		followTime = 0;
	}
}
