/*
 * Drives a ScreamController from how this transform moves. Each time the ride starts, it sets the
 * number of people from the registered seats and a random threshold. Every frame it estimates
 * speed and tilt to decide whether screams should start. Start disables the component, so after
 * that it only runs between OnBecameVisible and OnBecameInvisible.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls scream for flat rides. Utilizes <seealso cref="ScreamController"/>.
/// </summary>
public class FlatRideScreamController : MonoBehaviour {

	private ScreamController screamController = new ScreamController();
	private List<Seat> seats = new List<Seat>();
	private float evaluationCooldown;
	private Vector3 lastPosition;

	private float randomThreshold;

	void Awake() {
		// Needs a FlatRide on this object or on a parent, because the handler is subscribed
		// without a null check.
		GetComponentInParent<FlatRide>().OnStartRide += onStartRide;
		screamController.transform = transform;
	}

	void Start() {
		OnBecameInvisible();
	}

	public void addSeat(Seat seat) {
		seats.Add(seat);
	}

	private void onStartRide() {
		// Gives the same number as seats.Count: one per registered seat.
		int count = 0;
		foreach (Seat seat in seats) {
			count++;
		}

		screamController.people = count;
		screamController.setVolume(0.5f);

		// Scales both the speed and the tilt thresholds for this run. A value of 1.5 raises the
		// speed limit to about 10.4 and the tilt limit to 0.525.
		randomThreshold = Random.Range(0.75f, 1.5f);
	}

	void Update() {
		screamController.update(Time.deltaTime);

		evaluationCooldown -= Time.deltaTime;
		// An evaluation runs only when the cooldown has expired. On every other frame
		// shouldBeScreaming is forced false, so the ScreamController sees true for at most one
		// frame per evaluation.
		if (evaluationCooldown < 0) {
			// For example, moving 0.1 units in 0.02 s gives 5, and ×3 gives 15. That is above 25 ×
			// 0.2777778 ≈ 6.94 when the threshold is 1, so the ride then has a 25% chance to
			// scream.
			float speed = (transform.position - lastPosition).magnitude / Time.deltaTime;
			speed *= 3; // seats are rotating around the main axis, but the actual speed is noticeably higher
			screamController.shouldBeScreaming = (speed > 25 * randomThreshold * 0.2777778f
			                                      || Vector3.Dot(transform.up, Vector3.up) < 0.35f * randomThreshold) && Random.value < 0.25f;
			evaluationCooldown = 0.25f;

			if (screamController.shouldBeScreaming) {
				// After a scream starts, the next check waits 2–6 s instead of 0.25 s.
				evaluationCooldown = Random.Range(2f, 6f);
			}

		} else {
			screamController.shouldBeScreaming = false;
		}

		// Stored every frame, so the speed uses only the displacement since the previous frame.
		lastPosition = transform.position;
	}

	void OnBecameVisible() {
		enabled = true;
	}

	void OnBecameInvisible() {
		enabled = false;
	}

}
