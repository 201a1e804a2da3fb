/*
 * Drives one bumper car in the arena. Each physics step it either steers toward a local target
 * point and accelerates, or reverses for a short while after being stuck, then writes the result
 * straight into the rigidbody velocity. Targets come from the owning BumperCars, which must be
 * assigned before the car steps: a random arena point or, in football mode, the ball. LateUpdate
 * then forces the car upright, onto the floor and inside the arena, while collisions play bump
 * sounds and cap the stored speed.
 */
using System;
using UnityEngine;

public class BumperCar : MonoBehaviour, IFixedUpdateEvent
{
	[NonSerialized]
	public BumperCars bumperCars;
	
	[SerializeField] private CaldavoEvent bumpSmallSound;
	[SerializeField] private CaldavoEvent bumpLargeSound;
	[SerializeField] private CaldavoEvent sparkSound;
	[SerializeField] private ParticleSystem sparksGO;

	/// <summary>
	/// Speed limits in local units per second. Each one is also the acceleration per second, so a
	/// car reaches either limit about one second from rest.
	/// </summary>
	private const float maxForwardVelocity = 0.92592597f;
	private const float maxBackwardVelocity = 0.7407408f;
	
	private Rigidbody rigidBody;
	private float velocityCooldown = 0.0f;
	private float backTime = -1.0f; // if <0, go forward else go backwards
	private Vector3 targetPosition;
	private float targetTime;
	private float sparkCooldown;
	private Vector3 prevPos;
	private float velocity;
	private float stuckTime;
	private float backupStart;
	/// <summary>
	/// Set in onStartRide when the seated person has the name checked there. It raises mass from 3
	/// to 300 and multiplies steering torque by 100.
	/// </summary>
	private bool statham;
	private Transform sparker;
	private Renderer meshRenderer;
	private ParticleSystem sparks;
	private float defaultAngularDrag;

	public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

	private void Awake()
	{
		rigidBody = GetComponent<Rigidbody>();
		rigidBody.maxAngularVelocity = 3f;
		// Randomised per car: how many seconds it must be stuck before it starts reversing.
		backupStart = UnityEngine.Random.Range(1.5f, 3f);
		sparker = transform.Find("sparker");
		meshRenderer = GetComponent<Renderer>();
		sparks = UnityEngine.Object.Instantiate(this.sparksGO);
		sparks.transform.parent = sparker;
		sparks.transform.localPosition = Vector3.zero;
		sparks.transform.localRotation = Quaternion.identity;
		defaultAngularDrag = rigidBody.angularDrag;

		ObjectEventManager.add(this);
	}

	private void OnEnable()
	{
		rigidBody.angularDrag = defaultAngularDrag;
		velocity = 0f;
		backTime = -1f;
		stuckTime = 0f;
		sparkCooldown = UnityEngine.Random.Range(0f, 20f);
		// The first enable happens inside Instantiate in BumperCars.Awake, before the owner is
		// assigned, so no target can be picked then.
		if(bumperCars != null)
			newTarget();
		ObjectEventManager.enable(this);
	}

	private void OnDisable()
	{
		// The extra drag lets a car that stops being driven spin down. OnEnable restores the saved
		// default instead of dividing, so repeated disable and enable cycles don't compound the
		// drag.
		rigidBody.angularDrag *= 4f;
		ObjectEventManager.disable(this);
	}

	private void OnDestroy()
	{
		ObjectEventManager.remove(this);
	}

	public void onStartRide()
	{
		Person person = GetComponentInChildren<Person>();
		statham = false;
		if(person != null && person.hasName("Jason", "Statham"))
			statham = true;
		if(statham)
		{
			rigidBody.mass = 300f;
		}
		else
		{
			rigidBody.mass = 3f;
		}
	}

	public void eventFixedUpdate()
	{
		velocityCooldown -= Time.deltaTime;
		targetTime -= Time.deltaTime;
		if(backTime > 0.0f)
		{
			velocity -= maxBackwardVelocity * Time.deltaTime;
			// Divides yaw speed by ten every step, so the car reverses nearly straight.
			rigidBody.angularVelocity /= 10f;
			backTime -= Time.deltaTime;
			if(backTime <= 0.0f)
				newTarget();
		}
		else
		{
			velocity += maxForwardVelocity * Time.deltaTime;
			// Both positions are in arena-local space. The difference is turned into world space
			// so it can be compared with the world forward vector.
			Vector3 toTarget = targetPosition - transform.localPosition;
			Vector3 worldToTarget = bumperCars.transform.TransformDirection(toTarget);
			float targetAngle = Mathf.Atan2(worldToTarget.z, worldToTarget.x);
			// Converts radians to degrees and yields the signed shortest turn between the target
			// direction and the car's heading, in the range -180 to 180.
			float angleDelta = Mathf.DeltaAngle(targetAngle * 57.29578f,
				Mathf.Atan2(transform.forward.z, transform.forward.x) * 57.29578f);
			// Steering grows with the heading error and is damped by the current yaw rate, clamped
			// to ±0.8. With a 90° error and no spin, 90/45 = 2 clamps to 0.8. With an 18° error it
			// gives 0.4.
			float torque = Mathf.Clamp(angleDelta / 45f - rigidBody.angularVelocity.y, -0.8f, 0.8f);
			if(statham)
				torque *= 100f;
			rigidBody.AddTorque(transform.up * torque);
			// The car counts as stuck when it wants to go forward yet moved less than 0.01 units
			// since the previous step. After backupStart seconds of this, it reverses for 0.25 to
			// 1 s, starting from zero speed.
			if(velocity > 0.0f && (prevPos - transform.localPosition).magnitude < 0.01f)
			{
				stuckTime += Time.deltaTime;
				if(stuckTime > backupStart)
				{
					backTime = UnityEngine.Random.Range(0.25f, 1f);
					velocity = 0.0f;
				}
			}
			else
			{
				sparkCooldown -= Time.deltaTime;
				// Sparks need speed above half the forward maximum, a visible car, a sparker child
				// and an expired cooldown. Firing them restarts the cooldown at 2 to 15 s.
				if(velocity > 0.46296299f && meshRenderer.isVisible && sparker != null && sparkCooldown < 0.0f)
				{
					sparks.Play();
					sparkCooldown = UnityEngine.Random.Range(2f, 15f);
					sparkSound.playFlat(sparker, false);
				}

				stuckTime = 0.0f;
				// A new target is picked on arrival within 0.75 units or when the target's time
				// runs out, so a target the car can't reach is eventually dropped.
				if(toTarget.magnitude < 0.75f || targetTime < 0.0f)
					newTarget();
			}
		}

		velocity = Mathf.Clamp(velocity, -maxBackwardVelocity, maxForwardVelocity);
		// Linear motion comes from the stored speed each step, always along the car's facing.
		rigidBody.velocity = transform.forward * velocity;
		// Saved for the stuck test in the next step.
		prevPos = transform.localPosition;
	}

	public float getVelocityPercentage()
	{
		// Reversing at full speed gives about 0.8; driving forward at full speed gives 1.
		return Mathf.Abs(velocity) / maxForwardVelocity;
	}

	private void OnCollisionStay()
	{
		// While touching something, the stored speed is capped at 1.2 times the speed the body
		// actually has, so a blocked car doesn't build up speed. At an actual speed of 0.2, the
		// cap is ±0.24.
		float extra = rigidBody.velocity.magnitude * 1.2f;
		velocity = Mathf.Clamp(velocity, -extra, extra);
	}

	private void OnCollisionEnter(Collision collision)
	{
		float magnitude = collision.relativeVelocity.magnitude;
		// A relative speed above 1.3 plays the large bump and above 0.7 the small one. Gentler
		// contacts are silent.
		if(magnitude > 1.3f)
			bumpLargeSound.playFlat(transform, false);
		else if(magnitude > 0.7f) bumpSmallSound.playFlat(transform, false);
	}

	private void newTarget()
	{
		// In football mode, one pick in four (integer range 0 to 3) chases the ball for 10 to 15
		// s. Otherwise the car chases a random point 0.5 units inside the arena edges for 5 to 10
		// s.
		if(bumperCars.isInFootballMode() && UnityEngine.Random.Range(0, 4) == 0)
		{
			targetPosition = bumperCars.getFootballPosition();
			targetTime = UnityEngine.Random.Range(10f, 15f);
		}
		else
		{
			targetPosition = new Vector3(
				UnityEngine.Random.Range(-bumperCars.xSize / 2f + 0.5f,
					bumperCars.xSize / 2f - 0.5f), 0.0f,
				UnityEngine.Random.Range(-bumperCars.zSize / 2f + 0.5f,
					bumperCars.zSize / 2f - 0.5f));
			targetTime = UnityEngine.Random.Range(5f, 10f);
		}

		stuckTime = 0.0f;
	}

	protected void LateUpdate()
	{
		// After physics has moved the car, this removes any pitch or roll and pins the car to the
		// floor, 0.1 units inside the arena edges.
		transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
		transform.localPosition = new Vector3(
			Mathf.Clamp(transform.localPosition.x, -bumperCars.xSize / 2f + 0.1f,
				bumperCars.xSize / 2f - 0.1f), 0.0f,
			Mathf.Clamp(transform.localPosition.z, -bumperCars.zSize / 2f + 0.1f,
				bumperCars.zSize / 2f - 0.1f));
	}
}
