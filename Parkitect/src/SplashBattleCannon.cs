/*
 * Aims a car-mounted water cannon at nearby targets and draws its jet as an arced line. When the
 * cannon is off cooldown and its lock has expired, it tries ride targets, then riding guests, then
 * people near the train, in a random order. It accepts only positions on the cannon's side and
 * within 3 units. A found target stays locked for 3 to 8 seconds. activeProgress fades the jet in
 * and out, the aim point eases toward a jittered goal, and 20 drawn points chase an arc to it. The
 * train switches the cannon on or off through setUsable.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplashBattleCannon : MonoBehaviour
{
	public const float shootDistance = 3f;

	private const float targetDotLimit = 0.75f;

	public CaldavoEvent runloopSound;

	/// <summary>
	/// Car-local direction the cannon covers; it is turned into world space each Update for the
	/// aim-zone test.
	/// </summary>
	public Vector3 sideForward;

	public Transform gun;

	private LineRenderer lineRenderer;

	/// <summary>
	/// Ideal arc points for this frame; positions holds the drawn points, which move toward these
	/// so the jet lags and flows.
	/// </summary>
	private Vector3[] targetPositions = new Vector3[20];

	private Vector3[] positions = new Vector3[20];

	private Car car;

	/// <summary>
	/// Time left on the current lock; on expiry the jet switches off and a new search may start.
	/// </summary>
	private float targetLockTimer;

	/// <summary>
	/// Delay before the next search after a failed search, a lost target or becoming usable.
	/// </summary>
	private float cooldownTimer;

	/// <summary>
	/// Jet fade from 0 to 1, changing by 8 per second, so a full fade takes 0.125 seconds.
	/// </summary>
	private float activeProgress;

	private bool active;

	/// <summary>
	/// Time until the aim goal is refreshed and re-jittered.
	/// </summary>
	private float wobbleTimer;

	private bool usable = true;

	private Transform target;

	private Vector3 aimAtPosition;

	private Vector3 targetAimAtPosition;

	private Vector3 wobbledTargetAimAtPosition;

	private void Awake()
	{
		lineRenderer = GetComponent<LineRenderer>();
		car = GetComponentInParent<Car>();
	}

	private void Update()
	{
		// Skip the frame when the jet is fully retracted and the cannon is unusable or its gun is
		// off screen, or when the car has no track. A jet still fading keeps updating even off
		// screen until it finishes.
		if ((activeProgress <= 0f && (!usable || !gun.position.IsSeenByCamera())) || car == null || car.track == null)
		{
			return;
		}
		cooldownTimer -= Time.deltaTime;
		wobbleTimer -= Time.deltaTime;
		targetLockTimer -= Time.deltaTime;
		Vector3 worldSideForward = car.transform.TransformDirection(sideForward);
		// Search only when usable, off cooldown and no longer locked.
		if (usable && cooldownTimer < 0f && targetLockTimer < 0f)
		{
			bool foundTarget = false;
			// Ride targets get a 3-in-4 chance; each later source is tried only on a 1-in-3 roll
			// if nothing was found yet. Starting at a random index and wrapping spreads the picks,
			// and an empty list skips its loop, so the modulo never sees zero.
			if (Random.Range(0, 4) != 0)
			{
				IList<SplashBattleTarget> targets = ((SplashBattle)car.track.TrackedRide).getTargets();
				int targetStartIndex = Random.Range(0, targets.Count);
				for (int i = 0; i < targets.Count; i++)
				{
					SplashBattleTarget splashBattleTarget = targets[(i + targetStartIndex) % targets.Count];
					// The target must differ from the current one and lie in the aim zone. It must
					// also face the gun, meaning its forward has a dot above 0.75 with the
					// unnormalized offset to the gun, so distance affects this test.
					if (splashBattleTarget.transform != target && Vector3.Dot(splashBattleTarget.transform.forward, gun.transform.position - splashBattleTarget.transform.position) > 0.75f && isValidAimPosition(splashBattleTarget.transform.position, worldSideForward))
					{
						target = splashBattleTarget.transform;
						foundTarget = true;
						break;
					}
				}
			}
			if (!foundTarget && Random.Range(0, 3) == 0)
			{
				IList<Guest> guestsOnRide = car.track.TrackedRide.getGuestsOnRide();
				int guestStartIndex = Random.Range(0, guestsOnRide.Count);
				for (int j = 0; j < guestsOnRide.Count; j++)
				{
					Guest guest = guestsOnRide[(j + guestStartIndex) % guestsOnRide.Count];
					// Only guests currently in the on-attraction behaviour qualify.
					if (guest.currentBehaviour is OnAttractionBehaviour && isValidAimPosition(guest.transform.position, worldSideForward))
					{
						target = guest.transform;
						foundTarget = true;
						break;
					}
				}
			}
			if (!foundTarget && Random.Range(0, 3) == 0)
			{
				// car.train must be a SplashBattleTrain here; its cached lists are searched in
				// random order until one gives a hit.
				List<List<Person>> nearbyPeopleLists = (car.train as SplashBattleTrain).getNearbyPeopleLists();
				int listStartIndex = Random.Range(0, nearbyPeopleLists.Count);
				for (int k = 0; k < nearbyPeopleLists.Count && !foundTarget; k++)
				{
					List<Person> nearbyPeople = nearbyPeopleLists[(k + listStartIndex) % nearbyPeopleLists.Count];
					int personStartIndex = Random.Range(0, nearbyPeople.Count);
					for (int l = 0; l < nearbyPeople.Count; l++)
					{
						Person person = nearbyPeople[(l + personStartIndex) % nearbyPeople.Count];
						if (isValidAimPosition(person.transform.position, worldSideForward))
						{
							// A person who is picked is made to walk faster for 5 seconds.
							person.setIncreasedWalkingSpeedTimer(5f);
							target = person.transform;
							foundTarget = true;
							break;
						}
					}
				}
			}
			if (foundTarget)
			{
				setActive(true);
				targetLockTimer = Random.Range(3f, 8f);
				// A fully retracted jet restarts from the muzzle, 0.1 units along the gun's
				// forward. The aim and all 20 points snap there so the jet grows out of the gun.
				if (activeProgress <= 0f)
				{
					aimAtPosition = target.position;
					targetAimAtPosition = target.position;
					Vector3 muzzlePosition = gun.transform.position + gun.transform.forward * 0.1f;
					for (int m = 0; m < targetPositions.Length; m++)
					{
						targetPositions[m] = muzzlePosition;
						positions[m] = muzzlePosition;
					}
				}
			}
			else
			{
				// Failed search: wait 2 to 6 seconds before the next try.
				cooldownTimer = Random.Range(2f, 6f);
			}
		}
		if (targetLockTimer < 0f)
		{
			setActive(false);
		}
		Vector3 aimPosition = Vector3.zero;
		bool hasAimPosition = false;
		if (active)
		{
			activeProgress = Mathf.Clamp01(activeProgress + Time.deltaTime * 8f);
			if (target != null)
			{
				aimPosition = target.position;
				hasAimPosition = true;
			}
		}
		else
		{
			activeProgress = Mathf.Clamp01(activeProgress - Time.deltaTime * 8f);
			// When inactive, the jet retracts toward a point one unit ahead of the cannon.
			aimPosition = base.transform.position + base.transform.forward;
			hasAimPosition = true;
		}
		// Every 0.1 to 0.3 seconds the goal is refreshed and a jitter point up to 0.35 units away
		// is picked, so a moving target is tracked in steps.
		if (wobbleTimer < 0f)
		{
			targetAimAtPosition = aimPosition;
			wobbledTargetAimAtPosition = aimPosition;
			wobbledTargetAimAtPosition += Random.insideUnitSphere * 0.35f;
			wobbleTimer = Random.Range(0.1f, 0.3f);
		}
		// The aim eases fast toward the goal (rate 4 per second) and slowly toward the jittered
		// point (0.5 per second), which gives a slight wander.
		aimAtPosition = Vector3.Lerp(aimAtPosition, targetAimAtPosition, Time.deltaTime * 4f);
		aimAtPosition = Vector3.Lerp(aimAtPosition, wobbledTargetAimAtPosition, Time.deltaTime / 2f);
		Vector3 aimOffset = aimAtPosition - base.transform.position;
		for (int n = 0; n < targetPositions.Length; n++)
		{
			// Point n sits a fraction t along the straight line from cannon to aim, lifted by
			// (magnitude² − offsetFromMiddle²) · 0.1 · activeProgress, which is zero at both ends.
			// At distance 2 and t = 0.5 the lift is 4 · 0.1 = 0.4 at full progress.
			float t = (float)n / (float)(targetPositions.Length - 1);
			Vector3 arcPoint = base.transform.position + aimOffset * t;
			float magnitude = aimOffset.magnitude;
			float offsetFromMiddle = Mathf.Lerp(0f - magnitude, magnitude, t);
			arcPoint.y = Mathf.Lerp(base.transform.position.y, aimAtPosition.y, t) + (0f - Mathf.Pow(offsetFromMiddle, 2f) + Mathf.Pow(magnitude, 2f)) * 0.1f * activeProgress;
			targetPositions[n] = arcPoint;
			float distanceToTarget = Vector3.Distance(positions[n], targetPositions[n]);
			// Drawn points move at 16 × min(0.2, distance) units per second, so at most 3.2,
			// slowing as they close in.
			positions[n] = Vector3.MoveTowards(positions[n], targetPositions[n], Time.deltaTime * 16f * Mathf.Min(0.2f, distanceToTarget));
		}
		lineRenderer.SetPositions(positions);
		lineRenderer.positionCount = positions.Length;
		// Width follows activeProgress squared: 0.05 at full, 0.0125 at half.
		lineRenderer.widthMultiplier = 0.05f * activeProgress * activeProgress;
		if (active)
		{
			if (hasAimPosition)
			{
				// The gun turns toward the jet's first drawn segment, at a rate scaled by
				// activeProgress squared.
				gun.transform.rotation = Quaternion.Lerp(gun.transform.rotation, Quaternion.LookRotation(positions[1] - positions[0], Vector3.up), Time.deltaTime * 5f * activeProgress * activeProgress);
			}
			// A missing target leaves hasAimPosition false, which short-circuits before target is
			// read. A missing target or one that leaves the zone ends the lock with a 2 to 8
			// second cooldown.
			if (!hasAimPosition || !isValidAimPosition(target.transform.position, worldSideForward))
			{
				setActive(false);
				cooldownTimer = Random.Range(2f, 8f);
			}
		}
	}

	/// <summary>
	/// True within 3 units of the gun when the unnormalized offset has a dot above 0.75 with the
	/// side direction. With a unit side direction, anything nearer than 0.75 units fails.
	/// </summary>
	private bool isValidAimPosition(Vector3 position, Vector3 worldSideForward)
	{
		return Vector3.Dot(worldSideForward, position - gun.transform.position) > 0.75f && Vector3.Distance(gun.transform.position, position) < 3f;
	}

	/// <summary>
	/// Disabling switches the jet off at once; enabling delays the first search by 1 to 5 seconds.
	/// </summary>
	public void setUsable(bool usable)
	{
		this.usable = usable;
		if (!usable)
		{
			setActive(false);
		}
		else
		{
			cooldownTimer = Random.Range(1f, 5f);
		}
	}

	/// <summary>
	/// Starts the looping sound on switching on and stops it on switching off; a call with the
	/// current state does nothing.
	/// </summary>
	private void setActive(bool active)
	{
		if (this.active != active)
		{
			this.active = active;
			if (active)
			{
				runloopSound.playFlat(base.transform, true);
			}
			else
			{
				runloopSound.stop(-1f);
			}
		}
	}
}
